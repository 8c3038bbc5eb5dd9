/*
 * Displays one validation entry with a header, a description, a context icon and a tinted severity
 * icon. Activate fills it in and shows it; Deactivate hides it.
 */
using UnityEngine;

/// <summary>
/// Validation result (debug message) to be used in the Plan Panel
/// </summary>

public class CIHelperValidationBlock : MonoBehaviour
{
    public CIButton buttonPrimary;
    public UILabel labelHeader;
    public UILabel labelDescription;
    public UISprite spriteIconContext;
    public UISprite spriteIconSeverity;

    /// <summary>
    /// Only the severity icon takes the color; the context icon keeps its own tint.
    /// </summary>
    public void Activate(string header, string description, string iconContext, string iconSeverity, Color iconColor)
    {
        gameObject.SetActive(true);
        labelHeader.text = header;
        labelDescription.text = description;
        spriteIconContext.spriteName = iconContext;
        spriteIconSeverity.spriteName = iconSeverity;
        spriteIconSeverity.color = iconColor;
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
