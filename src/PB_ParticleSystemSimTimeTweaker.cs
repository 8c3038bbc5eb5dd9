/*
 * Edit-mode component that holds a simulation speed value; its validation does no work.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PB_ParticleSystemSimTimeTweaker : MonoBehaviour
{
	public float simSpeed = 1f;

	private Component[] particleSystemList;

	private void OnValidate()
	{
	}
}
