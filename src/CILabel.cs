/*
 * Binds an NGUI label to a text library entry by sector and key. On Start it registers with the
 * text manager and fills the label from the library, while SaveToLibrary writes the label's
 * current text back and reloads the library.
 */
using PhantomBrigade.Data;
using System;
using UnityEngine;

public class CILabel : MonoBehaviour
{
    UILabel labelInternal;
    [NonSerialized]
    string textSectorCustom = string.Empty;
    [NonSerialized]
    string textKeyCustom = string.Empty;
    public string textSector;
    public string textKey;

    /// <summary>
    /// Finds the UILabel on first access and caches it; it stays null if the object has none.
    /// </summary>
    public UILabel label
    {
        get
        {
            if(labelInternal == null) labelInternal = gameObject.GetComponent<UILabel>();
            return labelInternal;
        }
    }

    public void SaveToLibrary()
    {
        if (label != null)
        {
            Debug.Log($"Found label on object {gameObject.name} with content {label.text}, saving it to key {textSector}/{textKey}");
            DataManagerText.TryAddingTextToLibrary(textSector, textKey, label.text);
            DataManagerText.SaveLibrary();
            DataManagerText.LoadLibrary();
        }
    }

    public void ApplyLibraryValue()
    {
        if (gameObject == null || label == null) return;

        string textFromLibrary = DataManagerText.GetText(textSector, textKey);
        label.text = textFromLibrary;

        // The library text is assigned even when it is empty, so a missing entry blanks the label
        // and logs a warning.
        if (string.IsNullOrEmpty(textFromLibrary))
        {
            Debug.LogWarning("Label " + name + " failed to resolve localization text", gameObject);
        }
    }

    public void Start()
    {
        DataManagerText.RegisterLabel(this);
        ApplyLibraryValue();
    }
}
