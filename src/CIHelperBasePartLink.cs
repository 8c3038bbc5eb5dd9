/*
 * Front and back polylines from the Shapes library that draw one link.
 */
using Shapes;
using UnityEngine;

public class CIHelperBasePartLink : MonoBehaviour
{
    public Polyline polylineFront;
    public Polyline polylineBack;
}
