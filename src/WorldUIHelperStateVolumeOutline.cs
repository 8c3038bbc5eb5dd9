/*
 * Vertical and horizontal polyline lists that together outline one state volume, held as
 * serialized fields.
 */
using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Shapes;

public class WorldUIHelperStateVolumeOutline : MonoBehaviour
{
    public List<Polyline> polylinesVertical;
    public List<Polyline> polylinesHorizontal;
}
