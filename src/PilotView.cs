/*
 * Drives a pilot camera rig, one per selection ID, that shows a pilot model inside a cockpit pod
 * or a base interior. It follows a combat unit's position, animation parameters and hit feedback,
 * and can bake a portrait snapshot into the pilot entity. Rigs are found lazily and kept in a
 * static dictionary keyed by selection ID. Portrait baking runs through Update: a queued request
 * is popped, OnPilotChanged applies its appearance and sets the single active request, and once a
 * frame has passed the render texture is read back into a texture stored on the pilot.
 */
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
	/// <summary>
	/// One portrait render job: the frame it was created on, the pilot ID to look up again when it
	/// runs, and an appearance block built from the source at request time.
	/// </summary>
	public class PilotRenderRequest
	{
		public int frameIndexAdded;

		public int pilotPersistentID;

		public DataBlockPilotAppearance appearance;
	}

	public const string idSelection = "combatSelection";

	public const string idTarget = "combatTarget";

	/// <summary>
	/// Filled once on the first Get call, so rigs created afterwards are never registered; rigs
	/// with an empty selection ID are skipped, and for duplicate IDs the last one found wins.
	/// </summary>
	private static Dictionary<string, PilotView> instances;

	/// <summary>
	/// Height above the combat unit's position at which SyncPosition places the rig.
	/// </summary>
	public float positionOffset = 12f;

	public Camera camera;

	public RenderTexture renderTexture;

	public CharacterReflectionHelper reflectionHelper;

	public List<GameObject> objectsFriendly;

	public List<GameObject> objectsHostile;

	public List<GameObject> objectsHostileTarget;

	public List<GameObject> objectsLost;

	/// <summary>
	/// Where the rig is moved when the pilot is shown outside a mech, as for portrait renders.
	/// </summary>
	public Vector3 positionAtBase = new Vector3(0f, 100f, 0f);

	public Vector3 cameraPositionStart = new Vector3(0.35f, 1.22f, 0.45f);

	public Vector3 cameraRotationStart = new Vector3(-7.63f, -143f, 3f);

	public GameObject interiorPod;

	public GameObject interiorBase;

	public PostProcessVolume pilotHit;

	public CinemachineImpulseSource impulseSource;

	public MeshRenderer portraitRenderer;

	/// <summary>
	/// Static, so the cache is shared by every rig.
	/// </summary>
	private static readonly Dictionary<int, HashSet<AnimatorControllerParameter>> paramsCache = new Dictionary<int, HashSet<AnimatorControllerParameter>>();

	private Dictionary<string, int> blendShapeCache = new Dictionary<string, int>();

	/// <summary>
	/// Frame of the last queue add or finished render; Update starts the next queued request only
	/// once the frame count is more than one past this.
	/// </summary>
	private int pilotRenderFrameIndexLast = -1;

	private List<PilotRenderRequest> pilotRenderQueue = new List<PilotRenderRequest>();

	private PilotRenderRequest pilotRenderRequestActive;

	private MaterialPropertyBlock overlayBlock;

	public static PilotView Get(string selectionID)
	{
		if (instances == null)
		{
			instances = new Dictionary<string, PilotView>();
			foreach (PilotView pilotView in FindObjectsOfType<PilotView>(includeInactive: true))
			{
				if (!string.IsNullOrEmpty(pilotView.selectionID))
				{
					instances[pilotView.selectionID] = pilotView;
				}
			}
		}
		// Null and empty IDs are both treated as not found.
		if (string.IsNullOrEmpty(selectionID) || !instances.ContainsKey(selectionID))
		{
			return null;
		}
		return instances[selectionID];
	}

	public void SetCameraEnabled(bool enabled)
	{
		if (camera != null)
		{
			camera.enabled = enabled;
		}
	}

	/// <summary>
	/// Full viewport into renderTexture, which RenderPortraitTexture reads back.
	/// </summary>
	public void OutputToRenderTexture()
	{
		if (camera != null)
		{
			camera.rect = new Rect(0f, 0f, 1f, 1f);
			camera.depth = 0f;
			camera.targetTexture = renderTexture;
		}
	}

	/// <summary>
	/// Draws straight to the screen inside the given normalized rect, at the given camera depth.
	/// </summary>
	public void OutputDirectly(Rect output, int depth)
	{
		if (camera != null)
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
				CombatMechAnimationView mechView = unitCombat.mechAnimationView.view;
				if (mechView != null)
				{
					SyncPilotFeed(mechView);
				}
			}
			if (unitCombat.hasTankAnimationView)
			{
				CombatTankAnimationView tankView = unitCombat.tankAnimationView.view;
				if (tankView != null)
				{
					SyncPilotFeed(tankView);
				}
			}
		}
		// Outside a mech the rig moves to the base position, overriding any position synced from
		// unitCombat above.
		if (!inMech)
		{
			base.transform.position = positionAtBase;
		}
		interiorPod.SetActive(inMech);
		interiorBase.SetActive(!inMech);
		// A lost pilot hides the root and returns before the camera, appearance, portrait or
		// render request are touched.
		bool isLost = pilot == null || !pilot.hasPilotAppearance || pilot.isDeceased || pilot.isKnockedOut;
		foreach (GameObject lostObject in objectsLost)
		{
			lostObject.SetActive(isLost);
		}
		if (isLost)
		{
			root.SetActive(value: false);
			return;
		}
		SetCameraEnabled(enabled: true);
		camera.transform.localPosition = cameraPositionStart;
		camera.transform.localRotation = Quaternion.Euler(cameraRotationStart);
		root.SetActive(value: true);
		// Exactly one group is shown: friendly pilots get the friendly objects, hostile ones whose
		// unit tag is displayed get the target objects, and other hostile ones get the hostile
		// objects.
		bool isFriendly = CombatUIUtility.IsFactionFriendly(pilot.faction.s);
		bool showTarget = !isFriendly && ScenarioUtility.IsUnitTagDisplayed(unitCombat);
		bool showHostile = !isFriendly && !showTarget;
		foreach (GameObject friendlyObject in objectsFriendly)
		{
			friendlyObject.SetActive(isFriendly);
		}
		foreach (GameObject hostileObject in objectsHostile)
		{
			hostileObject.SetActive(showHostile);
		}
		foreach (GameObject targetObject in objectsHostileTarget)
		{
			targetObject.SetActive(showTarget);
		}
		// An explicit appearance, as passed by queued render requests, takes precedence over the
		// pilot's stored one.
		DataBlockPilotAppearance appearanceData = ((appearanceOverride != null) ? appearanceOverride : pilot.pilotAppearance.data);
		ApplyPilotAppearance(pilot, appearanceData, inMech, updateRender, personalityOverride, animationSpeedOverride);
		reflectionHelper.pilotFriendly = isFriendly;
		reflectionHelper.RefreshForced();
		if (DataShortcuts.pilots.overlaySupport)
		{
			string portrait = appearanceData.portrait;
			bool hasPortrait = !string.IsNullOrEmpty(portrait);
			bool opaque = false;
			// A portrait name that resolves to no texture is treated the same as having no
			// portrait.
			Texture2D portraitTexture = (hasPortrait ? TextureManager.GetTextureAndOpacity("pilotPortraits", portrait, out opaque) : null);
			if (portraitTexture == null)
			{
				hasPortrait = false;
			}
			string portraitVariant = appearanceData.portraitVariant;
			DataBlockOverlayVariant overlayVariant = null;
			if (DataShortcuts.pilots.overlayVariants != null && !string.IsNullOrEmpty(portraitVariant) && DataShortcuts.pilots.overlayVariants.TryGetValue(portraitVariant, out var variant))
			{
				overlayVariant = variant;
			}
			portraitRenderer.gameObject.SetActive(hasPortrait);
			if (hasPortrait)
			{
				if (overlayBlock == null)
				{
					overlayBlock = new MaterialPropertyBlock();
				}
				// Defaults used when no variant matches: white with zero alpha, and all-ones
				// filter inputs.
				Color filterColor = UtilityColor.WithAlpha(Color.white, 0f);
				Vector4 filterInputs = new Vector4(1f, 1f, 1f, 1f);
				if (overlayVariant != null)
				{
					filterColor = overlayVariant.filterColor;
					filterInputs = overlayVariant.filterInputs;
				}
				// Opaque portraits zero the y and w inputs and clamp z to 0–0.25, so variant
				// inputs (1, 1, 1, 1) become (1, 0, 0.25, 0); non-opaque ones keep x, y and z and
				// force w to 1.
				if (opaque)
				{
					filterInputs = new Vector4(filterInputs.x, 0f, Mathf.Clamp(filterInputs.z, 0f, 0.25f), 0f);
				}
				else
				{
					filterInputs = new Vector4(filterInputs.x, filterInputs.y, filterInputs.z, 1f);
				}
				// Cleared so properties from a previous pilot are not carried over.
				overlayBlock.Clear();
				overlayBlock.SetTexture("_MainTex", portraitTexture);
				overlayBlock.SetColor("_FilterColor", filterColor);
				overlayBlock.SetVector("_FilterInputs", filterInputs);
				portraitRenderer.SetPropertyBlock(overlayBlock);
			}
		}
		else
		{
			portraitRenderer.gameObject.SetActive(value: false);
		}
		// Update waits until the frame count is more than one past frameIndexAdded before reading
		// the texture back, giving the camera time to draw the new appearance.
		if (updateRender)
		{
			pilotRenderRequestActive = new PilotRenderRequest
			{
				frameIndexAdded = Time.frameCount,
				pilotPersistentID = pilot.id.id,
				appearance = new DataBlockPilotAppearance(appearanceData)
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
			// positionOffset lifts the rig above the unit, so 12 puts it 12 units higher.
			base.transform.position = unitCombat.position.v + Vector3.up * positionOffset;
		}
		if (unitCombat.hasRotation)
		{
			base.transform.rotation = unitCombat.rotation.q;
		}
	}

	/// <summary>
	/// Copies, for each active pilot model, the animator parameters that its controller shares with
	/// the unit's animator. Parameters missing on the unit side are left unchanged.
	/// </summary>
	public void SyncAnimation(CombatMechAnimationView unitView)
	{
		foreach (PilotModel model in models)
		{
			if (!model.gameObject.activeSelf)
			{
				continue;
			}
			Animator unitAnimator = unitView.animator;
			Animator pilotAnimator = model.animator;
			HashSet<AnimatorControllerParameter> parameters = GetParameters(unitAnimator);
			foreach (AnimatorControllerParameter parameter in GetParameters(pilotAnimator))
			{
				if (!parameters.Contains(parameter))
				{
					continue;
				}
				switch (parameter.type)
				{
				case AnimatorControllerParameterType.Float:
					pilotAnimator.SetFloat(parameter.nameHash, unitAnimator.GetFloat(parameter.nameHash));
					break;
				case AnimatorControllerParameterType.Int:
					pilotAnimator.SetInteger(parameter.nameHash, unitAnimator.GetInteger(parameter.nameHash));
					break;
				case AnimatorControllerParameterType.Bool:
				// Triggers are read and written with the bool accessors.
				case AnimatorControllerParameterType.Trigger:
					pilotAnimator.SetBool(parameter.nameHash, unitAnimator.GetBool(parameter.nameHash));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Reuses the pilot's existing portrait texture when its size matches the render texture, and
	/// otherwise makes a new RGB24 texture without mipmaps.
	/// </summary>
	public void RenderPortraitTexture(PersistentEntity pilot)
	{
		if (renderTexture != null && pilot != null && pilot.isPilotTag && pilot.hasPilotAppearance)
		{
			Texture2D portraitTexture = (pilot.hasPilotAppearanceRender ? pilot.pilotAppearanceRender.tex : null);
			if (portraitTexture == null || portraitTexture.width != renderTexture.width || portraitTexture.height != renderTexture.height)
			{
				portraitTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, mipChain: false);
			}
			// ReadPixels reads from RenderTexture.active, so the target is swapped in for the read
			// and the previous one is restored afterwards.
			RenderTexture previousActive = RenderTexture.active;
			RenderTexture.active = renderTexture;
			portraitTexture.ReadPixels(new Rect(0f, 0f, renderTexture.width, renderTexture.height), 0, 0);
			portraitTexture.Apply();
			RenderTexture.active = previousActive;
			pilot.ReplacePilotAppearanceRender(portraitTexture);
		}
	}

	/// <summary>
	/// Activates the rig at once and records the frame, so the first queued render waits at least
	/// two frames.
	/// </summary>
	public void AddPilotToRenderQueue(PersistentEntity pilot)
	{
		if (pilot != null && pilot.isPilotTag && pilot.hasPilotAppearance)
		{
			SetActive(active: true);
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

	/// <summary>
	/// The hit post-process volume is disabled whenever its weight is roughly zero.
	/// </summary>
	public void SyncPilotFeed(CombatMechAnimationView view)
	{
		pilotHit.weight = view.pilotFeedWeight;
		pilotHit.gameObject.SetActive(!UtilityMath.RoughlyEqual(pilotHit.weight, 0f));
	}

	public void SyncPilotFeed(CombatTankAnimationView view)
	{
		pilotHit.weight = view.pilotFeedWeight;
		pilotHit.gameObject.SetActive(!UtilityMath.RoughlyEqual(pilotHit.weight, 0f));
	}

	/// <summary>
	/// Example: a request made at frame 100 is skipped on frames 100 and 101 and rendered on frame
	/// 102. The next queued request can then start on frame 104 at the earliest and renders on
	/// frame 106. If the pilot is no longer found, the request is dropped without rendering.
	/// </summary>
	private void Update()
	{
		int frameCount = Time.frameCount;
		if (pilotRenderRequestActive != null)
		{
			if (frameCount <= pilotRenderRequestActive.frameIndexAdded + 1)
			{
				return;
			}
			PersistentEntity pilot = IDUtility.GetPersistentEntity(pilotRenderRequestActive.pilotPersistentID);
			pilotRenderRequestActive = null;
			if (pilot == null || !pilot.isPilotTag)
			{
				return;
			}
			RenderPortraitTexture(pilot);
			pilotRenderFrameIndexLast = frameCount;
			// The rig stays visible only while the pilot info view is entered, and an open
			// briefing view redraws its squad to pick up the new portrait.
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
			if (pilotRenderQueue.Count <= 0 || frameCount <= pilotRenderFrameIndexLast + 1)
			{
				return;
			}
			// Requests are processed in the order they were added.
			int index = 0;
			PilotRenderRequest pilotRenderRequest = pilotRenderQueue[index];
			pilotRenderQueue.RemoveAt(index);
			pilotRenderRequestActive = pilotRenderRequest;
			PersistentEntity pilot = IDUtility.GetPersistentEntity(pilotRenderRequest.pilotPersistentID);
			OnPilotChanged(pilot, pilotRenderRequest.appearance, inMech: false, updateRender: true);
			SetActive(active: true);
		}
	}

	/// <summary>
	/// Generates an impulse from the configured source, if there is one.
	/// </summary>
	public void OnHitImpulse(Vector3 direction)
	{
		if (impulseSource != null)
		{
			impulseSource.GenerateImpulse();
		}
	}

	/// <summary>
	/// Besides the impulse, sets the pilot feed weight to full on the mech and tank views of the
	/// selected or targeted unit, depending on which rig this is; rigs with any other selection ID
	/// get only the impulse. SyncPilotFeed then passes that weight on to the hit volume.
	/// </summary>
	public void OnHitImpulseTest(Vector3 direction)
	{
		OnHitImpulse(direction);
		if (selectionID == "combatSelection")
		{
			CombatContext combat = Contexts.sharedInstance.combat;
			if (!combat.hasUnitSelected)
			{
				return;
			}
			CombatEntity unitCombat = IDUtility.GetCombatEntity(combat.unitSelected.id);
			if (unitCombat != null)
			{
				if (unitCombat.hasMechAnimationView)
				{
					CombatMechAnimationView mechView = unitCombat.mechAnimationView.view;
					if (mechView != null)
					{
						mechView.pilotFeedWeight = 1f;
					}
				}
				if (!unitCombat.hasTankAnimationView)
				{
					return;
				}
				CombatTankAnimationView tankView = unitCombat.tankAnimationView.view;
				if (tankView != null)
				{
					tankView.pilotFeedWeight = 1f;
				}
			}
		}
		else
		{
			if (selectionID != "combatTarget")
			{
				return;
			}
			CombatContext combat = Contexts.sharedInstance.combat;
			if (!combat.hasUnitTargeted)
			{
				return;
			}
			CombatEntity unitCombat = IDUtility.GetCombatEntity(combat.unitTargeted.id);
			if (unitCombat != null)
			{
				if (unitCombat.hasMechAnimationView)
				{
					CombatMechAnimationView mechView = unitCombat.mechAnimationView.view;
					if (mechView != null)
					{
						mechView.pilotFeedWeight = 1f;
					}
				}
				if (!unitCombat.hasTankAnimationView)
				{
					return;
				}
				CombatTankAnimationView tankView = unitCombat.tankAnimationView.view;
				if (tankView != null)
				{
					tankView.pilotFeedWeight = 1f;
				}
			}
		}
	}
}
