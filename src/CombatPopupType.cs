using UnityEngine;

/// <summary>
/// Keys for combat popup types; they are string constants, so stored data must match these exact
/// values.
/// </summary>
public class CombatPopupType
{
    public const string visionEntry = "vision_entry"; // player view inside enemy view
    public const string visionExit = "vision_exit"; // player view outside enemy view
    public const string hmIntegrity = "hm_integrity"; // health modifier event - integrity reduction
    public const string hmIntegrityCrit = "hm_integrity_crit"; // health modifier event - critical integrity reduction
    public const string hmBarrier = "hm_barrier"; // health modifier event; - barrier reduction
    public const string hmBarrierCrit = "hm_barrier_crit"; // health modifier event; - critical barrier reduction
    public const string hmDestruction = "hm_destruction"; // health modifier event - integrity reduction that ends in destruction of the entity
    public const string hmCrash = "hm_crash"; // health modifier event - fall damage as result of crash
    public const string hmMelee = "hm_melee"; // health modifier event - melee damage
    public const string statusAdded = "status_added";
    /// <summary>
    /// The value "status_exit" differs from the member name; data must use the value.
    /// </summary>
    public const string statusRemoved = "status_exit";
}
