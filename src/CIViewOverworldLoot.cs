/*
 * Shows a paged inspection screen listing the salvageable units linked to an overworld site, one
 * unit per page. ConfigureForSite collects the IDs of the site's child entities that are
 * salvageable, not destroyed units, resets to the first page and calls RefreshPage, which fills
 * the labels, builds the loot report, tints the coloured widgets and loads the unit model through
 * the inspection scene helper. Prev and next clicks run a two-stage tween: content slides out,
 * OnNavMidpoint moves the index and refreshes, content slides back in, and OnNavEnd re-enables the
 * buttons. TryEntry and TryExit mirror each other, hiding and then restoring the other overworld
 * views that are entered, taking and releasing the "OverworldLoot" input context and toggling the
 * weather override.
 */
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;

using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;

public class CIViewOverworldLoot : CIView, IViewScaled
{
	/// <summary>
	/// Set in Awake; other views reach this screen through it.
	/// </summary>
	public static CIViewOverworldLoot ins;

	/// <summary>
	/// Model holder end points for navigation: going forward, the model slides out toward
	/// modelPosLeft and back in from modelPosRight, and going backward reverses both sides.
	/// </summary>
	public Vector3 modelPosRight = new Vector3(-30f, 200f, 0f);
	public Vector3 modelPosCenter = new Vector3(0f, 200f, 0f);
	public Vector3 modelPosLeft = new Vector3(30f, 200f, 0f);

	/// <summary>
	/// Seconds for each half of a page change, so a full switch takes twice this. The tweens ignore
	/// time scale.
	/// </summary>
	public float contentAnimationLength = 0.25f;
	/// <summary>
	/// Base header height. The description label height is added to it, so a 300-high description
	/// gives a header target y of 476.
	/// </summary>
	public float headerOffset = 176f;
	/// <summary>
	/// Hue in the 0..1 range used when any salvageable item is found. UpdateWidgetsColored clamps
	/// it.
	/// </summary>
	public float hueFound = 0.21666f;

	public UILabel labelUnitName;
	public UILabel labelUnitType;
	public UILabel labelUnitStatus;
	public UILabel labelLootStatus;
	public UILabel labelPageIndex;
	public UILabel labelDesc;

	public CIButton buttonPrev;
	public CIButton buttonNext;
	public CIButton buttonExit;

	public UIPanel panelHeader;
	public UIPanel panelMid;
	public Vector3 contentPosRight;
	public Vector3 contentPosCenter;
	public Vector3 contentPosLeft;

	/// <summary>
	/// Hue used for empty, invalid and no-loot pages.
	/// </summary>
	public float hueEmpty;
	public UIWidget widgetBackground;
	/// <summary>
	/// Only the hue of these widgets is replaced; their saturation and brightness are kept.
	/// </summary>
	public List<UIWidget> widgetsColored;

	/// <summary>
	/// Zero-based index into unitPersistentIDs, shown one-based in labelPageIndex.
	/// </summary>
	public int pageIndex;
	public List<int> unitPersistentIDs = new List<int>();

	/// <summary>
	/// Reused for every page and cleared at the start of each report.
	/// </summary>
	private StringBuilder lootReport = new StringBuilder();

	/// <summary>
	/// Direction of the page change in progress. Read by both animation callbacks and by
	/// OnNavMidpoint.
	/// </summary>
	private bool animateForward;
	/// <summary>
	/// Position that UpdateActive eases the header toward. It is reset at the end of every
	/// RefreshPage.
	/// </summary>
	private Vector3 panelHeaderTarget;

	private static bool IsSafe()
	{
		return ins != null && Application.isPlaying;
	}

	/// <summary>
	/// Fetched in Start. RefreshPage and the animation callbacks dereference it, so they need Start
	/// to have run first.
	/// </summary>
	private HQHelperUnitVisual visualHelper;

	private static string inputContext = "OverworldLoot";

	protected override void Awake()
	{
		base.Awake();
		ins = this;
	}

