/*
 * Holds references to a button, a name label and an icon sprite, with no behavior of its own.
 */
using Entitas;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using PhantomBrigade;

public class CIHelperLoadoutPartStatOutput : MonoBehaviour
{
    public CIButton button;
    public UILabel labelName;
    public UISprite spriteIcon;
}
