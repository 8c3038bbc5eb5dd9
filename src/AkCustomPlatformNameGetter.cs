/*
 * A MonoBehaviour whose Start and Update methods do nothing.
 */
using UnityEngine;

public class AkCustomPlatformNameGetter : MonoBehaviour
{
	void Start ()
	{
	}

	void Update ()
	{
	}
}
