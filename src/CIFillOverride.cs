/*
 * Shows a 0 to 1 value as partial fill of a sprite. Filled sprites get a fill amount. Other
 * sprites are cropped through their draw region. The value setter clamps its input and redraws at
 * once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CIFillOverride : MonoBehaviour
{
    [UnityEngine.SerializeField, HideInInspector] protected float _value = 0f;
    public UIBasicSprite sprite;
    public bool isHorizontal = true;
    public bool isInverted = false;

    public float value 
    {
        get { return _value; }
        // Input is clamped, so 1.4 becomes 1 and -0.2 becomes 0.
        set { _value = Mathf.Clamp01(value); ForceUpdate(); }
    }

    public virtual void ForceUpdate()
    {
        if (sprite == null)
            return;

        if (isHorizontal)
        {
            if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
            {
                // Direction and invert are only overwritten when the sprite already uses a linear
                // direction; other fill directions keep their setting and only take the amount.
                if (sprite.fillDirection == UIBasicSprite.FillDirection.Horizontal || sprite.fillDirection == UIBasicSprite.FillDirection.Vertical)
                {
                    sprite.fillDirection = UIBasicSprite.FillDirection.Horizontal;
                    sprite.invert = isInverted;
                }
                sprite.fillAmount = value;
            }
            else
            {
                // Crops horizontally instead. Example: value 0.3 draws 0 to 0.3 of the width, or
                // 0.7 to 1 when inverted.
                sprite.drawRegion = isInverted ?
                    new Vector4(1f - value, 0f, 1f, 1f) :
                    new Vector4(0f, 0f, value, 1f);
            }
        }
        else
        {
            if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
            {
                if (sprite.fillDirection == UIBasicSprite.FillDirection.Horizontal || sprite.fillDirection == UIBasicSprite.FillDirection.Vertical)
                {
                    sprite.fillDirection = UIBasicSprite.FillDirection.Vertical;
                    sprite.invert = isInverted;
                }
                sprite.fillAmount = value;
            }
            else
            {
                // Same cropping along the vertical axis.
                sprite.drawRegion = isInverted ?
                    new Vector4(0f, 1f - value, 1f, 1f) :
                    new Vector4(0f, 0f, 1f, value);
            }
        }
    }
}
