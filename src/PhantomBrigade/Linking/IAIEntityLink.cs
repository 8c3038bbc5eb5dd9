using UnityEngine;

// Implementing this interface is a message that the object requires a reference to an AIEntity

namespace PhantomBrigade.Linking
{
    /// <summary>
    /// Lets a scene object receive and expose its linked AI entity.
    /// </summary>
    public interface IAIEntityLink
    {
        AIEntity GetLinkedEntity();
        void OnLink(AIEntity entity);
    }
}
