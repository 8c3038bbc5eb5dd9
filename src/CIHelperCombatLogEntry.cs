/*
 * Holds references to one combat log entry's widgets, plus runtime-only values for its hue, target
 * height and linked log index.
 */
using UnityEngine;

public class CIHelperCombatLogEntry : MonoBehaviour
{
    public CIButton button;
    public UILabel label;
    public UILabel labelTime;
    public UISprite spriteIcon;
    public UISprite spriteBackgroundAccent;

    /// <summary>
    /// NonSerialized keeps these out of Unity serialization, so they start at zero each time the
    /// component is loaded.
    /// </summary>
    [System.NonSerialized] public float hueLast;
    [System.NonSerialized] public float targetHeight;
    [System.NonSerialized] public int logIndexLinked;
}
