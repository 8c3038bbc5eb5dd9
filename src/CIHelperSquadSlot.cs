/*
 * Holds serialized references to the widgets of one squad slot. These are a status button, index
 * and hint labels, and for each of the unit and pilot sides a holder root, a nested unit or pilot
 * card, missing and selection holders, a fill sprite, and main and clear buttons. It declares no
 * methods, so other code drives these fields directly.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

public class CIHelperSquadSlot : MonoBehaviour
{
    public CIButton buttonStatus;

    public UILabel labelIndex;

    public UILabel labelStatusHint;

    public UISprite spriteStatusIcon;

    public UIWidget unitHolderRoot;

    public CIHelperSquadUnit unit;

    public UIWidget unitHolderMissing;

    public UIWidget unitHolderSelection;

    public UISprite unitSpriteFill;

    public CIButton unitButtonMain;

    public CIButton unitButtonClear;

    public UIWidget pilotHolderRoot;

    public CIHelperSquadPilot pilot;

    public UIWidget pilotHolderMissing;

    public UIWidget pilotHolderSelection;

    public UISprite pilotSpriteFill;

    public CIButton pilotButtonMain;

    public CIButton pilotButtonClear;
}
