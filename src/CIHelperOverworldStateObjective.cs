/*
 * Holds the button used by an overworld objective state entry.
 */
using UnityEngine;

public class CIHelperOverworldStateObjective : MonoBehaviour
{
    public CIButton button;
}
