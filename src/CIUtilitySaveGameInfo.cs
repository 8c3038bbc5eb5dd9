using System;
using UnityEngine;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Data;
using Content.Code.Utility;

public static class CIUtilitySaveGameInfo
{
    public static void SetupScrollEntry(CIScrollViewElementSimple element, string filename, DataContainerSavedMetadata metadata)
    {
        if (element == null || metadata == null)
        {
            return;
        }
        
        string provinceKey = metadata.GetStat("provinceCurrent");
        // A missing, empty or dash province key skips the lookup and uses the localized unknown
        // text.
        DataContainerOverworldProvinceBlueprint providerBlueprint = !String.IsNullOrEmpty(provinceKey) && provinceKey != "—" ? DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(provinceKey, true) : null;
        string location = providerBlueprint != null ? providerBlueprint.textName : DataManagerText.GetText("ui_pause", "save_list_province_unknown", false);

        // Outside developer mode an autosave shows a localized title, and a non-negative index is
        // formatted into it, so a title containing {0} with index 3 shows the 3.
        if (!String.IsNullOrEmpty(metadata.autosaveTextKey) && !DataShortcuts.debug.developerMode)
        {
            string autosaveTitle = Txt.Get("ui_pause", metadata.autosaveTextKey, false);
            filename = metadata.autosaveIndex >= 0 ? string.Format(autosaveTitle, metadata.autosaveIndex) : autosaveTitle;
        }
        
        string state = metadata.GetStat("state");
        // An unknown state stays as a dash.
        var stateText = "—";
    
        if (state == "basecrawler")
        {
            stateText = DataManagerText.GetText("ui_pause", "save_list_state_base", false);
        }
        else if (state == "overworld")
        {
            stateText = DataManagerText.GetText("ui_pause", "save_list_state_overworld", false);
        }
        else if (state == "combat")
        {
            stateText = DataManagerText.GetText("ui_pause", "save_list_state_combat", false);
        }
        
        DateTime metadataTime = DateTime.FromFileTime(metadata.timeInSystem);
        // A zero time shows localized unknown text instead of a converted file time.
        string realFileTime = metadata.timeInSystem == 0 ? DataManagerText.GetText("ui_pause", "save_list_time_unknown", false) : $"{metadataTime.Day:00}.{metadataTime.Month:00}.{metadataTime.Year} / {metadataTime.Hour:00}:{metadataTime.Minute:00}";
        
        string gameTime = metadata.GetStat("timeInGame");
        
        string timeInfo = "[aa]" + gameTime + "\n" + "[ff]" + realFileTime;

        string stateLocation = stateText + " / " + location;
        
        // A save counts as experimental when the lastExperimentalBuild stat exists at all,
        // whatever its value.
        bool experimental = metadata.StatExists("lastExperimentalBuild");
        
        SetupScrollEntry(element, filename, stateLocation, timeInfo, experimental);
    }

    public static void SetupScrollEntry(CIScrollViewElementSimple element, string filename, string stateLocationText, string timeText, bool isExperimentalBuild)
    {
        if (element == null)
        {
            return;
        }

        if (isExperimentalBuild)
        {
            // An experimental save gets a normal note when the running build is also experimental,
            // and a warning note otherwise.
            if (BuildInfoHelper.IsBuildExperimental())
            {
                stateLocationText = "[b]///[/b] " + DataManagerText.GetText("ui_pause", "save_list_experimental_normal", false) + " — " + stateLocationText;
            }
            else
            {
                stateLocationText = "[b]///[/b] " + DataManagerText.GetText("ui_pause", "save_list_experimental_warning", false) + " — " + stateLocationText;                
            }
        }
        element.SetText(0, filename);
        element.SetText(1, stateLocationText);
        element.SetText(2, timeText);
    }
}
