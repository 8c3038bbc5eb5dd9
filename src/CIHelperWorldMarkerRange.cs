/*
 * Holds the ring and cone meshes of a range marker, plus a last-state flag.
 */
using UnityEngine;

public class CIHelperWorldMarkerRange : MonoBehaviour
{
    public ProceduralMeshCircular pmcRing;
    public ProceduralMeshCircular pmcCone;

    public bool distanceIsEffectiveLast = true;
}
