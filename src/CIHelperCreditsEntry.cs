/*
 * Holds references to a credits entry's widget and its title and name labels.
 */
using UnityEngine;

public class CIHelperCreditsEntry : MonoBehaviour
{
    public UIWidget widget;
    public UILabel labelTitle;
    public UILabel labelName;
}
