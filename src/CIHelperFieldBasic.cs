/*
 * Holds a basic field's main, left and right buttons and its value label.
 */
using UnityEngine;

public class CIHelperFieldBasic : MonoBehaviour
{
    public CIButton buttonPrimary;
    public CIButton buttonLeft;
    public CIButton buttonRight;
    public UILabel labelValue;
}
