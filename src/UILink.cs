/*
 * Stores the instance that woke most recently in a static field so any code can reach its camera
 * and UICamera; both getters return null until an instance has woken.
 */
using UnityEngine;

public class UILink : MonoBehaviour
{
	public static UILink ins;

	public Camera camera;

	public UICamera cameraEventSystem;

	public void Awake()
	{
		ins = this;
	}

	public static Camera GetCamera()
	{
		if (ins == null)
		{
			return null;
		}
		return ins.camera;
	}

	public static UICamera GetCameraEventSystem()
	{
		if (ins == null)
		{
			return null;
		}
		return ins.cameraEventSystem;
	}
}