	protected override void Start()
	{
		base.Start();

		// The prev and next buttons both start the same tween sequence through OnNavStart,
		// differing only in direction.
		buttonPrev.callbackOnClick = new UICallback(OnNavPrev);
		buttonNext.callbackOnClick = new UICallback(OnNavNext);
		buttonExit.callbackOnClick = new UICallback(OnExit);

		visualHelper = OverworldInspectionSceneHelper.GetHelperUnitVisual();
	}

	public override void TryEntry()
	{
		if (entered)
			return;

		base.TryEntry();
			
		// Overlays are closed here and entered again in TryExit.
		CIViewOverworldOverlays.ins.TryExit();

		// Hide the entire world
		OverworldInspectionSceneHelper.SetActive(true);

		// Claim input context
		InputHelper.EnterInputContext(inputContext);

		// If others were on, hide them
		if (CIViewOverworldEvent.ins.IsEntered ())
			CIViewOverworldEvent.ins.hideableMainHolder.SetVisible(false);

		if (CIViewOverworldRoot.ins.IsEntered ())
			CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(false);

		if (CIViewOverworldNav.ins.IsEntered ())
			CIViewOverworldNav.ins.hideableMainHolder.SetVisible(false);

		if (CIViewOverworldLog.ins.IsEntered ())
			CIViewOverworldLog.ins.hideableMainHolder.SetVisible(false);

		if (CIViewOverworldProcess.ins.IsEntered ())
			CIViewOverworldProcess.ins.hideableMainHolder.SetVisible(false);

		if (CIViewOverworldSelectionInfo.ins.IsEntered ())
			CIViewOverworldSelectionInfo.ins.hideableMainHolder.SetVisible(false);

		if (CIViewBackgroundBlur.ins.IsEntered ())
			CIViewBackgroundBlur.ins.hideableMainHolder.SetVisible(false);

		// Weather is overridden and precipitation set to zero while the loot screen is open.
		// TryExit turns the override off again.
		WeatherManager weatherManager = WeatherManager.instance;
		if (weatherManager != null)
		{
			weatherManager.SetOverrideWeather (true);
			weatherManager.SetPrecipitationIntensity (0f);
		}
	}

	public override void TryExit(System.Action callbackOnComplete = null)
	{
		if (!entered)
			return;

		// The overlays are re-entered and the other views restored only when this view was
		// actually entered, because of the early return above.
		base.TryExit(callbackOnComplete);

		CIViewOverworldOverlays.ins.TryEntry();

		// Reveal the entire world
		OverworldInspectionSceneHelper.SetActive(false);
			
		// Remove input context
		InputHelper.ExitInputContext(inputContext);

		// Restore visibility according to active states, if any
		if (CIViewOverworldEvent.ins.IsEntered ())
			CIViewOverworldEvent.ins.hideableMainHolder.SetVisible(true);

		if (CIViewOverworldRoot.ins.IsEntered ())
			CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(true);

		if (CIViewOverworldNav.ins.IsEntered ())
			CIViewOverworldNav.ins.hideableMainHolder.SetVisible(true);

		if (CIViewOverworldLog.ins.IsEntered ())
			CIViewOverworldLog.ins.hideableMainHolder.SetVisible(true);

		if (CIViewOverworldProcess.ins.IsEntered ())
			CIViewOverworldProcess.ins.hideableMainHolder.SetVisible(true);

		if (CIViewOverworldSelectionInfo.ins.IsEntered ())
			CIViewOverworldSelectionInfo.ins.hideableMainHolder.SetVisible(true);

		if (CIViewBackgroundBlur.ins.IsEntered ())
			CIViewBackgroundBlur.ins.hideableMainHolder.SetVisible(true);

		WeatherManager weatherManager = WeatherManager.instance;
		if (weatherManager != null)
		{
			weatherManager.SetOverrideWeather (false);
		}
	}

