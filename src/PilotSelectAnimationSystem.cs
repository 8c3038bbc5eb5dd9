/*
 * Writes the public pilotIndex and pilotPersonalityIndex floats into the assigned Animator's
 * parameters every frame, using parameter IDs hashed once per instance.
 */
using UnityEngine;

public class PilotSelectAnimationSystem : MonoBehaviour
{
	public Animator pilotAnimator;

	public float pilotIndex;

	public float pilotPersonalityIndex;

	private readonly int pilotIndexParam = Animator.StringToHash("pilotIndex");

	private readonly int personalityIndexParam = Animator.StringToHash("personalityIndex");

	private void Start()
	{
	}

	private void Update()
	{
		this.pilotAnimator.SetFloat(this.pilotIndexParam, this.pilotIndex);
		this.pilotAnimator.SetFloat(this.personalityIndexParam, this.pilotPersonalityIndex);
	}
}
