using UnityEngine;

// Implementing this interface is a message that the object requires a reference to a CombatEntity

namespace PhantomBrigade.Linking
{
    /// <summary>
    /// Lets a scene object receive and expose its linked combat entity.
    /// </summary>
    public interface ICombatEntityLink
    {
        CombatEntity GetLinkedCombatEntity();
        void OnLink(CombatEntity entity);
    }
}
