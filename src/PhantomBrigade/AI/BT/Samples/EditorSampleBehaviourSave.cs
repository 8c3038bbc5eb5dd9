/*
 * A MonoBehaviour with no members of its own.
 */
using UnityEngine;

namespace PhantomBrigade.AI.BT.Samples {
    public class EditorSampleBehaviourSave : MonoBehaviour {
    }
}