	protected override void UpdateActive()
	{
		base.UpdateActive();

		{
			// Reposition panels with overshoot
			Vector3 localPosPanelHeaderCurrent = panelHeader.transform.localPosition;
			// The header only moves while it is away from its target, so the easing call stops
			// once it arrives.
			if (localPosPanelHeaderCurrent != panelHeaderTarget)
			{
				panelHeader.transform.localPosition = UtilityEasing.SmoothOverTime(localPosPanelHeaderCurrent, panelHeaderTarget, 0.1f, 1f, true);
			}
		}

		// Cancel is checked only in this view's own input context, so it does not fire while
		// another context is on top. The return skips the rest of the update after exiting.
		if (InputHelper.CheckAndConsumeAction(InputAction.Cancel, inputContext))
		{
			TryExit();
			return;
		}
	}

	private void OnExit()
	{
		TryExit();
	}

	/// <summary>
	/// A null site empties the list and returns without refreshing the page or opening the view, so
	/// the labels keep their previous content.
	/// </summary>
	public void ConfigureForSite(PersistentEntity sitePersistent, bool open)
	{
		unitPersistentIDs.Clear();

		if (sitePersistent == null)
			return;

		var persistentList = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(sitePersistent.id.id);

		foreach (PersistentEntity persistentEntity in persistentList)
		{
			// Only unit-tagged, salvageable entities that are not destroyed get a page. Wrecked
			// units still qualify and show as "Destroyed".
			bool relevant = persistentEntity.isUnitTag && persistentEntity.isUnitSalvageable && !persistentEntity.isDestroyed;
			if (!relevant)
				continue;

			unitPersistentIDs.Add(persistentEntity.id.id);
		}

		pageIndex = 0;
		RefreshPage();

		// Opens the view only when asked and not already open. Otherwise an open view is just
		// refreshed.
		if (open && !entered)
			TryEntry();
	}

