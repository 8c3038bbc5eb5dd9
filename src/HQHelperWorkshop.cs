/*
 * Switches a workshop between working, idle and offline looks by driving animators and showing or
 * hiding groups of objects. SetWorking stores the state, sets each animator's inStorage bool to
 * its inverse, and refreshes the holders. SetOnline only changes which holder groups show.
 * ResetAnimator reconfigures the animators from the public flags and, when reapplyValues is set,
 * restores inStorage from the last working state. The public setters return early outside play
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class HQHelperWorkshop : MonoBehaviour
{
	/// <summary>
	/// Parameter hashes are computed once and shared by all instances.
	/// </summary>
	public static class AnimParams
	{
		const string inStorage = "inStorage";
		const string forceOutro = "forceOutro";

		public static int inStorageHash = Animator.StringToHash(inStorage);
		public static int forceOutroHash = Animator.StringToHash(forceOutro);
	}

	public List<GameObject> holdersWorking;
	public List<GameObject> holdersIdle;
	public List<GameObject> holdersOffline;

	public List<Animator> animators;
	public GameObject holderLights;

	/// <summary>
	/// Holds the last value passed to SetWorking. It starts false, so a ResetAnimator before any
	/// call sets inStorage to true.
	/// </summary>
	bool workingLast;
	bool isOnline = true;

	public bool keepState = true;
	public bool unscaled = true;
	public bool jumpToStorage = true;
	public bool writeDefaults = true;
	public bool reapplyValues = true;
	public bool toggleObject = false;

	void Start()
	{
		ResetAnimator();
	}

	void PrintAnimatorState()
	{
		foreach (Animator anim in animators)
		{
			if (anim != null)
				Debug.LogWarning($"{anim.name} | Speed: {anim.speed} | Initialized: {anim.isInitialized} | HBP: {anim.hasBoundPlayables} | {anim.hasBoundPlayables}");
		}
	}

	public void ResetAnimator()
	{
		for (int i=0; i<animators.Count; i++)
		{
			Animator anim = animators[i];
			if (anim != null)
			{
				anim.keepAnimatorControllerStateOnDisable = keepState;
				anim.updateMode = unscaled ? AnimatorUpdateMode.UnscaledTime : AnimatorUpdateMode.Normal;
				if (writeDefaults) anim.WriteDefaultValues();
				anim.speed = 1f;
				// Uses the animator's position in the list as the layer index, so the third
				// animator sets the weight of layer 2.
				anim.SetLayerWeight(i, 1f);
				// Jumps straight to the state named storage.
				if (jumpToStorage) anim.Play("storage");

				if (toggleObject)
				{
					anim.gameObject.SetActive(false);
					anim.gameObject.SetActive(true);
				}
			}
		}

		if (reapplyValues) ReapplyValues();
	}

	void ReapplyValues()
	{
		// inStorage is the inverse of working, so an idle workshop stays in storage.
		bool workingParameter = !workingLast;
		for (int i=0; i<animators.Count; i++)
		{
			Animator anim = animators[i];
			if (anim != null)
			{
				anim.SetLayerWeight(i, 1f);
				anim.SetBool(AnimParams.inStorageHash, workingParameter);
			}
		}
	}

	public void SetWorking(bool working)
	{
		if (!Application.isPlaying) return;

		workingLast = working;
		bool workingParameter = !workingLast;

		foreach (Animator anim in animators)
		{
			if (anim != null)
				anim.SetBool(AnimParams.inStorageHash, workingParameter);
		}

		UpdateHolders();
	}

	public void SetLightsActive(bool active)
	{
		if (!Application.isPlaying) return;

		if (holderLights != null)
			holderLights.SetActive(active);
	}

	public void SetOnline(bool online)
	{
		if (!Application.isPlaying) return;

		isOnline = online;
		UpdateHolders();
	}

	public void UpdateHolders()
	{
		bool visibilityOffline = !isOnline;
		foreach (GameObject holder in holdersOffline)
		{
			if (holder != null)
				holder.SetActive(visibilityOffline);
		}

		// Offline overrides working: when offline only the offline group shows, otherwise exactly
		// one of the working and idle groups shows.
		bool visibilityWorking = workingLast && isOnline;
		foreach (GameObject holder in holdersWorking)
		{
			if (holder != null)
				holder.SetActive(visibilityWorking);
		}

		bool visibilityIdle = !workingLast && isOnline;
		foreach (GameObject holder in holdersIdle)
		{
			if (holder != null)
				holder.SetActive(visibilityIdle);
		}
	}

	public void ForceOutroState()
	{
		foreach (Animator anim in animators)
		{
			if (anim != null)
			{
				anim.SetTrigger(AnimParams.forceOutroHash);
				// workingLast and the holders are left unchanged, so a later ReapplyValues or
				// SetWorking brings back the stored state.
				anim.SetBool(AnimParams.inStorageHash, true);
			}
		}
	}
}
