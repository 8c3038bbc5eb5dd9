/*
 * Runs the base screen for editing one pilot's name, callsign, bio, pronouns and appearance, and
 * shows a live preview through the shared "combatSelection" pilot view. OnEditStart reads the
 * pilot entity into the cached fields and input widgets. Each button, input field and arrow row
 * then changes only those cached values and calls RefreshView, which redraws the preview and every
 * row label. OnEditSave writes the cache back to the entity and triggers redraws of other screens,
 * while OnEditCancel drops it. The pilot is found again each time by cachedNameInternal, so that
 * field must be set before save, cancel or refresh runs.
 */
using System.Collections.Generic;
using System.Text;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using Sirenix.OdinInspector;
using UnityEngine;

public class CIViewBaseEditor : CIView, IViewScaled
{
    #region References
    /// <summary>
    /// True only when the singleton has been assigned by Awake and the application is in play mode.
    /// </summary>
    private static bool IsSafe()
    {
        return CIViewBaseEditor.ins != null && Application.isPlaying;
    }
    /// <summary>
    /// Singleton set in Awake, so any later-created instance replaces the earlier one.
    /// </summary>
    public static CIViewBaseEditor ins;
    public CIButton buttonSave, buttonCancel, buttonAppearanceDevInfo, buttonAppearanceRandom;
    public CIButton buttonGenerateName, buttonGenerateCallsign;
    public CIHelperPilotAppearanceProperty propPrefab;
    public Transform propHolder;
    public UIInput inputName, inputCallsign, inputBio;
    /// <summary>
    /// Multiplied into the preset tint colours only for the row swatches in RefreshView; they do
    /// not change the appearance data.
    /// </summary>
    public Color skinTintMultiplier, hairTintMultiplier, eyeTintMultiplier;
    public UISprite spriteBackgroundProperties;
    public UIWidget widgetPortrait;
    public UITexture texturePortrait;
    /// <summary>
    /// When true, RefreshCamera renders the pilot view straight to the screen inside cameraRect;
    /// when false, it renders to a render texture. TryEntry and TryExit switch it.
    /// </summary>
    public bool cameraDirect;
    public int cameraDepth;
    /// <summary>
    /// Viewport rect in 0..1 screen fractions, recomputed from widgetPortrait on every direct
    /// refresh. The default equals the result for a widget a quarter of the screen in size placed
    /// at the screen centre.
    /// </summary>
    public Rect cameraRect = new Rect(0.5f, 0.5f, 0.25f, 0.25f);
    #endregion
    #region Cached Data
    /// <summary>
    /// Internal name of the pilot being edited. Save, cancel, the late refresh and RefreshView use
    /// it to look the entity up again rather than keeping a reference.
    /// </summary>
    [System.NonSerialized] public string cachedNameInternal;
    [System.NonSerialized] public int cachedNameIndexPrimary, cachedNameIndexSecondary;
    /// <summary>
    /// Typed name text. OnEditSave applies it only when it is not blank or whitespace, so clearing
    /// the field keeps the pilot's previous override. OnGenerateName sets it to null.
    /// </summary>
    [System.NonSerialized] public string cachedNameOverride;
    [System.NonSerialized] public int cachedCallsignIndex;
    [System.NonSerialized] public string cachedCallsignOverride;
    /// <summary>
    /// Bio text to be saved. An empty value makes OnEditSave remove the pilot's bio component.
    /// </summary>
    [System.NonSerialized] [TextArea] public string cachedBio;
    /// <summary>
    /// Working copy of the appearance that every arrow handler edits. It is written to the entity
    /// only in OnEditSave.
    /// </summary>
    [System.NonSerialized] public DataBlockPilotAppearance cachedAppearance = new DataBlockPilotAppearance();

    /// <summary>
    /// Pronoun choice in the range 1..3, where RefreshView shows 1 as she, 2 as he and 3 as they.
    /// OnPronouns wraps it, and the save step clamps it before storing.
    /// </summary>
    [System.NonSerialized] public int cachedPronouns = 1;
    #endregion
    #region Sub Views
    public CIHelperPilotAppearanceProperty propPronouns;
    public CIHelperPilotAppearanceProperty propModel;
    public CIHelperPilotAppearanceProperty propSkinTexture;
    public CIHelperPilotAppearanceProperty propSkinColor;
    public CIHelperPilotAppearanceProperty propHairMain;
    public CIHelperPilotAppearanceProperty propHairFacial;
    public CIHelperPilotAppearanceProperty propHairEyebrows;
    public CIHelperPilotAppearanceProperty propHairMainColor;
    public CIHelperPilotAppearanceProperty propHairFacialColor;
    public CIHelperPilotAppearanceProperty propEyeColor;
    public CIHelperPilotAppearanceProperty propAccessoryHeadTop;
    public CIHelperPilotAppearanceProperty propAccessoryHeadTopVariant;
    public CIHelperPilotAppearanceProperty propAccessoryHeadFront;
    public CIHelperPilotAppearanceProperty propAccessoryHeadFrontVariant;
    public CIHelperPilotAppearanceProperty propBlendArchetype;
    public CIHelperPilotAppearanceProperty propBlendBuild;
    public CIHelperPilotAppearanceProperty propBlendFaceVariationNose;
    public CIHelperPilotAppearanceProperty propBlendFaceVariationJaw;
    public CIHelperPilotAppearanceProperty propOverlay;
    public CIHelperPilotAppearanceProperty propOverlayVariant;
    #endregion

    #region State
    /// <summary>
    /// Registers this instance as the static singleton before anything else can query ins.
    /// </summary>
    protected override void Awake() 
    {
        base.Awake();
        CIViewBaseEditor.ins = this;
    }

    /// <summary>
    /// The camera is refreshed only after the view has been entered, so enabling the object before
    /// entry does not change the shared pilot view.
    /// </summary>
    private void OnEnable()
    {
        if (entered)
        {
            RefreshCamera();
        }
    }

