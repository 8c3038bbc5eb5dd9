/*
 * Holds one stat row's button, value label and name label, which CIHelperLoadoutPartStats fills
 * and positions.
 */
using Entitas;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using PhantomBrigade;

public class CIHelperLoadoutPartStatSecondary : MonoBehaviour
{
    public CIButton button;
    public UILabel labelValue;
    public UILabel labelName;
}
