/*
 * Opens external pages after the player confirms in a dialog. Fixed pages, the data privacy page
 * fetched from the analytics privacy service, and any given address each go through the
 * confirmation dialog with the same header and hue, and the address opens only from the confirm
 * callback.
 */
using UnityEngine;
using UnityEngine.Analytics;

using PhantomBrigade.Data;

public static class ExternalLinkHelper
{
    public static string storeURL = "https://store.steampowered.com/app/553540/Phantom_Brigade/";
    private const string urlChangelog = "https://studio.example/updates/phantom-brigade/patch-1-3-0-0/";

    public static void OpenPrivacyURL()
    {
        CIViewDialogConfirmation.ins.Open(DataManagerText.GetText("ui_pause", "dialog_url_header"),
            DataManagerText.GetText("ui_pause", "dialog_url_text_privacy"), delegate
            {
                // Privacy address is fetched only after confirmation; it opens on success, and
                // failure only logs a warning.
                DataPrivacy.FetchPrivacyUrl(OnURLReceived, OnFailure);
            }, hue: 0.55f);
    }

    public static void OpenChatURL()
    {
        CIViewDialogConfirmation.ins.Open(DataManagerText.GetText("ui_pause", "dialog_url_header"),
            DataManagerText.GetText("ui_pause", "dialog_url_text_chat"), delegate
            {
                Application.OpenURL("https://discord.gg/example-invite");
            }, hue: 0.55f);
    }

    public static void OpenChangelogURL()
    {
        CIViewDialogConfirmation.ins.Open(DataManagerText.GetText("ui_pause", "dialog_url_header"),
            DataManagerText.GetText("ui_pause", "dialog_url_text_changelog"), delegate
            {
                Application.OpenURL(urlChangelog);
            }, hue: 0.55f);
    }

    public static void OpenForumURL()
    {
        CIViewDialogConfirmation.ins.Open(DataManagerText.GetText("ui_pause", "dialog_url_header"),
            DataManagerText.GetText("ui_pause", "dialog_url_text_forum"), delegate
            {
                Application.OpenURL("https://www.reddit.com/r/phantombrigade/");
            }, hue: 0.55f);
    }
    
    /// <summary>
    /// Empty or null input returns without a dialog; otherwise the raw address itself is the dialog
    /// text.
    /// </summary>
    public static void OpenCustomURL(string url)
    {
        if (string.IsNullOrEmpty(url))
            return;

        CIViewDialogConfirmation.ins.Open(DataManagerText.GetText("ui_pause", "dialog_url_header"),
            url, 
            delegate
            {
                Application.OpenURL(url);
            }, hue: 0.55f);
    }

    private static void OnFailure(string reason)
    {
        Debug.LogWarning($"Failed to get data privacy page URL: {reason}");
    }

    private static void OnURLReceived(string url)
    {
        Application.OpenURL(url);
    }
}
