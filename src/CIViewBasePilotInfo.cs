/*
 * Shows a detail panel for one pilot, with its name, callsign, optional header, personality, home,
 * bio, auto-combat memory lines and health bars, and drives the shared "combatSelection" pilot
 * view for the portrait. RedrawForPilot enters the view, fills the labels straight from the entity
 * and stores the pilot's internal name, then calls RefreshView, which looks the pilot up again by
 * that cached name. The cached name must therefore be set before RefreshView runs. The edit button
 * resolves the same name when pressed. SetVerticalOffset only records a value, and UpdateActive
 * eases the holder toward it frame by frame.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;

public class CIViewBasePilotInfo : CIView
{
    /// <summary>
    /// Set in Awake so other views, such as the pilot list, can reach the panel directly.
    /// </summary>
    public static CIViewBasePilotInfo ins;

    public UIHideable hideableMissing;
    public Transform holderOffset;
    public GameObject holderMain;
    public GameObject holderHeader;
    public UILabel labelHeader;
    public UILabel labelName;
    public UILabel labelCallsign;
    public UILabel labelStats;
    public CIHelperPilotHealth helperHealth;
    public CIButton buttonEdit;
    public CIButton buttonAppearanceDevInfo;
    public UITexture texturePortrait;

    [System.NonSerialized]
    public bool editing;
    /// <summary>
    /// Internal name of the last non-null pilot drawn; RefreshView and OnEdit both resolve the
    /// pilot through it, and a null redraw leaves it unchanged.
    /// </summary>
    [System.NonSerialized]
    public string cachedNameInternal;
    /// <summary>
    /// In-mech flag from the last non-null RedrawForPilot call; RefreshView passes it on to the
    /// pilot view.
    /// </summary>
    [System.NonSerialized]
    public bool inMechLast;
    /// <summary>
    /// Last offset given to SetVerticalOffset; UpdateActive adds it to posTarget on the Y axis.
    /// </summary>
    private int offsetVerticalLast;
    /// <summary>
    /// Base local position for holderOffset before the vertical offset is added.
    /// </summary>
    private Vector3 posTarget;

    #region Utility

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    /// <summary>
    /// Each active update moves holderOffset a step closer to its destination, so an offset change
    /// animates instead of jumping.
    /// </summary>
    protected override void UpdateActive()
    {
        base.UpdateActive();

        var posCurrent = holderOffset.localPosition;
        var posDestination = posTarget + new Vector3(0f, offsetVerticalLast, 0f);
        // Unity's Vector3 equality is approximate, so easing stops writing the position once it is
        // close enough.
        if (posCurrent != posDestination)
        {
            holderOffset.localPosition = UtilityEasing.SmoothOverTime(posCurrent, posDestination, 0.1f, 1f);
        }
    }

    protected override void Start()
    {
        base.Start();
        buttonEdit.callbackOnClick = new UICallback(OnEdit);
    }

    /// <summary>
    /// The guard keeps repeated calls from re-entering or re-activating the pilot view;
    /// RedrawForPilot calls this on every redraw.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;
        base.TryEntry();

        PilotView view = PilotView.Get("combatSelection");
        view.SetActive(true);
    }

    /// <summary>
    /// The pilot view is turned off only when the panel was actually entered.
    /// </summary>
    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        base.TryExit(callbackOnComplete);

        PilotView view = PilotView.Get("combatSelection");
        view.SetActive(false);
    }

    #endregion

    #region Data

    /// <summary>
    /// Reused builders, cleared before each use, so redraws do not allocate new ones.
    /// </summary>
    private StringBuilder sb = new StringBuilder();
    private StringBuilder sbDev = new StringBuilder();

    /// <summary>
    /// The editable flag only controls the edit button, and the inMech flag is forwarded to the
    /// pilot view. The panel is entered first, so a redraw also opens it.
    /// </summary>
    public void RedrawForPilot(PersistentEntity pilot, bool editable, string header = null, bool inMech = true)
    {
        TryEntry();

        // With no pilot, the missing notice replaces the header and body, and the edit button is
        // hidden.
        if (pilot == null)
        {
            buttonEdit.gameObject.SetActive(false);

            hideableMissing.SetVisible(true);
            
            holderHeader.SetActive(false);
            holderMain.SetActive(false);
            
            return;
        }

        cachedNameInternal = pilot.nameInternal.s;
        inMechLast = inMech;

        hideableMissing.SetVisible(false);

        holderMain.SetActive(true);
        // The header row appears only for a non-empty header string.
        bool hasHeader = !string.IsNullOrEmpty(header);
        holderHeader.SetActive(hasHeader);
        if (holderHeader.activeSelf)
            labelHeader.text = header;

        // Info

        PhantomBrigade.Data.TextUtility.GetPilotIdentificationText(pilot, out string name, out string callsign);
        labelName.text = name;
        labelCallsign.text = callsign;

        string bio = pilot.hasPilotBio ? pilot.pilotBio.s : null;
        // A stored builtin-bio index in memory takes priority over the pilot's own bio text.
        if (PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryRounded(pilot, "pilot_internal_bio_index", out int bioKey))
        {
            bio = PhantomBrigade.Data.TextUtility.GetPilotBuiltinBioFromIndex(bioKey);
        }
        // A null or whitespace bio falls back to the localized "no bio" text.
        string bioToUse = !string.IsNullOrWhiteSpace(bio) ? bio : PhantomBrigade.Data.Txt.Get("ui_base", "pilot_no_bio");

        float healthLimit = pilot.pilotStats.healthLimit;
        float healthThreshold = pilot.pilotConcussionInputs.concussionThreshold;
        float health = pilot.pilotHealth.f;
        sb.Clear();

        if (pilot.hasPilotPersonality)
        {
            // The personality line is appended only when the key resolves to a data entry.
            var entryPersonality = PhantomBrigade.Data.DataMultiLinker<PhantomBrigade.Data.DataContainerPilotPersonality>.GetEntry(pilot.pilotPersonality.key, true);
            if (entryPersonality != null)
            {
                sb.Append("\n[aa]" + PhantomBrigade.Data.Txt.Get("ui_base", "pilot_info_stats_personality") + " [ff]");
                sb.Append(entryPersonality.textName);
            }
        }

        if (pilot.hasPilotOrigin)
        {
            var entryHomeProvince = PhantomBrigade.Data.DataMultiLinker<PhantomBrigade.Data.DataContainerOverworldProvinceBlueprint>.GetEntry(pilot.pilotOrigin.homeProvince, true);
            if (entryHomeProvince != null)
            {
                sb.Append("\n[aa]" + PhantomBrigade.Data.Txt.Get("ui_base", "pilot_info_stats_home") + " [ff]");
                sb.Append(entryHomeProvince.textName);
                // The settlement name is added to the home line only when the settlement entity
                // exists and has identification.
                var settlement = PhantomBrigade.IDUtility.GetOverworldEntity(pilot.pilotOrigin.homeSettlement);
                if (settlement != null && settlement.hasObjectIdentification)
                {
                    PhantomBrigade.Data.TextUtility.GetOverworldEntityIdentificationText(settlement, out string textName, out string textIndex);
                    sb.Append(PhantomBrigade.Data.Txt.Get("ui_base", "pilot_info_stats_join") + " ");
                    sb.Append(textName);
                }
            }
        }

        // A blank line separates the personality and home lines from the bio.
        sb.Append("\n\n");
        sb.Append(bioToUse);
        sb.Append("\n");

        // Each auto-combat line is added only when its rounded memory value is positive. For
        // example, a kills value rounded to 3 appends a dash line with the combined memory text,
        // while 0 adds nothing.
        PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryRounded(pilot, "pilot_auto_combat_encounters", out int autoCombat);
        if (autoCombat > 0)
        {
            sb.Append("\n— ");
            sb.Append(PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryTextCombined(pilot, "pilot_auto_combat_encounters"));
        }

        PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryRounded(pilot, "pilot_auto_combat_victory", out int winAuto);
        if (winAuto > 0)
        {
            sb.Append("\n— ");
            sb.Append(PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryTextCombined(pilot, "pilot_auto_combat_victory"));
        }

        
        PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryRounded(pilot, "pilot_auto_combat_takedowns", out int takedowns);
        if (takedowns > 0)
        {
            sb.Append("\n— ");
            sb.Append(PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryTextCombined(pilot, "pilot_auto_combat_takedowns"));
        }

        PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryRounded(pilot, "pilot_auto_combat_kills", out int kills);
        if (kills > 0)
        {
            sb.Append("\n— ");
            sb.Append(PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryTextCombined(pilot, "pilot_auto_combat_kills"));
        }

        labelStats.text = sb.ToString();

        // Health

        helperHealth.barPrimary.valueLimit = healthLimit;
        helperHealth.barPrimary.valueRaw = health;

        helperHealth.barThreshold.valueLimit = healthLimit;
        helperHealth.barThreshold.valueRaw = healthThreshold;

        helperHealth.barPrimary.tooltipHeader = PhantomBrigade.Data.Txt.Get("ui_base", "pilot_tooltip_health_header");
        helperHealth.barPrimary.tooltipContent = PhantomBrigade.Data.UnitUtilities.GetPilotHealthTooltip(pilot);

        // Controls

        buttonEdit.gameObject.SetActive(editable);
        // Must run after cachedNameInternal is set above, since RefreshView looks the pilot up by
        // that name.
        RefreshView();
    }

    /// <summary>
    /// Edits the pilot last drawn, resolved by name at click time rather than held as a reference.
    /// </summary>
    private void OnEdit()
    {
        var pilot = PhantomBrigade.IDUtility.GetPersistentEntity(cachedNameInternal);
        CIViewBaseEditor.ins.OnEditStart(pilot);
    }

    /// <summary>
    /// Only stores the value; UpdateActive applies it gradually.
    /// </summary>
    public void SetVerticalOffset(int offsetVertical)
    {
        offsetVerticalLast = offsetVertical;
    }

    #endregion

    #region Display

    /// <summary>
    /// Without appearance data the method returns early, leaving the portrait and dev-info button
    /// as they were.
    /// </summary>
    private void RefreshView()
    {
        PersistentEntity pilot = PhantomBrigade.IDUtility.GetPersistentEntity(cachedNameInternal);
        var appearance = pilot.hasPilotAppearance ? pilot.pilotAppearance.data : null;
        if (appearance == null)
            return;

        // The static portrait texture is hidden; the pilot view receives the pilot and appearance
        // instead.
        texturePortrait.gameObject.SetActive(false);
        var pilotView = PilotView.Get("combatSelection");
        // inMechLast holds the in-mech flag last passed to RedrawForPilot.
        pilotView.OnPilotChanged(pilot, appearance, inMechLast);

        // In developer mode, the dev-info button's tooltip is rebuilt with the entity log,
        // identification indexes and overrides, and appearance details. Otherwise the button is
        // hidden.
        bool enableDevModeInfo = PhantomBrigade.Data.DataShortcuts.debug.developerMode;
        buttonAppearanceDevInfo.gameObject.SetActive(enableDevModeInfo);
        if (enableDevModeInfo)
        {
            sbDev.Clear();
            sbDev.Append(PhantomBrigade.IDUtility.ToLog(pilot));

            var pilotId = pilot.pilotIdentification;
            sbDev.Append("\n\n[aa]Callsign index: [ff]"); sbDev.Append(pilotId.callsignIndex);
            sbDev.Append("\n[aa]Callsign override: [ff]"); sbDev.Append(pilotId.callsignOverride);
            sbDev.Append("\n[aa]Name indexes: [ff]"); sbDev.Append(pilotId.nameIndexPrimary); sbDev.Append(", "); sbDev.Append(pilotId.nameIndexSecondary);
            sbDev.Append("\n[aa]Name override: [ff]"); sbDev.Append(pilotId.nameOverride);

            sbDev.Append("\n\n"); sbDev.Append(PhantomBrigade.Data.UnitUtilities.GetPilotAppearanceTooltip(appearance));
            buttonAppearanceDevInfo.tooltipContent = sbDev.ToString();
        }
    }

    #endregion
}
