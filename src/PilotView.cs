using System;
using System.Collections.Generic;
using Cinemachine;
using PhantomBrigade;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PilotView : PilotViewBase
{
	public class PilotRenderRequest
	{
		public int frameIndexAdded;

		public int pilotPersistentID;

		public DataBlockPilotAppearance appearance;
	}

	public const string idSelection = "combatSelection";

	public const string idTarget = "combatTarget";

	private static Dictionary<string, PilotView> instances;

	public float positionOffset = 12f;

	public Camera camera;

	public RenderTexture renderTexture;

	public CharacterReflectionHelper reflectionHelper;

	public List<GameObject> objectsFriendly;

	public List<GameObject> objectsHostile;

	public List<GameObject> objectsHostileTarget;

	public List<GameObject> objectsLost;

	public Vector3 positionAtBase = new Vector3(0f, 100f, 0f);

	public Vector3 cameraPositionStart = new Vector3(0.35f, 1.22f, 0.45f);

	public Vector3 cameraRotationStart = new Vector3(-7.63f, -143f, 3f);

	public GameObject interiorPod;

	public GameObject interiorBase;

	public PostProcessVolume pilotHit;

	public CinemachineImpulseSource impulseSource;

	public MeshRenderer portraitRenderer;

	private static readonly Dictionary<int, HashSet<AnimatorControllerParameter>> paramsCache = new Dictionary<int, HashSet<AnimatorControllerParameter>>();

	private Dictionary<string, int> blendShapeCache = new Dictionary<string, int>();

	private int pilotRenderFrameIndexLast = -1;

	private List<PilotRenderRequest> pilotRenderQueue = new List<PilotRenderRequest>();

	private PilotRenderRequest pilotRenderRequestActive;

	private MaterialPropertyBlock overlayBlock;

	public static PilotView Get(string selectionID)
	{
		// The instance map is built once on first lookup, including inactive objects. Views with
		// an empty selection ID are never registered, and views created later are not picked up.
		if (instances == null)
		{
			instances = new Dictionary<string, PilotView>();
			PilotView[] array = FindObjectsOfType<PilotView>(includeInactive: true);
			foreach (PilotView pilotView in array)
			{
				if (!string.IsNullOrEmpty(pilotView.selectionID))
				{
					instances[pilotView.selectionID] = pilotView;
				}
			}
		}
		if (string.IsNullOrEmpty(selectionID) || !instances.ContainsKey(selectionID))
		{
			return null;
		}
		return instances[selectionID];
	}

	public void SetCameraEnabled(bool enabled)
	{
		if (!(camera == null))
		{
			camera.enabled = enabled;
		}
	}

	public void OutputToRenderTexture()
	{
		if (!(camera == null))
		{
			camera.rect = new Rect(0f, 0f, 1f, 1f);
			camera.depth = 0f;
			camera.targetTexture = renderTexture;
		}
	}

	public void OutputDirectly(Rect output, int depth)
	{
		if (!(camera == null))
		{
			camera.rect = output;
			camera.depth = depth;
			camera.targetTexture = null;
		}
	}

	public void OnPilotChanged(PersistentEntity pilot, DataBlockPilotAppearance appearanceOverride = null, bool inMech = true, bool updateRender = false, string personalityOverride = null, CombatEntity unitCombat = null, float animationSpeedOverride = -1f)
	{
		if (unitCombat != null)
		{
			SyncPosition(unitCombat);
			if (unitCombat.hasMechAnimationView)
			{
				CombatMechAnimationView view = unitCombat.mechAnimationView.view;
				if (view != null)
				{
					SyncPilotFeed(view);
				}
			}
			if (unitCombat.hasTankAnimationView)
			{
				CombatTankAnimationView view2 = unitCombat.tankAnimationView.view;
				if (view2 != null)
				{
					SyncPilotFeed(view2);
				}
			}
		}
		if (!inMech)
		{
			base.transform.position = positionAtBase;
		}
		interiorPod.SetActive(inMech);
		interiorBase.SetActive(!inMech);
		// A missing appearance, a deceased or knocked-out pilot, or no pilot at all shows only the
		// lost markers and hides the model root.
		bool flag = pilot == null || !pilot.hasPilotAppearance || pilot.isDeceased || pilot.isKnockedOut;
		foreach (GameObject item in objectsLost)
		{
			item.SetActive(flag);
		}
		if (flag)
		{
			root.SetActive(value: false);
			return;
		}
		SetCameraEnabled(enabled: true);
		camera.transform.localPosition = cameraPositionStart;
		camera.transform.localRotation = Quaternion.Euler(cameraRotationStart);
		root.SetActive(value: true);
		bool flag2 = CombatUIUtility.IsFactionFriendly(pilot.faction.s);
		// Hostile units get the target markers only when their tag is displayed. Otherwise they
		// get the plain hostile markers, so exactly one marker group is active.
		bool flag3 = !flag2 && ScenarioUtility.IsUnitTagDisplayed(unitCombat);
		bool flag4 = !flag2 && !flag3;
		bool enabled = flag3;
		foreach (GameObject item2 in objectsFriendly)
		{
			item2.SetActive(flag2);
		}
		foreach (GameObject item3 in objectsHostile)
		{
			item3.SetActive(flag4);
		}
		foreach (GameObject item4 in objectsHostileTarget)
		{
			item4.SetActive(enabled);
		}
		DataBlockPilotAppearance dataBlockPilotAppearance = ((appearanceOverride != null) ? appearanceOverride : pilot.pilotAppearance.data);
		ApplyPilotAppearance(pilot, dataBlockPilotAppearance, inMech, updateRender, personalityOverride, animationSpeedOverride);
		reflectionHelper.pilotFriendly = flag2;
		reflectionHelper.RefreshForced();
		if (DataShortcuts.pilots.overlaySupport)
		{
			string portrait = dataBlockPilotAppearance.portrait;
			bool flag5 = !string.IsNullOrEmpty(portrait);
			bool opaque = false;
			// A portrait name that has no texture disables the overlay the same way an empty name
			// does.
			Texture2D texture2D = (flag5 ? TextureManager.GetTextureAndOpacity("pilotPortraits", portrait, out opaque) : null);
			if (texture2D == null)
			{
				flag5 = false;
			}
			string portraitVariant = dataBlockPilotAppearance.portraitVariant;
			DataBlockOverlayVariant value = null;
			if (DataShortcuts.pilots.overlayVariants != null && !string.IsNullOrEmpty(portraitVariant) && DataShortcuts.pilots.overlayVariants.TryGetValue(portraitVariant, out var variant))
			{
				value = variant;
			}
			portraitRenderer.gameObject.SetActive(flag5);
			if (flag5)
			{
				if (overlayBlock == null)
				{
					overlayBlock = new MaterialPropertyBlock();
				}
				Color color = UtilityColor.WithAlpha(Color.white, 0f);
				Vector4 vector = new Vector4(1f, 1f, 1f, 1f);
				if (value != null)
				{
					color = value.filterColor;
					vector = value.filterInputs;
				}
				// Opaque portraits zero the second and fourth filter inputs and clamp the third to
				// the range 0 to 0.25. Transparent ones keep their inputs and force the fourth to
				// 1.
				if (opaque)
				{
					vector = new Vector4(vector.x, 0f, Mathf.Clamp(vector.z, 0f, 0.25f), 0f);
				}
				else
				{
					vector = new Vector4(vector.x, vector.y, vector.z, 1f);
				}
				// The property block is shared between calls, so it is cleared before being
				// refilled.
				overlayBlock.Clear();
				overlayBlock.SetTexture("_MainTex", texture2D);
				overlayBlock.SetColor("_FilterColor", color);
				overlayBlock.SetVector("_FilterInputs", vector);
				portraitRenderer.SetPropertyBlock(overlayBlock);
			}
		}
		else
		{
			portraitRenderer.gameObject.SetActive(value: false);
		}
		if (updateRender)
		{
			pilotRenderRequestActive = new PilotRenderRequest
			{
				frameIndexAdded = Time.frameCount,
				pilotPersistentID = pilot.id.id,
				appearance = new DataBlockPilotAppearance(dataBlockPilotAppearance)
			};
		}
	}

	public void SyncPosition(CombatEntity unitCombat)
	{
		if (unitCombat == null)
		{
			return;
		}
		if (unitCombat.hasPosition)
		{
			base.transform.position = unitCombat.position.v + Vector3.up * positionOffset;
		}
		if (unitCombat.hasRotation)
		{
			base.transform.rotation = unitCombat.rotation.q;
		}
	}

	public void SyncAnimation(CombatMechAnimationView unitView)
	{
		foreach (PilotModel model in models)
		{
			if (!model.gameObject.activeSelf)
			{
				continue;
			}
			Animator animator = unitView.animator;
			Animator animator2 = model.animator;
			// Only parameters present on both controllers are copied. The parameter sets are
			// cached per animator in a static map.
			HashSet<AnimatorControllerParameter> parameters = GetParameters(animator);
			foreach (AnimatorControllerParameter parameter in GetParameters(animator2))
			{
				if (!parameters.Contains(parameter))
				{
					continue;
				}
				switch (parameter.type)
				{
				case AnimatorControllerParameterType.Float:
					animator2.SetFloat(parameter.nameHash, animator.GetFloat(parameter.nameHash));
					break;
				case AnimatorControllerParameterType.Int:
					animator2.SetInteger(parameter.nameHash, animator.GetInteger(parameter.nameHash));
					break;
				case AnimatorControllerParameterType.Bool:
				// Triggers are mirrored as bools, reading the unit's current value.
				case AnimatorControllerParameterType.Trigger:
					animator2.SetBool(parameter.nameHash, animator.GetBool(parameter.nameHash));
					break;
				}
			}
		}
	}

	public void RenderPortraitTexture(PersistentEntity pilot)
	{
		if (!(renderTexture == null) && pilot != null && pilot.isPilotTag && pilot.hasPilotAppearance)
		{
			Texture2D texture2D = (pilot.hasPilotAppearanceRender ? pilot.pilotAppearanceRender.tex : null);
			// The existing texture is reused only when its size matches the render texture.
			// Otherwise a new RGB24 texture without mipmaps is made.
			if (texture2D == null || texture2D.width != renderTexture.width || texture2D.height != renderTexture.height)
			{
				texture2D = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, mipChain: false);
			}
			// The previously active render texture is restored after the read so other rendering
			// is unaffected.
			RenderTexture active = RenderTexture.active;
			RenderTexture.active = renderTexture;
			texture2D.ReadPixels(new Rect(0f, 0f, renderTexture.width, renderTexture.height), 0, 0);
			texture2D.Apply();
			RenderTexture.active = active;
			pilot.ReplacePilotAppearanceRender(texture2D);
		}
	}

	public void AddPilotToRenderQueue(PersistentEntity pilot)
	{
		if (pilot != null && pilot.isPilotTag && pilot.hasPilotAppearance)
		{
			SetActive(active: true);
			// Enqueuing also stamps the last-render frame, which delays the first dequeue by a
			// frame.
			pilotRenderFrameIndexLast = Time.frameCount;
			pilotRenderQueue.Add(new PilotRenderRequest
			{
				frameIndexAdded = Time.frameCount,
				pilotPersistentID = pilot.id.id,
				appearance = new DataBlockPilotAppearance(pilot.pilotAppearance.data)
			});
		}
	}

	public void SetActive(bool active)
	{
		holder.gameObject.SetActive(active);
		root.gameObject.SetActive(active);
	}

	public void SyncPilotFeed(CombatMechAnimationView view)
	{
		pilotHit.weight = view.pilotFeedWeight;
		// The hit post-process object is disabled when its weight is roughly zero, to avoid
		// running an effect that has no visible result.
		pilotHit.gameObject.SetActive(!UtilityMath.RoughlyEqual(pilotHit.weight, 0f));
	}

	public void SyncPilotFeed(CombatTankAnimationView view)
	{
		pilotHit.weight = view.pilotFeedWeight;
		pilotHit.gameObject.SetActive(!UtilityMath.RoughlyEqual(pilotHit.weight, 0f));
	}

	private void Update()
	{
		int frameCount = Time.frameCount;
		if (pilotRenderRequestActive != null)
		{
			// The portrait is read back only after at least one full frame has passed since the
			// request, so the camera has rendered the new appearance into the render texture. With
			// frameIndexAdded 100, capture happens on frame 102 at the earliest.
			if (frameCount <= pilotRenderRequestActive.frameIndexAdded + 1)
			{
				return;
			}
			PersistentEntity persistentEntity = IDUtility.GetPersistentEntity(pilotRenderRequestActive.pilotPersistentID);
			// The active request is cleared before the entity check, so a pilot that no longer
			// exists drops the request instead of blocking the queue.
			pilotRenderRequestActive = null;
			if (persistentEntity == null || !persistentEntity.isPilotTag)
			{
				return;
			}
			RenderPortraitTexture(persistentEntity);
			pilotRenderFrameIndexLast = frameCount;
			// The view is hidden after a background capture unless the pilot info screen is
			// showing it.
			if (!CIViewBasePilotInfo.ins.IsEntered())
			{
				SetActive(active: false);
			}
			if (CIViewBaseBriefingV2.ins.IsEntered())
			{
				CIViewBaseBriefingV2.ins.RedrawSquad();
			}
		}
		else
		{
			// A queued request starts only when no capture is active and at least one frame has
			// passed since the last capture or enqueue, so requests are spaced out and never
			// overlap.
			if (pilotRenderQueue.Count <= 0 || frameCount <= pilotRenderFrameIndexLast + 1)
			{
				return;
			}
			int index = 0;
			PilotRenderRequest pilotRenderRequest = pilotRenderQueue[index];
			pilotRenderQueue.RemoveAt(index);
			pilotRenderRequestActive = pilotRenderRequest;
			PersistentEntity persistentEntity2 = IDUtility.GetPersistentEntity(pilotRenderRequest.pilotPersistentID);
			// OnPilotChanged with updateRender set replaces the active request with one stamped at
			// the current frame, which restarts the one-frame wait before capture.
			OnPilotChanged(persistentEntity2, pilotRenderRequest.appearance, inMech: false, updateRender: true);
			SetActive(active: true);
		}
	}

	public void OnHitImpulse(Vector3 direction)
	{
		if (impulseSource != null)
		{
			impulseSource.GenerateImpulse();
		}
	}

	public void OnHitImpulseTest(Vector3 direction)
	{
		OnHitImpulse(direction);
		// This forces full hit feedback on whichever unit backs this view: the selected unit for
		// the selection view, the targeted unit for the target view.
		if (selectionID == "combatSelection")
		{
			CombatContext combat = Contexts.sharedInstance.combat;
			if (!combat.hasUnitSelected)
			{
				return;
			}
			CombatEntity combatEntity = IDUtility.GetCombatEntity(combat.unitSelected.id);
			if (combatEntity != null)
			{
				if (combatEntity.hasMechAnimationView)
				{
					CombatMechAnimationView view = combatEntity.mechAnimationView.view;
					if (view != null)
					{
						view.pilotFeedWeight = 1f;
					}
				}
				if (!combatEntity.hasTankAnimationView)
				{
					return;
				}
				CombatTankAnimationView view2 = combatEntity.tankAnimationView.view;
				if (view2 != null)
				{
					view2.pilotFeedWeight = 1f;
				}
			}
		}
		else
		{
			if (!(selectionID == "combatTarget"))
			{
				return;
			}
			CombatContext combat2 = Contexts.sharedInstance.combat;
			if (!combat2.hasUnitTargeted)
			{
				return;
			}
			CombatEntity combatEntity2 = IDUtility.GetCombatEntity(combat2.unitTargeted.id);
			if (combatEntity2 != null)
			{
				if (combatEntity2.hasMechAnimationView)
				{
					CombatMechAnimationView view3 = combatEntity2.mechAnimationView.view;
					if (view3 != null)
					{
						view3.pilotFeedWeight = 1f;
					}
				}
				if (!combatEntity2.hasTankAnimationView)
				{
					return;
				}
				CombatTankAnimationView view4 = combatEntity2.tankAnimationView.view;
				if (view4 != null)
				{
					view4.pilotFeedWeight = 1f;
				}
			}
		}
	}
}
