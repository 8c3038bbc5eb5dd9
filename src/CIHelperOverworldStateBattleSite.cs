/*
 * Holds the bar shown for an overworld battle site state.
 */
using UnityEngine;

public class CIHelperOverworldStateBattleSite : MonoBehaviour
{
    public CIBar bar;
}
