/*
 * Shows one unit in the HQ view. Mechs go through the shared full visualManager, and every other
 * unit class goes through a preview model with a simple visual manager. Start creates one preview
 * per non-mech blueprint, keyed by blueprint key, so Start must run before any model update or
 * hide call. UpdateUnitModel records the unit's name, its ID and the manager last used. The livery
 * methods and the damage reset and reveal methods then read that stored state instead of taking
 * their own unit lookup. Weapon tags on the hand parts become an Animator loadout index that picks
 * the pose.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

public class HQHelperUnitVisual : MonoBehaviour
{
	/// <summary>
	/// Each parameter has a name constant and a precomputed hash; the setters below use the hashes.
	/// </summary>
	public static class AnimParams
	{
		public const string inStorage = "inStorage";

		public static readonly int inStorageHash = Animator.StringToHash("inStorage");

		public const string isPosed = "isPosed";

		public static readonly int isPosedHash = Animator.StringToHash("isPosed");

		public const string weaponLoadoutIndex = "weaponLoadoutIndex";

		public static readonly int weaponLoadoutIndexHash = Animator.StringToHash("weaponLoadoutIndex");

		public const string quickSkip = "quickSkip";

		public static readonly int quickSkipHash = Animator.StringToHash("quickSkip");
	}

	public UnitVisualManager visualManager;

	public Animator animator;

	public string unitPersistentName;

	public Transform visualManagerHolder;

	/// <summary>
	/// Holds one preview manager per non-mech blueprint key; it is filled only in Start.
	/// </summary>
	private Dictionary<string, UnitVisualManagerSimple> visualManagersSimple;

	/// <summary>
	/// Holds the entity ID used by the damage methods to find the unit again. It is written only
	/// when UpdateUnitModel sees a new name.
	/// </summary>
	private int unitPersistentIDLast;

	/// <summary>
	/// Holds whichever manager, full or simple, last received a unit; the damage methods send their
	/// integrity and destruction updates to it.
	/// </summary>
	private IUnitVisualManager visualManagerLast;

	private void Start()
	{
		visualManagersSimple = new Dictionary<string, UnitVisualManagerSimple>();
		// Mech blueprints are skipped because they share the one full visualManager. A blueprint
		// with no preview path, a path that fails to load, or a prefab without a simple manager is
		// logged and left out of the dictionary.
		foreach (KeyValuePair<string, DataContainerUnitBlueprint> datum in DataMultiLinker<DataContainerUnitBlueprint>.data)
		{
			string key = datum.Key;
			DataContainerUnitBlueprint blueprint = datum.Value;
			if (blueprint.classTag != UnitClassKeys.mech)
			{
				if (string.IsNullOrEmpty(blueprint.assetPreview))
				{
					Debug.LogWarning("Blueprint " + key + " has no preview asset path");
					continue;
				}
				GameObject prefab = Resources.Load<GameObject>(blueprint.assetPreview);
				if (prefab == null)
				{
					Debug.LogWarning("Unable to find preview asset at " + blueprint.assetPreview + " for unit blueprint " + key);
				}
				else if (prefab.GetComponentInChildren<UnitVisualManagerSimple>(includeInactive: true) == null)
				{
					Debug.LogWarning("Preview asset at " + blueprint.assetPreview + " has no visual manager component (unit blueprint " + key + ")");
				}
				else
				{
					// Each preview is parented under visualManagerHolder at zero local offset, so
					// all previews share the same spot.
					GameObject instance = Object.Instantiate(prefab, visualManagerHolder);
					instance.transform.localPosition = Vector3.zero;
					instance.transform.localRotation = Quaternion.identity;
					UnitVisualManagerSimple previewManager = instance.GetComponentInChildren<UnitVisualManagerSimple>(includeInactive: true);
					previewManager.fullDestructionAllowed = false;
					visualManagersSimple.Add(key, previewManager);
				}
			}
		}
		// Starts the animator out of storage. This call uses the parameter name and does not go
		// through the IsSafeToAnimate check.
		animator.SetBool("inStorage", value: false);
	}

	/// <summary>
	/// Animator writes happen only in play mode with an animator assigned, so the setters do
	/// nothing in the editor.
	/// </summary>
	private bool IsSafeToAnimate()
	{
		if (Application.isPlaying)
		{
			return animator != null;
		}
		return false;
	}

	public void SetStorage(bool inStorage)
	{
		if (IsSafeToAnimate())
		{
			animator.SetBool(AnimParams.inStorageHash, inStorage);
		}
	}

	public void SetPosing(bool isPosed)
	{
		if (IsSafeToAnimate())
		{
			animator.SetBool(AnimParams.isPosedHash, isPosed);
		}
	}

	public void SetWeaponLoadoutIndex(int weaponLoadoutIndex)
	{
		if (IsSafeToAnimate())
		{
			animator.SetInteger(AnimParams.weaponLoadoutIndexHash, weaponLoadoutIndex);
		}
	}

	private void UpdateUnitModel()
	{
		UpdateUnitModel(Contexts.sharedInstance.persistent.GetEntityWithNameInternal(unitPersistentName));
	}

	public void HideUnitModels()
	{
		visualManager.gameObject.SetActive(value: false);
		// Also hides every preview, leaving no model visible.
		foreach (KeyValuePair<string, UnitVisualManagerSimple> item in visualManagersSimple)
		{
			item.Value.gameObject.SetActive(value: false);
		}
	}

	public void UpdateUnitModel(PersistentEntity unit)
	{
		if (unit == null)
		{
			Debug.LogWarning("Failed to update unit model due to receiving null unit entity");
			HideUnitModels();
			return;
		}
		// The name and ID are updated together, and only when the name differs from the stored
		// one.
		if (!string.Equals(unitPersistentName, unit.nameInternal.s))
		{
			unitPersistentName = unit.nameInternal.s;
			unitPersistentIDLast = unit.id.id;
		}
		// Mech path: shows the full manager, hides all previews, sets the pose before applying the
		// unit, and records the full manager as the last one used.
		if (string.Equals(UnitClassKeys.mech, unit.dataKeyUnitClass.s))
		{
			visualManager.gameObject.SetActive(value: true);
			foreach (KeyValuePair<string, UnitVisualManagerSimple> item in visualManagersSimple)
			{
				item.Value.gameObject.SetActive(value: false);
			}
			UpdateUnitPose(unit);
			visualManager.ApplyUnit(unit);
			visualManagerLast = visualManager;
			return;
		}
		UnitVisualManagerSimple unitVisualManagerSimple = null;
		string blueprintKey = unit.dataKeyUnitBlueprint.s;
		visualManager.gameObject.SetActive(value: false);
		// Dictionary keys are unique, so at most one preview stays active. If none matches, every
		// preview is hidden, the full manager is hidden too, and visualManagerLast keeps its
		// previous value.
		foreach (KeyValuePair<string, UnitVisualManagerSimple> pair in visualManagersSimple)
		{
			bool isMatch = pair.Key == blueprintKey;
			pair.Value.gameObject.SetActive(isMatch);
			if (isMatch)
			{
				unitVisualManagerSimple = pair.Value;
				visualManagerLast = unitVisualManagerSimple;
				unitVisualManagerSimple.ApplyUnit(unit);
				unitVisualManagerSimple.SetSelected(false);
			}
		}
		if (unitVisualManagerSimple == null)
		{
			Debug.LogWarning("Failed to find simple unit visual manager for non-mech blueprint " + blueprintKey);
		}
	}

	public void UpdatePartModel(string socket, EquipmentEntity part, PersistentEntity unit)
	{
		visualManager.UpdatePartVisual(socket, part);
		// Only the four hand sockets affect the pose; other sockets update their visuals only.
		if (socket == "equipment_left" || socket == "optional_left" || socket == "equipment_right" || socket == "optional_right")
		{
			UpdateUnitPose(socket, part, unit);
		}
	}

	public void UpdateSubsystemModel(string socket, string hardpoint, EquipmentEntity part, EquipmentEntity subsystem, PersistentEntity unit)
	{
		visualManager.UpdateSubsystemVisual(socket, hardpoint, part, subsystem);
	}

	/// <summary>
	/// The incoming part replaces what the unit currently holds in that socket, so the pose
	/// reflects the new part. For the optional sockets, both primary parts are read from the unit
	/// as they are.
	/// </summary>
	public void UpdateUnitPose(string socket, EquipmentEntity part, PersistentEntity unit)
	{
		EquipmentEntity partRight = EquipmentUtility.GetPartInUnit(unit, "equipment_right");
		EquipmentEntity partLeft = EquipmentUtility.GetPartInUnit(unit, "equipment_left");
		if (socket == "equipment_right")
		{
			partRight = part;
		}
		else if (socket == "equipment_left")
		{
			partLeft = part;
		}
		UpdateUnitPose(partLeft, partRight);
	}

	public void UpdateUnitPose(PersistentEntity unitPersistent)
	{
		EquipmentEntity leftPrimary = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_left");
		EquipmentEntity rightPrimary = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_right");
		UpdateUnitPose(leftPrimary, rightPrimary);
	}

	private void UpdateUnitPose(EquipmentEntity partLeft, EquipmentEntity partRight)
	{
		bool hasLeft = partLeft != null;
		bool hasRight = partRight != null;
		bool isLeftDefensive = hasLeft && partLeft.IsPartTaggedAs("type_defensive");
		// A right part counts as untyped when it carries none of the lightweight, heavyweight or
		// melee tags. It counts as heavy only when it is heavyweight and not melee.
		bool isRightUntyped = partRight != null && !partRight.IsPartTaggedAs("type_lightweight") && !partRight.IsPartTaggedAs("type_heavyweight") && !partRight.IsPartTaggedAs("type_melee");
		bool isRightHeavy = partRight != null && partRight.IsPartTaggedAs("type_heavyweight") && !partRight.IsPartTaggedAs("type_melee");
		bool isLeftMelee = hasLeft && partLeft.IsPartTaggedAs("type_melee");
		bool isRightMelee = partRight != null && partRight.IsPartTaggedAs("type_melee");
		int loadoutIndex = 0;
		// Loadout index. A heavy right part gives 14 whatever is on the left. Otherwise: a
		// defensive left with a melee right gives 9, with any other right gives 6, alone gives 5.
		// A melee left with an untyped right gives 12, with a melee right gives 13, with another
		// right gives 11, alone gives 10. Any other left with an untyped right gives 7, melee
		// right 8, another right 2, alone 3. With no left: untyped right 7, melee right 8, another
		// right 4, nothing 0.
		loadoutIndex = (isRightHeavy ? 14 : (hasLeft ? (isLeftDefensive ? (hasRight ? (isRightMelee ? 9 : 6) : 5) : (isLeftMelee ? (hasRight ? (isRightUntyped ? 12 : (isRightMelee ? 13 : 11)) : 10) : (hasRight ? (isRightUntyped ? 7 : (isRightMelee ? 8 : 2)) : 3))) : ((!hasRight) ? 0 : (isRightUntyped ? 7 : (isRightMelee ? 8 : 4)))));
		SetWeaponLoadoutIndex(loadoutIndex);
		if (IsSafeToAnimate())
		{
			// Every pose update also forces the animator out of storage and sets quickSkip.
			animator.SetBool(AnimParams.inStorageHash, value: false);
			animator.SetBool(AnimParams.quickSkipHash, value: true);
		}
	}

	public void UpdateUnitLivery(PersistentEntity unit, string liveryOverride = null)
	{
		// The parts are looked up through the stored unitPersistentName, not through the unit
		// argument. The argument only goes to the visual manager.
		HashSet<EquipmentEntity> partsInUnit = EquipmentUtility.GetPartsInUnit(Contexts.sharedInstance.persistent.GetEntityWithNameInternal(unitPersistentName));
		visualManager.ApplyLivery(unit, partsInUnit);
	}

	public void UpdatePartLivery(PersistentEntity unit, string socket, string liveryOverride = null)
	{
		EquipmentEntity partInUnit = EquipmentUtility.GetPartInUnit(Contexts.sharedInstance.persistent.GetEntityWithNameInternal(unitPersistentName), socket);
		visualManager.ApplyLiveryToSocket(unit, socket, partInUnit, liveryOverride);
	}

	public void UpdateSubsystemLivery(PersistentEntity unit, string socket, string hardpoint, string liveryOverride = null)
	{
		EquipmentEntity partInUnit = EquipmentUtility.GetPartInUnit(Contexts.sharedInstance.persistent.GetEntityWithNameInternal(unitPersistentName), socket);
		EquipmentEntity subsystemInPart = EquipmentUtility.GetSubsystemInPart(partInUnit, hardpoint);
		visualManager.ApplyMaterialToSubsystem(unit, socket, hardpoint, partInUnit, subsystemInPart, null, null, liveryOverride);
	}

	public void OnDamageReset()
	{
		// Cancels any damage reveal tween still running on this object before restoring the
		// visuals.
		LeanTween.cancelIfTweening(base.gameObject);
		if (visualManagerLast != null)
		{
			PersistentEntity unit = IDUtility.GetPersistentEntity(unitPersistentIDLast);
			if (unit != null)
			{
				HashSet<EquipmentEntity> partsInUnit = EquipmentUtility.GetPartsInUnit(unit);
				// Strips destruction components from each part and resets its socket visuals to
				// full integrity and no destruction.
				foreach (EquipmentEntity part in partsInUnit)
				{
					if (part.hasDestructionProgress)
					{
						part.RemoveDestructionProgress();
					}
					if (part.hasDestructionTime)
					{
						part.RemoveDestructionTime();
					}
					string socket = part.partParentUnit.socket;
					visualManagerLast.OnIntegrityChange(socket, 1f);
					visualManagerLast.OnSocketDestructionChange(socket, 0f);
				}
			}
		}
	}

	public void OnDamageReveal()
	{
		LeanTween.cancelIfTweening(base.gameObject);
		if (visualManagerLast != null && IDUtility.GetPersistentEntity(unitPersistentIDLast) != null)
		{
			// Tweens from 0 to 1 over one second of unscaled time, so a paused time scale does not
			// stall it. Each step calls AnimateDamageReveal.
			LTDescr tween = LeanTween.value(base.gameObject, 0f, 1f, 1f);
			tween.setIgnoreTimeScale(true);
			tween.setEase(LeanTweenType.easeInSine);
			tween.setOnUpdate(AnimateDamageReveal);
		}
	}

	private void AnimateDamageReveal(float value)
	{
		PersistentEntity unit = IDUtility.GetPersistentEntity(unitPersistentIDLast);
		if (unit == null)
		{
			return;
		}
		foreach (EquipmentEntity part in EquipmentUtility.GetPartsInUnit(unit))
		{
			string socket = part.partParentUnit.socket;
			if (part.isWrecked)
			{
				visualManagerLast.OnSocketDestructionChange(socket, value);
			}
			else
			{
				// Intact parts ease from full integrity toward their real value. For example, an
				// integrity of 0.4 at tween value 0.5 gives 0.7. Wrecked parts instead pass the
				// tween value straight through as destruction progress.
				float integrity = Mathf.Lerp(1f, part.integrityNormalized.f, value);
				visualManagerLast.OnIntegrityChange(socket, integrity);
			}
		}
	}
}
