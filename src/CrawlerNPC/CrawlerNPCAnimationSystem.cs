/*
 * Drives an Animator and its Animation Rigging rigs each LateUpdate, using parameter values that
 * the Animator itself holds. Initialize pushes the serialized NPC flags and sets the role layer
 * weights. LateUpdate keeps calling it until it succeeds. Each frame some float parameters are
 * rounded into integer copies, and a crawler state is derived from the stealth and evasion bools.
 * In the normal state an NPCAnimState is chosen and the arm override layer and IK rig weights
 * follow the handrail side and IK weight. Any other state zeroes the arm layers and arm IK.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace CrawlerNPC
{
	//Conditions: None

	public class CrawlerNPCAnimationSystem : MonoBehaviour
	{
		#region Animator Variables

		#region Private Variables

		//NPC States---------------
		public enum CrawlerState { normal, stealth, evasion }
		/// <summary>
		/// Written to the NPCAnimState integer parameter as its underlying value, so the order of
		/// these members fixes the numbers from 0 to 6.
		/// </summary>
		public enum NPCAnimState { Default, Walking, UniqueMoment, UpStairs, DownStairs, UpLadders, DownLadders }

		#endregion

		#region Animation Hashes


		private readonly int ladderExitHandleParam = Animator.StringToHash("ladderExitSide");

		private readonly int charIndexParam = Animator.StringToHash("charIndex");

		//Params------------
		private readonly int UniquemomentParam = Animator.StringToHash("Uniquemoment");
		private readonly int uniqueMomentTypeParam = Animator.StringToHash("Uniquemomenttype");
		/// <summary>
		/// Integer copy of Uniquemomenttype, set each normal frame to that float rounded to the
		/// nearest whole number.
		/// </summary>
		private readonly int INTUniquemomenttypeParam = Animator.StringToHash("INTUniquemomenttype");

		private readonly int loopEnterExitParam = Animator.StringToHash("Loopenterexit");

		/// <summary>
		/// Integer copy of Loopenterexit, rounded every frame; 1.6 becomes 2.
		/// </summary>
		private readonly int INTloopEnterExitParam = Animator.StringToHash("INTLoopenterexit");

		private readonly int ascendDescendParam = Animator.StringToHash("Ascenddescend");

		private readonly int HandrailleftsideParam = Animator.StringToHash("Handrailleftcentreright");
		private readonly int IKWeightParam = Animator.StringToHash("IK_WEIGHT");

		private readonly int npcHasTablet = Animator.StringToHash("HASTABLET");

		private readonly int LookatweightParam = Animator.StringToHash("Lookatweight");
		private readonly int NPCAnimStateParam = Animator.StringToHash("NPCAnimState");
		private readonly int StairsParam = Animator.StringToHash("Stairs");
		private readonly int LaddersParam = Animator.StringToHash("Ladders");

		private readonly int isSeatedParam = Animator.StringToHash("isSeated");

		private readonly int crawlerStateIndexParam = Animator.StringToHash("crawlerStateIndex");
		private readonly int stateEvasionParam = Animator.StringToHash("stateEvasion");
		private readonly int stateStealthParam = Animator.StringToHash("stateStealth");

		#endregion

		#region Animation Layers

		/// <summary>
		/// Layer indices are fixed and must match the layer order in the Animator controller; base
		/// layer 0 is never weighted here.
		/// </summary>
		private int bodyAnimLayer = 1;
		private int R_Arm_overrideAnimLayer = 2;
		private int L_Arm_overrideAnimLayer = 3;
		private int R_Arm_override_toolBox = 4;
		private int L_Arm_override_tablet = 5;

		#endregion
		#endregion
		#region Serialized Variables

		[SerializeField] private Animator crawlerNPCAnimator;
		[SerializeField] int nPCIndex;
		[SerializeField] Rig rArmIK;
		[SerializeField] Rig lArmIK;
		[SerializeField] Rig lookAtRig;

		[SerializeField] bool isInspector;
		[SerializeField] bool isMechanic;
		[SerializeField] bool hasTablet;
		[SerializeField] bool isSeated;

		public bool IsSeated => isSeated;

		[SerializeField] GameObject tablet;

		public bool log = false;
		public bool debugVariables = false;

		#endregion

		#region Animator Parameters

		//Base layer Param----
		int locomotionType;
		float ascendingMagnatude;
		int ladderExitSide;

		//over layer 1 Params----

		int currentLocomotionType;
		float currentAscendingMagnatude;
		int currentLadderExitHandle;

		//Int Versions of Animator Params - used to prevent animator from blending to different animstates on each or near digit updates
		//------------
		int INTwalkingUniqueLaddersStairsValue;
		int INTloopEnterExitValue;
		int INTuniquemomentValue;
		float handRailSide, stairsValue, laddersValue, uniqueMomenetValue, ascendDescendValue;

		#endregion



		MeshRenderer tabletMeshRenderer;
		int rootAnimLayer;

		public bool initialized;

		/// <summary>
		/// Returns without setting initialized while the Animator is inactive, so LateUpdate
		/// retries next frame. It clears both arm override layers and turns the toolbox and tablet
		/// layers fully on or off by role.
		/// </summary>
		public void Initialize()
		{
			if (!crawlerNPCAnimator.isActiveAndEnabled)
			{
				return;
			}
			initialized = true;
			//Set NPC variables
			crawlerNPCAnimator.SetBool(npcHasTablet, hasTablet);
			crawlerNPCAnimator.SetBool(isSeatedParam, isSeated);
			crawlerNPCAnimator.SetFloat(charIndexParam, nPCIndex);

			//Cancel default behviour - initial anim settings

			crawlerNPCAnimator.SetLayerWeight(R_Arm_overrideAnimLayer, 0);
			crawlerNPCAnimator.SetLayerWeight(L_Arm_overrideAnimLayer, 0);

			float mechanicWeight = isMechanic ? 1f : 0f;
			float inspectorWeight = isInspector ? 1f : 0f;

			crawlerNPCAnimator.SetLayerWeight(R_Arm_override_toolBox, mechanicWeight);
			crawlerNPCAnimator.SetLayerWeight(L_Arm_override_tablet, inspectorWeight);

			//Cache Renderer Component

			if (tablet != null)
			{
				// Caches the first MeshRenderer found under the tablet; if there is none, the
				// visibility step in LateUpdate is skipped.
				tabletMeshRenderer = tablet.GetComponentInChildren<MeshRenderer>();
			}
		}

		private void LateUpdate()
		{
			if (!initialized)
			{
				Initialize();
			}

			crawlerNPCAnimator.SetBool(npcHasTablet, hasTablet);
			crawlerNPCAnimator.SetFloat(charIndexParam, nPCIndex);

			//----------------

			float loopEnterExitValue = crawlerNPCAnimator.GetFloat(loopEnterExitParam);
			INTloopEnterExitValue = Mathf.RoundToInt(loopEnterExitValue);
			crawlerNPCAnimator.SetInteger(INTloopEnterExitParam, INTloopEnterExitValue);

			// The state index is stored as a float and cast, which truncates it.
			int currentCrwalerState = (int)crawlerNPCAnimator.GetFloat(crawlerStateIndexParam);
			bool stateStealth = crawlerNPCAnimator.GetBool(stateStealthParam);
			bool stateEvasion = crawlerNPCAnimator.GetBool(stateEvasionParam);

			var state = CrawlerState.normal;

			if (stateStealth)
			{
				state = CrawlerState.stealth;
			}
			// Checked after stealth, so evasion wins when both bools are true.
			if (stateEvasion)
			{
				state = CrawlerState.evasion;
			}

			if (debugVariables)
			{
				Debug.Log("\nloopEnterExit: F: " + loopEnterExitValue + " || I: " + INTloopEnterExitValue);
			}

			if (tabletMeshRenderer != null)
			{
				// The tablet is visible only in the normal state, and only for an NPC with a
				// tablet or an inspector.
				tabletMeshRenderer.enabled = (hasTablet || isInspector) && state == CrawlerState.normal;
			}

			// Writes only on change, avoiding a redundant set each frame.
			if (currentCrwalerState != (int)state)
			{
				crawlerNPCAnimator.SetFloat(crawlerStateIndexParam, (int)state);
			}

			if (state == CrawlerState.normal)
			{
				stairsValue = crawlerNPCAnimator.GetFloat(StairsParam);
				laddersValue = crawlerNPCAnimator.GetFloat(LaddersParam);
				uniqueMomenetValue = crawlerNPCAnimator.GetFloat(UniquemomentParam);
				ascendDescendValue = crawlerNPCAnimator.GetFloat(ascendDescendParam);

				// An Ascenddescend of about 2 means ascending; any other value means descending
				// for both stairs and ladders.
				bool ascendFlag = UtilityMath.RoughlyEqual(ascendDescendValue, 2);

				bool stairsFlag = UtilityMath.RoughlyEqual(stairsValue, 1);
				bool laddersFlag = UtilityMath.RoughlyEqual(laddersValue, 1);

				bool uniqueMomentFlag = UtilityMath.RoughlyEqual(uniqueMomenetValue, 1);
				NPCAnimState stateValue = NPCAnimState.Default;

				// Priority is stairs, then ladders, then unique moment, then walking; Default is
				// never chosen here.
				if (stairsFlag)
				{
					if (ascendFlag)
					{
						stateValue = NPCAnimState.UpStairs;
					}
					else
					{
						stateValue = NPCAnimState.DownStairs;
					}
				}
				else if (laddersFlag)
				{
					if (ascendFlag)
					{
						stateValue = NPCAnimState.UpLadders;
					}
					else
					{
						stateValue = NPCAnimState.DownLadders;
					}
				}
				else if (uniqueMomentFlag)
				{
					stateValue = NPCAnimState.UniqueMoment;
				}
				else
				{
					stateValue = NPCAnimState.Walking;
				}

				crawlerNPCAnimator.SetInteger(NPCAnimStateParam, (int)stateValue);

				//Transfer IntParams to Animator
				INTuniquemomentValue = Mathf.RoundToInt((crawlerNPCAnimator.GetFloat(uniqueMomentTypeParam)));

				//Comparison IK Target and momnetType
				crawlerNPCAnimator.SetInteger(INTUniquemomenttypeParam, INTuniquemomentValue);

				//Arm IK setter
				//------------

				float rightArmLayerWeight = crawlerNPCAnimator.GetLayerWeight(R_Arm_overrideAnimLayer);
				float leftArmLayerWeight = crawlerNPCAnimator.GetLayerWeight(L_Arm_overrideAnimLayer);

				handRailSide = crawlerNPCAnimator.GetFloat(HandrailleftsideParam);

				float ikOverrideWeight = crawlerNPCAnimator.GetFloat(IKWeightParam);
				// Handrail side 2 is right and 0 is left; a value such as 1 holds neither rail.
				// For example, side 2 with IK_WEIGHT 0.7 gives right IK 0.7, left IK 0 and right
				// override layer 1.
				bool isHoldingRightHandrail = Mathf.Approximately(handRailSide, 2);
				bool isHoldingLeftHandrail = Mathf.Approximately(handRailSide, 0);
				bool rightIkOverrideWeightZero = Mathf.Approximately(ikOverrideWeight, 0);
				bool leftIkOverrideWeightZero = Mathf.Approximately(ikOverrideWeight, 0);
				bool rightArmLayerWeightEqual1 = Mathf.Approximately(rightArmLayerWeight, 1);
				bool leftArmLayerWeightEqual1 = Mathf.Approximately(leftArmLayerWeight, 1);

				float rArmIKWeightValue = isHoldingRightHandrail ? ikOverrideWeight : 0;
				float lArmIKWeightValue = isHoldingLeftHandrail ? ikOverrideWeight : 0;
				// Reads back this layer's own weight from the last frame, so once at 1 the layer
				// stays on while the IK weight is nonzero. It drops to 0 once the weight reaches 0
				// and the rail is not held.
				float rightControlMode = isHoldingRightHandrail || (rightArmLayerWeightEqual1 && !rightIkOverrideWeightZero) ? 1 : 0;
				float leftControlMode = isHoldingLeftHandrail || (leftArmLayerWeightEqual1 && !leftIkOverrideWeightZero) ? 1 : 0;

				//Animator mask
				crawlerNPCAnimator.SetLayerWeight(R_Arm_overrideAnimLayer, rightControlMode);
				crawlerNPCAnimator.SetLayerWeight(L_Arm_overrideAnimLayer, leftControlMode);

				float lookAtLayerWeight = crawlerNPCAnimator.GetFloat(LookatweightParam);
				//End of arm IK setter
				//---------------

				//IK code
				rArmIK.weight = rArmIKWeightValue;
				lArmIK.weight = lArmIKWeightValue;

				// The look-at weight is copied straight across only in the normal state; the else
				// branch leaves it at its last value.
				lookAtRig.weight = lookAtLayerWeight;

			}
			//cancels IK actions if animator is not in normal state
			else
			{
				// Outside the normal state both arm layers and arm rigs are forced to zero every
				// frame.
				crawlerNPCAnimator.SetLayerWeight(R_Arm_overrideAnimLayer, 0);
				crawlerNPCAnimator.SetLayerWeight(L_Arm_overrideAnimLayer, 0);
				rArmIK.weight = 0f;
				lArmIK.weight = 0f;
			}
		}
	}
}
