using System.Collections.Generic;
using PhantomBrigade;
using UnityEngine;

public class CrawlerStateRelay : MonoBehaviour
{
	public Animator[] NPCAnimators;

	public Animator[] FabAnimators;

	public Animator[] PropAnimators;

	public List<CrawlerNPC.CrawlerNPCAnimationSystem> NPCComponents;

	private readonly int stateEvasionParam = Animator.StringToHash("stateEvasion");

	private readonly int stateStealthParam = Animator.StringToHash("stateStealth");

	private readonly int changeStateParam = Animator.StringToHash("changeState");

	private bool movementUsed = false;

	private string movementModeLast = "";

	private bool initialized = false;

	/// <summary>
	/// NPCComponents must already be a list. Running this more than once would add the same
	/// components again, which the initialized flag prevents.
	/// </summary>
	private void Initialize()
	{
		initialized = true;
		Animator[] nPCAnimators = NPCAnimators;
		foreach (Animator animator in nPCAnimators)
		{
			CrawlerNPC.CrawlerNPCAnimationSystem component = animator.GetComponent<CrawlerNPC.CrawlerNPCAnimationSystem>();
			if (component != null)
			{
				NPCComponents.Add(component);
			}
		}
	}

	/// <summary>
	/// Stores the mode and applies it right away. Stored values are also used by later
	/// UpdateAnimators calls.
	/// </summary>
	public void SetMovementMode(bool used, string modeKey)
	{
		movementModeLast = modeKey;
		movementUsed = used;
		UpdateAnimators();
	}

	public void UpdateAnimators()
	{
		if (!initialized)
		{
			Initialize();
		}
		// Outside the basecrawler state, or while this object is inactive, nothing changes, and
		// the stored mode waits for the next call.
		if (!IDUtility.IsGameState("basecrawler") || !base.gameObject.activeInHierarchy)
		{
			return;
		}
		bool flag = false;
		bool flag2 = false;
		// Unused movement, or a key other than "stealth" or "fast", clears both flags.
		if (movementUsed)
		{
			if (movementModeLast == "stealth")
			{
				flag = true;
			}
			else if (movementModeLast == "fast")
			{
				flag2 = true;
			}
		}
		foreach (CrawlerNPC.CrawlerNPCAnimationSystem nPCComponent in NPCComponents)
		{
			// Clearing the flag first makes Initialize run again on every relay.
			nPCComponent.initialized = false;
			nPCComponent.Initialize();
		}
		Animator[] nPCAnimators = NPCAnimators;
		foreach (Animator animator in nPCAnimators)
		{
			// Inactive or disabled Animators are skipped, so they never receive this mode change.
			if (animator.gameObject.activeInHierarchy && animator.isActiveAndEnabled)
			{
				animator.SetBool(stateEvasionParam, flag2);
				animator.SetBool(stateStealthParam, flag);
				// changeState is set to true here and is never cleared by this class.
				animator.SetBool(changeStateParam, value: true);
			}
		}
		Animator[] propAnimators = PropAnimators;
		foreach (Animator animator2 in propAnimators)
		{
			if (animator2.gameObject.activeInHierarchy && animator2.isActiveAndEnabled)
			{
				animator2.SetBool(stateEvasionParam, flag2);
				animator2.SetBool(stateStealthParam, flag);
				animator2.SetBool(changeStateParam, value: true);
			}
		}
		Animator[] fabAnimators = FabAnimators;
		foreach (Animator animator3 in fabAnimators)
		{
			if (animator3.gameObject.activeInHierarchy && animator3.isActiveAndEnabled)
			{
				animator3.SetBool(stateEvasionParam, flag2);
				animator3.SetBool(stateStealthParam, flag);
				animator3.SetBool(changeStateParam, value: true);
			}
		}
	}
}
