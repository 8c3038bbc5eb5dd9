/*
 * Holds a single part sprite reference and has no behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CIHelperUnitInfoBlueprint : MonoBehaviour
{
    public UISprite spritePart;
}
