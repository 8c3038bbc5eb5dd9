using UnityEngine;

/// <summary>
/// This class extends UILabel with methods of embedding BBCode-adopted links in the text, 
/// register callbacks on link-click events and handle them with real predefined callbacks in one place.
/// </summary>
public static class LabelCallbackUtility
{
    /// <summary>
    /// Registers the on click event callback for the link with given key to be applied when label with key is clicked.
    /// </summary>
    /// <param name="label">Label.</param>
    /// <param name="key">Key.</param>
    /// <param name="callback">Callback.</param>
    public static void RegisterURLCallback (this UILabel label, string key, UICallback callback)
    {
        // Invalid arguments are ignored without error.
        if (label == null || string.IsNullOrEmpty(key) || callback == null)
            return;

        // Reuses an existing linker, so each label has one linker and one press handler for all
        // its keys.
        var linker = label.GetComponent<LabelCallbackLinker>();

        if (linker == null)
            linker = label.gameObject.AddComponent<LabelCallbackLinker>();

        // The linker sits on the label's own object, so its label lookup succeeds.
        linker.RegisterURLCallback(key, callback);
    }
}
