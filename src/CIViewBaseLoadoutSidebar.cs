/*
 * Drives the loadout sidebar, whose buttons are wired to handlers in Start. Picking a camera shot
 * disables that shot's button, re-enables the rest, stores its index and asks the loadout view to
 * rotate the camera. Changing unit sets two fade targets, moves to the next or previous unit and
 * reapplies the stored shot. Pose buttons are shown only while the background is virtual. Awake
 * stores the instance in a static field for other code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CIViewBaseLoadoutSidebar : CIView
{
	public static CIViewBaseLoadoutSidebar ins;
	public CIButton buttonPrevUnit;
	public CIButton buttonNextUnit;
	public CIButton buttonBackground;
	public GameObject holderPoses;
	public List<CIButton> buttonsPoses;
	public List<ShotInfo> buttonsShots;
	/// <summary>
	/// Index of the last chosen shot; it starts at 0 and is reapplied on every unit change.
	/// </summary>
	int buttonShotIndexLast;

	public UIWidget holderNav;
	public Vector2 holderCameraPosNav;
	public Vector2 holderCameraPosStandalone;
	public UIWidget holderCamera;

	/// <summary>
	/// True only when an instance exists and the application is in play mode.
	/// </summary>
	static bool IsSafe()
	{
		return ins != null && Application.isPlaying;
	}

	protected override void Awake()
	{
		base.Awake();
		ins = this;
	}

	protected override void Start()
	{
		base.Start();

		buttonPrevUnit.callbackOnClick = new UICallback(new Action<bool>(OnUnitChange), false);
		buttonNextUnit.callbackOnClick = new UICallback(new Action<bool>(OnUnitChange), true);
		buttonBackground.callbackOnClick = new UICallback(new Action(OnBackgroundToggle));
		for (int i = 0; i < buttonsShots.Count; i++)
		{
			var item = buttonsShots[i];
			item.button.callbackOnClick = new UICallback(new Action<object>(OnShotRequest), item);
		}
		for (int i = 0; i < buttonsPoses.Count; i++)
		{
			// Each pose button passes its own list position as the pose index.
			buttonsPoses[i].callbackOnClick = new UICallback(new Action<int>(SetUnitPose), i);
		}
	}

	public void OnShotRequest(int index)
	{
		// Out-of-range indexes are ignored.
		if (UtilityMath.IsValidIndex(index, buttonsShots))
		{
			OnShotRequest(buttonsShots[index]);
		}
	}

	public void OnShotRequest(object arg)
	{
		var info = arg as ShotInfo;
		// Anything that is not a ShotInfo, including null, does nothing.
		if (info == null) return;

		for (int i = 0; i < buttonsShots.Count; i++)
		{
			var item = buttonsShots[i];
			if (item == info)
			{
				buttonShotIndexLast = i;
				// The chosen shot is skipped here and disabled after the loop. If it is not in the
				// list, the stored index stays unchanged.
				continue;
			}
			item.button.available = true;
		}
		info.button.available = false;

		CIViewBaseLoadout.ins.ForceCameraRotation(info.rotation);
	}
	public void OnShotUnlock()
	{
		for (int i = 0; i < buttonsShots.Count; i++)
		{
			buttonsShots[i].button.available = true;
		}
	}

	void OnBackgroundToggle()
	{
		HQHelperRoot.ins.ToggleEnvironmentMode();
	}

	void OnUnitChange(bool forward)
	{
		PostprocessingHelper.SetFadeTarget(1f, true);
		PostprocessingHelper.SetFadeTarget(0f, false);
		CIViewBaseUnits.ins.GetNextUnit(CIViewBaseLoadout.selectedUnitName, forward);
		// Keeps the same camera shot for the newly selected unit.
		OnShotRequest(buttonShotIndexLast);
	}

	static void OnTutorial()
	{
		if (ins == null) return;
		ins.OnShotRequest(0);
		HQHelperRoot.ins.SetEnvironmentMode(false);
	}

	public void UpdateUnitButtonVisibility(bool multipleUnitsEditable)
	{
		buttonPrevUnit.gameObject.SetActive(multipleUnitsEditable);
		buttonNextUnit.gameObject.SetActive(multipleUnitsEditable);
		holderNav.gameObject.SetActive(multipleUnitsEditable);

		// The camera holder moves to the navigation layout position or the standalone one, both
		// set in the inspector.
		holderCamera.transform.localPosition = multipleUnitsEditable ? holderCameraPosNav : holderCameraPosStandalone;
	}

	public void OnEnvironmentMode(bool backgroundIsVirtual)
	{
		holderPoses.SetActive(backgroundIsVirtual);
		for (int i = 0; i < buttonsPoses.Count; i++) buttonsPoses[i].gameObject.SetActive(backgroundIsVirtual);
	}

	public void SetUnitPose(int poseIndex)
	{
		for (int i = 0; i < buttonsPoses.Count; i++)
		{
			// With 3 pose buttons and poseIndex 1, only the second button becomes unavailable.
			buttonsPoses[i].available = i != poseIndex;
		}
		HQHelperRoot.ins.helperUnitCustomization.SetPoseVirtual(poseIndex);
	}

	[Serializable]
	public class ShotInfo
	{
		public string key;
		public CIButton button;
		public Vector2 rotation;
	}
}