	/// <summary>
	/// The three fallback branches leave persistentEntity null, so the model helper is handed null
	/// for empty, out-of-range or missing units.
	/// </summary>
	private void RefreshPage()
	{
		int listCount = unitPersistentIDs.Count;

		// For example, the first of three units shows "1 / 3", while an empty list shows "1 / 0".
		labelPageIndex.text = string.Format("{0} / {1}", pageIndex + 1, unitPersistentIDs.Count);

		PersistentEntity persistentEntity = null;

		// With zero or one unit there is nothing to page through, so both arrow buttons are
		// hidden.
		bool paginationRequired = listCount > 1;
		buttonNext.gameObject.SetActive(paginationRequired);
		buttonPrev.gameObject.SetActive(paginationRequired);

		if (listCount == 0)
		{
			labelUnitName.text = "No salvageable units";
			labelUnitType.text = "-";
			labelUnitStatus.text = "Null";
			labelLootStatus.text = "-";
			labelDesc.text = "...";
			UpdateWidgetsColored(hueEmpty);
		}
		else if (!UtilityMath.IsValidIndex(pageIndex, unitPersistentIDs))
		{
			labelUnitName.text = "Invalid index";
			labelUnitType.text = "-";
			labelUnitStatus.text = "Null";
			labelLootStatus.text = "-";
			labelDesc.text = "...";
			UpdateWidgetsColored(hueEmpty);
		}
		else
		{
			persistentEntity = IDUtility.GetPersistentEntity(unitPersistentIDs[pageIndex]);

			if (persistentEntity != null)
			{
				DataContainerUnitBlueprint unitBlueprint = persistentEntity.dataLinkUnitBlueprint.data;
				string unitName = TextUtility.GetUnitIdentificationText(persistentEntity);
				string unitClassKey = persistentEntity.dataKeyUnitClass.s;
				string unitType = unitBlueprint.textName;
				string unitStatus = (persistentEntity.isWrecked) ? ("Destroyed") : ("Intact");

				{
					int countPartsSalvageable = 0;
					int countSubsystemsSalvageable = 0;

					lootReport.Clear();

					HashSet<EquipmentEntity> partsInUnit = EquipmentUtility.GetPartsInUnit(persistentEntity);

					// Process parts first, then subsystems, for simplicity
					foreach (EquipmentEntity partEntity in partsInUnit)
					{
						// The first pass lists salvageable parts. The section header is appended
						// only before the first one.
						if (!partEntity.isSalvageable)
							continue;

						if (countPartsSalvageable == 0)
							lootReport.Append ("[aa]Parts[ff]");

						string partLevelString = DataHelperStats.GetAverageLevelString (DataHelperStats.GetAveragePartLevel (partEntity), true, true, true, true, '•');
						lootReport.Append ("\n+ ");
						lootReport.Append (DataHelperEquipment.GetPartModelName (partEntity));
						lootReport.Append (" / ");
						lootReport.Append (DataHelperEquipment.GetEquipmentGroupName (partEntity));
						lootReport.Append (" / ");
						lootReport.Append (partLevelString);
						countPartsSalvageable += 1;
					}
						
					// The second pass visits only parts that are not salvageable themselves and
					// lists their salvageable subsystems. Subsystems of a salvageable part get no
					// line of their own.
					foreach (EquipmentEntity partEntity in partsInUnit)
					{
						if (partEntity.isSalvageable)
							continue;

						HashSet<EquipmentEntity> subsystemsInPart = EquipmentUtility.GetSubsystemsInPart(partEntity);

						foreach (EquipmentEntity subsystemEntity in subsystemsInPart)
						{
							if (!subsystemEntity.isSalvageable)
								continue;

							if (countSubsystemsSalvageable == 0)
							{
								// The blank-line separator is added only when a parts section
								// already exists above.
								if (countPartsSalvageable > 0)
									lootReport.Append ("\n\n");

								lootReport.Append ("[aa]Subsystems[ff]");
							}

							// A missing processed name yields null here, and the label then falls
							// back to the entity's log ID.
							string subsystemName = subsystemEntity.dataLinkSubsystem.data.textNameProcessed?.s;
							if (string.IsNullOrEmpty (subsystemName))
								subsystemName = "Unknown (" + IDUtility.ToLog(subsystemEntity) + ")";

							// The level shown for a subsystem comes from the average level of its
							// containing part.
							string subsystemLevelString = DataHelperStats.GetAverageLevelString (DataHelperStats.GetAveragePartLevel(partEntity), true, true, true, true, '•');
							lootReport.Append ("\n+ ");
							lootReport.Append (subsystemName);
							lootReport.Append (" / ");
							lootReport.Append (subsystemLevelString);
							countSubsystemsSalvageable += 1;
						}
					}

					// Composite data
					bool salvageableFound = countPartsSalvageable > 0 || countSubsystemsSalvageable > 0;
					string lootStatus = (salvageableFound) ? ("Salvageable equipment found") : ("No salvaged items");
					string descString = (salvageableFound) ? (lootReport.ToString()) : ("No salvaged parts or subsystems. Some supplies were recovered from debris. Note: avoid fully destroying enemy units to increase chances of recovering valuable equipment. Concussing enemy pilots with attacks from the back or forcing them to eject by destroying the weapons can be useful to that end.");

					// Apply texts
					labelUnitName.text = unitName;
					labelUnitType.text = unitType;
					labelUnitStatus.text = unitStatus;
					labelLootStatus.text = lootStatus;
					labelDesc.text = descString;
					UpdateWidgetsColored(salvageableFound ? (hueFound) : (hueEmpty));
				}
			}
			else
			{
				labelUnitName.text = "Invalid unit ID";
				labelUnitType.text = "-";
				labelUnitStatus.text = "Null";
				labelLootStatus.text = "-";
				labelDesc.text = "...";
				UpdateWidgetsColored(hueEmpty);
			}
		}

		// Recomputed after the description text is set, so a longer report pushes the header
		// further up.
		panelHeaderTarget = Vector3.up * (headerOffset + labelDesc.height);

		// Apply model
		{
			visualHelper.UpdateUnitModel(persistentEntity);
			// Damage is reset on every refresh. The reveal happens in OnNavEnd after a page
			// change.
			visualHelper.OnDamageReset();
		}
	}

