using UnityEngine;

namespace PhantomBrigade.Combat
{
    /// <summary>
    /// Sits on the collider placed at the end of a unit's planned path, so pointing at it finds the
    /// unit whose path it ends.
    /// </summary>
    public class PathEnd : MonoBehaviour
    {
        public int unitID;
    }
}
