/*
 * In LateUpdate, after Update and animation, puts back the stored local position and Euler
 * rotation on the flags that are set, overriding earlier changes made that frame.
 */
using UnityEngine;

public class LocalSpaceLock : MonoBehaviour 
{
	public bool lockPosition;
	public Vector3 localPosition = Vector3.zero;
	
	public bool lockRotation = true;
	public Vector3 localRotation = Vector3.zero;
	
    void LateUpdate() 
	{
        if (lockPosition)
		{
			transform.localPosition = this.localPosition; 
		}
        if (lockRotation)
		{
			transform.localRotation = Quaternion.Euler(localRotation);
		}
    }
}
