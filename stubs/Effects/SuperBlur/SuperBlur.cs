// Stand-in for the SuperBlur camera effect: a component the game only looks up; blurs nothing.
using UnityEngine;

namespace SuperBlur
{
    public class SuperBlur : MonoBehaviour { }
}
