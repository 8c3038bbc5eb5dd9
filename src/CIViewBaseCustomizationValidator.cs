/*
 * Shows the validation issues of the unit selected in the loadout view as a panel of stacked
 * blocks. Awake builds a fixed pool of ten blocks under holderStatBlocks. RefreshUnitWarnings runs
 * the unit checks, opens or closes the panel, fills blocks with only the highest-severity issues,
 * and colours the header and background to match. SetPositionTarget and
 * SetPositionOffsetForUnitMode choose the anchor and target position. UpdateActive then eases the
 * main holder toward that target on each active update, so position changes animate instead of
 * jumping.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using UnityEngine;

using UnityEngine.SceneManagement;

public class CIViewBaseCustomizationValidator : CIView
{
    public static CIViewBaseCustomizationValidator ins;

    public Transform holderOffset;
    public UILabel labelHeader;
    public UISprite spriteBackground;
    public UISprite spriteBackgroundHeader;
    public Transform holderStatBlocks;
    public CIHelperValidationBlock prefabBlock;

    /// <summary>
    /// These Vector3 initialisers convert implicitly to Vector2, dropping z.
    /// </summary>
    public Vector2 positionRoster = new Vector3(300f, 0f);
    public Vector2 positionUnit = new Vector3(300f, 0f);
    public Vector2 positionUnitOffset;

    /// <summary>
    /// Fixed pool created in Awake. RefreshUnitWarnings reuses entries by index instead of
    /// instantiating a block per issue.
    /// </summary>
    List<CIHelperValidationBlock> blocks;

    [NonSerialized]
    Vector3 positionTarget;
    /// <summary>
    /// Remembered so that an offset change retargets immediately only while in unit mode.
    /// </summary>
    bool positionTargetUnitMode;

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;

        UtilityGameObjects.ClearChildren(holderStatBlocks, false);

        blocks = new List<CIHelperValidationBlock>();
        for (int i = 0; i < 10; i++)
        {
            CIHelperValidationBlock block = UIHelper.CreateUIObject(prefabBlock, holderStatBlocks);
            // The initial 52-unit spacing is replaced when RefreshUnitWarnings lays blocks out by
            // description height.
            block.transform.localPosition = new Vector3(0f, i * 52f);
            block.gameObject.SetActive(false);
            block.name = $"ValidationBlock_{i}";
            blocks.Add(block);
        }

        RefreshColliderList();
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void TryEntry()
    {
        // These guards make repeated entry or exit calls no-ops, so RefreshUnitWarnings can call
        // them on every refresh.
        if (entered)
        {
            return;
        }

        base.TryEntry();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
        {
            return;
        }

        base.TryExit(callbackOnComplete);
    }

    protected override void UpdateActive()
    {
        Vector3 positionExisting = hideableMainHolder.transform.localPosition;
        if (positionExisting != positionTarget)
        {
            // SmoothOverTime moves the holder part of the way on each update. The inequality check
            // stops the work once the target is reached.
            hideableMainHolder.transform.localPosition =
                UtilityEasing.SmoothOverTime
                (positionExisting, positionTarget, 0.1f, 1f, true);
        }
    }

    public void SetPositionTarget(bool unitMode)
    {
        positionTargetUnitMode = unitMode;
        positionTarget = unitMode ? positionUnit + positionUnitOffset : positionRoster;

        // Reparenting to a corner anchor makes the target a local offset from bottom-left in unit
        // mode or from bottom-right in roster mode.
        hideableMainHolder.transform.parent = unitMode ? CIViewLoader.ins.anchorBottomLeft : CIViewLoader.ins.anchorBottomRight;
    }

    public void SetPositionOffsetForUnitMode(float unitOffset)
    {
        // Outside unit mode the offset is only stored. It takes effect on the next
        // SetPositionTarget(true).
        positionUnitOffset = Vector3.up * unitOffset;
        if (positionTargetUnitMode)
        {
            positionTarget = positionUnit + positionUnitOffset;
        }
    }

    public void RefreshUnitWarnings()
    {
        // A missing unit or an empty issue list closes the panel and leaves the blocks untouched.
        var unitEntity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
        if (unitEntity == null)
        {
            TryExit();
            return;
        }

        SquadValidation.RunUnitChecks(unitEntity);

        var unitIssues = unitEntity.hasUnitIssues ? unitEntity.unitIssues : null;
        if (unitIssues == null || unitIssues.keys.Count == 0)
        {
            TryExit();
            return;
        }

        TryEntry();

        int index = 0;
        int positionY = 0;
        // Severity comparisons use the enum's integer values, so a larger value ranks higher.
        int severityMax = (int)EntityCheckSeverity.Info;

        // Find max severity
        {
            foreach (string key in unitIssues.keys)
            {
                DataContainerUnitCheck unitCheck = DataMultiLinker<DataContainerUnitCheck>.GetEntry(key);

                // The GetEntry result is used without a null check, so each issue key must have a
                // matching unit check entry.
                int severityOfCheck = (int)unitCheck.severity;
                if (severityOfCheck < severityMax)
                {
                    continue;
                }

                // A higher severity restarts the layout, so blocks already filled are overwritten
                // and only issues at the top severity remain. Example: for keys Info, Warning,
                // Info, the first Info fills block 0. The Warning then overwrites block 0, and the
                // last Info is skipped, leaving one block under a "Warnings" header.
                if (severityOfCheck > severityMax)
                {
                    severityMax = severityOfCheck;

                    index = 0;
                    positionY = 0;
                }

                // These defaults apply only to a severity outside the three handled values.
                string iconReason = "s_icon_m_check_info";
                Color colorReason = UtilityColor.WithAlpha(Color.white);
                if (unitCheck.severity == EntityCheckSeverity.Info)
                {
                    iconReason = "s_icon_m_check_info";
                    colorReason = DataHelperUI.GetColor("checkSeverity_InfoIcon");
                }
                else if (unitCheck.severity == EntityCheckSeverity.Warning)
                {
                    iconReason = "s_icon_m_check_warning";
                    colorReason = DataHelperUI.GetColor("checkSeverity_WarningIcon");
                }
                else if (unitCheck.severity == EntityCheckSeverity.Critical)
                {
                    iconReason = "s_icon_m_check_error";
                    colorReason = DataHelperUI.GetColor("checkSeverity_ErrorIcon");
                }

                CIHelperValidationBlock block = blocks[index];
                block.Activate
                    (unitCheck.textName, unitCheck.textDesc,
                    unitCheck.icon, iconReason, colorReason);

                index += 1;

                block.transform.localPosition = new Vector3(0f, positionY);
                // Each block's slot is its description label height plus 32, so taller
                // descriptions push later blocks further along.
                positionY += block.labelDescription.height + 32;
            }
        }

        EntityCheckSeverity severityMaxEnum = (EntityCheckSeverity)severityMax;

        Color colorBack = UtilityColor.WithAlpha(Color.gray);
        Color colorHeader = UtilityColor.WithAlpha(Color.white);
        string header = "?";
        if (severityMaxEnum == EntityCheckSeverity.Info)
        {
            colorBack = DataHelperUI.GetColor("checkSeverity_InfoBackground");
            colorHeader = DataHelperUI.GetColor("checkSeverity_InfoIcon");
            header = "Hints";
        }
        else if (severityMaxEnum == EntityCheckSeverity.Warning)
        {
            colorBack = DataHelperUI.GetColor("checkSeverity_WarningBackground");
            colorHeader = DataHelperUI.GetColor("checkSeverity_WarningIcon");
            header = "Warnings";
        }
        else if (severityMaxEnum == EntityCheckSeverity.Critical)
        {
            colorBack = DataHelperUI.GetColor("checkSeverity_ErrorBackground");
            colorHeader = DataHelperUI.GetColor("checkSeverity_ErrorIcon");
            header = "Critical";
        }

        labelHeader.text = header;
        labelHeader.color = colorHeader;
        spriteBackgroundHeader.color = colorBack;
        spriteBackground.color = colorBack;

        // The background covers the stacked blocks plus 32 units of padding.
        spriteBackground.height = positionY + 32;

        if (index < blocks.Count)
        {
            // Blocks from index onward hold issues from an earlier refresh or from a lower
            // severity, so they are hidden.
            for (int i = index; i < blocks.Count; i++)
            {
                blocks[i].Deactivate();
            }
        }
    }
}
