/*
 * An empty component class that declares no fields, methods or behaviour.
 */
using UnityEngine;

public class CaptureHelper : MonoBehaviour {

}
