/*
 * Drives the pause menu footer: buttons for credits, privacy, chat, forum, changelog, roadmap, bug
 * reporter and store wishlist, plus a version label and a list of loaded mods. Start wires the
 * buttons and shows either the release or the debug holders, depending on the build type. TryEntry
 * switches between demo and full layouts on each entry, RefreshLocalization writes the version
 * label, and RefreshModDisplay fills the mod list using a shared static StringBuilder.
 */
using System.Collections.Generic;
using System.Text;
using Content.Code.Utility;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld.Systems;
using Rewired;
using UnityEngine;

public class CIViewPauseFooter : CIView, IViewLocalized
{
	public static CIViewPauseFooter ins;

	public Transform offsetHolder;

	public Vector2 offsetFull;

	public Vector2 offsetDemo;

	public List<GameObject> elementsDemo;

	public List<GameObject> elementsFull;

	public CIButton buttonOpenCredits;

	public CIButton buttonOpenPrivacy;

	public CIButton buttonOpenChat;

	public CIButton buttonOpenForum;

	public CIButton buttonOpenChangelog;

	public CIButton buttonOpenRoadmap;

	public CIButton buttonOpenReporter;

	public CIButton buttonOpenWishlist;

	public UILabel labelVersion;

	public GameObject holderMods;

	public UILabel labelMods;

	public float hueRelease;

	public float hueDebug;

	public List<GameObject> holdersRelease;

	public List<GameObject> holdersDebug;

	private static string inputContext = "SharedPause";

	/// <summary>
	/// One builder is shared by all instances and cleared before each use.
	/// </summary>
	private static StringBuilder sb = new StringBuilder();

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
	}

	protected override void Start()
	{
		base.Start();
		buttonOpenPrivacy.callbackOnClick = new UICallback(ExternalLinkHelper.OpenPrivacyURL);
		buttonOpenChat.callbackOnClick = new UICallback(ExternalLinkHelper.OpenChatURL);
		buttonOpenForum.callbackOnClick = new UICallback(ExternalLinkHelper.OpenForumURL);
		buttonOpenChangelog.callbackOnClick = new UICallback(ExternalLinkHelper.OpenChangelogURL);
		buttonOpenRoadmap.callbackOnClick = new UICallback(OnRoadmap);
		buttonOpenReporter.callbackOnClick = new UICallback(OnReporter);
		buttonOpenCredits.callbackOnClick = new UICallback(OnCredits);
		buttonOpenWishlist.callbackOnClick = new UICallback(OnWishlist);
		// The build type is read once, when Start runs; the reporter button's tint and the
		// release/debug holders follow it.
		bool isDebugBuild = Debug.isDebugBuild;
		bool isReleaseBuild = !isDebugBuild;
		buttonOpenReporter.OverrideHue(isReleaseBuild ? hueRelease : hueDebug);
		foreach (GameObject holder in holdersRelease)
		{
			holder.SetActive(isReleaseBuild);
		}
		foreach (GameObject holder in holdersDebug)
		{
			holder.SetActive(isDebugBuild);
		}
	}

	public void RefreshLocalization()
	{
		if (labelVersion != null)
		{
			string buildInfo = BuildInfoHelper.GetBuildInfo();
			// The version shows as 1.3 unless dynamic announcement is enabled, in which case both
			// numbers are parsed from the build info string.
			int versionMajor = 1;
			int versionMinor = 3;
			if (DataShortcuts.debug.enableVersionAnnouncementDynamic)
			{
				BuildInfoHelper.GetVersionNumbersFromString(buildInfo, out versionMajor, out versionMinor, out var _);
			}
			string prefix = Txt.Get("ui_pause", "footer_button_update_prefix");
			// Falls back to "Update" when the localized prefix is missing or empty.
			if (string.IsNullOrEmpty(prefix))
			{
				prefix = "Update";
			}
			labelVersion.text = $"{prefix} {versionMajor}.{versionMinor}";
		}
	}

	public override void TryEntry()
	{
		// The demo flag is read again on each entry, so the wishlist button, offset and element
		// sets always match the current mode.
		if (!entered)
		{
			base.TryEntry();
			bool demoMode = SettingUtility.demoMode;
			buttonOpenWishlist.gameObject.SetActive(demoMode);
			offsetHolder.localPosition = (Vector3)(demoMode ? offsetDemo : offsetFull);
			foreach (GameObject element in elementsDemo)
			{
				element.SetActive(demoMode);
			}
			foreach (GameObject element in elementsFull)
			{
				element.SetActive(!demoMode);
			}
		}
	}

	/// <summary>
	/// Closes the pause root first unless it is in main mode, then opens the reporter view.
	/// </summary>
	public void OnReporter()
	{
		if (!CIViewPauseRoot.ins.mainMode)
		{
			CIViewPauseRoot.ins.TryExit();
		}
		CIViewReporter.ins.TryEntry();
	}

	private void OnRoadmap()
	{
		CIViewRoadmapV2.ins.TryEntry();
	}

	private void OnCredits()
	{
		CIViewCredits.ins.TryEntry();
	}

	private void OnWishlist()
	{
		Application.OpenURL(ExternalLinkHelper.storeURL);
	}

	/// <summary>
	/// Lists loaded mods one per line as name and version, with "?" for an entry lacking metadata.
	/// At most 50 are listed; then "... +" is appended and the loop stops, so 60 mods show 50 lines
	/// and the marker. The holder is hidden when no mods are active or loaded.
	/// </summary>
	public void RefreshModDisplay()
	{
		int modsListed = 0;
		int modsListedLimit = 50;
		if (ModManager.AreModsActive(out var countLoaded) && countLoaded > 0)
		{
			holderMods.SetActive(value: true);
			sb.Clear();
			List<ModLoadedData> loadedMods = ModManager.loadedMods;
			bool isFirst = true;
			foreach (ModLoadedData mod in loadedMods)
			{
				if (isFirst)
				{
					isFirst = false;
				}
				else
				{
					sb.Append("\n");
				}
				if (mod == null || mod.metadata == null)
				{
					sb.Append("?");
				}
				else
				{
					sb.Append(mod.metadata.name + " " + mod.metadata.ver);
				}
				modsListed++;
				if (modsListed >= modsListedLimit)
				{
					sb.Append("\n... +");
					break;
				}
			}
			labelMods.text = sb.ToString();
		}
		else
		{
			holderMods.SetActive(value: false);
		}
	}
}
