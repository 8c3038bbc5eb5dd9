/*
 * Inventory screen at the player base. On entry it records the base as the owner of the listed
 * items and switches the HQ scene, camera, fog and audio into inventory mode. It then takes over
 * the shared header and nav bar before letting the base inventory view open. Exit closes the base
 * view first, then undoes the environment and nav changes. Each navigation override relabels the
 * header after the base view has switched content.
 */
using System;
using PhantomBrigade;
using UnityEngine;

public class CIViewBaseInventory : CIViewInventory
{
	public static CIViewBaseInventory ins;

	public Color headerColor;

	public string headerTextMain;

	public string headerTextSubtitle;

	public string locationKey;

	private static bool IsSafe()
	{
		return ins != null && Application.isPlaying;
	}

	protected override void Awake()
	{
		base.Awake();
		ins = this;
	}

	public override void TryEntry()
	{
		// The entered guard turns repeated entry calls into no-ops, so the setup and the two audio
		// events below run once per visit.
		if (!entered)
		{
			persistentIDOwner = IDUtility.playerBasePersistent.id.id;
			HQHelperRoot.ins.helperUnitCustomization.gameObject.SetActive(false);
			HQHelperRoot.ins.SetEnvironmentMode(true);
			EquipmentVisualHelper.ins.SetLocation(true);
			PostprocessingHelper.SetFogTarget(1f);
			CIViewBaseCustomizationFooter.ins.TryExit();
			CIViewBaseHeader.ins.OnHeaderChange(headerTextMain, headerColor);
			// The inventory has no back action, so the header's back button is hidden.
			CIViewBaseHeader.ins.OnBackButtonStatus(false);
			// Closes the other base views, passing this one in. Marking the nav button unavailable
			// keeps it from reopening the inventory while it is shown, and TryExit restores it.
			CIViewOverworldNav.ins.TryExitBaseViews(this);
			CIViewOverworldNav.ins.buttonBaseInventory.available = false;
			CIViewOverworldRoot.ins.RecheckUIVisibility();
			CIViewOverworldLog.ins.SetLocation(CIViewOverworldLog.LogLocation.Inventory);
			CIViewInternalBuildInfo.ins.RefreshPosition();
			HQHelperCameras.ChangeCamera(locationKey);
			HQHelperRoot.ins.helperUnitCustomization.SetVolumeSocketsActive(active: false);
			HQHelperRoot.ins.helperUnitCustomization.SetVolumeHardpointsActive(active: false);
			AudioUtility.CreateAudioEvent("transition_base_short");
			AudioUtility.CreateAudioEvent("ui_crawler_view_select_inventory");
			base.TryEntry();
		}
	}

	public override void TryExit(Action callbackOnComplete = null)
	{
		if (entered)
		{
			base.TryExit(callbackOnComplete);
			HQHelperRoot.ins.SetEnvironmentMode(false);
			HQHelperRoot.ins.helperUnitCustomization.gameObject.SetActive(true);
			CIViewOverworldNav.ins.buttonBaseInventory.available = true;
		}
	}

	protected override void OnNavToPartsAll()
	{
		base.OnNavToPartsAll();
		CIViewBaseHeader.ins.OnHeaderChange("Inventory / All parts", headerColor);
	}

	protected override void OnNavToSubsystemsAll()
	{
		base.OnNavToSubsystemsAll();
		CIViewBaseHeader.ins.OnHeaderChange("Inventory / All subsystems", headerColor);
	}

	protected override void OnNavToSocket(string socket)
	{
		base.OnNavToSocket(socket);
		CIViewBaseHeader.ins.OnHeaderChange("Inventory / For socket", headerColor);
	}

	protected override void OnNavToHardpoint(string hardpoint)
	{
		base.OnNavToHardpoint(hardpoint);
		CIViewBaseHeader.ins.OnHeaderChange("Inventory / For hardpoint", headerColor);
	}
}
