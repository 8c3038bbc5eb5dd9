/*
 * Holds references to a combat action button and its warning, icon and equipment sprites and its
 * charge label.
 */
using UnityEngine;

public class CIHelperCombatActionButton : MonoBehaviour
{
    public CIButton button;
    public UISprite spriteWarning;
    public UISprite spriteIcon;
    public UISprite spriteEquipment;
    public UILabel labelCharge;
}
