/*
 * Drives a fixed list of briefing unit slots. Each slot pairs a holder object, a full visual
 * manager, an animator and a selection marker. ApplyUnitToLink shows or hides a slot and applies
 * the unit. It then turns the hand-part tags, any empty body socket and the pilot's idle
 * personality into Animator parameters. If the slot's animator is not active, those values are
 * cached on the link and pushed later by RecheckForAnimationUpdates. ReturnAllVisuals clears every
 * slot and gives each one its idle cycle offset.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade;
using UnityEngine;

public class HQHelperUnitVisualBriefing : MonoBehaviour
{
	public static class AnimParams
	{
		public static readonly int rEquipmentType = Animator.StringToHash("rEquipmentType");

		public static readonly int lEquipmentType = Animator.StringToHash("lEquipmentType");

		public static readonly int equipmentChange = Animator.StringToHash("equipmentChange");

		public static readonly int missingPart = Animator.StringToHash("missingPart");

		public static readonly int cycleOffset = Animator.StringToHash("cycleOffset");

		public static readonly int idlePersonalityIndex = Animator.StringToHash("idlePersonalityIndex");
	}

	[Serializable]
	public class UnitLink
	{
		[NonSerialized]
		public string nameInternal;

		public GameObject holder;

		public UnitVisualManager visualManager;

		public Animator animator;

		public HQHelperBriefingUnitMarker helperMarker;

		public bool animatorUpdateNeeded;

		public int animatorLoadoutIndexLeft = -1;

		public int animatorLoadoutIndexRight = -1;

		public bool animatorMissingPart;

		public int idlePersonalityIndex = -1;

		/// <summary>
		/// Index into idleCycleOffset. It stays 0 until ReturnAllVisuals assigns it.
		/// </summary>
		public int mIndex;
	}

	public List<UnitLink> links;

	/// <summary>
	/// Staggers idle animations across slots. Slot i uses offset i % 4, so slot 5 gets 0.25.
	/// </summary>
	private float[] idleCycleOffset = new float[4] { 0f, 0.25f, 0.5f, 0.75f };

	public void HideAllLinks()
	{
		for (int i = 0; i < links.Count; i++)
		{
			links[i].holder.SetActive(value: false);
		}
	}

	public void ApplyUnitToLink(int index, PersistentEntity unitPersistent, PersistentEntity pilot, bool animationOnly = false)
	{
		if (!UtilityMath.IsValidIndex(index, links))
		{
			Debug.LogWarning($"Can't apply unit to link {index}, that index is out of allowed range ({links.Count})");
			return;
		}
		UnitLink unitLink = links[index];
		if (unitLink.holder == null || unitLink.animator == null || unitLink.visualManager == null)
		{
			Debug.LogWarning($"Can't apply unit to link {index}, that link contains missing references");
			return;
		}
		// A slot shows only a unit that exists, is not destroyed and carries the unit tag;
		// anything else clears the slot.
		bool isShown = unitPersistent != null && !unitPersistent.isDestroyed && unitPersistent.isUnitTag;
		if (unitLink.holder.activeSelf != isShown)
		{
			// Calls SetActive only when the active state actually changes.
			unitLink.holder.SetActive(isShown);
		}
		if (isShown)
		{
			unitLink.nameInternal = unitPersistent.nameInternal.s;
			if (!animationOnly)
			{
				// animationOnly skips rebuilding the visuals and refreshes only the animator.
				unitLink.visualManager.ApplyUnit(unitPersistent);
			}
			UpdateUnitAnimator(unitLink, unitPersistent, pilot);
		}
		else
		{
			unitLink.nameInternal = null;
			unitLink.visualManager.ClearAllVisuals();
		}
	}

	public void RefreshSelections(int indexSelected)
	{
		for (int i = 0; i < links.Count; i++)
		{
			UnitLink unitLink = links[i];
			bool isOn = i == indexSelected;
			unitLink.helperMarker.holderSelected.SetActive(isOn);
		}
	}

	private void UpdateUnitAnimator(UnitLink link, PersistentEntity unitPersistent, PersistentEntity pilot)
	{
		EquipmentEntity partLeft = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_left");
		EquipmentEntity partRight = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_right");
		bool hasLeft = partLeft != null;
		bool hasRight = partRight != null;
		bool isDefensive = hasLeft && partLeft.IsPartTaggedAs("type_defensive");
		bool isLoadingWeapon = partRight != null && !partRight.IsPartTaggedAs("type_lightweight") && !partRight.IsPartTaggedAs("type_heavyweight") && !partRight.IsPartTaggedAs("type_melee");
		bool isHeavyweightWeapon = partRight != null && partRight.IsPartTaggedAs("type_heavyweight") && !partRight.IsPartTaggedAs("type_melee");
		bool is_melee_left = hasLeft && partLeft.IsPartTaggedAs("type_melee");
		bool is_melee_right = partRight != null && partRight.IsPartTaggedAs("type_melee");
		int loadoutIndexRight = 0;
		if (hasRight)
		{
			// Right code: heavyweight 3, untyped 2, melee 4, otherwise 1, and 0 with no part. A
			// part tagged both heavyweight and melee counts as melee, giving 4.
			loadoutIndexRight = (isHeavyweightWeapon ? 3 : (isLoadingWeapon ? 2 : (is_melee_right ? 4 : 1)));
		}
		int loadoutIndexLeft = 0;
		if (hasLeft)
		{
			// Left code: melee 4, defensive 5, any other part 1, and 0 with no part. Melee is
			// checked first.
			loadoutIndexLeft = (is_melee_left ? 4 : (isDefensive ? 5 : 1));
		}
		bool missing_part = false;
		HashSet<EquipmentEntity> partsInUnit = EquipmentUtility.GetPartsInUnit(unitPersistent);
		string[] socketsBody = DataHelperUnitEquipment.GetSocketsBody();
		// Stops at the first empty body socket; one gap is enough to set missingPart.
		foreach (string socket in socketsBody)
		{
			if (EquipmentUtility.GetPartInUnit(unitPersistent, socket, parts: partsInUnit) == null)
			{
				missing_part = true;
				break;
			}
		}
		// Stays -1 when there is no pilot, no personality, or no matching data entry.
		int personalityIndex = -1;
		if (pilot != null && pilot.hasPilotPersonality)
		{
			DataContainerPilotPersonality entry = DataMultiLinker<DataContainerPilotPersonality>.GetEntry(pilot.pilotPersonality.key);
			if (entry != null)
			{
				personalityIndex = entry.idlePersonalityIndex;
			}
		}
		// Parameters are written only when the animator is active. Otherwise they are stored on
		// the link for RecheckForAnimationUpdates.
		if (link.animator.gameObject.activeInHierarchy && link.animator.isActiveAndEnabled)
		{
			link.animatorUpdateNeeded = false;
			link.animator.SetInteger(AnimParams.lEquipmentType, loadoutIndexLeft);
			link.animator.SetInteger(AnimParams.rEquipmentType, loadoutIndexRight);
			link.animator.SetBool(AnimParams.equipmentChange, value: true);
			link.animator.SetBool(AnimParams.missingPart, missing_part);
			link.animator.SetFloat(AnimParams.cycleOffset, idleCycleOffset[link.mIndex]);
			link.animator.SetFloat(AnimParams.idlePersonalityIndex, personalityIndex);
		}
		else
		{
			link.animatorUpdateNeeded = true;
			link.animatorLoadoutIndexLeft = loadoutIndexLeft;
			link.animatorLoadoutIndexRight = loadoutIndexRight;
			link.animatorMissingPart = missing_part;
			link.idlePersonalityIndex = personalityIndex;
		}
	}

	public void ReturnAllVisuals()
	{
		for (int i = 0; i < links.Count; i++)
		{
			UnitLink unitLink = links[i];
			unitLink.visualManager.ClearAllVisuals();
			// Sets the idle offset index, cycling 0 to 3 by slot position.
			unitLink.mIndex = i % idleCycleOffset.Length;
		}
	}

	public void RecheckForAnimationUpdates()
	{
		for (int i = 0; i < links.Count; i++)
		{
			UnitLink unitLink = links[i];
			// Pushes cached values only for links that were flagged while inactive and whose
			// animator is now active; the flag is then cleared.
			if (unitLink.animatorUpdateNeeded && unitLink.animator.gameObject.activeInHierarchy && unitLink.animator.isActiveAndEnabled)
			{
				unitLink.animatorUpdateNeeded = false;
				unitLink.animator.SetInteger(AnimParams.lEquipmentType, unitLink.animatorLoadoutIndexLeft);
				unitLink.animator.SetInteger(AnimParams.rEquipmentType, unitLink.animatorLoadoutIndexRight);
				unitLink.animator.SetBool(AnimParams.equipmentChange, value: true);
				unitLink.animator.SetBool(AnimParams.missingPart, unitLink.animatorMissingPart);
				unitLink.animator.SetFloat(AnimParams.cycleOffset, idleCycleOffset[unitLink.mIndex]);
				unitLink.animator.SetFloat(AnimParams.idlePersonalityIndex, unitLink.idlePersonalityIndex);
			}
		}
	}
}