    /// <summary>
    /// Runs RefreshCamera again because it reads gameObject.activeSelf, which turns the shared
    /// pilot camera off once this object is inactive after entry.
    /// </summary>
    private void OnDisable()
    {
        if (entered)
        {
            RefreshCamera();
        }
    }

    /// <summary>
    /// Checked every active frame. A consumed Cancel action behaves like the Cancel button and
    /// discards the edits.
    /// </summary>
    protected override void UpdateActive()
    {
        base.UpdateActive();

        if (InputHelper.CheckAndConsumeAction(InputAction.Cancel, null, true))
        {
            OnEditCancel();
        }
    }

    /// <summary>
    /// Connects the buttons, the arrow rows and the text inputs to their handlers. Each row
    /// callback gets a bool that is true for forward and false for back. The onChange lists are
    /// replaced rather than appended to, so only these handlers react to typing.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        buttonSave.callbackOnClick = new UICallback(OnEditSave);
        buttonCancel.callbackOnClick = new UICallback(OnEditCancel);
        buttonAppearanceRandom.callbackOnClick = new UICallback(OnAppearanceRandom);
        buttonGenerateName.callbackOnClick = new UICallback(OnGenerateName);
        buttonGenerateCallsign.callbackOnClick = new UICallback(OnGenerateCallsign);

        propPronouns.Setup("Pronouns", PilotAppearancePropertyType.Text, OnPronouns);
        propModel.Setup("Body", PilotAppearancePropertyType.Text, OnAppearanceModel);
        propSkinTexture.Setup("Skin type", PilotAppearancePropertyType.Text, OnAppearanceSkinTexture);
        propSkinColor.Setup("Skin tone", PilotAppearancePropertyType.Color, OnAppearanceSkinColor);
        propHairMain.Setup("Hair", PilotAppearancePropertyType.Text, OnAppearanceHairMain);
        propHairFacial.Setup("Facial hair", PilotAppearancePropertyType.Text, OnAppearanceHairFacial);
        propHairEyebrows.Setup("Eyebrows", PilotAppearancePropertyType.Text, OnAppearanceHairEyebrows);
        propHairMainColor.Setup("Hair color", PilotAppearancePropertyType.Color, OnAppearanceHairMainColor);
        propHairFacialColor.Setup("Facial hair color", PilotAppearancePropertyType.Color, OnAppearanceHairFacialColor);
        propEyeColor.Setup("Eye color", PilotAppearancePropertyType.Color, OnAppearanceEyeColor);
        propAccessoryHeadTop.Setup("Headgear", PilotAppearancePropertyType.Text, OnAppearanceAccessoryTop);
        propAccessoryHeadTopVariant.Setup("Headgear variant", PilotAppearancePropertyType.Text, OnAppearanceAccessoryTopVariant);
        propAccessoryHeadFront.Setup("Glasses", PilotAppearancePropertyType.Text, OnAppearanceAccessoryFront);
        propAccessoryHeadFrontVariant.Setup("Glasses variant", PilotAppearancePropertyType.Text, OnAppearanceAccessoryFrontVariant);
        propBlendArchetype.Setup("Face preset", PilotAppearancePropertyType.Text, OnBlendArchetype);
        propBlendBuild.Setup("Build", PilotAppearancePropertyType.Text, OnBlendBuild);
        propBlendFaceVariationNose.Setup("Upper face variant", PilotAppearancePropertyType.Text, OnBlendFaceVariationNose);
        propBlendFaceVariationJaw.Setup("Lower face variant", PilotAppearancePropertyType.Text, OnBlendFaceVariationJaw);
        propOverlay.Setup("Overlay", PilotAppearancePropertyType.Text, OnOverlay);
        propOverlayVariant.Setup("Overlay variant", PilotAppearancePropertyType.Text, OnOverlayVariant);

