/*
 * Holds the primary and threshold bars of a pilot health display.
 */
using UnityEngine;

public class CIHelperPilotHealth : MonoBehaviour
{
    public CIBar barPrimary;
    public CIBar barThreshold;
}
