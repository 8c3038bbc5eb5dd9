/*
 * Builds the difficulty page of the pause menu as a scroll list of grouped settings, and edits the
 * string selections held by DifficultyUtility. TryEntry picks the new-game or in-game layout and
 * then calls RefreshSettingsAll, which rebuilds pooled header and setting rows; SetupHelper wires
 * each row's toggle, slider or level stepper by the setting's mode. Each control handler rewrites
 * one selection string and calls OnValueChanged, which applies settings marked instant at once and
 * redraws that row. Selections are stored as "true"/"false", two-decimal numbers, or level keys or
 * level raw values, and TryExit applies the whole set on every exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

public class CIViewPauseDifficulty : CIView, IViewLocalized
{
	/// <summary>
	/// Set in Awake; other views reach this page through it, and IsSafe checks it.
	/// </summary>
	public static CIViewPauseDifficulty ins;

	public Transform holderOffset;

	public Vector2 offsetNewGame;

	public Vector2 offsetPause;

	public CIButton buttonPauseExit;

	public CIButton buttonPauseReset;

	public CIButton buttonNewExit;

	public CIButton buttonNewReset;

	public CIButton buttonNewStart;

	public UILabel labelNewMode;

	public CIBase baseNewGame;

	public GameObject holderNewGame;

	public GameObject holderPause;

	public UISprite spriteBackgroundNew;

	public Color colorElementEven;

	public Color colorElementOdd;

	public CIScrollView settingScrollView;

	public CIHelperSetting settingPrefab;

	public CIScrollViewElementSimple settingPrefabHeader;

	/// <summary>
	/// Pools survive between rebuilds so rows are reused rather than recreated each time the page
	/// opens.
	/// </summary>
	private List<CIHelperSetting> settingPool = new List<CIHelperSetting>();

	private List<CIScrollViewElementSimple> settingPoolHeaders = new List<CIScrollViewElementSimple>();

	/// <summary>
	/// Maps each setting key to the row showing it; cleared and refilled by RefreshSettingsAll, and
	/// read by RedrawValue when no row is passed in.
	/// </summary>
	private Dictionary<string, CIHelperSetting> settingInstances = new Dictionary<string, CIHelperSetting>();

	/// <summary>
	/// True only when the instance has been registered and the game is in play mode.
	/// </summary>
	private static bool IsSafe()
	{
		if (ins != null)
		{
			return Application.isPlaying;
		}
		return false;
	}

	/// <summary>
	/// Registers the instance and wires the buttons; both exit buttons close the page with no
	/// completion callback, and both reset buttons restore defaults and rebuild the list.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		ins = this;
		buttonNewExit.callbackOnClick = new UICallback(delegate
		{
			TryExit();
		});
		buttonNewReset.callbackOnClick = new UICallback(ResetAll);
		buttonNewStart.callbackOnClick = new UICallback(OnStart);
		buttonPauseExit.callbackOnClick = new UICallback(delegate
		{
			TryExit();
		});
		buttonPauseReset.callbackOnClick = new UICallback(ResetAll);
	}

	public override void TryEntry()
	{
		// Opens only inside an already entered pause root, and never twice.
		if (!CIViewPauseRoot.ins.IsEntered() || entered)
		{
			return;
		}
		base.TryEntry();
		// The new-game screen uses its own offset, holder and background and tints everything by
		// start mode; the in-game pause path instead takes over the root menu.
		if (CIViewPauseNew.ins.IsEntered())
		{
			holderOffset.localPosition = new Vector3(offsetNewGame.x, offsetNewGame.y, 0f);
			holderNewGame.SetActive(value: true);
			holderPause.SetActive(value: false);
			spriteBackgroundNew.gameObject.SetActive(value: true);
			// These defaults stay in place (hue 0, label "?") if the selected start mode matches
			// no case.
			float hue = 0f;
			string text = "?";
			switch (CIViewPauseNew.ins.startModeSelected)
			{
			case CIViewPauseNew.StartMode.FullCampaign:
				hue = 0.555f;
				text = Txt.Get("ui_pause", "newgame_button_new_campaign");
				break;
			case CIViewPauseNew.StartMode.QuickStart:
				hue = 0.05f;
				text = Txt.Get("ui_pause", "newgame_button_quick_start");
				break;
			case CIViewPauseNew.StartMode.SkipPrequel:
				hue = 0f;
				text = "Skip Prequel";
				break;
			}
			baseNewGame.OverrideHue(hue);
			buttonNewExit.OverrideHue(hue);
			buttonNewReset.OverrideHue(hue);
			buttonNewStart.OverrideHue(hue);
			labelNewMode.text = text;
		}
		else
		{
			holderOffset.localPosition = new Vector3(offsetPause.x, offsetPause.y, 0f);
			holderNewGame.SetActive(value: false);
			holderPause.SetActive(value: true);
			spriteBackgroundNew.gameObject.SetActive(value: false);
			// Claims the root header, closes sibling subviews, disables the difficulty button so
			// it can't be pressed again while open, and hides the footer.
			CIViewPauseRoot.ins.OnSubviewChange();
			CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_difficulty");
			CIViewPauseRoot.ins.TryExitSubordinates(this);
			CIViewPauseRoot.ins.buttonDifficulty.available = false;
			CIViewPauseFooter.ins.TryExit();
		}
		// Rows are rebuilt on every entry so they show the selections as they are now.
		RefreshSettingsAll();
	}

	public override void TryExit(Action callbackOnComplete = null)
	{
		if (entered)
		{
			// Without an open new-game screen the root button and background come back; the apply
			// call below runs on every exit, which is when settings not marked instant take
			// effect.
			base.TryExit(callbackOnComplete);
			if (!CIViewPauseNew.ins.IsEntered())
			{
				CIViewPauseRoot.ins.buttonDifficulty.available = true;
				CIViewPauseRoot.ins.SetBackgroundActive(true);
			}
			DifficultyUtility.ApplyDifficultySelections();
		}
	}

	private void OnStart()
	{
		CIViewPauseNew.ins.OnStart();
	}

	/// <summary>
	/// Rebuilds the whole list: one pooled header per group, then one pooled row per setting, each
	/// filled from the current selections.
	/// </summary>
	private void RefreshSettingsAll()
	{
		_ = DataMultiLinker<DataContainerDifficultySetting>.data;
		Dictionary<string, List<DataContainerDifficultySetting>> dataByGroup = DataMultiLinkerDifficultySetting.dataByGroup;
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		Transform panel = settingScrollView.panel.transform;
		// Scroll entries and the key map are emptied first because every header and row is added
		// again below.
		settingScrollView.ClearEntries(false);
		settingInstances.Clear();
		// Counts only setting rows; headers read it without adding to it, so a header shares its
		// stripe colour with the row after it. Example: a group of 3 rows uses indices 0 to 2, so
		// the next header reads 3 and gets the odd colour, like its first row.
		int rowIndex = 0;
		UIHelper.PrepareForPoolIteration(ref settingPool, out var elements, out var existingInScene, out var markInUse);
		UIHelper.PrepareForPoolIteration(ref settingPoolHeaders, out var headerElements, out var headerExistingInScene, out var headerMarkInUse);
		// Groups and settings appear in the order the group dictionary yields them.
		foreach (KeyValuePair<string, List<DataContainerDifficultySetting>> groupEntry in dataByGroup)
		{
			_ = groupEntry.Key;
			_ = groupEntry.Value;
			CIScrollViewElementSimple header = UIHelper.GetInstanceFromPool(settingPoolHeaders, settingPrefabHeader, panel, headerElements, ref headerExistingInScene, ref headerMarkInUse);
			settingScrollView.entries.Add(header);
			header.SetText(0, Txt.Get("ui_pause", "difficulty_group_" + groupEntry.Key));
			header.SetBackgroundColor(0, (rowIndex % 2 == 0) ? colorElementEven : colorElementOdd);
			foreach (DataContainerDifficultySetting definition in groupEntry.Value)
			{
				CIHelperSetting row = UIHelper.GetInstanceFromPool(settingPool, settingPrefab, panel, elements, ref existingInScene, ref markInUse);
				settingScrollView.entries.Add(row.scrollElement);
				// Keys must be unique across all groups, since Dictionary.Add throws on a
				// duplicate key.
				settingInstances.Add(definition.key, row);
				row.name = definition.key;
				bool tooltipUsed = !string.IsNullOrEmpty(definition.textDesc);
				row.scrollElement.buttonBody.tooltipUsed = tooltipUsed;
				row.scrollElement.buttonBody.tooltipContent = definition.textDesc;
				row.sharedSpriteBackground.color = ((rowIndex % 2 == 0) ? colorElementEven : colorElementOdd);
				rowIndex++;
				// A setting with no stored selection passes null, which only shows up in the
				// diagnostic text SetupHelper appends.
				string valueRaw = (difficultySelections.ContainsKey(definition.key) ? difficultySelections[definition.key] : null);
				SetupHelper(definition, row, valueRaw);
			}
		}
		// Pool instances not taken during this pass are hidden.
		UIHelper.HideUnusedPoolInstances(settingPool, markInUse);
		UIHelper.HideUnusedPoolInstances(settingPoolHeaders, headerMarkInUse);
		RefreshColliderList();
		settingScrollView.OnEntryListChanged(false);
	}

	/// <summary>
	/// Configures one row for its setting's mode and draws the current value. A null definition
	/// leaves the row untouched; a String setting without UI levels, or any other mode, shows no
	/// control and gets a coloured note on its name.
	/// </summary>
	public void SetupHelper(DataContainerDifficultySetting definition, CIHelperSetting instance, string valueRaw)
	{
		if (definition == null)
		{
			return;
		}
		instance.sharedLabelName.text = definition.textName;
		string settingKey = definition.key;
		bool isBool = definition.mode == SettingMode.Bool;
		bool isSlider = definition.mode == SettingMode.Slider;
		bool usesLevels = definition.mode == SettingMode.String && definition.levelsUsedForUI;
		instance.toggleHolder.SetActive(isBool);
		instance.sliderHolder.SetActive(isSlider);
		instance.levelHolder.SetActive(usesLevels);
		if (isBool)
		{
			// The key travels as the callback argument, so one shared handler serves every toggle.
			instance.toggleButton.callbackOnClick = new UICallback(OnSettingToggle, settingKey);
		}
		else if (isSlider)
		{
			CIBar bar = instance.sliderBar;
			float limitMin = 0f;
			float limitMax = 1f;
			// Both limits must be present and parse; otherwise the bar is left unwired and the
			// name shows a note.
			bool minParsed = !string.IsNullOrEmpty(definition.valueMin) && SettingUtility.TryParseFloat(definition.valueMin, out limitMin);
			bool maxParsed = !string.IsNullOrEmpty(definition.valueMax) && SettingUtility.TryParseFloat(definition.valueMax, out limitMax);
			if (!minParsed || !maxParsed)
			{
				instance.sharedLabelName.text += $"\n[ffaa99]No limits ({definition.mode}) / {valueRaw}[-]";
			}
			else
			{
				bar.labelFormat = definition.valueFormat;
				bar.labelSuffix = definition.valueSuffix;
				// The bar works in display units: stored limits times the visual multiplier,
				// floored at 0.01. Example: limits 0 and 2 with multiplier 50 give a bar from 0 to
				// 100; OnSettingSlider divides back.
				bar.valueMin = limitMin * Mathf.Max(0.01f, definition.valueVisualMultiplier);
				bar.valueLimit = limitMax * Mathf.Max(0.01f, definition.valueVisualMultiplier);
				bar.callbackOnAdjustment = new UICallback(delegate(float value)
				{
					OnSettingSlider(settingKey, value);
				}, 0f);
				bar.log = DataShortcuts.debug.debugOptions;
			}
		}
		else if (usesLevels)
		{
			if ((definition.levels == null) || (definition.levels.Count == 0))
			{
				instance.sharedLabelName.text += $"\n[ffaa99]No levels ({definition.mode}) / {valueRaw}[-]";
			}
			else
			{
				SortedDictionary<string, OptionLevelDifficulty> levels = definition.levels;
				instance.levelButtonLeft.callbackOnClick = new UICallback(OnSettingShift, settingKey, false);
				instance.levelButtonRight.callbackOnClick = new UICallback(OnSettingShift, settingKey, true);
				// The level strip is 8 units wide per level, sized for at most 21 levels (168
				// units); RedrawValue places the marker on the same 8-unit grid.
				instance.levelSpriteBackground.width = 8 * Mathf.Min(21, levels.Count);
			}
		}
		else
		{
			instance.sharedLabelName.text += $"\n[ffaa99]No UI ({definition.mode}) / {valueRaw}[-]";
		}
		RedrawValue(settingKey, instance);
	}

	/// <summary>
	/// Steps a level-based String setting one level back or forward. The second argument must be a
	/// boxed bool, or the cast throws. An empty or unmatched selection is reset to the first level
	/// and the step is skipped.
	/// </summary>
	public void OnSettingShift(object arg1, object arg2)
	{
		string settingKey = arg1 as string;
		bool forward = (bool)arg2;
		if (settingKey == null)
		{
			return;
		}
		// Key, definition, mode, level flag and a non-empty level set are checked in turn; each
		// failure logs a warning and changes nothing.
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		if (!difficultySelections.ContainsKey(settingKey))
		{
			Debug.LogWarning("Failed to shift setting " + settingKey + ", no such key registered in selections");
			return;
		}
		DataContainerDifficultySetting entry = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(settingKey);
		if (entry == null || entry.mode != SettingMode.String)
		{
			Debug.LogWarning("Failed to shift setting " + settingKey + ", no such definition found (" + entry.ToStringNullCheck() + ") or its type isn't right");
			return;
		}
		if (!entry.levelsUsedForUI)
		{
			Debug.LogWarning("Failed to shift setting " + settingKey + ", it is not configured to use levels for UI");
			return;
		}
		SortedDictionary<string, OptionLevelDifficulty> levels = entry.levels;
		if (levels == null || levels.Count == 0)
		{
			Debug.LogWarning("Failed to shift setting " + settingKey + ", no levels found");
			return;
		}
		Debug.Log("OnSettingShift (" + settingKey + ", " + (forward ? "forward" : "back") + ")");
		AudioUtility.CreateAudioEvent("ui_title_option_toggle");
		// First key in the SortedDictionary's key order, used as the fallback level.
		string keyFirst = levels.Keys.First();
		string selection = difficultySelections[settingKey];
		// When levels are used for input the selection holds a level key; otherwise it holds that
		// level's raw value, so both the reset and the search below follow that split.
		if (string.IsNullOrEmpty(selection))
		{
			if (entry.levelsUsedForInput)
			{
				Debug.LogWarning("Resetting invalid level key for setting " + settingKey + ": " + selection + " -> " + keyFirst);
				difficultySelections[settingKey] = keyFirst;
			}
			else
			{
				string valueFirst = levels[keyFirst].valueRaw;
				Debug.LogWarning("Resetting invalid value key for setting " + settingKey + " using level " + keyFirst + ": " + selection + " -> " + valueFirst);
				difficultySelections[settingKey] = valueFirst;
			}
			OnValueChanged(entry);
		}
		else if (entry.levelsUsedForInput && !levels.ContainsKey(selection))
		{
			Debug.LogWarning("Resetting invalid level key for setting " + settingKey + ": " + selection + " -> " + keyFirst);
			difficultySelections[settingKey] = keyFirst;
			OnValueChanged(entry);
		}
		else
		{
			// Position of the current selection in key order; ElementAt later reads the level at
			// the new position by the same order.
			int index = 0;
			bool found = false;
			if (entry.levelsUsedForInput)
			{
				foreach (KeyValuePair<string, OptionLevelDifficulty> levelPair in levels)
				{
					if (levelPair.Key == selection)
					{
						found = true;
						break;
					}
					index++;
				}
				if (!found)
				{
					difficultySelections[settingKey] = keyFirst;
					Debug.LogWarning("Resetting unrecognized level key for setting " + settingKey + ": " + selection + " -> " + keyFirst);
					OnValueChanged(entry);
					return;
				}
			}
			else
			{
				foreach (KeyValuePair<string, OptionLevelDifficulty> levelPair in levels)
				{
					if (levelPair.Value.valueRaw == selection)
					{
						found = true;
						break;
					}
					index++;
				}
				if (!found)
				{
					OptionLevelDifficulty levelFirst = levels[keyFirst];
					difficultySelections[settingKey] = levelFirst.valueRaw;
					Debug.LogWarning("Shifting setting " + settingKey + " with value not matching any level to value from first level (" + keyFirst + "): " + selection + " -> " + levelFirst.valueRaw);
					OnValueChanged(entry);
					return;
				}
			}
			// The new position comes from UtilityMath.OffsetAndWrap, given the current index, the
			// direction and the level collection.
			int indexNew = UtilityMath.OffsetAndWrap(index, forward, levels);
			KeyValuePair<string, OptionLevelDifficulty> levelPairNew = levels.ElementAt(indexNew);
			if (entry.levelsUsedForInput)
			{
				difficultySelections[settingKey] = levelPairNew.Key;
				if (DataShortcuts.debug.debugOptions)
				{
					Debug.Log("Level change for setting " + settingKey + " (" + (forward ? "forward" : "back") + ") | " + selection + " -> " + difficultySelections[settingKey] + " | Levels are used for input, selection gets level key " + levelPairNew.Key);
				}
			}
			else
			{
				difficultySelections[settingKey] = levelPairNew.Value.valueRaw;
				if (DataShortcuts.debug.debugOptions)
				{
					Debug.Log("Level change for setting " + settingKey + " (" + (forward ? "forward" : "back") + ") | " + selection + " -> " + difficultySelections[settingKey] + " | Levels are not for input, selection gets raw value from level " + levelPairNew.Key);
				}
			}
			OnValueChanged(entry);
		}
	}

	/// <summary>
	/// Flips a Bool setting by parsing its stored string, inverting it, and storing "true" or
	/// "false".
	/// </summary>
	public void OnSettingToggle(object arg)
	{
		string settingKey = arg as string;
		if (settingKey == null)
		{
			return;
		}
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		if (!difficultySelections.ContainsKey(settingKey))
		{
			Debug.LogWarning("Failed to toggle setting " + settingKey + ", no such key registered in selections");
			return;
		}
		DataContainerDifficultySetting entry = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(settingKey);
		if (entry == null || entry.mode != SettingMode.Bool)
		{
			Debug.LogWarning("Failed to toggle setting " + settingKey + ", no such definition found (" + entry.ToStringNullCheck() + ") or its type isn't right");
			return;
		}
		bool isOn = !SettingUtility.TryParseBool(difficultySelections[settingKey]);
		difficultySelections[settingKey] = (isOn ? "true" : "false");
		OnValueChanged(entry);
	}

	/// <summary>
	/// Turns a bar value in display units back into a stored value. Example: bar 37.5 with
	/// multiplier 50 gives 0.75, which is clamped to the setting's limits and stored as "0.75".
	/// </summary>
	public void OnSettingSlider(string settingKey, float valueFromBar)
	{
		if (string.IsNullOrEmpty(settingKey))
		{
			return;
		}
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		if (!difficultySelections.ContainsKey(settingKey))
		{
			Debug.LogWarning("Failed to apply slider change for setting " + settingKey + ", no such key registered in selections");
			return;
		}
		DataContainerDifficultySetting entry = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(settingKey);
		if (entry == null || entry.mode != SettingMode.Slider)
		{
			Debug.LogWarning("Failed to apply slider change for setting " + settingKey + ", no such definition found (" + entry.ToStringNullCheck() + ") or it's type isn't right");
			return;
		}
		float limitMin = 0f;
		float limitMax = 1f;
		bool minParsed = !string.IsNullOrEmpty(entry.valueMin) && SettingUtility.TryParseFloat(entry.valueMin, out limitMin);
		bool maxParsed = !string.IsNullOrEmpty(entry.valueMax) && SettingUtility.TryParseFloat(entry.valueMax, out limitMax);
		// Limits are parsed again here rather than taken from the bar, so a definition whose
		// limits don't parse is never written.
		if (!minParsed || !maxParsed)
		{
			Debug.LogWarning("Failed to apply slider change for setting " + settingKey + ", can't parse minimum " + entry.valueMin + " or maximum " + entry.valueMax);
			return;
		}
		string valueOld = difficultySelections[settingKey];
		float valueNew = Mathf.Clamp(valueFromBar / Mathf.Max(0.01f, entry.valueVisualMultiplier), limitMin, limitMax);
		if (DataShortcuts.debug.debugOptions)
		{
			Debug.Log($"Slider change for setting {settingKey} | Min: {limitMin} | Max: {limitMax} | From bar: {valueFromBar} | Final value (old/new): {valueOld} -> {valueNew}");
		}
		difficultySelections[settingKey] = valueNew.ToString("F2");
		OnValueChanged(entry);
	}

	/// <summary>
	/// Draws a setting's stored selection into its row. When no row is given, it is looked up in
	/// settingInstances, so this works only after RefreshSettingsAll has run.
	/// </summary>
	public void RedrawValue(string settingKey, CIHelperSetting instance = null)
	{
		if (settingKey == null)
		{
			return;
		}
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		if (!difficultySelections.ContainsKey(settingKey))
		{
			Debug.LogWarning("Failed to redraw setting " + settingKey + ", no such key registered in selections");
			return;
		}
		DataContainerDifficultySetting entry = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(settingKey);
		if (entry == null)
		{
			Debug.LogWarning("Failed to redraw setting " + settingKey + ", no such definition found");
			return;
		}
		if (instance == null)
		{
			instance = (settingInstances.ContainsKey(settingKey) ? settingInstances[settingKey] : null);
			if (instance == null)
			{
				Debug.LogWarning("Failed to redraw setting " + settingKey + ", no instance found");
				return;
			}
		}
		string selection = difficultySelections[settingKey];
		bool isBool = entry.mode == SettingMode.Bool;
		bool isSlider = entry.mode == SettingMode.Slider;
		bool usesLevels = entry.mode == SettingMode.String && entry.levelsUsedForUI;
		if (isBool)
		{
			bool isOn = SettingUtility.TryParseBool(selection);
			instance.toggleButton.UpdateToggle(isOn);
			instance.toggleHoverable.statusOverrideValue = isOn;
			instance.toggleLabel.text = Txt.Get("ui_pause", isOn ? "options_toggle_label_on" : "options_toggle_label_off");
		}
		else if (isSlider)
		{
			CIBar bar = instance.sliderBar;
			// An unparsable value is drawn as 0.
			if (!SettingUtility.TryParseFloat(selection, out var valueParsed))
			{
				valueParsed = 0f;
			}
			bar.valueRaw = valueParsed * Mathf.Max(0.01f, entry.valueVisualMultiplier);
			if (DataShortcuts.debug.debugOptions)
			{
				Debug.Log($"Redrawing setting {settingKey} (slider) | Raw value: {selection} | UI inputs (raw, normalized, min, max): {bar.valueRaw}, {bar.valueNormalized}, {bar.valueMin}, {bar.valueLimit}");
			}
		}
		else
		{
			// String settings without UI levels have no value control to draw.
			if (!usesLevels)
			{
				return;
			}
			int index = 0;
			bool found = false;
			SortedDictionary<string, OptionLevelDifficulty> levels = entry.levels;
			if (levels == null)
			{
				return;
			}
			// As in OnSettingShift, the selection is matched against level keys or level raw
			// values depending on levelsUsedForInput.
			if (entry.levelsUsedForInput)
			{
				foreach (KeyValuePair<string, OptionLevelDifficulty> levelPair in levels)
				{
					if (levelPair.Key == selection)
					{
						found = true;
						break;
					}
					index++;
				}
				if (found)
				{
					OptionLevelDifficulty level = entry.levels[selection];
					// The marker index stops at 20 to match the strip, which is sized for at most
					// 21 levels.
					int indexCapped = Mathf.Min(20, index);
					instance.levelLabel.text = (entry.levelsLocalized ? level.textName : level.textCustom);
					instance.levelSpriteIndex.enabled = true;
					// The marker sits 8 units per index from the strip's left edge, taken as its
					// centre minus half its width. Example: 5 levels give width 40, so index 2
					// lands at 16 - 20 = -4 from the strip's position.
					instance.levelSpriteIndex.transform.localPosition = instance.levelSpriteBackground.transform.localPosition + new Vector3(8 * indexCapped - instance.levelSpriteBackground.width * 0.5f, 0f);
				}
				else
				{
					Debug.LogWarning("Encountered unrecognized level key at setting " + settingKey + ", no key " + selection + " was found among registered levels");
					// An unmatched selection hides the marker and shows the raw string instead.
					instance.levelSpriteIndex.enabled = false;
					instance.levelLabel.text = selection;
				}
				return;
			}
			string key = null;
			foreach (KeyValuePair<string, OptionLevelDifficulty> levelPair in levels)
			{
				if (levelPair.Value.valueRaw == selection)
				{
					found = true;
					key = levelPair.Key;
					break;
				}
				index++;
			}
			if (found)
			{
				OptionLevelDifficulty level = levels[key];
				int indexCapped = Mathf.Min(20, index);
				instance.levelLabel.text = (entry.levelsLocalized ? level.textName : level.textCustom);
				instance.levelSpriteIndex.enabled = true;
				instance.levelSpriteIndex.transform.localPosition = instance.levelSpriteBackground.transform.localPosition + new Vector3(8 * indexCapped - instance.levelSpriteBackground.width * 0.5f, 0f);
			}
			else
			{
				Debug.LogWarning("Encountered unrecognized value at setting " + settingKey + ", no value " + selection + " was found among registered levels");
				instance.levelSpriteIndex.enabled = false;
				instance.levelLabel.text = selection;
			}
		}
	}

	/// <summary>
	/// Runs after every control change. Settings marked instant are applied at once; others wait
	/// for the full apply in TryExit. The row is redrawn only while the page is open.
	/// </summary>
	private void OnValueChanged(DataContainerDifficultySetting definition)
	{
		if (definition == null)
		{
			return;
		}
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		if (!difficultySelections.ContainsKey(definition.key))
		{
			return;
		}
		string valueRaw = difficultySelections[definition.key];
		if (definition.instant)
		{
			DifficultyUtility.ApplyDifficultyOption(definition.key, valueRaw);
		}
		if (IsEntered())
		{
			RedrawValue(definition.key);
		}
	}

	private void ApplyAll()
	{
		DifficultyUtility.ApplyDifficultySelections();
	}

	/// <summary>
	/// Restores default selections and rebuilds every row to show them.
	/// </summary>
	private void ResetAll()
	{
		DifficultyUtility.ResetDifficultySelections();
		RefreshSettingsAll();
	}

	/// <summary>
	/// Runs only while the page is open; the rebuild picks up the texts for the new language.
	/// </summary>
	public void RefreshLocalization()
	{
		if (IsEntered())
		{
			CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_difficulty");
			RefreshSettingsAll();
		}
	}
}
