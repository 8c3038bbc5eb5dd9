/*
 * Controls a vehicle's Animator flags for working and clear. At Start it resets the animator to
 * default values under unscaled time, cycles its RigBuilder's enabled state, and begins in the
 * working state.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class HQHelperVehicleAnimation : MonoBehaviour
{
	public static class AnimParams
	{
		private const string isWorking = "isWorking";

		public static int isWorkingHash = Animator.StringToHash("isWorking");

		private const string isClear = "isClear";

		public static int isClearHash = Animator.StringToHash("isClear");
	}

	public Animator animator;

	public RigBuilder rig;

	/// <summary>
	/// Animator writes happen only in play mode with an animator assigned.
	/// </summary>
	private bool IsSafeToAnimate()
	{
		if (Application.isPlaying)
		{
			return animator != null;
		}
		return false;
	}

	public void ResetAnimator()
	{
		// Unscaled time keeps the animation running while the game's time scale is changed.
		animator.updateMode = AnimatorUpdateMode.UnscaledTime;
		animator.WriteDefaultValues();
		rig.enabled = false;
		rig.enabled = true;
		SetWorking(isWorking: true);
	}

	public void SetWorking(bool isWorking)
	{
		if (IsSafeToAnimate())
		{
			animator.SetBool(AnimParams.isWorkingHash, isWorking);
		}
	}

	public void SetClear(bool isClear)
	{
		if (IsSafeToAnimate())
		{
			animator.SetBool(AnimParams.isClearHash, isClear);
		}
	}

	private void Start()
	{
		ResetAnimator();
	}
}
