/*
 * On Start, in edit mode too, disables the BoxCollider on this object if one exists, keeping it in
 * a non-serialized field.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BackgroundVegetationIslandsGenerator : MonoBehaviour
{
    [System.NonSerialized]
	private BoxCollider colliderCached;

    public void Start()
    {
        colliderCached = GetComponent<BoxCollider>();
        if (colliderCached)
        {
            colliderCached.enabled = false;
        }
    }
}
