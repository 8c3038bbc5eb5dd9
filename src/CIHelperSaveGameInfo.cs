/*
 * Fills the save details panel for a chosen save. The string Setup looks up the name in the save
 * headers and turns its stored stats into location, state, time and stat texts plus a state image.
 * It hands these to the second Setup, which only writes them into the widgets. SetWarningActive
 * shows or hides a warning whose icon and color depend on the level, and RefreshSaveLimit shows
 * the save count against the limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Data;
using Content.Code.Utility;

public class CIHelperSaveGameInfo : MonoBehaviour
{
    public CIButton buttonConfirm;
    public UILabel labelConfirm;

    public CIButton buttonSecondary;

    public UITexture textureScreenshot;
    public UILabel labelFilename;
    public UILabel labelState;
    public UILabel labelLocation;
    public UILabel labelTime;
    public UILabel labelStats;
    public UILabel labelSaveLimit;
    
    public CIHoverable hoverableWarning;
    public UISprite spriteWarningIcon;
    public UISprite spriteWarningBackground;
    public UILabel labelWarning;

    public Color colorInfo;
    public Color colorWarning;
    public Color colorError;

    /// <summary>
    /// Level 1 selects the warning icon and color and level 2 the error ones, while any other
    /// level, including the default 0, selects the info ones.
    /// </summary>
    public void SetWarningActive(bool active, int level = 0, string text = null)
    {
        hoverableWarning.statusOverrideValue = active;
        labelWarning.text = text;

        string icon = "s_icon_m_check_info";
        Color color = colorInfo;
        if (level == 1)
        {
            icon = "s_icon_m_check_warning";
            color = colorWarning;
        }
        else if (level == 2)
        {
            icon = "s_icon_m_check_error";
            color = colorError;
        }
        spriteWarningIcon.spriteName = icon;
        spriteWarningBackground.color = color;
    }

    public void Setup(string saveName, bool experimental)
    {
        // A null or empty name, or one not found in the headers, leaves the panel as it was.
        if (String.IsNullOrEmpty(saveName))
        {
            return;
        }
        
        Dictionary<string, DataContainerSavedMetadata> saveStats = null;

        saveStats = DataManagerSave.GetSaveHeaders(false);
        if (saveStats == null || !saveStats.ContainsKey(saveName))
        {
            Debug.LogWarning("Failed to find save data " + saveName);
            return;
        }

        DataContainerSavedMetadata saveStat = saveStats[saveName];

        DataContainerOverworldProvinceBlueprint providerBlueprint = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(saveStat.GetStat("provinceCurrent"), true);
        string text_li;

        // A missing or unknown province falls back to a localized unknown text.
        if (providerBlueprint != null)
            text_li = providerBlueprint.textName;
        else
            text_li = DataManagerText.GetText("ui_pause", "save_list_province_unknown", false);

        string text_pr = saveStat.GetStat("provincesControlled"); 
        string text_le = saveStat.GetStat("level"); 

        string text_2 = saveStat.GetStat("units");
        string text_t = saveStat.GetStat("pilots");
        string text_s = saveStat.GetStat("supplies");

        // The five stats go one per line, in this order: provinces, level, units, pilots,
        // supplies.
        string text_v2 = (text_pr + "\n" + 
                        text_le + "\n" + 
                        text_2 + "\n" + 
                        text_t + "\n" + 
                        text_s);

        string text_in = saveStat.GetStat("state");
        var text_st = "—";
        // Any state other than the three known ones keeps the dash and the combat image.
        string texture_key = "save_state_combat";

        if (text_in == "basecrawler")
        {
            text_st = DataManagerText.GetText("ui_pause", "save_list_state_base", false);
            texture_key = "save_state_basecrawler";
        }
        else if (text_in == "overworld")
        {
            text_st = DataManagerText.GetText("ui_pause", "save_list_state_overworld", false);
            texture_key = "save_state_overworld";
        }
        else if (text_in == "combat")
        {
            text_st = DataManagerText.GetText("ui_pause", "save_list_state_combat", false);
            texture_key = "save_state_combat";
        }

        var stateTexture = DataLinkerUI.GetTexture(texture_key);

        // FromFileTime reads timeInSystem as a Windows file time and returns local time.
        var text_i = DateTime.FromFileTime(saveStat.timeInSystem);
        // A zero time shows localized unknown text, and any other time is shown as a two-digit
        // day, month, hour and minute with a full year.
        string time_ing = saveStat.timeInSystem == 0 ? DataManagerText.GetText("ui_pause", "save_list_time_unknown", false) : $"{text_i.Day:00}.{text_i.Month:00}.{text_i.Year} / {text_i.Hour:00}:{text_i.Minute:00}";

        string text_ig = saveStat.GetStat("timeInGame");
        // The in-game time and the real time go on two lines, each led by its own bracketed tag.
        string timeText = "[aa]" + text_ig + "\n" + "[ff]" + time_ing;
        
        Setup(stateTexture, saveName, timeText, text_st, text_li, text_v2);
    }

    public void Setup(Texture2D stateTexture, string saveName, string timeText, string stateText, string locationText, string statText)
    {
        textureScreenshot.mainTexture = stateTexture;
        labelFilename.text = saveName;
        labelTime.text = timeText;
        labelState.text = stateText;
        labelLocation.text = locationText;
        labelStats.text = statText;
    }

    public void RefreshSaveLimit(int saveTotal)
    {
        // Shows, for example, 7/10 when seven saves exist and the limit is ten.
        labelSaveLimit.text = String.Format("{0}/{1}", saveTotal, DataShortcuts.sim.saveMaximumLimit);
    }
}