        inputName.onChange = new List<EventDelegate>();
        inputName.onChange.Add(new EventDelegate(OnInputName));
        inputCallsign.onChange = new List<EventDelegate>();
        inputCallsign.onChange.Add(new EventDelegate(OnInputCallsign));
        inputBio.onChange = new List<EventDelegate>();
        inputBio.onChange.Add(new EventDelegate(OnInputBio));
    }

    /// <summary>
    /// Creates a property row from propPrefab under propHolder and sets it up with the given hint,
    /// type and arrow callback.
    /// </summary>
    CIHelperPilotAppearanceProperty AddBlock(string hint, PilotAppearancePropertyType type, System.Action<bool> onDirectionInput)
    {
        var block = UIHelper.CreateUIObject<CIHelperPilotAppearanceProperty>(propPrefab, propHolder);
        block.name = name;
        block.Setup(hint, type, onDirectionInput);
        return block;
    }

    /// <summary>
    /// Sets cameraDirect before RefreshCamera, so the preview appears in the portrait area on
    /// screen. It also pushes the editor's input context.
    /// </summary>
    public override void TryEntry()
    {
        base.TryEntry();
        cameraDirect = true;
        RefreshCamera();
        InputHelper.EnterInputContext("BasePilotEditor");
    }

    /// <summary>
    /// Clears cameraDirect before RefreshCamera, which sends the pilot view back to its render
    /// texture. It then pops the input context that TryEntry pushed.
    /// </summary>
    public override void TryExit(System.Action callbackOnComplete = null)
    {
        base.TryExit(callbackOnComplete);
        cameraDirect = false;
        RefreshCamera();
        InputHelper.ExitInputContext("BasePilotEditor");
    }

    private UIRoot root;
    /// <summary>
    /// Keeps the UI root so RefreshCamera can read the UI resolution from it.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        this.root = root;
    }

    /// <summary>
    /// The pilot camera is on before entry, and after entry only while this object is active. With
    /// direct output, the portrait widget is turned into a screen-fraction rect.
    /// </summary>
    void RefreshCamera()
    {
        var active = !entered || gameObject.activeSelf;
        var pilotView = PilotView.Get("combatSelection");
        pilotView.SetCameraEnabled(active);

        if (cameraDirect)
        {
            // Example: a resolution of 1920x1080 with a 480x270 widget at local position (0, 0)
            // gives sizes 0.25 and 0.25, x = (960 + 0) / 1920 = 0.5 and y = (540 - 0) / 1080 =
            // 0.5.
            var resolution = UIHelper.GetUIResolution(root, false);
            var size = widgetPortrait.localSize;
            float sizeX = size.x / resolution.x;
            float sizeY = size.y / resolution.y;
            var position = widgetPortrait.transform.localPosition;
            float x = (resolution.x / 2f + position.x) / resolution.x;
            // The widget's y offset is subtracted, so a widget placed higher on the UI gives a
            // smaller y fraction, while x grows with the offset.
            float y = (resolution.y / 2f - position.y) / resolution.y;
            cameraRect = new Rect(x, y, sizeX, sizeY);
            pilotView.OutputDirectly(cameraRect, cameraDepth);
        }
        else 
        {
            pilotView.OutputToRenderTexture();
        }
    }
    #endregion
    #region Logic
    /// <summary>
    /// Entities that are not pilots, or that have no appearance component, close the editor without
    /// reading anything. Otherwise the view is entered first, and then every cached field and input
    /// is filled before a single RefreshView.
    /// </summary>
    public void OnEditStart(PersistentEntity pilot)
    {
        if (pilot == null || !pilot.isPilotTag || !pilot.hasPilotAppearance)
        {
            TryExit(null);
            return;
        }

        TryEntry();

        var identification = pilot.pilotIdentification;
        cachedNameInternal = pilot.nameInternal.s;
        cachedNameIndexPrimary = identification.nameIndexPrimary;
        cachedNameIndexSecondary = identification.nameIndexSecondary;
        cachedNameOverride = identification.nameOverride;
        cachedCallsignIndex = identification.callsignIndex;
        cachedCallsignOverride = identification.callsignOverride;

        // A builtin bio index stored in the pilot's memory takes precedence over the stored bio
        // text when filling the field.
        string bio = pilot.hasPilotBio ? pilot.pilotBio.s : string.Empty;
        bool hasBioIndex = PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryRounded(pilot, "pilot_internal_bio_index", out int bioIndex);
        if (hasBioIndex)
        {
            bio = TextUtility.GetPilotBuiltinBioFromIndex(bioIndex);
        }

        // Later edits go to cachedAppearance. The pilot's own appearance is only written again in
        // OnEditSave.
        cachedAppearance.CopyFrom(pilot.pilotAppearance.data);

        // The input fields show the resolved display text, while the caches keep the raw indexes
        // and overrides from the identification component.
        TextUtility.GetPilotIdentificationText(pilot, out string textName, out string textCallsign);
        inputName.value = textName;
        inputCallsign.value = textCallsign;
        inputBio.value = bio;
        cachedBio = bio;

        int pronounValue = 1;
        // A stored pronoun is clamped into 1..3, for example 0 becomes 1 and 5 becomes 3. When no
        // memory value exists the result is 3, and the initial 1 is never used.
        bool pronounResult = PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryRounded(pilot, "pronoun", out pronounValue);
        cachedPronouns = pronounResult ? Mathf.Clamp(pronounValue, 1, 3) : 3;

        RefreshView();
    }

    /// <summary>
    /// Closes the editor first, then applies the cached values to the pilot found again by internal
    /// name. If that lookup fails, a warning is logged and nothing is written.
    /// </summary>
    public void OnEditSave()
    {
        TryExit(null);

        var pilot = IDUtility.GetPersistentEntity(cachedNameInternal);
        if (pilot == null)
        {
            Debug.LogWarning($"Failed to save data to pilot: no entity named {cachedNameInternal}");
            return;
        }

        // Starts from the stored identification and replaces only the values that differ, so dirty
        // records whether ReplacePilotIdentification is needed at all.
        var identification = pilot.pilotIdentification;
        int newNameIndexPrimary = identification.nameIndexPrimary;
        int newNameIndexSecondary = identification.nameIndexSecondary;
        string newNameOverride = identification.nameOverride;
        int newCallsignIndex = identification.callsignIndex;
        string newCallsignOverride = identification.callsignOverride;

        bool dirty = false;
        // The override checks skip blank or whitespace text, and the index checks copy any value
        // that differs.
        if (!string.IsNullOrWhiteSpace(cachedNameOverride) && !string.Equals(cachedNameOverride, newNameOverride))
        {
            newNameOverride = cachedNameOverride;
            dirty = true;
        }
        if (!string.IsNullOrWhiteSpace(cachedCallsignOverride) && !string.Equals(cachedCallsignOverride, newCallsignOverride))
        {
            newCallsignOverride = cachedCallsignOverride;
            dirty = true;
        }
        if (newNameIndexPrimary != cachedNameIndexPrimary)
        {
            newNameIndexPrimary = cachedNameIndexPrimary;
            dirty = true;
        }
        if (newNameIndexSecondary != cachedNameIndexSecondary)
        {
            newNameIndexSecondary = cachedNameIndexSecondary;
            dirty = true;
        }
        if (newCallsignIndex != cachedCallsignIndex)
        {
            newCallsignIndex = cachedCallsignIndex;
            dirty = true;
        }

        // Computes the pilot's current effective bio the same way OnEditStart did, so an unchanged
        // field is detected as no change.
        string bio = pilot.hasPilotBio ? pilot.pilotBio.s : string.Empty;
        bool hasBioIndex = PhantomBrigade.Overworld.OverworldUtility.TryGetMemoryRounded(pilot, "pilot_internal_bio_index", out int bioIndex);
        if (hasBioIndex)
        {
            bio = TextUtility.GetPilotBuiltinBioFromIndex(bioIndex);
        }
        bool newBioExists = !string.IsNullOrEmpty(bio);
        bool oldBioExists = !string.IsNullOrEmpty(cachedBio);
        // On a change, the builtin index is removed first. Otherwise OnEditStart would load the
        // builtin text again the next time and hide the saved bio.
        if (newBioExists != oldBioExists || bio != cachedBio)
        {
            if (hasBioIndex)
            {
                Debug.Log("Removing builtin bio");
                PhantomBrigade.Overworld.OverworldUtility.RemoveMemoryFloat(pilot, "pilot_internal_bio_index");
            }
            // Typed text replaces the bio component, and an empty field removes the component when
            // one exists.
            if (!string.IsNullOrEmpty(cachedBio))
            {
                pilot.ReplacePilotBio(cachedBio);
                Debug.Log("Replacing pilot bio");
            }
            else if (pilot.hasPilotBio)
            {
                Debug.Log("Removing pilot bio");
                pilot.RemovePilotBio();
            }
        }

        if (dirty)
        {
            pilot.ReplacePilotIdentification(newCallsignIndex, newCallsignOverride, newNameIndexPrimary, newNameIndexSecondary, newNameOverride);
        }

        // Copies the cache into the entity's appearance data and then calls Replace, so the
        // component is replaced on the entity rather than only edited in place.
        var app = pilot.pilotAppearance.data;
        app.CopyFrom(cachedAppearance);
        pilot.ReplacePilotAppearance(app);
        
        var pilotView = PilotView.Get("combatSelection");
        pilotView.OnPilotChanged(pilot, null, false, true, null, null, -1f);

        // Clamped again before storing the value as the "pronoun" memory float, the same key
        // OnEditStart reads.
        cachedPronouns = Mathf.Clamp(cachedPronouns, 1, 3);
        
        PhantomBrigade.Overworld.OverworldUtility.SetMemoryFloat(pilot, "pronoun", cachedPronouns);

        // The pilot list and info view are redrawn three frames later in OnEditSaveLate, while the
        // HQ pilot helper is redrawn at once below.
        Co.DelayFrames(3, OnEditSaveLate);

        HQHelperRoot.ins.helperPilots.RedrawPilot(pilot);
    }

    /// <summary>
    /// Looks the pilot up again after the delay, because the entity may no longer exist. It redraws
    /// the pilot list if that view is entered, and the info view only when it shows this same
    /// pilot.
    /// </summary>
    void OnEditSaveLate()
    {
        var pilot = IDUtility.GetPersistentEntity(cachedNameInternal);
        if (pilot == null)
        {
            Debug.LogWarning($"Failed to refresh pilot UI: no entity named {cachedNameInternal}");
            return;
        }

        if (CIViewBasePilots.ins.IsEntered())
        {
            CIViewBasePilots.ins.RedrawPilotListPartially();
        }

        if (CIViewBasePilotInfo.ins.IsEntered() && CIViewBasePilotInfo.ins.cachedNameInternal == pilot.nameInternal.s)
        {
            CIViewBasePilotInfo.ins.RedrawForPilot(pilot, true, null, true);
        }
    }

    /// <summary>
    /// Closes the editor without writing anything. If the info view shows this pilot, it redraws
    /// that view from the entity's stored data.
    /// </summary>
    public void OnEditCancel()
    {
        TryExit(null);

        var pilot = IDUtility.GetPersistentEntity(cachedNameInternal);
        if (pilot == null)
        {
            Debug.LogWarning($"Failed to cancel editing: no entity named {cachedNameInternal}");
            return;
        }

        if (CIViewBasePilotInfo.ins.IsEntered() && CIViewBasePilotInfo.ins.cachedNameInternal == pilot.nameInternal.s)
        {
            CIViewBasePilotInfo.ins.RedrawForPilot(pilot, true, null, true);
        }
    }

    /// <summary>
    /// The developer info button is shown only in developer mode. Its tooltip is the pilot's log
    /// text, a blank line, then the tooltip for the cached appearance, which may still be unsaved.
    /// </summary>
    void UpdateAppearanceInfo()
    {
        bool debugMode = DataShortcuts.debug.developerMode;
        buttonAppearanceDevInfo.gameObject.SetActive(debugMode);
        if (debugMode)
        {
            sbDev.Clear();
            var pilot = IDUtility.GetPersistentEntity(cachedNameInternal);
            if (pilot != null)
            {
                sbDev.Append(IDUtility.ToLog(pilot));
            }
            sbDev.Append("\n\n");
            sbDev.Append(UnitUtilities.GetPilotAppearanceTooltip(cachedAppearance));
            buttonAppearanceDevInfo.tooltipContent = sbDev.ToString();
        }
    }

    /// <summary>
    /// Takes a random pair of name indexes and clears the name override, so the indexes define the
    /// name unless text typed later sets a new override.
    /// </summary>
    void OnGenerateName()
    {
        TextUtility.GetRandomPilotIdentificationIndexes(out var indexPrimary, out var indexSecondary, out var callsign);
        cachedNameIndexPrimary = indexPrimary;
        cachedNameIndexSecondary = indexSecondary;
        cachedNameOverride = null;
        string name = TextUtility.GetPilotNameTextFromIndexes(indexPrimary, indexSecondary);
        inputName.value = name;
    }

    /// <summary>
    /// Uses the same random draw as OnGenerateName but keeps only the callsign index, and clears
    /// the callsign override.
    /// </summary>
    void OnGenerateCallsign()
    {
        TextUtility.GetRandomPilotIdentificationIndexes(out var indexPrimary, out var indexSecondary, out var indexCallsign);
        cachedCallsignIndex = indexCallsign;
        cachedCallsignOverride = null;
        string callsign = TextUtility.GetPilotCallsignTextFromIndex(indexCallsign);
        inputCallsign.value = callsign;
    }

    /// <summary>
    /// Steps through the range 1..3 with wraparound: forward from 3 goes to 1, and back from 1 goes
    /// to 3.
    /// </summary>
    void OnPronouns(bool forward)
    {
        cachedPronouns += forward ? 1 : -1;
        if (cachedPronouns > 3)
        {
            cachedPronouns = 1;
        }
        else if (cachedPronouns < 1)
        {
            cachedPronouns = 3;
        }
        RefreshView();
    }

    /// <summary>
    /// Replaces the cached appearance with random values from the pilot settings, then redraws.
    /// Name, bio and pronouns stay unchanged.
    /// </summary>
    void OnAppearanceRandom()
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        db.RandomizePilotAppearance(cachedAppearance, true, null);
        RefreshView();
    }

    /// <summary>
    /// Toggles the model whichever direction is pressed: "model_f" becomes "model_m", and any other
    /// value becomes "model_f". Facial hair is cleared on each switch.
    /// </summary>
    void OnAppearanceModel(bool forward)
    {
        string nextModel = cachedAppearance.model == "model_f" ? "model_m" : "model_f";
        cachedAppearance.model = nextModel;
        cachedAppearance.hairFacial = null;
        RefreshView();
    }

    void OnAppearanceHairMain(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string hair = cachedAppearance.hairMain;
        // Moves the hair key one step in the chosen direction through the settings' hair entries.
        hair = db.GetShiftedResourceKey<CharacterHairData>(hair, forward, false, 1, null, -1f, db.hairMain);
        cachedAppearance.hairMain = hair;
        RefreshView();
    }

    void OnAppearanceHairFacial(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string hairFacial = cachedAppearance.hairFacial;
        hairFacial = db.GetShiftedResourceKey<CharacterHairData>(hairFacial, forward, true, 1, null, -1f, db.hairFacial);
        cachedAppearance.hairFacial = hairFacial;
        RefreshView();
    }

    void OnAppearanceHairEyebrows(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string hairEyebrows = cachedAppearance.hairEyebrows;
        // Eyebrows are stepped through the eyebrow containers with GetShiftedKey and no filter.
        hairEyebrows = db.GetShiftedKey<DataContainerPilotEyebrows>(hairEyebrows, forward, true, db.hairEyebrows, null);
        cachedAppearance.hairEyebrows = hairEyebrows;
        RefreshView();
    }

    void OnAppearanceSkinTexture(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string skinMain = cachedAppearance.skinMain;
        // The current model is passed in with the skin key, and the result comes from the
        // settings' skin textures.
        skinMain = db.GetShiftedResourceKey<CharacterSkinTexturesData>(skinMain, forward, false, 1, cachedAppearance.model, -1f, db.skinsMain);
        cachedAppearance.skinMain = skinMain;
        RefreshView();
    }

    void OnAppearanceSkinColor(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string skinTint = cachedAppearance.skinTintPreset;
        // The predicate accepts only non-null presets marked selectable.
        skinTint = db.GetShiftedKey<DataContainerPilotTintSkin>(
            skinTint,
            forward,
            false,
            db.skinTints,
            (x) => x != null && x.selectable);
        cachedAppearance.skinTintPreset = skinTint;
        RefreshView();
    }

    void OnAppearanceHairMainColor(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string hairTint = cachedAppearance.hairMainTintPreset;
        hairTint = db.GetShiftedKey<DataContainerPilotTintHair>(
            hairTint, 
            forward, 
            false, 
            db.hairTints,
            (x) => x != null && x.selectable);
        cachedAppearance.hairMainTintPreset = hairTint;
        // Changing the main hair colour also sets the facial hair colour to the same preset. The
        // facial row can change it separately afterwards.
        cachedAppearance.hairFacialTintPreset = hairTint;
        RefreshView();
    }

    void OnAppearanceHairFacialColor(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string hairTint = cachedAppearance.hairFacialTintPreset;
        hairTint = db.GetShiftedKey<DataContainerPilotTintHair>(
            hairTint, 
            forward, 
            false, 
            db.hairTints,
            (x) => x != null && x.selectable);
        cachedAppearance.hairFacialTintPreset = hairTint;
        RefreshView();
    }

    void OnAppearanceEyeColor(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string eyeTint = cachedAppearance.eyesTintPreset;
        eyeTint = db.GetShiftedKey<DataContainerPilotTintEyes>(
            eyeTint, 
            forward, 
            false, 
            db.eyeTints,
            (x) => x != null && x.selectable);
        cachedAppearance.eyesTintPreset = eyeTint;
        RefreshView();
    }

    void OnAppearanceAccessoryTop(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string key = cachedAppearance.accessoryHeadTop;
        // Choosing a new headgear resets its variant. When the new entry has variants, the first
        // key the dictionary yields becomes the variant, and otherwise the variant stays null.
        key = db.GetShiftedPrefabKey<DataContainerPilotAccessoryHeadTop>(key, forward, true, 1, db.accessoriesHeadTop);
        cachedAppearance.accessoryHeadTop = key;
        cachedAppearance.accessoryHeadTopVariant = null;
        if (!string.IsNullOrEmpty(key))
        {
            var container = db.accessoriesHeadTop[key];
            var variants = container?.variants;
            if (variants != null && variants.Count > 0)
            {
                cachedAppearance.accessoryHeadTopVariant = System.Linq.Enumerable.First(variants.Keys);
            }
        }
        RefreshView();
    }

    void OnAppearanceAccessoryTopVariant(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string key = cachedAppearance.accessoryHeadTop;
        // Variants come from the currently chosen headgear. When none is chosen, or its key is not
        // in the settings, null is passed to GetShiftedKey.
        var dictContainer = DataLinker<DataContainerSettingsPilot>.data.accessoriesHeadTop;
        var variants = 
            !string.IsNullOrEmpty(key) && dictContainer.ContainsKey(key) ?
            dictContainer[key]?.variants :
            null;
        key = cachedAppearance.accessoryHeadTopVariant;
        key = db.GetShiftedKey<DataBlockPilotAccessoryVariant>(key, forward, false, variants, null);
        cachedAppearance.accessoryHeadTopVariant = key;
        RefreshView();
    }

    void OnAppearanceAccessoryFront(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string key = cachedAppearance.accessoryHeadFront;
        // Works the same way as the headgear handler, using the glasses containers and the front
        // variant field.
        key = db.GetShiftedPrefabKey<DataContainerPilotAccessoryHeadFront>(key, forward, true, 1, db.accessoriesHeadFront);
        cachedAppearance.accessoryHeadFront = key;
        cachedAppearance.accessoryHeadFrontVariant = null;
        if (!string.IsNullOrEmpty(key))
        {
            var container = db.accessoriesHeadFront[key];
            var variants = container?.variants;
            if (variants != null && variants.Count > 0)
            {
                cachedAppearance.accessoryHeadFrontVariant = System.Linq.Enumerable.First(variants.Keys);
            }
        }
        RefreshView();
    }

    void OnAppearanceAccessoryFrontVariant(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string key = cachedAppearance.accessoryHeadFront;
        // Looks up variants from the selected glasses. When no glasses are chosen or the key is
        // unknown, null is passed instead of a dictionary.
        var dictContainer = DataLinker<DataContainerSettingsPilot>.data.accessoriesHeadFront;
        var variants = 
            !string.IsNullOrEmpty(key) && dictContainer.ContainsKey(key) ?
            dictContainer[key]?.variants :
            null;
        key = cachedAppearance.accessoryHeadFrontVariant;
        key = db.GetShiftedKey<DataBlockPilotAccessoryVariant>(key, forward, false, variants, null);
        cachedAppearance.accessoryHeadFrontVariant = key;
        RefreshView();
    }

    void OnBlendArchetype(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string key = cachedAppearance.blendPresetArchetype;
        // Steps the face preset key through the archetype blend presets. RefreshView later shows
        // this key through the prefix map instead of an index.
        key = db.GetShiftedKey<DataBlockPilotBlendPresetSplit>(key, forward, true, db.blendPresetsArchetypes, null);
        cachedAppearance.blendPresetArchetype = key;
        RefreshView();
    }

    void OnBlendFaceVariationNose(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string key = cachedAppearance.blendPresetFaceVariationNose;
        key = db.GetShiftedKey<DataBlockPilotBlendPresetUnified>(key, forward, true, db.blendPresetsFaceVariationNose, null);
        cachedAppearance.blendPresetFaceVariationNose = key;
        RefreshView();
    }

    void OnBlendFaceVariationJaw(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string key = cachedAppearance.blendPresetFaceVariationJaw;
        key = db.GetShiftedKey<DataBlockPilotBlendPresetUnified>(key, forward, true, db.blendPresetsFaceVariationJaw, null);
        cachedAppearance.blendPresetFaceVariationJaw = key;
        RefreshView();
    }

    void OnBlendBuild(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        string key = cachedAppearance.blendPresetBuild;
        key = db.GetShiftedKey<DataBlockPilotBlendPresetUnified>(key, forward, true, db.blendPresetsBuilds, null);
        cachedAppearance.blendPresetBuild = key;
        RefreshView();
    }

    /// <summary>
    /// Cycles through the portrait texture keys exposed under "pilotPortraits". Index -1 stands for
    /// no portrait, both when IndexOf finds no key and after wrapping, and maps to null.
    /// </summary>
    void OnOverlay(bool forward)
    {
        string key = cachedAppearance.portrait;
        var dictionaryKeys = TextureManager.GetExposedTextureKeys("pilotPortraits");
        // With no keys loaded, the portrait is cleared and the method returns before RefreshView.
        if (dictionaryKeys == null || dictionaryKeys.Count == 0)
        {
            Debug.LogWarning("No loaded portrait keys available");
            cachedAppearance.portrait = null;
            return;
        }
        var index = dictionaryKeys.IndexOf(key);
        index = UtilityMath.OffsetAndWrap(index, forward, -1, dictionaryKeys.Count - 1);
        key = index == -1 ? null : dictionaryKeys[index];
        cachedAppearance.portrait = key;
        RefreshView();
    }

    void OnOverlayVariant(bool forward)
    {
        var db = DataLinker<DataContainerSettingsPilot>.data;
        // The overlay variants are stepped through with GetShiftedKey without a filter.
        var dictContainer = DataLinker<DataContainerSettingsPilot>.data.overlayVariants;
        string key = cachedAppearance.portraitVariant;
        key = db.GetShiftedKey<DataBlockOverlayVariant>(key, forward, false, dictContainer, null);
        cachedAppearance.portraitVariant = key;
        RefreshView();
    }

    /// <summary>
    /// Each change to the name field becomes the name override, including text set through
    /// inputName.value.
    /// </summary>
    void OnInputName()
    {
        cachedNameOverride = inputName.value;
    }

    void OnInputCallsign()
    {
        cachedCallsignOverride = inputCallsign.value;
    }

    /// <summary>
    /// The bio cache follows the field, and OnEditSave compares it with the pilot's effective bio.
    /// </summary>
    void OnInputBio()
    {
        cachedBio = inputBio.value;
    }
    #endregion
    #region Refresh
    /// <summary>
    /// Builds the key "pilot_edit_value_a" for true or "pilot_edit_value_b" for false, and returns
    /// its localized text from "ui_base".
    /// </summary>
    string GetTextForABValue(bool value)
    {
        string key = "pilot_edit_value_" + (value ? "a" : "b");
        return Txt.Get("ui_base", key, false);
    }

    /// <summary>
    /// Sends the cached appearance to the preview, then redraws every row label and swatch from the
    /// cache. Every handler calls it after a change, and OnEditStart calls it once after loading.
    /// </summary>
    public void RefreshView()
    {
        UpdateAppearanceInfo();
        DataContainerSettingsPilot settings = DataLinker<DataContainerSettingsPilot>.data;
        DataBlockPilotAppearance appearance = cachedAppearance;
        var pilotView = PilotView.Get("combatSelection");

        var pilot = IDUtility.GetPersistentEntity(cachedNameInternal);
        // An empty or null editing personality override becomes null.
        string personalityKey = !string.IsNullOrEmpty(settings.pilotPersonalityOverrideEditing) ? settings.pilotPersonalityOverrideEditing : null;
        // Only "model_m" and "model_f" count as balanced models. They enable the body, skin, hair,
        // eye and blend rows and use the editor animation speed, while any other model plays at
        // speed 1.
        bool hasBalancedModel = appearance.model == "model_m" || appearance.model == "model_f";
        float animSpeed = hasBalancedModel ? DataShortcuts.pilots.pilotAnimationSpeedEditor : 1f;
        pilotView.OnPilotChanged(pilot, cachedAppearance, false, false, personalityKey, null, animSpeed);

        propModel.SetAvailable(hasBalancedModel);
        propSkinTexture.SetAvailable(hasBalancedModel);
        propSkinColor.SetAvailable(hasBalancedModel);
        propHairMain.SetAvailable(hasBalancedModel);
        propHairFacial.SetAvailable(hasBalancedModel);
        propHairEyebrows.SetAvailable(hasBalancedModel);
        propHairMainColor.SetAvailable(hasBalancedModel);
        propHairFacialColor.SetAvailable(hasBalancedModel);
        propEyeColor.SetAvailable(hasBalancedModel);
        propBlendArchetype.SetAvailable(hasBalancedModel);
        propBlendBuild.SetAvailable(hasBalancedModel);
        propBlendFaceVariationNose.SetAvailable(hasBalancedModel);
        propBlendFaceVariationJaw.SetAvailable(hasBalancedModel);

        string pronounsDisplayIndex = "—";
        if (cachedPronouns == 1) { pronounsDisplayIndex = Txt.Get("ui_base", "pilot_edit_pronouns_she", false); }
        else if (cachedPronouns == 2) { pronounsDisplayIndex = Txt.Get("ui_base", "pilot_edit_pronouns_he", false); }
        else if (cachedPronouns == 3) { pronounsDisplayIndex = Txt.Get("ui_base", "pilot_edit_pronouns_they", false); }
        propPronouns.OnRedrawFromText(pronounsDisplayIndex);

        string modelDisplayIndex = GetTextForABValue(appearance.model == "model_f");
        propModel.OnRedrawFromText(modelDisplayIndex);

        // The A or B text depends on whether the skin key contains "skin_a", and a suffix follows.
        // For example, "skin_a_alt" shows the A text followed by "2", and a key without "_alt"
        // gets "1".
        string skinTexDisplayIndex = GetTextForABValue(!string.IsNullOrEmpty(appearance.skinMain) && appearance.skinMain.Contains("skin_a"));
        if (!string.IsNullOrEmpty(appearance.skinMain))
        {
            skinTexDisplayIndex += appearance.skinMain.Contains("_alt") ? "2" : "1";
        }
        propSkinTexture.OnRedrawFromText(skinTexDisplayIndex);

        // Falls back to white when no preset is set or the key is unknown. The alpha is forced to
        // 1 after the multiplier is applied, so only RGB reaches the swatch.
        Color skinTintColor = Color.white;
        if (!string.IsNullOrEmpty(cachedAppearance.skinTintPreset))
        {
            string key = cachedAppearance.skinTintPreset;
            if (DataShortcuts.pilots.skinTints.TryGetValue(key, out DataContainerPilotTintSkin container))
            {
                skinTintColor = container.color;
            }
        }

        Color skinTintColorDisplay = (skinTintColor * skinTintMultiplier).WithAlpha(1f);
        propSkinColor.OnRedrawFromColor(skinTintColorDisplay);

        string hairIndex = settings.GetKeyIndexFormatted(appearance.hairMain, settings.hairMain);
        propHairMain.OnRedrawFromText(hairIndex);

        string hairFacialIndex = settings.GetKeyIndexFormatted(appearance.hairFacial, settings.hairFacial);
        propHairFacial.OnRedrawFromText(hairFacialIndex);

        string hairEyebrowsIndex = settings.GetKeyIndexFormatted(appearance.hairEyebrows, settings.hairEyebrows);
        propHairEyebrows.OnRedrawFromText(hairEyebrowsIndex);

        Color hairTintColor = Color.white;
        if (!string.IsNullOrEmpty(cachedAppearance.hairMainTintPreset))
        {
            string key = cachedAppearance.hairMainTintPreset;
            if (DataShortcuts.pilots.hairTints.TryGetValue(key, out DataContainerPilotTintHair container))
            {
                hairTintColor = container.color;
            }
        }
        Color hairTintColorDisplay = (hairTintColor * hairTintMultiplier).WithAlpha(1f);
        propHairMainColor.OnRedrawFromColor(hairTintColorDisplay);

        // Facial hair colour defaults to the main hair colour found above when its own preset is
        // empty or unknown.
        Color hairFacialTintColor = hairTintColor;
        if (!string.IsNullOrEmpty(cachedAppearance.hairFacialTintPreset))
        {
            string key = cachedAppearance.hairFacialTintPreset;
            if (DataShortcuts.pilots.hairTints.TryGetValue(key, out DataContainerPilotTintHair container))
            {
                hairFacialTintColor = container.color;
            }
        }
        Color hairFacialTintColorDisplay = (hairFacialTintColor * hairTintMultiplier).WithAlpha(1f);
        propHairFacialColor.OnRedrawFromColor(hairFacialTintColorDisplay);

        Color eyeTintColor = Color.white;
        if (!string.IsNullOrEmpty(cachedAppearance.eyesTintPreset))
        {
            string key = cachedAppearance.eyesTintPreset;
            if (DataShortcuts.pilots.eyeTints.TryGetValue(key, out DataContainerPilotTintEyes container))
            {
                eyeTintColor = container.colorMain;
            }
        }
        Color eyeTintColorDisplay = (eyeTintColor * eyeTintMultiplier).WithAlpha(1f);
        propEyeColor.OnRedrawFromColor(eyeTintColorDisplay);

        string accessoryHeadTopIndex = settings.GetKeyIndexFormatted(appearance.accessoryHeadTop, settings.accessoriesHeadTop);
        propAccessoryHeadTop.OnRedrawFromText(accessoryHeadTopIndex);
        DataContainerPilotAccessoryHeadTop headTopContainer = null;
        // The variant row is shown only when the selected headgear exists in the settings and has
        // at least one variant. The lookup result is reused for the variant index.
        bool hasHeadTopVariants = !string.IsNullOrEmpty(appearance.accessoryHeadTop) && settings.accessoriesHeadTop.TryGetValue(appearance.accessoryHeadTop, out headTopContainer) && headTopContainer.variants != null && headTopContainer.variants.Count > 0;
        propAccessoryHeadTopVariant.gameObject.SetActive(hasHeadTopVariants);
        if (hasHeadTopVariants)
        {
            string accessoryHeadTopVariantIndex = settings.GetKeyIndexFormatted(appearance.accessoryHeadTopVariant, headTopContainer.variants);
            propAccessoryHeadTopVariant.OnRedrawFromText(accessoryHeadTopVariantIndex);
        }

        string accessoryHeadFrontIndex = settings.GetKeyIndexFormatted(appearance.accessoryHeadFront, settings.accessoriesHeadFront);
        DataContainerPilotAccessoryHeadFront headFrontContainer = null;
        bool hasHeadFrontVariants = !string.IsNullOrEmpty(appearance.accessoryHeadFront) && settings.accessoriesHeadFront.TryGetValue(appearance.accessoryHeadFront, out headFrontContainer) && headFrontContainer.variants != null && headFrontContainer.variants.Count > 0;
        // The index text is replaced with "×" when the pilot view reports that the glasses are
        // incompatible with this appearance. The container may be null when no glasses are
        // selected.
        if (pilotView.FrontAccessoryIsIncompatible(headFrontContainer, appearance))
        {
            accessoryHeadFrontIndex = "×";
        }
        propAccessoryHeadFront.OnRedrawFromText(accessoryHeadFrontIndex);
        propAccessoryHeadFrontVariant.gameObject.SetActive(hasHeadFrontVariants);
        if (hasHeadFrontVariants)
        {
            string accessoryHeadFrontVariantIndex = settings.GetKeyIndexFormatted(appearance.accessoryHeadFrontVariant, headFrontContainer.variants);
            propAccessoryHeadFrontVariant.OnRedrawFromText(accessoryHeadFrontVariantIndex);
        }

        {
            // The archetype label comes from GetKeyAdjusted with the name-prefix-to-letter map
            // below, not from a list index.
            string blendArcIndex = settings.GetKeyAdjusted(appearance.blendPresetArchetype, blendPresetArchetypeKeyMap);
            propBlendArchetype.OnRedrawFromText(blendArcIndex);
        }
        {
            string blendBuildIndex = settings.GetKeyIndexFormatted(appearance.blendPresetBuild, settings.blendPresetsBuilds);
            propBlendBuild.OnRedrawFromText(blendBuildIndex);
        }
        {
            string blendFaceVariationJawIndex = settings.GetKeyIndexFormatted(appearance.blendPresetFaceVariationJaw, settings.blendPresetsFaceVariationJaw);
            propBlendFaceVariationJaw.OnRedrawFromText(blendFaceVariationJawIndex);
        }
        {
            string blendFaceVariationNoseIndex = settings.GetKeyIndexFormatted(appearance.blendPresetFaceVariationNose, settings.blendPresetsFaceVariationNose);
            propBlendFaceVariationNose.OnRedrawFromText(blendFaceVariationNoseIndex);
        }
        
        // The overlay rows are shown only when the settings enable overlays. The index is written
        // with two digits, so 4 shows as "04", and a missing key shows "—".
        if (settings.overlaySupport)
        {
            var keys = TextureManager.GetExposedTextureKeys("pilotPortraits");
            int overlayIndex = keys != null && keys.Count > 0 ? keys.IndexOf(appearance.portrait) : -1;
            string overlayIndexFormatted = overlayIndex != -1 ? overlayIndex.ToString("00") : "—";
            propOverlay.OnRedrawFromText(overlayIndexFormatted);
            propOverlay.gameObject.SetActive(true);

            string overlay = appearance.portrait;
            bool overlayExists = !string.IsNullOrEmpty(overlay) && overlayIndex != -1;
            bool opacity = false;
            // The variant row is visible only when the portrait key is in the exposed list and its
            // texture is found.
            var overlaySprite = overlayExists ? TextureManager.GetTextureAndOpacity("pilotPortraits", overlay, out opacity) : null;
            bool overlayEntryExists = overlaySprite != null && overlayExists;

            string overlayVariant = overlayEntryExists ? settings.GetKeyIndexFormatted(appearance.portraitVariant, settings.overlayVariants) : "—";
            propOverlayVariant.OnRedrawFromText(overlayVariant);
            propOverlayVariant.gameObject.SetActive(overlayEntryExists);
        }
        else
        {
            propOverlay.gameObject.SetActive(false);
            propOverlayVariant.gameObject.SetActive(false);
        }
    }
    #endregion
    #region Utilities
    StringBuilder sb = new StringBuilder();
    StringBuilder sbDev = new StringBuilder();
    /// <summary>
    /// Maps archetype key prefixes to the single letters given to GetKeyAdjusted for the face
    /// preset label.
    /// </summary>
    Dictionary<string, string> blendPresetArchetypeKeyMap = new Dictionary<string, string>()
    {
        { "african_", "A" },
        { "eastern_", "E" },
        { "western_", "W" },
        { "generic_", "G" },
    };
    #endregion
}
