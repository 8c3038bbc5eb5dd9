/*
 * Holds the preloaded metadata of one mod, together with the scroll element, labels, toggle
 * button, fade widget and selection sprites that show it in a list.
 */
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Functions;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;

public class CIHelperSelectorMod : MonoBehaviour
{
    public ModMetadataPreloaded metadataPreload;

    public CIScrollViewElementSimple scrollElement;

    public UILabel labelHeader;
    public UILabel labelPath;
    public UILabel labelSource;
    public UILabel labelWarnings;
    public CIButton buttonToggle;

    public UIWidget widgetActiveFade;
    public UISprite spriteSelectionFrame;
    public UISprite spriteSelectionOnLoad;
}
