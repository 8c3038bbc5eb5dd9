/*
 * Declares BehaviorTester, a Unity MonoBehaviour in the AI tests namespace that defines no fields
 * or methods of its own.
 */
using UnityEngine;
using PhantomBrigade.AI;

namespace PhantomBrigade.AI.Tests
{
    public class BehaviorTester : MonoBehaviour {
    }
}
