/*
 * An empty component with no fields or callbacks, so attaching it does nothing.
 */
using UnityEngine;

public class SceneCleanupHelper : MonoBehaviour {

}
