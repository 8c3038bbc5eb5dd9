/*
 * Forwards this component's Unity LateUpdate to PhantomBrigade.Heartbeat.OnLateUpdate.
 */
using UnityEngine;

public class HeartbeatLateUpdate : MonoBehaviour {
    private void LateUpdate() {
        PhantomBrigade.Heartbeat.OnLateUpdate();
    }
}
