/*
 * Drives the navigation bar shared by the overworld and the base, turning tab clicks and hotkeys
 * into game-controller state requests and base sub-view entries. RefreshElementVisibility chooses
 * the visible buttons from unlocked features and combat mode, lays them out left to right and
 * sizes the shadow behind them. Entry and exit branch on whether the game controller state is
 * "basecrawler", marking the button for the current location unavailable. Base tab clicks pass
 * IsTransitionAllowed, queue a "basecrawler" push request through OnClickBase, and open the target
 * view one frame later. UpdateActive maps tab input actions to ForceClick on the available
 * buttons.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using PhantomBrigade;
using PhantomBrigade.Overworld;

public class CIViewOverworldNav : CIView
{
	/// <summary>
	/// Set in Awake. The static On* methods reach the instance through it after checking IsSafe.
	/// </summary>
	public static CIViewOverworldNav ins;

	public UIHideable hideableNav;
	public UIHideable hideableCombat;

	/// <summary>
	/// Moved to positionCombatReady while the base is unlocked and combat mode is on, and to
	/// positionStandard otherwise.
	/// </summary>
	public Transform holderOffset;
	public UISprite spriteShadow;

	/// <summary>
	/// Only the y components are used, as the shadow height. The width comes from the visible
	/// button count.
	/// </summary>
	public Vector2Int shadowDimensionsNormal;
	public Vector2Int shadowDimensionsDeployment;

	public Vector3 positionStandard;
	public Vector3 positionCombatReady;

	private bool locked;
	/// <summary>
	/// Set through SetCombatMode. It decides which buttons RefreshElementVisibility shows.
	/// </summary>
	private bool combat;
	/// <summary>
	/// Cached from the feature check in RefreshElementVisibility. While false, UpdateActive handles
	/// no tab hotkeys.
	/// </summary>
	private bool baseUnlocked;

	public CIButton buttonPause;
	public CIButton buttonWorld;
	public CIButton buttonBaseRoot;
	public CIButton buttonBasePilots;
	public CIButton buttonBaseUnits;
	public CIButton buttonBaseInventory;
	public CIButton buttonBaseWorkshop;
	public CIButton buttonBaseParts;
	public CIButton buttonBriefing;

	public GameObject highlightWorkshop;
	public GameObject highlightUpgrades;

	/// <summary>
	/// Rebuilt from scratch on each refresh, with the pause button always first.
	/// </summary>
	private List<CIButton> buttonsVisible = new List<CIButton>();
	/// <summary>
	/// All of these are hidden before the visible ones are reactivated, and all are made available
	/// again by SetAllBaseButtonsAvailable.
	/// </summary>
	public List<CIButton> buttonsAll;
	public List<CIView> baseViews;

	private static bool IsSafe()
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

		buttonPause.callbackOnClick = new UICallback(OnClickPause);
		buttonWorld.callbackOnClick = new UICallback(OnClickWorld);
		buttonBaseRoot.callbackOnClick = new UICallback(OnClickBaseRoot);
		buttonBasePilots.callbackOnClick = new UICallback(OnClickBasePilots);
		buttonBaseUnits.callbackOnClick = new UICallback(OnClickBaseUnits);
		buttonBaseInventory.callbackOnClick = new UICallback(OnClickBaseInventory);
		buttonBaseWorkshop.callbackOnClick = new UICallback(OnClickBaseWorkshop);
		buttonBaseParts.callbackOnClick = new UICallback(OnClickBaseParts);
		buttonBriefing.callbackOnClick = new UICallback(OnClickBaseBriefing);

		// Views closed together by TryExitBaseViews. Any list assigned in the inspector is
		// replaced here.
		baseViews = new List<CIView> {
			CIViewBasePilots.ins,
			CIViewBaseInventory.ins,
			CIViewBaseUnits.ins,
			CIViewBaseWorkshopV2.ins,
			CIViewBaseBriefingV2.ins,
			CIViewBaseParts.ins,
			CIViewBaseCustomizationRoot.ins
		};
	}

	public override void TryEntry()
	{
		if (entered)
			return;

		base.TryEntry();

		// The same state string picks the matching exit branch in TryExit.
		if (Contexts.sharedInstance.game.gameControllerStateCurrent.s == "basecrawler")
			OnBaseEntry();
		else
			OnWorldEntry();
	}

	public override void TryExit(System.Action callbackOnComplete = null)
	{
		if (!entered)
			return;

		base.TryExit(callbackOnComplete);

		if (Contexts.sharedInstance.game.gameControllerStateCurrent.s == "basecrawler")
			OnBaseExit();
		else
			OnWorldExit();
	}

	protected override void UpdateActive()
	{
		// Outside the base and overworld states there is no context, so no hotkeys are processed.
		string actionContext = GetInputActionContext();
		bool actionContextAvailable = actionContext != null && InputHelper.IsInputAvailableInContext(actionContext);
		if (!actionContextAvailable)
			return;

		bool combatIncoming = Contexts.sharedInstance.persistent.isCombatIncoming;

		var player = InputHelper.player;

		// Placeholder inputs
		if (baseUnlocked)
		{
			// Acts as a toggle. In the world, buttonWorld is unavailable, so the key opens the
			// base root. In the base it returns to the world, unless combat is incoming.
			if (player.GetButtonDown(InputAction.UITabOverworld))
			{
				if (buttonWorld.available)
				{
					if (!combatIncoming)
						buttonWorld.ForceClick();
				}
				else if (buttonBaseRoot.available)
					buttonBaseRoot.ForceClick();
			}
			else if (buttonBasePilots.available && player.GetButtonDown(InputAction.UITabPilots))
				buttonBasePilots.ForceClick();
			else if (buttonBaseUnits.available && player.GetButtonDown(InputAction.UITabUnits))
				buttonBaseUnits.ForceClick();
			else if (buttonBaseInventory.available && player.GetButtonDown(InputAction.UITabInventory))
				buttonBaseInventory.ForceClick();

			if (combatIncoming)
			{
				if (buttonBriefing.available && player.GetButtonDown(InputAction.UITabBriefing))
					buttonBriefing.ForceClick();
			}
			else
			{
				// Workshop and upgrades are disabled in combat mode and should not receive button triggers
				bool workshopActive = buttonBaseWorkshop.gameObject.activeSelf;
				if (workshopActive && buttonBaseWorkshop.available && player.GetButtonDown(InputAction.UITabWorkshop))
					buttonBaseWorkshop.ForceClick();

				bool upgradesAvailable = buttonBaseParts.gameObject.activeSelf;
				if (upgradesAvailable && buttonBaseParts.available && player.GetButtonDown(InputAction.UITabUpgrades))
					buttonBaseParts.ForceClick();
			}
		}
	}

	/// <summary>
	/// Closes every registered base view, optionally keeping one open, by comparing references.
	/// </summary>
	public void TryExitBaseViews(CIView exception = null)
	{
		if (baseViews == null || baseViews.Count == 0)
			return;

		if (exception == null)
		{
			foreach (CIView view in baseViews)
				view.TryExit();
		}
		else
		{
			foreach (CIView view in baseViews)
			{
				if (view == exception)
					continue;

				view.TryExit();
			}
		}
	}

	/// <summary>
	/// Location codes: 1 opens pilots, 3 inventory, 4 workshop and 6 parts. Any other value falls
	/// back to the units view.
	/// </summary>
	public void OnBaseLoaded(int location)
	{
		// Reset button availability
		SetAllBaseButtonsAvailable ();

		if (location == 1)
		{
			CIViewBasePilots.ins.TryEntry();
		}
		else if (location == 3)
		{
			CIViewBaseInventory.ins.TryEntry();
		}
		else if (location == 4)
		{
			CIViewBaseWorkshopV2.ins.TryEntry();
		}
		else if (location == 6)
		{
			CIViewBaseParts.ins.TryEntry();
		}
		else
		{
			CIViewBaseUnits.ins.TryEntry();
		}
	}

	private void SetAllBaseButtonsAvailable()
	{
		for (int i = 0; i < buttonsAll.Count; i++)
		{
			buttonsAll [i].available = true;
		}
	}

	/// <summary>
	/// Makes every button available, then disables the world tab so the current location cannot be
	/// reselected.
	/// </summary>
	public static void OnWorldEntry()
	{
		// This can be accessed in editor mode however if this is accessed even just once in menu state, references will not be set up by Awake
		// Edit mode access results in null access that would otherwise break GameView (crash handler) and continuity system
		if (!IsSafe())
			return;

		ins.SetAllBaseButtonsAvailable ();
		ins.buttonWorld.available = false;
	}

	public static void OnWorldExit()
	{
		// This can be accessed in editor mode however if this is accessed even just once in menu state, references will not be set up by Awake
		// Edit mode access results in null access that would otherwise break GameView (crash handler) and continuity system
		if (!IsSafe())
			return;

		ins.buttonWorld.available = true;
	}

	/// <summary>
	/// Only the base root button is disabled; the individual base tabs stay clickable.
	/// </summary>
	public static void OnBaseEntry()
	{
		if (!IsSafe())
			return;

        ins.buttonBaseRoot.available = false;
		CIViewBaseHeader.ins.TryEntry();
		AudioUtility.CreateAudioEvent ("ambience_crawler");
	}

	/// <summary>
	/// Closes the base views, the header and the info panels, clears the customization filter
	/// history and stops the base audio.
	/// </summary>
	public static void OnBaseExit()
	{
		if (!IsSafe())
			return;

        ins.buttonBaseRoot.available = true;
        ins.SetAllBaseButtonsAvailable();

		// Exit all views under the navigation that are related to the base
		ins.TryExitBaseViews();

		CIViewBaseBackground.ins.TryExit();
		CIViewBaseHeader.ins.TryExit();
		CIViewBasePilotInfo.ins.TryExit();
		CIViewBaseUnitInfo.ins.TryExit();
		CIViewBaseScenarioInfo.ins.TryExit();

		CIViewBaseCustomizationSelector.ins.ResetFilterHistory();

		AudioUtility.CreateAudioEvent ("stop_crawler_audio");
	}

	/// <summary>
	/// Requires free input in the current context. Base state always passes; overworld state passes
	/// only while GameCameraSystem reports active input.
	/// </summary>
	private bool IsTransitionAllowed()
	{
		string actionContext = GetInputActionContext();
		bool actionContextAvailable = actionContext != null && InputHelper.IsInputAvailableInContext(actionContext);
		if (!actionContextAvailable)
			return false;

		string gameControllerState = Contexts.sharedInstance.game.hasGameControllerStateCurrent ? Contexts.sharedInstance.game.gameControllerStateCurrent.s : null;
		if (gameControllerState == "basecrawler")
			return true;
		else if (gameControllerState == "overworld" && GameCameraSystem.IsInputActive())
			return true;
		return false;
	}

	/// <summary>
	/// In the base, "BaseParts" is returned only when that context is on top of the input stack;
	/// otherwise "BaseMain" is used.
	/// </summary>
	private string GetInputActionContext()
	{
		string gameControllerState = Contexts.sharedInstance.game.hasGameControllerStateCurrent ? Contexts.sharedInstance.game.gameControllerStateCurrent.s : null;
		if (gameControllerState == "basecrawler")
		{
			string viewControlContext = InputHelper.GetInputContextAtTop();
			if (viewControlContext == "BaseParts")
				return "BaseParts";
			return "BaseMain";
		}
		else if (gameControllerState == "overworld")
			return "OverworldMain";
		return null;
	}

	private void OnClickPause()
	{
		// Pausing from this button is ignored while a tutorial view is entered.
		if (CIViewTutorial.ins.IsEntered())
			return;

		CIViewPauseRoot.ins.TryEntryAsPause();
	}

	/// <summary>
	/// Queues a pop back to "overworld", unless a pop request is already pending or the state is
	/// already overworld.
	/// </summary>
	private void OnClickWorld()
	{
		// Exit now if the request queue isn't clear
		if (!IsTransitionAllowed())
			return;

		// Get current game controller state
		string gameControllerState = Contexts.sharedInstance.game.gameControllerStateCurrent.s;
		bool requestQueued = Contexts.sharedInstance.game.hasGameControllerStatePopRequest;
		if (requestQueued || string.Equals(gameControllerState, "overworld"))
			return;

		Contexts.sharedInstance.game.ReplaceGameControllerStatePopRequest("overworld");
	}

	private void OnClickBaseRoot()
	{
		// Exit now if the request queue isn't clear
		if (!IsTransitionAllowed())
			return;

		OnClickBase();

		// The target view's TryEntry runs one frame after the click rather than inside it.
		Co.DelayFrames(1, () =>
		{
			CIViewBaseUnits.ins.TryEntry();
		});
	}

	private void OnClickBasePilots()
	{
		// Exit now if the request queue isn't clear
		if (!IsTransitionAllowed())
			return;

		OnClickBase();

		Co.DelayFrames(1, () =>
		{
			CIViewBasePilots.ins.TryEntry();
		});
	}

	/// <summary>
	/// The matching tutorial step bypasses IsTransitionAllowed, and OnClickBase(true) skips its own
	/// copy of that check too.
	/// </summary>
	private void OnClickBaseUnits()
	{
		// Allow exception for pause tutorial own gear navigation (it's a nice touch)
		bool isTutorial = CIViewTutorial.ins.IsTutorialMatching ("base_introduction", 0);
		if (!IsTransitionAllowed() && !isTutorial)
			return;

		OnClickBase(true);

		Co.DelayFrames(1, () =>
		{
			CIViewBaseUnits.ins.TryEntry();
		});
	}

	private void OnClickBaseInventory()
	{
		// Exit now if the request queue isn't clear
		if (!IsTransitionAllowed())
			return;

		OnClickBase();

		Co.DelayFrames(1, () =>
		{
			CIViewBaseInventory.ins.TryEntry();
		});
	}

	private void OnClickBaseWorkshop()
	{
		// Allow exception for initial tutorial (it's a nice touch)
		bool isTutorial = CIViewTutorial.ins.IsTutorialMatching ("overworld_open", 3);
		if (!IsTransitionAllowed() && !isTutorial)
			return;

		OnClickBase(true);

		Co.DelayFrames(1, () =>
		{
			CIViewBaseWorkshopV2.ins.TryEntry();
		});
	}

	private void OnClickBaseParts()
	{
		// Exit now if the request queue isn't clear
		if (!IsTransitionAllowed())
			return;

		OnClickBase();

		Co.DelayFrames(1, () =>
		{
			CIViewBaseParts.ins.TryEntry();
		});
	}

	private void OnClickBaseBriefing()
	{
		// Exit now if the request queue isn't clear
		if (!IsTransitionAllowed())
			return;

		OnClickBase();

		Co.DelayFrames(1, () =>
		{
			CIViewBaseBriefingV2.ins.TryEntry();
		});
	}

	/// <summary>
	/// Does nothing while a pop request is pending or when already in the base. Otherwise it sets
	/// the overworld simulation time scale to zero before queuing the "basecrawler" push.
	/// </summary>
	public void OnClickBase(bool skipTransitionCheck = false)
	{
		// Exit now if the request queue isn't clear
		if (!skipTransitionCheck && !IsTransitionAllowed())
			return;

		// Get current game controller state
		string gameControllerState = Contexts.sharedInstance.game.gameControllerStateCurrent.s;
		bool requestQueued = Contexts.sharedInstance.game.hasGameControllerStatePopRequest;
		if (requestQueued || string.Equals(gameControllerState, "basecrawler"))
			return;
		
		Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale (0f);
		Contexts.sharedInstance.game.ReplaceGameControllerStatePushRequest ("basecrawler");
	}

	public void SetCombatMode(bool combat)
	{
		this.combat = combat;
		RefreshElementVisibility();
	}

	/// <summary>
	/// Feature unlocks are read again on every call, so it must be rerun when features change, as
	/// RefreshFromTutorial does.
	/// </summary>
	public void RefreshElementVisibility()
	{
		buttonsVisible.Clear();
		buttonsVisible.Add(buttonPause);

		bool baseUnlocked = OverworldUtility.IsFeatureUnlocked("feature_base_available");
		this.baseUnlocked = baseUnlocked;
		// The combat-ready offset is used only when the base is unlocked and combat mode is on.
		bool combatBaseCanLeave = baseUnlocked && combat;

		holderOffset.localPosition = combatBaseCanLeave ? (positionCombatReady) : (positionStandard);

		if (baseUnlocked)
		{
			if (!combat)
				buttonsVisible.Add(buttonWorld);

			buttonsVisible.Add(buttonBaseRoot);
			buttonsVisible.Add(buttonBasePilots);
			buttonsVisible.Add(buttonBaseUnits);
			buttonsVisible.Add(buttonBaseInventory);

			bool workshopVisible = combat == false && OverworldUtility.IsFeatureUnlocked("feature_base_workshop");
			if (workshopVisible)
				buttonsVisible.Add(buttonBaseWorkshop);

			bool upgradesVisible = combat == false && OverworldUtility.IsFeatureUnlocked("feature_base_upgrades");
			if (upgradesVisible)
				buttonsVisible.Add(buttonBaseParts);

			// The briefing tab appears only in combat, while the world, workshop and upgrades tabs
			// appear only outside it.
			if (combat)
				buttonsVisible.Add(buttonBriefing);
		}

		foreach (var button in buttonsAll)
		{
			button.gameObject.SetActive(false);
		}

		int shadowLength;

		// Button centres are spaced 80 apart, so three visible buttons sit at x 40, 120 and 200
		// over a 240-wide shadow.
		int buttonWidth = 80;
		int buttonHalfWidth = buttonWidth / 2;

		shadowLength = 0;
		for (int i = 0; i < buttonsVisible.Count; i++)
		{
			var button = buttonsVisible[i];
			button.gameObject.SetActive(true);
			button.transform.localPosition = new Vector3(buttonHalfWidth + buttonWidth * i, 0f, 0f);

			shadowLength += buttonWidth;
		}

		spriteShadow.SetDimensions(shadowLength, combat ? shadowDimensionsDeployment.y : shadowDimensionsNormal.y);

		// Highlights are updated only once a game is loaded. The "world_internal_cta_workshop"
		// memory drives highlightWorkshop, and "world_internal_cta_upgrades" drives
		// highlightUpgrades.
		if (IDUtility.IsGameLoaded())
		{
			PersistentEntity baseEntity = IDUtility.playerBasePersistent;

			bool upgradesRequested = OverworldUtility.IsMemoryPresent(baseEntity, "world_internal_cta_workshop");
			bool partsRequested = OverworldUtility.IsMemoryPresent(baseEntity, "world_internal_cta_upgrades");

			highlightWorkshop.SetActive(upgradesRequested);
			highlightUpgrades.SetActive(partsRequested);
		}
	}

	public static void RefreshFromTutorial()
	{
		// Skips the refresh when no instance has been set yet.
		if (ins == null)
			return;

		ins.RefreshElementVisibility();
	}
}
