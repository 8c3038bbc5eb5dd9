/*
 * Holds string keys for combat text animations, one per damage kind, as constants only.
 */
using UnityEngine;

public class CombatTextAnimations
{
    public const string damageIntegrity = "dmg_integrity";
    public const string damageBarrier = "dmg_barrier";
    public const string damageConcussion = "dmg_concussion";
    public const string damageHeat = "dmg_heat";
    public const string damageStability = "dmg_stability";
}
