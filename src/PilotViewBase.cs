/*
 * Shows a pilot character model built from data-driven appearance settings. Views register by
 * selectionID in a static lookup that is built lazily. ApplyPilotAppearance first activates the
 * model whose key matches the appearance and selects a personality. It stores the animator
 * settings and applies them through RefreshAnimator. Then it rebuilds the visuals on the model's
 * CharacterVisualsData in a fixed order: skins, accessories, hair, eyebrows, layered blendshapes
 * and colour tints. UpdateVisuals is called at the end. OnPilotChangedBase is the public entry
 * point: it hides the view for unusable pilots and otherwise applies appearance with fixed
 * base-scene flags.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

public class PilotViewBase : MonoBehaviour
{
	/// <summary>
	/// One selectable body model. Its key is compared with the appearance's model string, and its
	/// object, animator and visuals are used when that key matches.
	/// </summary>
	[System.Serializable]
	public class PilotModel
	{
		public string key;

		public GameObject gameObject;

		public Animator animator;

		public CharacterVisualsData view;

		public PilotModel()
		{
		}
	}

	private const string defaultPersonalityKey = "pilot_personality_default";

	/// <summary>
	/// Built once, on the first Get call, from every view in the scene including inactive ones.
	/// Views created later are not added. When two views share a selectionID, the one found last
	/// wins.
	/// </summary>
	private static Dictionary<string, PilotViewBase> instances;

	public string selectionID;

	public bool animateCombatParameters;

	public bool animateBaseParameters;

	public GameObject holder;

	public GameObject root;

	public List<PilotModel> models;

	/// <summary>
	/// The following fields cache the last applied animator settings, so RefreshAnimator can
	/// reapply them without repeating the appearance logic.
	/// </summary>
	private Animator animComponentLast;

	private RuntimeAnimatorController animController;

	private float animSpeed;

	private bool animOverworld;

	private bool animStationary;

	private float animPersonality;

	private float animIndex;

	/// <summary>
	/// Blendshape name to influence, rebuilt on every apply. Later preset layers overwrite earlier
	/// values for the same key.
	/// </summary>
	protected Dictionary<string, int> blendshapes = new Dictionary<string, int>();

	/// <summary>
	/// Shared by all views and keyed by animator controller instance ID, so views that use the same
	/// controller share one parameter set.
	/// </summary>
	private static readonly Dictionary<int, HashSet<AnimatorControllerParameter>> paramsCache;

	/// <summary>
	/// These four hashes are computed once in the static constructor from the animator parameter
	/// names.
	/// </summary>
	protected static readonly int propertyID_IsOverworld;

	protected static readonly int propertyID_IsStationary;

	protected static readonly int propertyID_Index;

	protected static readonly int propertyID_Personality;

	/// <summary>
	/// Returns null for a null or empty id and for ids that no view in the lookup uses.
	/// </summary>
	public static PilotViewBase Get(string selectionID)
	{
		if (instances == null)
		{
			instances = new Dictionary<string, PilotViewBase>();
			foreach (PilotViewBase pilotViewBase in Object.FindObjectsOfType<PilotViewBase>(true))
			{
				if (!string.IsNullOrEmpty(pilotViewBase.selectionID))
				{
					instances[pilotViewBase.selectionID] = pilotViewBase;
				}
			}
		}
		return (!string.IsNullOrEmpty(selectionID) && instances.ContainsKey(selectionID)) ? instances[selectionID] : null;
	}

	/// <summary>
	/// Does nothing until ApplyPilotAppearance has found a model and stored its animator.
	/// </summary>
	protected void RefreshAnimator()
	{
		if (animComponentLast == null)
		{
			return;
		}
		// A null stored controller leaves the animator's current controller in place; this is how
		// controllerOverride set to false behaves.
		if (animController != null)
		{
			animComponentLast.runtimeAnimatorController = animController;
		}
		animComponentLast.speed = animSpeed;
		// Rebind followed by Update(0f) restarts the animator and evaluates its first frame
		// immediately. The parameters are set after that step.
		animComponentLast.Rebind();
		animComponentLast.Update(0f);
		if (animateCombatParameters)
		{
			animComponentLast.SetBool(propertyID_IsOverworld, animOverworld);
			animComponentLast.SetBool(propertyID_IsStationary, animStationary);
		}
		if (animateBaseParameters)
		{
			animComponentLast.SetFloat(propertyID_Personality, animPersonality);
			animComponentLast.SetFloat(propertyID_Index, animIndex);
		}
	}

	/// <summary>
	/// A negative animationSpeedOverride means no override. A negative parameterIndex ends up as
	/// index 0. personalityBasedBracing replaces the personality value with -1.
	/// </summary>
	protected void ApplyPilotAppearance(PersistentEntity pilot, DataBlockPilotAppearance appearanceData, bool inMech = false, bool isStatic = false, string personalityOverride = null, float animationSpeedOverride = -1f, int parameterIndex = -1, bool controllerOverride = true, bool personalityBasedBracing = false)
	{
		string model = appearanceData.model;
		DataContainerSettingsPilot pilots = DataShortcuts.pilots;
		_ = pilots.models[model];
		PilotModel pilotModel = null;
		bool modelFound = false;
		// Every model whose key matches is activated and all others are deactivated. If several
		// models share the key, the last one becomes pilotModel.
		foreach (PilotModel candidateModel in models)
		{
			bool isMatch = candidateModel.key == model;
			candidateModel.gameObject.SetActive(isMatch);
			if (isMatch)
			{
				pilotModel = candidateModel;
				modelFound = true;
			}
		}
		// With no matching model, every model has just been deactivated, and neither the animator
		// nor the visuals are touched.
		if (!modelFound)
		{
			return;
		}
		DataContainerPilotPersonality personality;
		// Key priority is a non-empty override first, then the pilot's own personality, then the
		// default personality.
		DataContainerPilotPersonality pilotPersonality = DataMultiLinker<DataContainerPilotPersonality>.GetEntry((!string.IsNullOrEmpty(personalityOverride)) ? personalityOverride : (pilot.hasPilotPersonality ? pilot.pilotPersonality.key : "pilot_personality_default"), false);
		// Falls back to the default personality when the chosen one is missing or has no non-null
		// controller for this model key.
		personality = ((pilotPersonality != null && pilotPersonality.overrideControllers.ContainsKey(pilotModel.key) && pilotPersonality.overrideControllers[pilotModel.key] != null) ? pilotPersonality : DataMultiLinker<DataContainerPilotPersonality>.GetEntry("pilot_personality_default", false));
		// A static pose gets speed 0. Otherwise the speed depends on whether the game is in the
		// combat state.
		float animationSpeed = (isStatic ? 0f : (IDUtility.IsGameState("combat") ? pilots.pilotAnimationSpeedCombat : pilots.pilotAnimationSpeedBase));
		// Zero counts as a valid override here and freezes the animation, while the default -1
		// keeps the computed speed.
		if (animationSpeedOverride >= 0f)
		{
			animationSpeed = animationSpeedOverride;
		}
		animComponentLast = pilotModel.animator;
		animController = (controllerOverride ? personality.overrideControllers[pilotModel.key] : null);
		animSpeed = animationSpeed;
		animOverworld = !inMech;
		animStationary = isStatic;
		// With bracing on, the personality parameter is -1 instead of the personality's own base
		// index.
		animPersonality = (personalityBasedBracing ? (-1f) : personality.basePersonalityIndex);
		// Clamps the index to zero or above, so the default -1 becomes 0.
		animIndex = Mathf.Max(0f, parameterIndex);
		RefreshAnimator();
		CharacterVisualsData view = pilotModel.view;
		// The animator has already been configured by this point, so a model without a view still
		// animates but keeps its old looks.
		if (view == null)
		{
			Debug.LogWarning("Pilot model link " + model + " has no view to customize");
			return;
		}
		// Each slot is cleared before lookup, so a missing entry or missing asset leaves it empty
		// instead of keeping the previous pilot's asset. The same pattern repeats for overlay,
		// hair and facial hair.
		view.CharacterSkinTextures = null;
		if (!string.IsNullOrEmpty(appearanceData.skinMain))
		{
			string skinMain = appearanceData.skinMain;
			if (!pilots.skinsMain.TryGetValue(skinMain, out var skinMainLink))
			{
				Debug.LogWarning("Failed to find pilot skin (main) " + skinMain + " for pilot " + IDUtility.ToLog(pilot));
			}
			else if (skinMainLink.asset == null)
			{
				Debug.LogWarning("Pilot skin (main) " + skinMain + " for pilot " + IDUtility.ToLog(pilot) + " was found in DB but has no asset reference");
			}
			else
			{
				view.CharacterSkinTextures = skinMainLink.asset;
			}
		}
		view.CharacterBaseClothingTextures = null;
		if (!string.IsNullOrEmpty(appearanceData.skinOverlay))
		{
			string skinOverlay = appearanceData.skinOverlay;
			if (!pilots.skinsOverlays.TryGetValue(skinOverlay, out var skinOverlayLink))
			{
				Debug.LogWarning("Failed to find pilot skin (overlay) " + skinOverlay + " for pilot " + IDUtility.ToLog(pilot));
			}
			else if (skinOverlayLink.asset == null)
			{
				Debug.LogWarning("Pilot skin (overlay) " + skinOverlay + " for pilot " + IDUtility.ToLog(pilot) + " was found in DB but has no asset reference");
			}
			else
			{
				view.CharacterBaseClothingTextures = skinOverlayLink.asset;
			}
		}
		// Taken before the accessories, because a head-top accessory may replace it with its own
		// hair override.
		string hairMain = appearanceData.hairMain;
		// Accessories are rebuilt from scratch: at most one top and one front entry are added
		// below.
		view.AccessoriesList.Clear();
		if (!string.IsNullOrEmpty(appearanceData.accessoryHeadTop))
		{
			string accessoryHeadTop = appearanceData.accessoryHeadTop;
			if (!pilots.accessoriesHeadTop.TryGetValue(accessoryHeadTop, out var accessoryTopLink))
			{
				Debug.LogWarning("Failed to find pilot accessory (top) " + accessoryHeadTop + " for pilot " + IDUtility.ToLog(pilot));
			}
			else if (accessoryTopLink.asset == null)
			{
				Debug.LogWarning("Pilot accessory (top) " + accessoryHeadTop + " for pilot " + IDUtility.ToLog(pilot) + " was found in DB but has no asset reference");
			}
			else
			{
				// These defaults (hue 0, saturation 0.5, value 0.5, glass opacity 0) apply when no
				// variant key is given, the link has no variants, or the variant is missing or
				// null.
				Vector3 hsvOffsetsPrimary = new Vector3(0f, 0.5f, 0.5f);
				Vector3 hsvOffsetsSecondary = new Vector3(0f, 0.5f, 0.5f);
				float glassOpacityOverride = 0f;
				if (accessoryTopLink.variants != null && !string.IsNullOrEmpty(appearanceData.accessoryHeadTopVariant) && accessoryTopLink.variants.TryGetValue(appearanceData.accessoryHeadTopVariant, out var accessoryTopVariant) && accessoryTopVariant != null)
				{
					hsvOffsetsPrimary = accessoryTopVariant.hsvPrimary;
					hsvOffsetsSecondary = accessoryTopVariant.hsvSecondary;
					glassOpacityOverride = accessoryTopVariant.glassOpacityOverride;
				}
				view.AccessoriesList.Add(new CharacterVisualsData.CharacterAccessory
				{
					AccessoryMesh = accessoryTopLink.asset,
					HSVOffsetsPrimary = hsvOffsetsPrimary,
					HSVOffsetsSecondary = hsvOffsetsSecondary,
					GlassOpacityOverride = glassOpacityOverride,
					HolderKey = accessoryTopLink.holderOverride
				});
				// The top accessory's hair override replaces the appearance's own main hair, which
				// is then looked up in the hair block below.
				if (!string.IsNullOrEmpty(accessoryTopLink.hairOverride))
				{
					hairMain = accessoryTopLink.hairOverride;
				}
			}
		}
		// The front accessory is added only when FrontAccessoryIsIncompatible is false, meaning
		// the front link does not list the chosen top accessory as incompatible.
		if (!string.IsNullOrEmpty(appearanceData.accessoryHeadFront))
		{
			string accessoryHeadFront = appearanceData.accessoryHeadFront;
			if (!pilots.accessoriesHeadFront.TryGetValue(accessoryHeadFront, out var accessoryFrontLink))
			{
				Debug.LogWarning("Failed to find pilot accessory (front) " + accessoryHeadFront + " for pilot " + IDUtility.ToLog(pilot));
			}
			else if (accessoryFrontLink.asset == null)
			{
				Debug.LogWarning("Pilot accessory (front) " + accessoryHeadFront + " for pilot " + IDUtility.ToLog(pilot) + " was found in DB but has no asset reference");
			}
			else if (!FrontAccessoryIsIncompatible(accessoryFrontLink, appearanceData))
			{
				Vector3 hsvOffsetsPrimary = new Vector3(0f, 0.5f, 0.5f);
				Vector3 hsvOffsetsSecondary = new Vector3(0f, 0.5f, 0.5f);
				float glassOpacityOverride = 0f;
				if (accessoryFrontLink.variants != null && !string.IsNullOrEmpty(appearanceData.accessoryHeadFrontVariant) && accessoryFrontLink.variants.TryGetValue(appearanceData.accessoryHeadFrontVariant, out var accessoryFrontVariant) && accessoryFrontVariant != null)
				{
					hsvOffsetsPrimary = accessoryFrontVariant.hsvPrimary;
					hsvOffsetsSecondary = accessoryFrontVariant.hsvSecondary;
					glassOpacityOverride = accessoryFrontVariant.glassOpacityOverride;
				}
				view.AccessoriesList.Add(new CharacterVisualsData.CharacterAccessory
				{
					AccessoryMesh = accessoryFrontLink.asset,
					HSVOffsetsPrimary = hsvOffsetsPrimary,
					HSVOffsetsSecondary = hsvOffsetsSecondary,
					GlassOpacityOverride = glassOpacityOverride,
					HolderKey = accessoryFrontLink.holderOverride
				});
			}
		}
		view.CharacterHairDataParameters = null;
		if (!string.IsNullOrEmpty(hairMain))
		{
			string hair = hairMain;
			if (!pilots.hairMain.TryGetValue(hair, out var hairLink))
			{
				Debug.LogWarning("Failed to find pilot hair " + hair + " for pilot " + IDUtility.ToLog(pilot));
			}
			else if (hairLink.asset == null)
			{
				Debug.LogWarning("Pilot hair " + hair + " for pilot " + IDUtility.ToLog(pilot) + " was found in DB but has no asset reference");
			}
			else
			{
				view.CharacterHairDataParameters = hairLink.asset;
			}
		}
		view.CharacterFacialHairDataParameters = null;
		if (!string.IsNullOrEmpty(appearanceData.hairFacial))
		{
			string hairFacial = appearanceData.hairFacial;
			if (!pilots.hairFacial.TryGetValue(hairFacial, out var hairFacialLink))
			{
				Debug.LogWarning("Failed to find pilot facial hair " + hairFacial + " for pilot " + IDUtility.ToLog(pilot));
			}
			else if (hairFacialLink.asset == null)
			{
				Debug.LogWarning("Pilot facial hair " + hairFacial + " for pilot " + IDUtility.ToLog(pilot) + " was found in DB but has no asset reference");
			}
			else
			{
				view.CharacterFacialHairDataParameters = hairFacialLink.asset;
			}
		}
		// Eyebrows are two numbers rather than an asset. They reset to style 0 and thickness 0.5
		// unless an eyebrow preset is named.
		float eyebrowsStyle = 0f;
		float eyebrowsThickness = 0.5f;
		view.EyebrowsStyle = eyebrowsStyle;
		view.EyebrowsThickness = eyebrowsThickness;
		if (!string.IsNullOrEmpty(appearanceData.hairEyebrows))
		{
			string hairEyebrows = appearanceData.hairEyebrows;
			DataContainerPilotEyebrows dataContainerPilotEyebrows = pilots.hairEyebrows[hairEyebrows];
			view.EyebrowsStyle = dataContainerPilotEyebrows.eyebrowsStyle;
			view.EyebrowsThickness = dataContainerPilotEyebrows.eyebrowsThickness;
		}
		// Blendshapes are layered in this order: archetype, build, nose, jaw, then the pilot's
		// explicit values. Each layer overwrites earlier values for the same key, so explicit
		// values always win.
		view.ControlledBlendshapesList.Clear();
		blendshapes.Clear();
		if (!string.IsNullOrEmpty(appearanceData.blendPresetArchetype) && pilots.blendPresetsArchetypes.TryGetValue(appearanceData.blendPresetArchetype, out var archetypePreset))
		{
			// Only the exact key "model_f" reads the archetype's F list; any other model reads the
			// M list.
			if (model == "model_f")
			{
				List<DataBlockPilotBlendShapeF> blendShapesF = archetypePreset.blendShapesF;
				if (blendShapesF != null)
				{
					foreach (DataBlockPilotBlendShapeF blendShape in blendShapesF)
					{
						if (!string.IsNullOrEmpty(blendShape.key))
						{
							blendshapes[blendShape.key] = blendShape.value;
						}
					}
				}
			}
			else
			{
				List<DataBlockPilotBlendShapeM> blendShapesM = archetypePreset.blendShapesM;
				if (blendShapesM != null)
				{
					foreach (DataBlockPilotBlendShapeM blendShape in blendShapesM)
					{
						if (!string.IsNullOrEmpty(blendShape.key))
						{
							blendshapes[blendShape.key] = blendShape.value;
						}
					}
				}
			}
		}
		if (!string.IsNullOrEmpty(appearanceData.blendPresetBuild) && pilots.blendPresetsBuilds.TryGetValue(appearanceData.blendPresetBuild, out var buildPreset))
		{
			List<DataBlockPilotBlendShape> blendShapes = buildPreset.blendShapes;
			if (blendShapes != null)
			{
				foreach (DataBlockPilotBlendShape blendShape in blendShapes)
				{
					if (!string.IsNullOrEmpty(blendShape.key))
					{
						blendshapes[blendShape.key] = blendShape.value;
					}
				}
			}
		}
		if (!string.IsNullOrEmpty(appearanceData.blendPresetFaceVariationNose) && pilots.blendPresetsFaceVariationNose.TryGetValue(appearanceData.blendPresetFaceVariationNose, out var nosePreset))
		{
			List<DataBlockPilotBlendShape> blendShapes = nosePreset.blendShapes;
			if (blendShapes != null)
			{
				// The multiplier is clamped to 0..1, so a preset can only be weakened; a
				// configured value of 1.5 acts as 1.
				float noseMultiplier = Mathf.Clamp01(pilots.blendPresetMultiplierNose);
				foreach (DataBlockPilotBlendShape blendShape in blendShapes)
				{
					if (!string.IsNullOrEmpty(blendShape.key))
					{
						// Example: multiplier 0.3 and value 70 give RoundToInt(21.0) = 21 stored
						// for that key. The jaw layer below works the same way.
						int scaledValue = Mathf.RoundToInt(noseMultiplier * blendShape.value);
						blendshapes[blendShape.key] = scaledValue;
					}
				}
			}
		}
		if (!string.IsNullOrEmpty(appearanceData.blendPresetFaceVariationJaw) && pilots.blendPresetsFaceVariationJaw.TryGetValue(appearanceData.blendPresetFaceVariationJaw, out var jawPreset))
		{
			List<DataBlockPilotBlendShape> blendShapes = jawPreset.blendShapes;
			if (blendShapes != null)
			{
				float jawMultiplier = Mathf.Clamp01(pilots.blendPresetMultiplierJaw);
				foreach (DataBlockPilotBlendShape blendShape in blendShapes)
				{
					if (!string.IsNullOrEmpty(blendShape.key))
					{
						int scaledValue = Mathf.RoundToInt(jawMultiplier * blendShape.value);
						blendshapes[blendShape.key] = scaledValue;
					}
				}
			}
		}
		if (appearanceData.blendShapes != null && appearanceData.blendShapes.Count > 0)
		{
			foreach (DataBlockPilotBlendShape blendShape in appearanceData.blendShapes)
			{
				if (!string.IsNullOrEmpty(blendShape.key))
				{
					blendshapes[blendShape.key] = blendShape.value;
				}
			}
		}
		// The view's list was cleared above, so it ends up holding exactly the merged dictionary
		// entries.
		foreach (KeyValuePair<string, int> blendshape in blendshapes)
		{
			view.ControlledBlendshapesList.Add(new CharacterVisualsData.ControlledBlendshape
			{
				BlendshapeName = blendshape.Key,
				BlendshapeInfluence = blendshape.Value,
				obj = view
			});
		}
		// Skin tint always resets to this default. Redness and darkening change only when a tint
		// preset is found, and even then only their alpha is replaced.
		Color skinTint = new Color(0.7f, 0.65f, 0.6f);
		view.SkinTint = skinTint;
		if (!string.IsNullOrEmpty(appearanceData.skinTintPreset) && DataShortcuts.pilots.skinTints.TryGetValue(appearanceData.skinTintPreset, out var skinTintPreset))
		{
			view.SkinTint = skinTintPreset.color;
			view.SkinRedness = UtilityColor.WithAlpha(view.SkinRedness, skinTintPreset.alphaRd);
			view.SkinDarkening = UtilityColor.WithAlpha(view.SkinDarkening, skinTintPreset.alphaDk);
		}
		// One default colour is applied to hair, facial hair and eyebrows, so all three match
		// unless a tint preset changes them.
		Color hairColor = new Color(0.5f, 0.45f, 0.4f);
		view.HairColor = hairColor;
		view.FacialHairColor = hairColor;
		view.EyebrowsColor = hairColor;
		Color eyeIrisColor = new Color(0.4f, 0.3f, 0.26f);
		// The default iris colour has alpha 0. Preset eye tints replace both iris colours as they
		// are.
		eyeIrisColor.a = 0f;
		view.EyeIrisColor = eyeIrisColor;
		view.EyeIrisColorSecondary = eyeIrisColor;
		if (!string.IsNullOrEmpty(appearanceData.hairMainTintPreset) && DataShortcuts.pilots.hairTints.TryGetValue(appearanceData.hairMainTintPreset, out var hairTintPreset))
		{
			view.HairColor = hairTintPreset.color;
			view.FacialHairColor = hairTintPreset.color;
			view.EyebrowsColor = hairTintPreset.color;
		}
		// Facial hair and eyebrows get their own tint only when the facial key differs from the
		// main key. With equal keys they already carry the main tint from the block above.
		if (!string.IsNullOrEmpty(appearanceData.hairFacialTintPreset) && !string.Equals(appearanceData.hairFacialTintPreset, appearanceData.hairMainTintPreset) && DataShortcuts.pilots.hairTints.TryGetValue(appearanceData.hairFacialTintPreset, out var facialHairTintPreset))
		{
			view.FacialHairColor = facialHairTintPreset.color;
			view.EyebrowsColor = facialHairTintPreset.color;
		}
		if (!string.IsNullOrEmpty(appearanceData.eyesTintPreset) && DataShortcuts.pilots.eyeTints.TryGetValue(appearanceData.eyesTintPreset, out var eyeTintPreset))
		{
			view.EyeIrisColor = eyeTintPreset.colorMain;
			view.EyeIrisColorSecondary = eyeTintPreset.colorSecondary;
		}
		view.UpdateVisuals();
	}

	/// <summary>
	/// The HQ overdrive flag is passed as personalityBasedBracing, not as inMech. So in this path
	/// animOverworld is always true, the pose is never static, and the existing controller is kept.
	/// While moving in overdrive, the personality parameter becomes -1.
	/// </summary>
	public void OnPilotChangedBase(PersistentEntity pilot, float animationSpeedOverride = -1f, int parameterIndex = -1)
	{
		bool inMech = HQHelperRoot.ins.IsMovingInOverdrive();
		// A null, appearance-less, deceased or knocked-out pilot hides root and leaves the
		// previous appearance on the model.
		if (pilot == null || !pilot.hasPilotAppearance || pilot.isDeceased || pilot.isKnockedOut)
		{
			root.SetActive(false);
			return;
		}
		root.SetActive(true);
		DataBlockPilotAppearance data = pilot.pilotAppearance.data;
		ApplyPilotAppearance(pilot, data, false, false, null, animationSpeedOverride, parameterIndex, false, inMech);
	}

	/// <summary>
	/// Reapplies the cached controller, speed and parameters from the last apply; it does nothing
	/// if no model was applied yet.
	/// </summary>
	public void RefreshAnimations()
	{
		RefreshAnimator();
	}

	/// <summary>
	/// True only when both a front and a top accessory are named and the front link's
	/// incompatibility list contains the top key.
	/// </summary>
	public bool FrontAccessoryIsIncompatible(DataContainerPilotAccessoryHeadFront assetLink, DataBlockPilotAppearance appearanceData)
	{
		return !string.IsNullOrEmpty(appearanceData.accessoryHeadFront) && !string.IsNullOrEmpty(appearanceData.accessoryHeadTop) && assetLink.accessoriesHeadTopIncompatible != null && assetLink.accessoriesHeadTopIncompatible.Contains(appearanceData.accessoryHeadTop);
	}

	/// <summary>
	/// Needs an animator with a controller assigned. The cached set is rebuilt when missing or
	/// empty, so a controller with no parameters is re-read on every call.
	/// </summary>
	protected HashSet<AnimatorControllerParameter> GetParameters(Animator animator)
	{
		int instanceID = animator.runtimeAnimatorController.GetInstanceID();
		if (!paramsCache.ContainsKey(instanceID) || paramsCache[instanceID].Count == 0)
		{
			paramsCache[instanceID] = new HashSet<AnimatorControllerParameter>(animator.parameters);
		}
		return paramsCache[instanceID];
	}

	/// <summary>
	/// Runs once before the type is first used, filling the shared cache and the parameter hashes.
	/// </summary>
	static PilotViewBase()
	{
		paramsCache = new Dictionary<int, HashSet<AnimatorControllerParameter>>();
		propertyID_IsOverworld = Animator.StringToHash("inOverworld");
		propertyID_IsStationary = Animator.StringToHash("stationaryPose");
		propertyID_Index = Animator.StringToHash("pilotIndex");
		propertyID_Personality = Animator.StringToHash("personalityIndex");
	}

	/// <summary>
	/// Toggles holder and root together, while OnPilotChangedBase toggles only root.
	/// </summary>
	public void SetActive(bool active)
	{
		holder.gameObject.SetActive(active);
		root.gameObject.SetActive(active);
	}
}
