/*
 * Bobs the object back and forth along its own up axis around offset, following a sine wave set by
 * speed and amplitude.
 */
using UnityEngine;

public class WobblePath : MonoBehaviour {

    public float speed = 10f;
    public float amplitude = 1f;
    public Vector3 offset;
    
	void Update () {
        transform.localPosition = offset + transform.up * Mathf.Sin(Time.time * speed) * amplitude;
	    
	}
}
