/*
 * Edits a unit's identification (generated name, typed name override and role) and moves its info
 * panel between bottom-left and bottom-right screen anchors. Awake builds a fixed pool of stat
 * blocks and indexes the inspector socket links, colouring their integrity and barrier bars. Start
 * wires the buttons and name input, which write into the cached name and role fields. OnSave later
 * compares those cached fields against the entity found by cachedNameInternal, while a role change
 * outside edit mode is written at once. SetAnchor and SetVerticalOffset share offsetVerticalLast
 * and the shift positions that OnShiftAnimation reads on each tween update.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Overworld;
using PhantomBrigade.Data;
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Functions;
using QFSW.QC;
using UnityEngine;
using Entitas;
using Sirenix.OdinInspector;
using PhantomBrigade.Game;
using PhantomBrigade.Game.Components;
using PhantomBrigade.Input;
using Object = System.Object;

public class CIViewBaseUnitInfo : CIView
{
    public static CIViewBaseUnitInfo ins;

    public UIHideable hideableMissing;
    public UIHideable hideableRoot;
    public UIHideable hideableStats;

    [FoldoutGroup("Header")]
    public GameObject holderHeader;
    [FoldoutGroup("Header")]
    public UILabel labelHeader;
    [FoldoutGroup("Header")]
    public CIButton buttonEdit;
    [FoldoutGroup("Header")]
    public CIButton buttonSave;
    [FoldoutGroup("Header")]
    public CIButton buttonCancel;
    [FoldoutGroup("Header")]
    public GameObject holderNonEditable;
    [FoldoutGroup("Header")]
    public GameObject holderEdit;

    [FoldoutGroup("Main")]
    public UISprite spriteBackground;
    [FoldoutGroup("Main")]
    public Transform holderOffset;

    [FoldoutGroup("Main/Name")]
    public UILabel labelUnitName;
    [FoldoutGroup("Main/Name")]
    public UIInput inputUnitName;
    [FoldoutGroup("Main/Name")]
    public CIButton buttonGenerateName;

    [FoldoutGroup("Main/Stats")]
    public Transform holderStatBlocks;
    [FoldoutGroup("Main/Stats")]
    public CIHelperStatBlock prefabStatBlock;

    [FoldoutGroup("Core")]
    public Transform holderCore;
    [FoldoutGroup("Core")]
    public UILabel labelCoreLevel;
    [FoldoutGroup("Core")]
    public UILabel labelCoreRatio;
    [FoldoutGroup("Core")]
    public UILabel labelCoreMass;
    [FoldoutGroup("Core")]
    public UILabel labelCoreSpeed;
    [FoldoutGroup("Core")]
    public UILabel labelCoreIntegrity;
    [FoldoutGroup("Core")]
    public UILabel labelCoreBarrier;
    [FoldoutGroup("Core")]
    public UILabel labelCoreHeatDissipation;
    [FoldoutGroup("Core")]
    public UILabel labelCoreHeatLimit;
    [FoldoutGroup("Core")]
    public UISprite spriteCoreRole;
    [FoldoutGroup("Core")]
    public CIButton buttonRole;

    [FoldoutGroup("BarWithComparison")]
    public List<LinkForSocket> links;
    
    public Transform holderWeaponSpecific;
    public UILabel labelWeaponOptimalInterval;
    public UILabel labelWeaponOptimalRange;
    public UILabel labelWeaponDamagePerVolley;
    public UILabel labelWeaponDamagePerSecond;
    
    private List<CIHelperStatBlock> statBlocks;
    
    [System.NonSerialized]
    public string cachedNameInternal;
    [System.NonSerialized]
    public bool cachedAnchorMode;
    [System.NonSerialized]
    public bool cachedEditableMode;
    [System.NonSerialized]
    public string cachedHeader;

    [System.NonSerialized]
    private int cachedNameIndex = -1;
    [System.NonSerialized]
    private int cachedNameSerial = -1;
    [System.NonSerialized]
    private string cachedNameOverride = string.Empty;
    [System.NonSerialized]
    private string cachedRole = string.Empty;

    [System.NonSerialized]
    public bool editing;

    private Dictionary<string, LinkForSocket> linksPerSocket = new Dictionary<string, LinkForSocket>();

    private int offsetVerticalLast;
    
    private Vector3 shiftPosFrom;
    private Vector3 shiftPosTo;
    
    private static string inputContext = "BaseCustomizationRoot";

    /// <summary>
    /// Pairs a socket name with the info bar that shows it; entries come from the inspector list
    /// links and are indexed by socket in Awake.
    /// </summary>
    [Serializable]
    public class LinkForSocket
    {
        public string socket;
        public CIHelperUnitInfoBar helperBar;
    }
    
    /// <summary>
    /// True only once an instance has run Awake and the application is in play mode.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
        
        // Any existing children are cleared first, then ten inactive blocks are stacked 40 units
        // apart, at y = 0, 40, … 360, and named StatBlock_0 to StatBlock_9.
        holderStatBlocks.ClearChildren();
        statBlocks = new List<CIHelperStatBlock>();
        for (int i = 0; i < 10; i++)
        {
            CIHelperStatBlock statBlock = UIHelper.CreateUIObject(prefabStatBlock, holderStatBlocks);
            statBlock.transform.localPosition = new Vector3(0f, i * 40, 0f);
            statBlock.gameObject.SetActive(false);
            statBlock.gameObject.name = $"StatBlock_{i}";
            statBlocks.Add(statBlock);
        }
        
        // Colors
        
        var colorIntegrityIdle = PhantomBrigade.Data.UI.DataHelperUI.GetColor("unitInfo_IntegrityColorIdle");
        var colorIntegritRepair = PhantomBrigade.Data.UI.DataHelperUI.GetColor("unitInfo_IntegrityColorRepair");
        var colorIntegrityDamage = PhantomBrigade.Data.UI.DataHelperUI.GetColor("unitInfo_IntegrityColorDamage");
        
        var colorBarrierIdle = PhantomBrigade.Data.UI.DataHelperUI.GetColor("unitInfo_BarrierColorIdle");
        var colorBarrierRepair = PhantomBrigade.Data.UI.DataHelperUI.GetColor("unitInfo_BarrierColorRepair");
        var colorBarrierDamage = PhantomBrigade.Data.UI.DataHelperUI.GetColor("unitInfo_BarrierColorDamage");
        
        // Links
        
        linksPerSocket.Clear();
        // Dictionary.Add throws on a repeated or null socket, so each link in the list needs its
        // own non-null socket name.
        for (int i = 0; i < links.Count; i++)
        {
            LinkForSocket link = links[i];
            linksPerSocket.Add(link.socket, link);
                        
            // A link without a bar is still indexed by its socket; only the bar colouring is
            // skipped.
            if (link.helperBar != null)
            {
                var buttonBase = link.helperBar.button;

                var barIntegrity = link.helperBar.barIntegrity;
                barIntegrity.highlightChanges = true;
                barIntegrity.highlightDuration = 0.3f;
                barIntegrity.colorIdle = colorIntegrityIdle;
                barIntegrity.colorPositive = colorIntegritRepair;
                barIntegrity.colorNegative = colorIntegrityDamage;

                var barBarrier = link.helperBar.barBarrier;
                barBarrier.highlightChanges = true;
                barBarrier.highlightDuration = 0.3f;
                barBarrier.colorIdle = colorBarrierIdle;
                barBarrier.colorPositive = colorBarrierRepair;
                barBarrier.colorNegative = colorBarrierDamage;
            }
        }
        
        // Called after the pool and links exist so the collider list covers the newly created
        // objects.
        RefreshColliderList();
    }
    
    protected override void Start()
    {
        base.Start();
        
        // Callbacks
        
        buttonEdit.callbackOnClick = new UICallback(OnEdit);
        buttonSave.callbackOnClick = new UICallback(OnSave);
        buttonCancel.callbackOnClick = new UICallback(OnCancel);
        buttonGenerateName.callbackOnClick = new UICallback(OnGenerateName);
        buttonRole.callbackOnClick = new UICallback(OnRoleChangeNext);
        buttonRole.callbackOnClickSecondary = new UICallback(OnRoleChangePrev);
        
        // The onChange list is replaced rather than appended to, so only OnInputName runs, copying
        // each edit of the text into cachedNameOverride.
        inputUnitName.onChange = new List<EventDelegate>();
        inputUnitName.onChange.Add(new EventDelegate(OnInputName));
        
        // Pressing Return submits the input, which runs OnSave, the same handler as the save
        // button.
        inputUnitName.onReturnKey = UIInput.OnReturnKey.Submit;
        inputUnitName.onSubmit = new List<EventDelegate> {new EventDelegate(OnSave)};
    }

    public override void TryEntry()
    {
        if (entered)
            return;
        
        base.TryEntry();
    }
        
    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        
        base.TryExit(callbackOnComplete);
        
        // After the base exit starts, the root and stats hideables are also set invisible.
        hideableRoot.SetVisible(false, false);
        hideableStats.SetVisible(false, false);
    }
    
    [Command("redraw_unit_info")]
    public void RedrawForUnitLast()
    {
        // Looks the unit up again by its cached internal name and redraws with the anchor side,
        // editable flag and header stored for it.
        PersistentEntity entity = IDUtility.GetPersistentEntity(cachedNameInternal);
        RedrawForUnit(entity, cachedAnchorMode, cachedEditableMode, cachedHeader);
    }
    
    public void RedrawForUnit(PersistentEntity unit, bool right = true, bool editable = false, [CanBeNull] string header = null)
    {
    }
    
    private void OnRoleChangeNext()
    {
        OnRoleChange(true);
    }
    
    private void OnRoleChangePrev()
    {
        OnRoleChange(false);
    }
    
    /// <summary>
    /// Steps cachedRole through the selectable role keys. A role missing from the pool gives
    /// IndexOf = -1, which is clamped to 0, so stepping starts from the first key; the index then
    /// goes with the direction to UtilityMath.OffsetAndWrap, and the key at the returned index
    /// becomes cachedRole.
    /// </summary>
    private void OnRoleChange(bool forward)
    {
        var dataUnitRoles = DataMultiLinkerUnitRole.data;
        var rolePool = DataMultiLinkerUnitRole.dataKeysSelectable;
        int roleIndex = rolePool.IndexOf(cachedRole);
        if (roleIndex < 0)
            roleIndex = 0;
        
        roleIndex = UtilityMath.OffsetAndWrap(roleIndex, forward, rolePool);
        cachedRole = rolePool[roleIndex];

        DataContainerUnitRole role = DataMultiLinkerUnitRole.GetEntry(cachedRole);
        // A role key with no data entry still becomes cachedRole, but the sprite shows the cancel
        // icon at quarter alpha.
        if (role != null)
        {
            spriteCoreRole.spriteName = role.icon;
            spriteCoreRole.alpha = 1f;
        }
        else
        {
            spriteCoreRole.spriteName = "s_icon_l32_cancel";
            spriteCoreRole.alpha = 0.25f;
        }

        // Outside edit mode the new role is written to the unit at once, keeping its name serial,
        // index and override; in edit mode it stays cached until OnSave.
        if (!editing)
        {
            PersistentEntity unit = IDUtility.GetPersistentEntity(cachedNameInternal);
            UnitIdentification id = unit.unitIdentification;
            unit.ReplaceUnitIdentification(id.nameSerial, id.nameIndex, id.nameOverride, cachedRole);
        }
    }
    
    /// <summary>
    /// Draws a random serial and index into the cache and sets the override to null; OnSave copies
    /// only a non-blank override. The generated text goes to both the label and the input field.
    /// </summary>
    private void OnGenerateName()
    {
        int nameIndex;
        int nameSerial;
        TextUtility.GetRandomUnitIdentification(out nameSerial, out nameIndex);
        
        cachedNameIndex = nameIndex;
        cachedNameSerial = nameSerial;
        cachedNameOverride = null;
        
        string nameText = TextUtility.GetUnitIdentificationText(nameSerial, nameIndex);
        labelUnitName.text = nameText;
        inputUnitName.value = nameText;
    }
    
    /// <summary>
    /// Sets the public editing flag, which OnRoleChange reads, and shows either the editing or the
    /// non-editing header holder.
    /// </summary>
    private void SetEditMode(bool editing)
    {
        this.editing = editing;
        holderNonEditable.SetActive(!editing);
        holderEdit.SetActive(editing);
    }
    
    private void OnEdit()
    {
        SetEditMode(true);
    }
    
    private void OnCancel()
    {
        // Redraws from the cached unit arguments instead of saving, so pending cached edits are
        // not written to the entity.
        SetEditMode(false);
        RedrawForUnitLast();
    }

    /// <summary>
    /// Starts from the entity's current identification and replaces a field only where the cache
    /// differs. A blank cached override or role is ignored, so saving never clears those two. The
    /// entity is replaced only when at least one field changed.
    /// </summary>
    private void OnSave()
    {
        InputHelper.BlockFrame(null, true);
        SetEditMode(false);

        PersistentEntity entity = IDUtility.GetPersistentEntity(cachedNameInternal);
        // With no entity found, the view has already left edit mode but nothing is written or
        // redrawn.
        if (entity == null)
        {
            Debug.LogWarning("Failed to save data to unit: no entity named " + cachedNameInternal);
            return;
        }
        
        bool dirty = false;
        var id = entity.unitIdentification;
        int nameSerial = id.nameSerial;
        int nameIndex = id.nameIndex;
        string nameOverride = id.nameOverride;
        string role = id.role;
        
        if (!string.IsNullOrWhiteSpace(cachedNameOverride))
        {
            if (!string.Equals(cachedNameOverride, nameOverride))
            {
                nameOverride = cachedNameOverride;
                dirty = true;
            }
        }

        if (!string.IsNullOrWhiteSpace(cachedRole))
        {
            if (!string.Equals(role, cachedRole))
            {
                role = cachedRole;
                dirty = true;
            }
        }

        if (cachedNameIndex != nameIndex)
        {
            nameIndex = cachedNameIndex;
            dirty = true;
        }
        
        if (cachedNameSerial != nameSerial)
        {
            nameSerial = cachedNameSerial;
            dirty = true;
        }

        if (dirty)
        {
            entity.ReplaceUnitIdentification(nameSerial, nameIndex, nameOverride, role);
        }
        
        // Redrawn as editable with the header left at its default of null, so any header passed to
        // the earlier redraw is not reused here.
        RedrawForUnit(entity, cachedAnchorMode, true);
        
        // The unit list shows the same identification, so it is partly redrawn when that view is
        // open.
        if (CIViewBaseUnits.ins.IsEntered())
        {
            CIViewBaseUnits.ins.RedrawUnitListPartially();
        }
        if (CIViewBaseBriefingV2.ins.IsEntered())
        {
            Debug.LogWarning("Unimplemented unit refresh for briefing");
        }
    }

    private void OnInputName()
    {
        cachedNameOverride = inputUnitName.value;
    }

    /// <summary>
    /// Moves the main holder to the new height at once and updates the y of the shift target. A
    /// running tween reads shiftPosTo on every update, so it ends at the new height. SetAnchor uses
    /// the stored value for later target positions.
    /// </summary>
    public void SetVerticalOffset(int offsetVertical)
    {
        offsetVerticalLast = offsetVertical;
        Vector3 posGlobal = hideableMainHolder.transform.localPosition;
        hideableMainHolder.transform.localPosition = new Vector3(posGlobal.x, offsetVertical, 0f);
        shiftPosTo = new Vector3(shiftPosTo.x, offsetVertical, 0f);
    }

    /// <summary>
    /// Does nothing if the holder is already under the requested anchor, so repeated calls do not
    /// restart the tween.
    /// </summary>
    public void SetAnchor(bool right)
    {
        Transform anchorTo = right ? CIViewLoader.ins.anchorBottomRight : CIViewLoader.ins.anchorBottomLeft;
        
        bool noShift = hideableMainHolder.transform.parent == anchorTo;
        if (noShift)
            return;
        
        // Cancels any shift in progress so two tweens never drive holderOffset at once.
        LeanTween.cancelIfTweening(holderOffset.gameObject);
        hideableMainHolder.transform.parent = right ? CIViewLoader.ins.anchorBottomRight : CIViewLoader.ins.anchorBottomLeft;
        // Assigning Transform.parent keeps the world position, so this local position is where the
        // panel was, expressed relative to the new anchor. The holder is then zeroed and
        // holderOffset starts from that point before the tween moves it.
        shiftPosFrom = hideableMainHolder.transform.localPosition;
        hideableMainHolder.transform.localPosition = Vector3.zero;
        // Target x is -316 under the right anchor and 0 under the left, with y taken from the last
        // vertical offset.
        shiftPosTo = new Vector3(right ? -316 : 0, offsetVerticalLast, 0f);
        
        holderOffset.localPosition = shiftPosFrom;
        // Tweens a value from 0 to 1 over 0.5 s with sine ease in and out, ignoring time scale so
        // the shift plays at the same speed when game time is scaled or paused.
        LTDescr lt = LeanTween.value(holderOffset.gameObject, 0f, 1f, 0.5f);
        lt.setEase(LeanTweenType.easeInOutSine);
        lt.setOnUpdate(OnShiftAnimation);
        lt.setIgnoreTimeScale(true);
    }
    
    /// <summary>
    /// Lerps between the captured positions by the eased value; for example, from (0,120,0) to
    /// (-316,120,0) at 0.5 gives (-158,120,0).
    /// </summary>
    private void OnShiftAnimation(float time)
    {
        holderOffset.localPosition = Vector3.Lerp(shiftPosFrom, shiftPosTo, time);
    }
}
