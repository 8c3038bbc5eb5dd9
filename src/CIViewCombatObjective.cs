/*
 * Adds nothing to CIView and declares no members of its own.
 */
using UnityEngine;

public class CIViewCombatObjective : CIView
{

}
