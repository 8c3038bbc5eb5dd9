// Stand-in for the input library's remapping screen component: keeps its settings and draws nothing.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
    }
}
