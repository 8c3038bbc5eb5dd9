using System;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

/// <summary>
/// Pause-menu panel listing difficulty settings by group; it edits the shared selection map from
/// DifficultyUtility and applies it when the panel is left.
/// </summary>
public class CIViewPauseDifficulty : CIView, IViewLocalized
{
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

	private List<CIHelperSetting> settingPool = new List<CIHelperSetting>();

	private List<CIScrollViewElementSimple> settingPoolHeaders = new List<CIScrollViewElementSimple>();

	private Dictionary<string, CIHelperSetting> settingInstances = new Dictionary<string, CIHelperSetting>();

	/// <summary>
	/// True only while a live instance is registered and the game is playing.
	/// </summary>
	private static bool IsSafe()
	{
		if (ins != null)
		{
			return Application.isPlaying;
		}
		return false;
	}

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
		// Only opens as a sub-panel of an entered pause root, and re-entry while already entered
		// is ignored.
		if (!CIViewPauseRoot.ins.IsEntered() || entered)
		{
			return;
		}
		base.TryEntry();
		// The layout depends on whether the new-game screen is open: new-game mode shows
		// start/reset/exit tinted by start mode, pause mode takes over the root header and hides
		// the footer.
		if (CIViewPauseNew.ins.IsEntered())
		{
			holderOffset.localPosition = new Vector3(offsetNewGame.x, offsetNewGame.y, 0f);
			holderNewGame.SetActive(value: true);
			holderPause.SetActive(value: false);
			spriteBackgroundNew.gameObject.SetActive(value: true);
			float num = 0f;
			string text = "?";
			// The hue tints the panel and all three new-game buttons alike; an unlisted mode keeps
			// hue 0 and the "?" label.
			switch (CIViewPauseNew.ins.startModeSelected)
			{
			case CIViewPauseNew.StartMode.FullCampaign:
				num = 0.555f;
				text = Txt.Get("ui_pause", "newgame_button_new_campaign");
				break;
			case CIViewPauseNew.StartMode.QuickStart:
				num = 0.05f;
				text = Txt.Get("ui_pause", "newgame_button_quick_start");
				break;
			case CIViewPauseNew.StartMode.SkipPrequel:
				num = 0f;
				text = "Skip Prequel";
				break;
			}
			baseNewGame.OverrideHue(num);
			buttonNewExit.OverrideHue(num);
			buttonNewReset.OverrideHue(num);
			buttonNewStart.OverrideHue(num);
			labelNewMode.text = text;
		}
		else
		{
			holderOffset.localPosition = new Vector3(offsetPause.x, offsetPause.y, 0f);
			holderNewGame.SetActive(value: false);
			holderPause.SetActive(value: true);
			spriteBackgroundNew.gameObject.SetActive(value: false);
			CIViewPauseRoot.ins.OnSubviewChange();
			CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_difficulty");
			CIViewPauseRoot.ins.TryExitSubordinates(this);
			CIViewPauseRoot.ins.buttonDifficulty.available = false;
			CIViewPauseFooter.ins.TryExit();
		}
		// Rebuilt on every entry so the rows reflect the current selections, including after a
		// reset made elsewhere.
		RefreshSettingsAll();
	}

	/// <summary>
	/// Leaving always applies all selections, so non-instant settings take effect here rather than
	/// when edited.
	/// </summary>
	public override void TryExit(Action callbackOnComplete = null)
	{
		if (entered)
		{
			base.TryExit(callbackOnComplete);
			// The root's difficulty button and background are restored only in pause mode, because
			// only that path disabled them.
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
	/// Rebuilds all rows from pooled instances: one header per group, then one row per setting;
	/// unused pooled objects are hidden afterwards.
	/// </summary>
	private void RefreshSettingsAll()
	{
		_ = DataMultiLinker<DataContainerDifficultySetting>.data;
		Dictionary<string, List<DataContainerDifficultySetting>> dataByGroup = DataMultiLinkerDifficultySetting.dataByGroup;
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		Transform panel = settingScrollView.panel.transform;
		settingScrollView.ClearEntries(false);
		settingInstances.Clear();
		// The row counter drives even/odd striping; it advances only on setting rows, so a header
		// takes the colour of the row that follows it.
		int num = 0;
		UIHelper.PrepareForPoolIteration(ref settingPool, out var elements, out var existingInScene, out var markInUse);
		UIHelper.PrepareForPoolIteration(ref settingPoolHeaders, out var elements2, out var existingInScene2, out var markInUse2);
		foreach (KeyValuePair<string, List<DataContainerDifficultySetting>> item in dataByGroup)
		{
			_ = item.Key;
			_ = item.Value;
			CIScrollViewElementSimple instanceFromPool = UIHelper.GetInstanceFromPool(settingPoolHeaders, settingPrefabHeader, panel, elements2, ref existingInScene2, ref markInUse2);
			settingScrollView.entries.Add(instanceFromPool);
			instanceFromPool.SetText(0, Txt.Get("ui_pause", "difficulty_group_" + item.Key));
			instanceFromPool.SetBackgroundColor(0, (num % 2 == 0) ? colorElementEven : colorElementOdd);
			foreach (DataContainerDifficultySetting value in item.Value)
			{
				CIHelperSetting instanceFromPool2 = UIHelper.GetInstanceFromPool(settingPool, settingPrefab, panel, elements, ref existingInScene, ref markInUse);
				settingScrollView.entries.Add(instanceFromPool2.scrollElement);
				// Dictionary.Add throws on a duplicate key, so a setting key listed in two groups
				// would abort the rebuild.
				settingInstances.Add(value.key, instanceFromPool2);
				instanceFromPool2.name = value.key;
				bool tooltipUsed = !string.IsNullOrEmpty(value.textDesc);
				instanceFromPool2.scrollElement.buttonBody.tooltipUsed = tooltipUsed;
				instanceFromPool2.scrollElement.buttonBody.tooltipContent = value.textDesc;
				instanceFromPool2.sharedSpriteBackground.color = ((num % 2 == 0) ? colorElementEven : colorElementOdd);
				num++;
				// A setting missing from the selections is drawn with a null value; RedrawValue
				// then warns and leaves the row unpainted.
				string valueRaw = (difficultySelections.ContainsKey(value.key) ? difficultySelections[value.key] : null);
				SetupHelper(value, instanceFromPool2, valueRaw);
			}
		}
		// Pool cleanup runs after both loops so rows reused this pass stay visible.
		UIHelper.HideUnusedPoolInstances(settingPool, markInUse);
		UIHelper.HideUnusedPoolInstances(settingPoolHeaders, markInUse2);
		RefreshColliderList();
		settingScrollView.OnEntryListChanged(false);
	}

	/// <summary>
	/// Shows one control per setting mode; a slider with unparseable limits, levels with none
	/// defined, or any other mode gets a red diagnostic appended to the name instead.
	/// </summary>
	public void SetupHelper(DataContainerDifficultySetting definition, CIHelperSetting instance, string valueRaw)
	{
		if (definition == null)
		{
			return;
		}
		instance.sharedLabelName.text = definition.textName;
		string text = definition.key;
		bool flag = definition.mode == SettingMode.Bool;
		bool flag2 = definition.mode == SettingMode.Slider;
		// String settings get a control only when they opt into level stepping for the UI.
		bool flag3 = definition.mode == SettingMode.String && definition.levelsUsedForUI;
		instance.toggleHolder.SetActive(flag);
		instance.sliderHolder.SetActive(flag2);
		instance.levelHolder.SetActive(flag3);
		if (flag)
		{
			instance.toggleButton.callbackOnClick = new UICallback(OnSettingToggle, text);
		}
		else if (flag2)
		{
			CIBar cIBar = instance.sliderBar;
			float result = 0f;
			float result2 = 1f;
			bool num = !string.IsNullOrEmpty(definition.valueMin) && SettingUtility.TryParseFloat(definition.valueMin, out result);
			bool flag4 = !string.IsNullOrEmpty(definition.valueMax) && SettingUtility.TryParseFloat(definition.valueMax, out result2);
			if (!num || !flag4)
			{
				instance.sharedLabelName.text += $"\n[ffaa99]No limits ({definition.mode}) / {valueRaw}[-]";
			}
			else
			{
				cIBar.labelFormat = definition.valueFormat;
				cIBar.labelSuffix = definition.valueSuffix;
				// The bar works in visual units: stored value times the multiplier, floored at
				// 0.01 so a zero or negative multiplier cannot collapse the range. For example,
				// limits 0..2 with multiplier 50 give a bar of 0..100.
				cIBar.valueMin = result * Mathf.Max(0.01f, definition.valueVisualMultiplier);
				cIBar.valueLimit = result2 * Mathf.Max(0.01f, definition.valueVisualMultiplier);
				cIBar.callbackOnAdjustment = new UICallback(delegate(float value)
				{
					OnSettingSlider(text, value);
				}, 0f);
				cIBar.log = DataShortcuts.debug.debugOptions;
			}
		}
		else if (flag3)
		{
			if ((definition.levels == null) || (definition.levels.Count == 0))
			{
				instance.sharedLabelName.text += $"\n[ffaa99]No levels ({definition.mode}) / {valueRaw}[-]";
			}
			else
			{
				SortedDictionary<string, OptionLevelDifficulty> levels = definition.levels;
				instance.levelButtonLeft.callbackOnClick = new UICallback(OnSettingShift, text, false);
				instance.levelButtonRight.callbackOnClick = new UICallback(OnSettingShift, text, true);
				// The track is 8 px per level, capped at 21 levels, so 5 levels give 40 px and 30
				// levels give 168 px.
				instance.levelSpriteBackground.width = 8 * Mathf.Min(21, levels.Count);
			}
		}
		else
		{
			instance.sharedLabelName.text += $"\n[ffaa99]No UI ({definition.mode}) / {valueRaw}[-]";
		}
		RedrawValue(text, instance);
	}

	/// <summary>
	/// Steps a level setting one place forward or back with wraparound. The stored selection is
	/// either the level key (levelsUsedForInput) or that level's raw value, and both forms are
	/// handled.
	/// </summary>
	public void OnSettingShift(object arg1, object arg2)
	{
		string text = arg1 as string;
		bool forward = (bool)arg2;
		string text2 = text;
		if (text2 == null)
		{
			return;
		}
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		if (!difficultySelections.ContainsKey(text2))
		{
			Debug.LogWarning("Failed to shift setting " + text2 + ", no such key registered in selections");
			return;
		}
		DataContainerDifficultySetting entry = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(text2);
		if (entry == null || entry.mode != SettingMode.String)
		{
			Debug.LogWarning("Failed to shift setting " + text2 + ", no such definition found (" + entry.ToStringNullCheck() + ") or its type isn't right");
			return;
		}
		if (!entry.levelsUsedForUI)
		{
			Debug.LogWarning("Failed to shift setting " + text2 + ", it is not configured to use levels for UI");
			return;
		}
		SortedDictionary<string, OptionLevelDifficulty> levels = entry.levels;
		if (levels == null || levels.Count == 0)
		{
			Debug.LogWarning("Failed to shift setting " + text2 + ", no levels found");
			return;
		}
		Debug.Log("OnSettingShift (" + text2 + ", " + (forward ? "forward" : "back") + ")");
		AudioUtility.CreateAudioEvent("ui_title_option_toggle");
		string keyFirst = levels.Keys.First();
		string text3 = difficultySelections[text2];
		// An empty selection is not stepped; it is reset to the first level in the stored form and
		// this click does nothing more.
		if (string.IsNullOrEmpty(text3))
		{
			if (entry.levelsUsedForInput)
			{
				Debug.LogWarning("Resetting invalid level key for setting " + text2 + ": " + text3 + " -> " + keyFirst);
				difficultySelections[text2] = keyFirst;
			}
			else
			{
				string text4 = levels[keyFirst].valueRaw;
				Debug.LogWarning("Resetting invalid value key for setting " + text2 + " using level " + keyFirst + ": " + text3 + " -> " + text4);
				difficultySelections[text2] = text4;
			}
			OnValueChanged(entry);
		}
		else if (entry.levelsUsedForInput && !levels.ContainsKey(text3))
		{
			Debug.LogWarning("Resetting invalid level key for setting " + text2 + ": " + text3 + " -> " + keyFirst);
			difficultySelections[text2] = keyFirst;
			OnValueChanged(entry);
		}
		else
		{
			// Position is counted in the sorted key order of the levels, matching the ElementAt
			// lookup below.
			int num = 0;
			bool flag = false;
			if (entry.levelsUsedForInput)
			{
				foreach (KeyValuePair<string, OptionLevelDifficulty> item in levels)
				{
					if (item.Key == text3)
					{
						flag = true;
						break;
					}
					num++;
				}
				if (!flag)
				{
					difficultySelections[text2] = keyFirst;
					Debug.LogWarning("Resetting unrecognized level key for setting " + text2 + ": " + text3 + " -> " + keyFirst);
					OnValueChanged(entry);
					return;
				}
			}
			else
			{
				foreach (KeyValuePair<string, OptionLevelDifficulty> item2 in levels)
				{
					if (item2.Value.valueRaw == text3)
					{
						flag = true;
						break;
					}
					num++;
				}
				if (!flag)
				{
					OptionLevelDifficulty optionLevelDifficulty = levels[keyFirst];
					difficultySelections[text2] = optionLevelDifficulty.valueRaw;
					Debug.LogWarning("Shifting setting " + text2 + " with value not matching any level to value from first level (" + keyFirst + "): " + text3 + " -> " + optionLevelDifficulty.valueRaw);
					OnValueChanged(entry);
					return;
				}
			}
			// OffsetAndWrap gives the neighbouring index; ElementAt then walks the sorted
			// dictionary, so the cost grows linearly with level count.
			int num2 = UtilityMath.OffsetAndWrap(num, forward, levels);
			KeyValuePair<string, OptionLevelDifficulty> keyValuePair = levels.ElementAt(num2);
			if (entry.levelsUsedForInput)
			{
				difficultySelections[text2] = keyValuePair.Key;
				if (DataShortcuts.debug.debugOptions)
				{
					Debug.Log("Level change for setting " + text2 + " (" + (forward ? "forward" : "back") + ") | " + text3 + " -> " + difficultySelections[text2] + " | Levels are used for input, selection gets level key " + keyValuePair.Key);
				}
			}
			else
			{
				difficultySelections[text2] = keyValuePair.Value.valueRaw;
				if (DataShortcuts.debug.debugOptions)
				{
					Debug.Log("Level change for setting " + text2 + " (" + (forward ? "forward" : "back") + ") | " + text3 + " -> " + difficultySelections[text2] + " | Levels are not for input, selection gets raw value from level " + keyValuePair.Key);
				}
			}
			OnValueChanged(entry);
		}
	}

	public void OnSettingToggle(object arg)
	{
		string text = arg as string;
		string text2 = text;
		if (text2 == null)
		{
			return;
		}
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		if (!difficultySelections.ContainsKey(text2))
		{
			Debug.LogWarning("Failed to toggle setting " + text2 + ", no such key registered in selections");
			return;
		}
		DataContainerDifficultySetting entry = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(text2);
		if (entry == null || entry.mode != SettingMode.Bool)
		{
			Debug.LogWarning("Failed to toggle setting " + text2 + ", no such definition found (" + entry.ToStringNullCheck() + ") or its type isn't right");
			return;
		}
		// Any value that does not parse as true, including empty, flips to "true".
		bool flag = !SettingUtility.TryParseBool(difficultySelections[text2]);
		difficultySelections[text2] = (flag ? "true" : "false");
		OnValueChanged(entry);
	}

	/// <summary>
	/// Converts a bar position back into a stored value: divide by the same floored multiplier used
	/// when building the bar, then clamp to the parsed limits.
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
		float result = 0f;
		float result2 = 1f;
		bool num = !string.IsNullOrEmpty(entry.valueMin) && SettingUtility.TryParseFloat(entry.valueMin, out result);
		bool flag = !string.IsNullOrEmpty(entry.valueMax) && SettingUtility.TryParseFloat(entry.valueMax, out result2);
		if (!num || !flag)
		{
			Debug.LogWarning("Failed to apply slider change for setting " + settingKey + ", can't parse minimum " + entry.valueMin + " or maximum " + entry.valueMax);
			return;
		}
		string text = difficultySelections[settingKey];
		float num2 = Mathf.Clamp(valueFromBar / Mathf.Max(0.01f, entry.valueVisualMultiplier), result, result2);
		if (DataShortcuts.debug.debugOptions)
		{
			Debug.Log($"Slider change for setting {settingKey} | Min: {result} | Max: {result2} | From bar: {valueFromBar} | Final value (old/new): {text} -> {num2}");
		}
		// Stored with two decimals, so finer bar steps are rounded. For example, 0.456 is stored
		// as "0.46".
		difficultySelections[settingKey] = num2.ToString("F2");
		OnValueChanged(entry);
	}

	/// <summary>
	/// Paints one row from the current selection; without an instance, the row is looked up among
	/// those built by the last rebuild.
	/// </summary>
	public void RedrawValue(string settingKey, CIHelperSetting instance = null)
	{
		string text = settingKey;
		if (text == null)
		{
			return;
		}
		SortedDictionary<string, string> difficultySelections = DifficultyUtility.GetDifficultySelections();
		if (!difficultySelections.ContainsKey(text))
		{
			Debug.LogWarning("Failed to redraw setting " + text + ", no such key registered in selections");
			return;
		}
		DataContainerDifficultySetting entry = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(text);
		if (entry == null)
		{
			Debug.LogWarning("Failed to redraw setting " + text + ", no such definition found");
			return;
		}
		if (instance == null)
		{
			instance = (settingInstances.ContainsKey(text) ? settingInstances[text] : null);
			if (instance == null)
			{
				Debug.LogWarning("Failed to redraw setting " + text + ", no instance found");
				return;
			}
		}
		string text2 = difficultySelections[text];
		bool flag = entry.mode == SettingMode.Bool;
		bool flag2 = entry.mode == SettingMode.Slider;
		bool flag3 = entry.mode == SettingMode.String && entry.levelsUsedForUI;
		if (flag)
		{
			bool flag4 = SettingUtility.TryParseBool(text2);
			instance.toggleButton.UpdateToggle(flag4);
			instance.toggleHoverable.statusOverrideValue = flag4;
			instance.toggleLabel.text = Txt.Get("ui_pause", flag4 ? "options_toggle_label_on" : "options_toggle_label_off");
		}
		else if (flag2)
		{
			CIBar cIBar = instance.sliderBar;
			if (!SettingUtility.TryParseFloat(text2, out var result))
			{
				// An unparseable slider value is drawn as 0.
				result = 0f;
			}
			float num = (cIBar.valueRaw = result * Mathf.Max(0.01f, entry.valueVisualMultiplier));
			if (DataShortcuts.debug.debugOptions)
			{
				Debug.Log($"Redrawing setting {text} (slider) | Raw value: {text2} | UI inputs (raw, normalized, min, max): {cIBar.valueRaw}, {cIBar.valueNormalized}, {cIBar.valueMin}, {cIBar.valueLimit}");
			}
		}
		else
		{
			if (!flag3)
			{
				return;
			}
			int num2 = 0;
			bool flag5 = false;
			SortedDictionary<string, OptionLevelDifficulty> levels = entry.levels;
			if (levels == null)
			{
				return;
			}
			if (entry.levelsUsedForInput)
			{
				foreach (KeyValuePair<string, OptionLevelDifficulty> item in levels)
				{
					if (item.Key == text2)
					{
						flag5 = true;
						break;
					}
					num2++;
				}
				if (flag5)
				{
					OptionLevelDifficulty optionLevelDifficulty = entry.levels[text2];
					// The marker position is capped at index 20, matching the 21-slot track width,
					// so it sits at 8*index minus half the track from the track's centre.
					int num3 = Mathf.Min(20, num2);
					instance.levelLabel.text = (entry.levelsLocalized ? optionLevelDifficulty.textName : optionLevelDifficulty.textCustom);
					instance.levelSpriteIndex.enabled = true;
					instance.levelSpriteIndex.transform.localPosition = instance.levelSpriteBackground.transform.localPosition + new Vector3(8 * num3 - instance.levelSpriteBackground.width * 0.5f, 0f);
				}
				else
				{
					Debug.LogWarning("Encountered unrecognized level key at setting " + text + ", no key " + text2 + " was found among registered levels");
					instance.levelSpriteIndex.enabled = false;
					// An unmatched selection hides the marker and shows the raw stored string as
					// the label.
					instance.levelLabel.text = text2;
				}
				return;
			}
			string key = null;
			foreach (KeyValuePair<string, OptionLevelDifficulty> item2 in levels)
			{
				if (item2.Value.valueRaw == text2)
				{
					flag5 = true;
					key = item2.Key;
					break;
				}
				num2++;
			}
			if (flag5)
			{
				OptionLevelDifficulty optionLevelDifficulty2 = levels[key];
				int num4 = Mathf.Min(20, num2);
				instance.levelLabel.text = (entry.levelsLocalized ? optionLevelDifficulty2.textName : optionLevelDifficulty2.textCustom);
				instance.levelSpriteIndex.enabled = true;
				instance.levelSpriteIndex.transform.localPosition = instance.levelSpriteBackground.transform.localPosition + new Vector3(8 * num4 - instance.levelSpriteBackground.width * 0.5f, 0f);
			}
			else
			{
				Debug.LogWarning("Encountered unrecognized value at setting " + text + ", no value " + text2 + " was found among registered levels");
				instance.levelSpriteIndex.enabled = false;
				instance.levelLabel.text = text2;
			}
		}
	}

	/// <summary>
	/// Instant settings apply as soon as they change; the rest wait for the apply on exit. The row
	/// is redrawn only while the panel is open.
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
	/// After a reset the list is rebuilt, not redrawn, so every row picks up the reset values.
	/// </summary>
	private void ResetAll()
	{
		DifficultyUtility.ResetDifficultySelections();
		RefreshSettingsAll();
	}

	public void RefreshLocalization()
	{
		if (IsEntered())
		{
			CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_difficulty");
			RefreshSettingsAll();
		}
	}
}
