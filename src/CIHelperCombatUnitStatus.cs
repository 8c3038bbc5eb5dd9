/*
 * Wraps the single button reference of a combat unit status element and has no behaviour.
 */
using UnityEngine;

public class CIHelperCombatUnitStatus : MonoBehaviour
{
    public CIButton button;
}
