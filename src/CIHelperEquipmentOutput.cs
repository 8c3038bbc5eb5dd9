/*
 * Holds the button, label and sprite of one equipment output entry.
 */
using UnityEngine;

public class CIHelperEquipmentOutput : MonoBehaviour
{
    public CIButton button;
    public UILabel label;
    public UISprite sprite;
}
