/*
 * Pushes the crawler's movement mode to the NPC, fabrication and prop animators as stealth and
 * evasion flags plus a changeState flag. SetMovementMode stores the mode and calls
 * UpdateAnimators. On its first call, UpdateAnimators collects the NPC animation components; on
 * every call it re-initializes them and writes the same three parameters to each active animator.
 * Nothing is written outside the basecrawler game state or while this object is inactive.
 */
using System.Collections.Generic;
using PhantomBrigade;
using UnityEngine;

public class CrawlerStateRelay : MonoBehaviour
{
	public Animator[] NPCAnimators;

	public Animator[] FabAnimators;

	public Animator[] PropAnimators;

	public List<CrawlerNPC.CrawlerNPCAnimationSystem> NPCComponents;

	/// <summary>
	/// Parameter names are hashed once per instance, so each SetBool skips a string lookup.
	/// </summary>
	private readonly int stateEvasionParam = Animator.StringToHash("stateEvasion");

	private readonly int stateStealthParam = Animator.StringToHash("stateStealth");

	private readonly int changeStateParam = Animator.StringToHash("changeState");

	private bool movementUsed = false;

	private string movementModeLast = "";

	private bool initialized = false;

	/// <summary>
	/// Runs once, guarded by initialized, and appends to NPCComponents. NPC animators without the
	/// component are skipped.
	/// </summary>
	private void Initialize()
	{
		initialized = true;
		foreach (Animator animator in NPCAnimators)
		{
			CrawlerNPC.CrawlerNPCAnimationSystem animationSystem = animator.GetComponent<CrawlerNPC.CrawlerNPCAnimationSystem>();
			if (animationSystem != null)
			{
				NPCComponents.Add(animationSystem);
			}
		}
	}

	public void SetMovementMode(bool used, string modeKey)
	{
		movementModeLast = modeKey;
		movementUsed = used;
		UpdateAnimators();
	}

	public void UpdateAnimators()
	{
		// Collection happens before the game-state check, so it is done even when this call then
		// returns early.
		if (!initialized)
		{
			Initialize();
		}
		if (!IDUtility.IsGameState("basecrawler") || !base.gameObject.activeInHierarchy)
		{
			return;
		}
		bool isStealth = false;
		bool isEvasion = false;
		// Only a used mode maps to a flag: stealth sets isStealth and fast sets isEvasion. Any
		// other key, or an unused mode, leaves both false.
		if (movementUsed)
		{
			if (movementModeLast == "stealth")
			{
				isStealth = true;
			}
			else if (movementModeLast == "fast")
			{
				isEvasion = true;
			}
		}
		foreach (CrawlerNPC.CrawlerNPCAnimationSystem npcComponent in NPCComponents)
		{
			npcComponent.initialized = false;
			npcComponent.Initialize();
		}
		foreach (Animator animator in NPCAnimators)
		{
			if (animator.gameObject.activeInHierarchy && animator.isActiveAndEnabled)
			{
				animator.SetBool(stateEvasionParam, isEvasion);
				animator.SetBool(stateStealthParam, isStealth);
				// changeState is set true on every push; nothing here sets it back to false.
				animator.SetBool(changeStateParam, value: true);
			}
		}
		foreach (Animator propAnimator in PropAnimators)
		{
			if (propAnimator.gameObject.activeInHierarchy && propAnimator.isActiveAndEnabled)
			{
				propAnimator.SetBool(stateEvasionParam, isEvasion);
				propAnimator.SetBool(stateStealthParam, isStealth);
				propAnimator.SetBool(changeStateParam, value: true);
			}
		}
		foreach (Animator fabAnimator in FabAnimators)
		{
			if (fabAnimator.gameObject.activeInHierarchy && fabAnimator.isActiveAndEnabled)
			{
				fabAnimator.SetBool(stateEvasionParam, isEvasion);
				fabAnimator.SetBool(stateStealthParam, isStealth);
				fabAnimator.SetBool(changeStateParam, value: true);
			}
		}
	}
}
