// Stand-in for the Wwise trigger component base: holds the delegate that its subclasses in src/ fire.
using UnityEngine;

public abstract class AkTriggerBase : MonoBehaviour
{
    public delegate void Trigger(GameObject in_gameObject);

    public Trigger triggerDelegate;
}