	private void UpdateWidgetsColored(float hue)
	{
		// Out-of-range input is clamped first, so a hue of 1.3 becomes 1.
		hue = Mathf.Clamp01(hue);

		for (int i = 0; i < widgetsColored.Count; i++)
		{
			UIWidget widget = widgetsColored[i];
			var colorHSB = new HSBColor(widget.color);
			colorHSB.h = hue;
			widget.color = colorHSB.ToColor();
		}
	}

	private void OnNavPrev()
	{
		OnNavStart(false);
	}

	private void OnNavNext()
	{
		OnNavStart(true);
	}

	/// <summary>
	/// Disables both arrows until OnNavEnd and cancels any running tween on panelMid, so that a
	/// repeated click restarts the fade-out instead of stacking tweens. The value runs from 1 to 0.
	/// </summary>
	private void OnNavStart(bool forward)
	{
		if (unitPersistentIDs == null)
			return;

		animateForward = forward;
		buttonPrev.available = false;
		buttonNext.available = false;
		LeanTween.cancelIfTweening (panelMid.gameObject);
		LTDescr reveal = LeanTween.value (panelMid.gameObject, 1f, 0f, contentAnimationLength);
		reveal.setEase (LeanTweenType.easeInSine);
		reveal.setOnUpdate (AnimateContentOut);
		reveal.setOnComplete (OnNavMidpoint);
		reveal.setIgnoreTimeScale (true);
	}

	private void OnNavMidpoint()
	{
		// Update index
		pageIndex = UtilityMath.OffsetAndWrap(pageIndex, animateForward, unitPersistentIDs);
		RefreshPage();

		// Animate back in
		LTDescr reveal = LeanTween.value (panelMid.gameObject, 0f, 1f, contentAnimationLength);
		reveal.setEase (LeanTweenType.easeOutSine);
		reveal.setOnUpdate (AnimateContentIn);
		reveal.setOnComplete (OnNavEnd);
		reveal.setIgnoreTimeScale (true);
	}

	private void OnNavEnd()
	{
		// The arrows become clickable again only after the fade-in completes.
		buttonPrev.available = true;
		buttonNext.available = true;

		visualHelper.OnDamageReveal();
	}

	private void AnimateContentOut(float value)
	{
		// Quadratic alpha: at value 0.5 the alpha is 1 - 0.25 = 0.75, so the panel stays visible
		// for most of the slide.
		panelMid.alpha = 1f - Mathf.Pow(1f - value, 2f);
		panelMid.transform.localPosition = Vector3.Lerp(animateForward ? (contentPosLeft) : (contentPosRight), contentPosCenter, value);

		visualHelper.visualManagerHolder.localPosition = Vector3.Lerp(animateForward ? (modelPosLeft) : (modelPosRight), modelPosCenter, value);
	}

	private void AnimateContentIn(float value)
	{
		panelMid.alpha = 1f - Mathf.Pow(1f - value, 2f);
		// Enters from the opposite side to the one AnimateContentOut left toward, so a forward
		// switch keeps one direction of travel.
		panelMid.transform.localPosition = Vector3.Lerp(animateForward ? (contentPosRight) : (contentPosLeft), contentPosCenter, value);

		visualHelper.visualManagerHolder.localPosition = Vector3.Lerp(animateForward ? (modelPosRight) : (modelPosLeft), modelPosCenter, value);
	}

	public void RefreshScaling(UIRoot root)
	{
		var resolution = UIHelper.GetUIResolution(root);
		// Stretches the background to the full UI resolution whenever the root is rescaled.
		widgetBackground.SetDimensions(resolution.x, resolution.y);
	}
}
