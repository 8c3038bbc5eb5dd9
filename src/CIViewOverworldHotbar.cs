/*
 * Drives three overworld interface panels: a hotbar of base abilities with a power gauge, a tools
 * panel that only registers itself, and a timed message log. Each panel stores itself in a static
 * ins field on Awake, which other code uses to reach it. The hotbar rebuilds pooled buttons from
 * the unlocked ability list and then syncs their available and lit state from the available and
 * active lists. Power readings arrive through OnPowerValueChange and are compared on each
 * OnSimulationTime call to detect rising, falling and steady power. The log keeps at most logLimit
 * visible entries, queues the rest, and expires them by unscaled time in its per-frame Redraw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;
using UnityEngine;

/// <summary>
/// Ability buttons are rebuilt only by RedrawAbilityList, so RedrawAbilityStatus and the per-frame
/// input check act on whatever that call last produced.
/// </summary>
public class CIViewOverworldHotbar : CIView {
	public static CIViewOverworldHotbar ins;
	public GameObject featureHolder;
	public CIBar powerBar;
	public UITexture powerStateTexture;
	public UILabel powerStateLabel;
	public UISprite powerStateIcon;
	public UISprite powerStateGlow;
	public Color powerColorGlowFull;
	public Color powerColorGlowEmpty;
	public Color powerColorStateCharging;
	public Color powerColorStateDepleting;
	public Transform buttonHolder;
	public Vector3 buttonPositionBase;
	public Vector3 buttonPositionSpacing;
	public CIButton buttonPrefab;
	public GameObject modeHolder;
	public UILabel modeLabel;
	public UISprite modeSpriteIcon;
	public List<UIWidget> modeWidgetColored;
	public float powerDeltaTextureMultiplier = 0.05f;
	public float powerAnimationTime = 0.65f;

	/// <summary>
	/// Pooled button instances are reused across rebuilds, while the two dictionaries and the
	/// displayed list are cleared and refilled on each rebuild.
	/// </summary>
	private List<CIButton> buttonPool = new List<CIButton>();
	private Dictionary<string, CIButton> buttonInstancesByKey = new Dictionary<string, CIButton>();
	private Dictionary<DataContainerBaseAction, CIButton> buttonInstancesByBlueprint = new Dictionary<DataContainerBaseAction, CIButton>();
	private List<DataContainerBaseAction> blueprintsDisplayed = new List<DataContainerBaseAction>();
	/// <summary>
	/// Written by OnPowerValueChange and read by OnSimulationTime, which copies it into
	/// powerValueEvaluatedLast at the end of each call so the next call can tell whether power
	/// moved.
	/// </summary>
	private float powerValueReceivedLast;
	private float powerValueEvaluatedLast;
	/// <summary>
	/// Holds the last trend state: 0 steady, 1 rising, -1 falling. It starts at -1, so a first
	/// evaluation that finds power falling is not treated as a state change.
	/// </summary>
	private int powerStateLast = -1;
	private float repairJuiceValueReceivedLast;
	private float repairJuiceValueEvaluatedLast;
	private StringBuilder sb = new StringBuilder();

	private static bool IsSafe() {
		return ins != null && UnityEngine.Application.isPlaying;
	}

	protected override void Awake() {
		base.Awake();
		ins = this;
	}

	protected override void Start() {
		base.Start();
	}

	/// <summary>
	/// Returns early when already entered, so the status sync runs only once per entry.
	/// </summary>
	public override void TryEntry() {
		if (entered) {
			return;
		}

		base.TryEntry();

		RedrawAbilityStatus();
	}

	/// <summary>
	/// Keyboard triggering of abilities, active only in the overworld game state and while the
	/// OverworldMain input context accepts input.
	/// </summary>
	protected override void UpdateActive() {
		if (!IDUtility.IsGameState("overworld")) {
			return;
		}
		
		if (!InputHelper.IsInputAvailableInContext("OverworldMain")) {
			return;
		}

		var contextOverworld = Contexts.sharedInstance.overworld;
		if (contextOverworld.hasBaseAbilitiesAvailable) {
			var actions = contextOverworld.baseAbilitiesAvailable.s;
			if (actions != null && actions.Count > 0) {
				// Only abilities that are currently available are checked, and the loop breaks
				// after the first matched input action, so at most one ability start is attempted
				// per frame.
				foreach (var key in actions) {
					var blueprintBase = DataMultiLinker<DataContainerBaseAction>.GetEntry(key);
					if (blueprintBase != null && !string.IsNullOrEmpty(blueprintBase.inputKey)) {
						var blueprintAction = DataMultiLinker<DataContainerInputAction>.GetEntry(blueprintBase.inputKey);
						if (blueprintAction != null && InputHelper.CheckAndConsumeAction(blueprintAction.actionID, "OverworldMain")) {
							Debug.Log($"Attempting action {key} from input action {blueprintBase.inputKey} (ID {blueprintAction.actionID})");
							OnActionStartAttempt(blueprintBase.key);
							break;
						}
					}
				}
			}
		}
	}

	public void OnAbilityUnlock() {
		RedrawAbilityList();
	}

	public void OnAbilityAvailable() {
		RedrawAbilityStatus();
	}

	public void OnAbilityActive() {
		RedrawAbilityStatus();
	}

	/// <summary>
	/// When the available or active list is missing or empty, every button is marked unavailable
	/// and its lit sprite is hidden.
	/// </summary>
	public void RedrawAbilityStatus() {
		var contextOverworld = Contexts.sharedInstance.overworld;
		var actionsAvailable = contextOverworld.hasBaseAbilitiesAvailable ? contextOverworld.baseAbilitiesAvailable.s : null;
		var actionsActive = contextOverworld.hasBaseAbilitiesActive ? contextOverworld.baseAbilitiesActive.s : null;

		bool actionsAvailableValid = actionsAvailable != null && actionsAvailable.Count > 0;
		bool actionsActiveValid = actionsActive != null && actionsActive.Count > 0;

		foreach (var kvp in buttonInstancesByBlueprint) {
			var blueprintKey = kvp.Key.key;
			var button = kvp.Value;

			var available = actionsAvailableValid && actionsAvailable.Contains(blueprintKey);
			var active = actionsActiveValid && actionsActive.Contains(blueprintKey);

			button.available = available;
			var spriteActive = button.TryGetSprite((int) CIButton.Sprite.Lit);
			if (spriteActive != null) {
				spriteActive.gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Keys that resolve to no blueprint are skipped. Keys must be distinct, because Dictionary.Add
	/// throws on a duplicate key.
	/// </summary>
	public void RedrawAbilityList() {
		var entityBase = IDUtility.playerBasePersistent;

		buttonInstancesByBlueprint.Clear();
		buttonInstancesByKey.Clear();
		blueprintsDisplayed.Clear();

		var contextOverworld = Contexts.sharedInstance.overworld;
		var actionsUnlocked = contextOverworld.hasBaseAbilitiesUnlocked ? contextOverworld.baseAbilitiesUnlocked.s : null;

		if (actionsUnlocked != null && actionsUnlocked.Count > 0) {
			foreach (var key in actionsUnlocked) {
				var blueprint = DataMultiLinker<DataContainerBaseAction>.GetEntry(key);
				if (blueprint != null) {
					blueprintsDisplayed.Add(blueprint);
				}
			}

			if (blueprintsDisplayed.Count > 0) {
				// Ascending priority, so a lower priority value places the button earlier in the
				// row.
				blueprintsDisplayed.Sort((DataContainerBaseAction a, DataContainerBaseAction b) => {
					return a.priority.CompareTo(b.priority);
				});
			}
		}
		
		UIHelper.PrepareForPoolIteration(ref buttonPool, out int countAfter, out int siblingIndex, out int activeCount);
		foreach (var blueprint in blueprintsDisplayed) {
			var key = blueprint.key;
			var instance = UIHelper.GetInstanceFromPool(buttonPool, buttonPrefab, buttonHolder, countAfter, ref siblingIndex, ref activeCount);
			buttonInstancesByKey.Add(key, instance);
			buttonInstancesByBlueprint.Add(blueprint, instance);
		
			instance.gameObject.name = key;
			// For example, with activeCount 3, base (0,0,0) and spacing (80,0,0), this button is
			// placed at (160,0,0).
			instance.transform.localPosition = buttonPositionBase + buttonPositionSpacing * (activeCount - 1);
			// The key is carried as the callback argument, and OnActionStartAttemptButton casts it
			// back to a string.
			instance.callbackOnClick = new UICallback(OnActionStartAttemptButton, key);
			instance.tooltipHeader = blueprint.textName;

			{
				// The tooltip is built from up to three sections: linked resource, effect text,
				// and hotkey. A blank line is inserted before a section only when text already
				// precedes it, so a missing section leaves no empty gap.
				sb.Clear();
				if (!string.IsNullOrEmpty(blueprint.resourceKeyLinked)) {
					var blueprintResource = DataMultiLinker<DataContainerResource>.GetEntry(blueprint.resourceKeyLinked);
					if (blueprintResource != null) {
						sb.Append("[aa]");
						sb.Append(Txt.Get("ui_overworld", "hotbar_ability_header_resource"));
						sb.Append(":[ff]\n");
						sb.Append(blueprintResource.textName);
					}
				}
				if (!string.IsNullOrEmpty(blueprint.textDesc)) {
					if (sb.Length > 0) {
						sb.Append("\n\n");
					}
					sb.Append("[aa]");
					sb.Append(Txt.Get("ui_overworld", "hotbar_ability_header_effect"));
					sb.Append(":[ff]\n");
					sb.Append(blueprint.textDesc);
				}
				if (!string.IsNullOrEmpty(blueprint.inputKey)) {
					if (sb.Length > 0) {
						sb.Append("\n\n");
					}

					sb.Append("[aa]");
					sb.Append(Txt.Get("ui_overworld", "hotbar_ability_header_hotkey"));
					sb.Append(":[ff]\n\n");
					var inputText = SettingUtility.GetValueTextForInputAction(blueprint.inputKey);
					sb.Append(inputText);
				}
				
				instance.tooltipContent = sb.ToString();
				instance.tooltipColorCustom = true;
				// The tooltip uses the ability color at half alpha, while the borders, lit sprite
				// and background below use it at full or 0.35 alpha.
				instance.tooltipColor = blueprint.color.WithAlpha(0.5f);
			}
			
			var spriteIcon = instance.TryGetSprite((int) CIButton.Sprite.Icon);
			if (spriteIcon != null) {
				spriteIcon.spriteName = blueprint.icon;
				spriteIcon.MakePixelPerfect();
			}
			
			var spriteBorderStatic = instance.TryGetSprite((int) CIButton.Sprite.BorderStatic);
			if (spriteBorderStatic != null) {
				spriteBorderStatic.color = blueprint.color.WithAlpha(1f);
			}

			var spriteBorderGlow = instance.TryGetSprite((int) CIButton.Sprite.BorderGlow);
			if (spriteBorderGlow != null) {
				spriteBorderGlow.color = blueprint.color.WithAlpha(0.35f);
			}
			
			var spriteActive = instance.TryGetSprite((int) CIButton.Sprite.Lit);
			if (spriteActive != null) {
				spriteActive.color = blueprint.color.WithAlpha(1f);
			}
			
			var spriteBackground = instance.TryGetSprite((int) CIButton.Sprite.Background);
			if (spriteBackground != null) {
				spriteBackground.color = blueprint.color.WithAlpha(1f);
			}
			
			var labelCounter = instance.TryGetLabel((int) CIButton.Label.Primary);
			if (labelCounter != null) {
				// The counter shows an inventory count only for a linked resource other than
				// "battery"; abilities with no resource or the battery resource hide it.
				var labelActive = !string.IsNullOrEmpty(blueprint.resourceKeyLinked) && blueprint.resourceKeyLinked != "battery";
				labelCounter.gameObject.SetActive(labelActive);
				if (labelActive) {
					var count = EquipmentUtility.GetResourceInInventoryRounded(entityBase, blueprint.resourceKeyLinked);
					labelCounter.text = count.ToString();
				}
			}
		}

		// Leftover pool instances are hidden, colliders are refreshed for the new buttons, and the
		// status sync runs last so the new buttons get their available and lit state.
		UIHelper.HideUnusedPoolInstances(buttonPool, activeCount);
		RefreshColliderList();
		RedrawAbilityStatus();
	}

	/// <summary>
	/// Clicks are ignored while OverworldMain input is unavailable. A non-string argument becomes
	/// null, and OnActionStartAttempt rejects it.
	/// </summary>
	public void OnActionStartAttemptButton(object arg) {
		if (!InputHelper.IsInputAvailableInContext("OverworldMain")) {
			return;
		}
		
		var key = arg as string;
		OnActionStartAttempt(key);
	}

	public void OnActionStartAttempt(string key) {
		if (string.IsNullOrEmpty(key)) {
			return;
		}

		var contextOverworld = Contexts.sharedInstance.overworld;
		// No ability can start during an interaction event lock or while a simulation lock
		// countdown is present.
		if (contextOverworld.isInteractionEventLock || contextOverworld.hasSimulationLockCountdown) {
			return;
		}

		var blueprintAction = DataMultiLinker<DataContainerBaseAction>.GetEntry(key, true);
		if (blueprintAction != null) {
			// Abilities with targeting data go to the targeting view instead of starting.
			// Untargeted ones start at once, or only after the confirmation dialog is accepted
			// when the dialog flag is set.
			var targeting = blueprintAction.targeting != null;
			if (!targeting) {
				if (blueprintAction.dialog) {
					CIViewDialogConfirmation.ins.Open(blueprintAction.textDialogHeader, blueprintAction.textDialogContent, () => {
						BaseAbilityUtility.OnAbilityStart(blueprintAction);
					});
				}
				else {
					BaseAbilityUtility.OnAbilityStart(blueprintAction);
				}
			}
			else {
				CIViewOverworldTargeting.ins.EnterTargetedAction(blueprintAction);
			}
		}
	}
	
	/// <summary>
	/// The default color argument is (0,0,0,0). Each colored widget keeps its own alpha and takes
	/// only the RGB from the given color.
	/// </summary>
	public void OnMovementModeChange(bool visible, string text = null, string icon = null, Color color = new Color()) {
		modeHolder.SetActive(visible);
		if (visible) {
			modeLabel.text = text;
			modeSpriteIcon.spriteName = icon;	
			foreach (var widget in modeWidgetColored) {
				widget.color = color.WithAlpha(widget.alpha);
			}
		}
	}

	/// <summary>
	/// The limit is assigned only when it differs beyond rough equality, which avoids redundant
	/// writes to the bar.
	/// </summary>
	public void OnPowerLimitChange(float powerLimit) {
		if (!UtilityMath.RoughlyEqual(powerBar.valueLimit, powerLimit)) {
			powerBar.valueLimit = powerLimit;
		}
	}

	public void OnPowerValueChange(float powerValue) {
		// Charging means strictly higher than the previous reading, so an unchanged value counts
		// as not charging.
		var charging = powerValue - powerValueReceivedLast > 0;
		var limit = powerBar.valueLimit;
		var stateChangeFull = powerValueReceivedLast < powerBar.valueLimit && powerValue >= limit;
		var stateChangeEmpty = powerValueReceivedLast > 0f && powerValue <= 0f;

		powerBar.valueRaw = powerValue;
		powerValueReceivedLast = powerValue;
		
		// The texture scroll is proportional to the absolute power. For example, 40 power times
		// 0.05 gives an offset of 2: the uv x is -2 with no flip when charging, or +2 flipped
		// horizontally otherwise.
		var texOffset = powerValue * powerDeltaTextureMultiplier;
		var texRect = powerStateTexture.uvRect;
		powerStateTexture.uvRect = new Rect(charging ? -texOffset : texOffset, texRect.y, texRect.width, texRect.height);
		powerStateTexture.flip = charging ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
	}

	/// <summary>
	/// Compares the latest received power with the value seen at the previous call. Effects fire
	/// only when the trend state changes. Full or empty is recognised only when the state becomes
	/// steady at roughly the limit or roughly zero.
	/// </summary>
	public void OnSimulationTime() {
		var valueChanged = UnityEngine.Mathf.Approximately(powerValueReceivedLast, powerValueEvaluatedLast);
		var valueIncreased = powerValueReceivedLast > powerValueEvaluatedLast;
		var stateToUse = valueChanged ? 0 : valueIncreased ? 1 : -1;
		
		if (powerStateLast != stateToUse) {
			powerStateLast = stateToUse;
			bool iconActive = !valueChanged;
			if (powerStateIcon.gameObject.activeSelf != iconActive) {
				powerStateIcon.gameObject.SetActive(iconActive);	
			}
			
			if (iconActive) {
				var stateIconKey = valueIncreased ? "s_icon_hotbar_battery_state_up" : "s_icon_hotbar_battery_state_down";
				powerStateIcon.spriteName = stateIconKey;
				powerStateIcon.color = valueIncreased ? powerColorStateCharging : powerColorStateDepleting;
			}
			
			var limit = powerBar.valueLimit;
			// For example, with a limit of 100, power reaching 100 gives state 1. The next call
			// still sees 100, so the state becomes 0 and full is true, which plays the glow, log
			// entry, popup and sound once.
			bool full = valueChanged && UnityEngine.Mathf.Approximately(limit, powerValueReceivedLast);
			bool empty = valueChanged && UnityEngine.Mathf.Approximately(0f, powerValueReceivedLast);
			if (full || empty) {
				OnPowerEdge(full);

				var entityPlayer = IDUtility.playerBaseOverworld;
				var viewPlayer = entityPlayer?.overworldView.view;
				if (viewPlayer != null) {
					viewPlayer.OnPowerEdge(full);
				}
				
				if (full) {
					CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_power_recharged"), "restorative_primary");
					CIViewOverworldPopups.AddPopup("power_full", true, entityPlayer);
					AudioUtility.CreateAudioEvent("ui_map_movement_mode_power_full");
				}
				else {
					CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_power_depleted"), "negative_primary");
					CIViewOverworldPopups.AddPopup("power_empty", true, entityPlayer);
					AudioUtility.CreateAudioEvent("ui_map_movement_mode_power_depleted");
				}
			}
		}
		
		// Runs on every call, including calls with no state change, so each call compares against
		// the immediately preceding reading.
		powerValueEvaluatedLast = powerValueReceivedLast;
	}

	/// <summary>
	/// Any running tween on the glow is cancelled first, so a new edge restarts the fade from full
	/// alpha. The fade ignores time scale, so it still plays while the simulation is paused or
	/// slowed.
	/// </summary>
	private void OnPowerEdge(bool full) {
		powerStateGlow.color = full ? powerColorGlowFull : powerColorGlowEmpty;
		var go = powerStateGlow.gameObject;
		go.SetActive(true);
		LeanTween.cancelIfTweening(go);
		var lean = LeanTween.value(go, 1f, 0f, powerAnimationTime);
		lean.setEase(LeanTweenType.easeInSine);
		lean.setOnUpdate(AnimatePowerGlow);
		lean.setOnComplete(FinishPowerGlow);
		lean.setIgnoreTimeScale(true);
	}

	private void AnimatePowerGlow(float value) {
		powerStateGlow.alpha = value;
	}

	/// <summary>
	/// Runs when the fade completes and hides the glow until the next power edge.
	/// </summary>
	private void FinishPowerGlow() {
		powerStateGlow.gameObject.SetActive(false);
	}

	public void RefreshElementVisibility() {
		var unlockedBase = OverworldUtility.IsFeatureUnlocked("feature_base_available");
		var unlockedAbilities = OverworldUtility.IsFeatureUnlocked("feature_base_abilities");
		// The whole hotbar is shown only when both the base feature and the base abilities feature
		// are unlocked.
		var enableFeature = unlockedBase && unlockedAbilities;
		if (featureHolder.activeSelf != enableFeature) {
			featureHolder.SetActive(enableFeature);
		}
	}
}

/// <summary>
/// Keeps button references and a static instance, with empty per-frame update methods.
/// </summary>
public class CIViewOverworldInternalTools : CIView {
	public static CIViewOverworldInternalTools ins;
	public CIButton buttonHope10, buttonSupplies100, buttonSupplies1000, buttonInventorySeedRandom, buttonInventorySeedFixed, buttonInventorySeedOne, buttonInventoryClear, buttonScenarios;

	private static bool IsSafe() {
		return ins != null && UnityEngine.Application.isPlaying;
	}

	protected override void Awake() {
		base.Awake();
		ins = this;
	}

	protected override void Start() {
		base.Start();
	}

	protected override void UpdateActive() {

	}

	protected override void UpdateInactive() {
	}
}

/// <summary>
/// Entries are drawn newest first. Each fades by age along alphaCurve, and expired entries are
/// replaced from a waiting queue.
/// </summary>
public class CIViewOverworldLog : CIView {
	public static CIViewOverworldLog ins;
	public UILabel label;
	public CIButton buttonClear;
	public Transform holderOffset;
	/// <summary>
	/// With default flat tangents, opacity stays 1 for the first half of an entry's life and then
	/// falls smoothly to 0. At 75 percent of its duration the opacity is about 0.5.
	/// </summary>
	public AnimationCurve alphaCurve = new AnimationCurve(
		new Keyframe(0.0f, 1f),
		new Keyframe(0.5f, 1f),
		new Keyframe(1.0f, 0f));
	public UISprite spriteBackground;
	public int logLimit = 5;
	public float messageDuration = 10f;
	public bool entryAllowed = true;
	private Vector3 positionTarget;
	/// <summary>
	/// SetLocation picks one of these positions as the target, and UpdateActive eases holderOffset
	/// toward it each frame.
	/// </summary>
	public Vector2 positionOverworld = new Vector2(-16f, -220f); 
	public Vector2 positionInventory = new Vector2(-312f, -16f); 
	public Vector2 positionWorkshop = new Vector2(-432f, -16f); 
	public Vector2 positionStats = new Vector2(-432f, -16f); 
	public Vector2 positionCombat = new Vector2(-424f, -16f); 
	/// <summary>
	/// The log holds up to logLimit entries that are being shown. Further messages wait in logQueue
	/// until an entry expires.
	/// </summary>
	private List<LogEntry> log = new List<LogEntry>();
	private List<LogEntry> logQueue = new List<LogEntry>();
	private StringBuilder sb = new StringBuilder();
	private int backgroundHeightTarget = 64;

	private static bool IsSafe() {
		return ins != null && UnityEngine.Application.isPlaying;
	}

	protected override void Awake() {
		base.Awake();
		ins = this;
	}

	protected override void Start() {
		base.Start();
		buttonClear.callbackOnClick = new UICallback(Clear);
		SetLocation(LogLocation.Overworld);
	}

	/// <summary>
	/// Cycled through by AddMessageTest.
	/// </summary>
	List<string> textSamples = new List<string>() {
		"[ffaa99][i]Intercepted:[/i][-] Contact lost with expeditionary force in Svalbard province, requesting reinforcements",
		"Detected a landing site of ejected pilot Ingrid Lund",
		"Received supplies: 1560",
		"Successfully concluded salvaging of the battle site",
		"Received parts:\nHR-12 Lance / Auto rifle\nAsgard H / Body part",
		"Testing comm systems",
		"Enemy patrol A17 has entered sensor range of the base",
		"Enemy patrol A17 has entered recognition range of the base",
		"Enemy patrol A17 has entered observation range of the base",
		"Target lock detected!",
		"Warning! Brace for impact! High velocity projectiles detected!",
		"Master caution, reactor breach detected. ",
	};

	private int textSampleIndex;

	public override void TryEntry() {
		base.TryEntry();
	}

	/// <summary>
	/// Redraw also runs while the panel is inactive, so entries still expire and a new message can
	/// trigger entry.
	/// </summary>
	protected override void UpdateInactive() {
		Redraw();
	}

	protected override void UpdateActive() {
		Redraw();
		
		var position = holderOffset.localPosition;
		if (position != positionTarget) {
			holderOffset.localPosition = UtilityEasing.SmoothOverTime(position, positionTarget, 0.1f, 1f, true);
		}
	}

	/// <summary>
	/// Entries are walked from the highest index down, so removing one does not shift entries not
	/// yet visited. A promoted queued entry is appended at the end and is not processed until the
	/// next pass.
	/// </summary>
	void Redraw() {
		var displayEntries = log.Count > 0;
		var show = displayEntries && entryAllowed;

		if (displayEntries) {
			if (show) {
				sb.Clear();	
			}
			for (int i = log.Count - 1; i >= 0; i--) {
				var entry = log[i];
				var age = TimeCustom.unscaledTime - entry.startTime;
				// An entry with a duration of roughly zero is removed at once, without ever being
				// drawn.
				if (age > entry.duration || UtilityMath.RoughlyEqual(entry.duration, 0f)) {
					log.RemoveAt(i);
					if (logQueue.Count > 0) {
						var entryNext = logQueue[0];
						entryNext.startTime = TimeCustom.unscaledTime;
						log.Add(entryNext);
						logQueue.RemoveAt(0);
					}
					continue;
				}
				var ageRatio = age / entry.duration;
				var opacity = alphaCurve.Evaluate(ageRatio);
				// The time prefix is drawn at 75 percent of the entry's opacity so it stays dimmer
				// than the message.
				var opacitySub = opacity * 0.75f;
				if (show) {
					sb.Append(entry.color.ToHexTagRGB());
					if (!string.IsNullOrEmpty(entry.textStartTime)) {
						sb.Append(UtilityColor.ToHexTagA(opacitySub));
						sb.Append(entry.textStartTime);
					}
					sb.Append(UtilityColor.ToHexTagA(opacity));
					sb.Append(entry.text);
					if (i > 0) {
						sb.Append("[-]\n\n");
					}
				}
			}

			if (show) {
				label.text = sb.ToString();
				// The background target height is the label height plus 48 while shown, and 48
				// while hidden. The sprite height then eases toward that target instead of
				// jumping.
				backgroundHeightTarget = label.height + 48;
			}
			else {
				backgroundHeightTarget = 48;
			}

			var backgroundHeightCurrent = spriteBackground.height;
			if (backgroundHeightCurrent != backgroundHeightTarget) {
				var backgroundHeightNew = UtilityEasing.SmoothOverTime((float) backgroundHeightCurrent, (float) backgroundHeightTarget, 0.1f, 1f, true);
				spriteBackground.height = Mathf.RoundToInt(backgroundHeightNew);
			}
		}

		// Entry and exit follow whether any entries remain and entryAllowed is set, so an emptied
		// log or a disallowed log closes the panel.
		if (!entered && show) {
			TryEntry();
		}

		if (entered && !show) {
			TryExit();
		}
	}

	/// <summary>
	/// Walks textSamples in order, wraps to the first sample after the last, and logs each with the
	/// default duration.
	/// </summary>
	void AddMessageTest() {
		var text = textSamples[textSampleIndex];
		textSampleIndex++;
		if (textSampleIndex == textSamples.Count) {
			textSampleIndex = 0;
		}
		AddMessage(text, Color.white, true, -1f);
	}

	[Serializable]
	public class LogEntry {
		public Color color;
		public float startTime;
		public float duration;
		public string text;
		public string textStartTime;
	}

	public void Clear() {
		log.Clear();
		logQueue.Clear();
	}

	/// <summary>
	/// These overloads all end in the Color overload, which does the actual queuing.
	/// </summary>
	public static void AddMessage(string text, bool appendTime = true, float durationOverride = -1f) {
		AddMessage(text, Color.white, appendTime, durationOverride);
	}
	
	public static void AddMessagePositive(string text) {
		AddMessage(text, "positive_primary", UIColorType.Hover);
	}

	public static void AddMessageWarning(string text) {
		AddMessage(text, "warning_primary", UIColorType.Hover);
	}

	public static void AddMessageNegative(string text) {
		AddMessage(text, "negative_primary", UIColorType.Hover);
	}

	public static void AddMessageFactionColored(string text, string faction) {
		var friendly = CombatUIUtility.IsFactionFriendly(faction);
		AddMessage(text, "negative_primary", UIColorType.Hover);
	}

	public static void AddMessage(string text, string colorKey, UIColorType colorType = UIColorType.Hover, bool appendTime = true) {
		var color = DataHelperUI.GetColorNew(colorKey, colorType);
		AddMessage(text, color, appendTime);
	}
	
	/// <summary>
	/// Messages are dropped silently when no instance exists. Despite the parameter name,
	/// appendTime puts the readable simulation time before the text.
	/// </summary>
	public static void AddMessage(string text, Color color, bool appendTime = true, float durationOverride = -1f) {
		if (ins == null) {
			return;
		}

		var contextOverworld = Contexts.sharedInstance.overworld;
		var timeCurrent = contextOverworld.simulationTime.f;
		var timePrepend = appendTime ? $"{OverworldTimeUtility.GetReadableTime(timeCurrent)} ▼\n" : null;

		var entry = new LogEntry();
		// A positive override is clamped to the range 0.1 to 10: 25 becomes 10 and 0.05 becomes
		// 0.1. Zero or a negative value uses messageDuration instead.
		entry.duration = durationOverride > 0f ? Mathf.Clamp(durationOverride, 0.1f, 10f) : ins.messageDuration;
		entry.startTime = TimeCustom.unscaledTime;
		entry.text = text;
		entry.textStartTime = timePrepend;
		entry.color = color;

		// Only the count is checked here. Queued entries get a fresh start time when promoted in
		// Redraw, so waiting in the queue does not shorten their display time.
		if (ins.log.Count < ins.logLimit) {
			ins.log.Add(entry);
		}
		else {
			ins.logQueue.Add(entry);
		}
	}

	public enum LogLocation {
		Overworld,
		Inventory,
		Workshop,
		Stats,
		Combat
	}

	/// <summary>
	/// A value outside the listed cases leaves the current target unchanged.
	/// </summary>
	public void SetLocation(LogLocation mode) {
		switch (mode) {
			case LogLocation.Overworld:
				positionTarget = positionOverworld;
				break;
			case LogLocation.Workshop:
				positionTarget = positionWorkshop;
				break;
			case LogLocation.Inventory:
				positionTarget = positionInventory;
				break;
			case LogLocation.Stats:
				positionTarget = positionStats;
				break;
			case LogLocation.Combat:
				positionTarget = positionCombat;
				break;
		}
	}

	/// <summary>
	/// Empties both the visible log and the queue, then exits. Otherwise the next Redraw would keep
	/// showing the remaining entries.
	/// </summary>
	public void ClearAndExit() {
		Clear();
		TryExit();
	}
}
