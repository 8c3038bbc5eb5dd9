using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One stepping leg of an item visual. The foot stays planted while the body moves; once it is
/// far enough from its rest point (shifted ahead by the body's velocity) and the leg is allowed
/// to, it steps there over the configured duration, lifted along the elevation curve. The
/// joints are posed by the IK that follows the foot target.
/// </summary>
[Serializable]
public class ItemVisualLeg
{
	public Transform jointYawRoot;
	public Transform jointPitchRoot;
	public Transform jointPitchMid;
	public Transform jointPitchLow;

	/// <summary>
	/// Three pitch joints instead of two.
	/// </summary>
	public bool tripleMode;

	/// <summary>
	/// Where the foot rests relative to the body, and the target the foot IK follows.
	/// </summary>
	public Transform restPoint;
	public Transform footTarget;

	/// <summary>
	/// Indexes of the legs in the same group that may not step while this one does.
	/// </summary>
	public List<int> legIndexesBlocked = new List<int>();

	[NonSerialized] public int unitCombatID;
	[NonSerialized] public int partID;

	[NonSerialized] public bool stepInProgress;
	[NonSerialized] public bool stepAllowedExternally;
	[NonSerialized] public float distanceToRestSqr;

	[NonSerialized] public Vector3 footPosition;
	private Vector3 stepFrom;
	private Vector3 stepTo;
	private float stepStartTime;

	private Vector3 GetRestPosition(ItemVisualLegStepConfig step, Vector3 velocity)
	{
		Vector3 rest = restPoint != null ? restPoint.position : footPosition;
		if (step != null)
			rest += Vector3.ClampMagnitude(velocity * step.velocityInfluence, step.velocityLimit);
		return rest;
	}

	public void ResetToRest()
	{
		stepInProgress = false;
		stepAllowedExternally = false;
		if (restPoint != null)
			footPosition = restPoint.position;
		distanceToRestSqr = 0f;
		if (footTarget != null)
			footTarget.position = footPosition;
	}

	public void Evaluate(bool allowUpdate, float time, ItemVisualLegStepConfig step, Vector3 velocity)
	{
		if (step == null)
			return;

		Vector3 rest = GetRestPosition(step, velocity);

		if (stepInProgress)
		{
			// The landing point follows the rest point while the step is under way.
			stepTo = rest;
			float progress = (time - stepStartTime) / Mathf.Max(0.01f, step.duration);
			if (progress >= 1f)
			{
				footPosition = stepTo;
				stepInProgress = false;
				stepAllowedExternally = false;
			}
			else
			{
				float translation = step.curveTranslation != null ? step.curveTranslation.Evaluate(progress) : progress;
				float elevation = step.curveElevation != null ? step.curveElevation.Evaluate(progress) : 0f;
				footPosition = Vector3.Lerp(stepFrom, stepTo, translation) + Vector3.up * (step.elevation * elevation);
			}
		}
		else
		{
			distanceToRestSqr = (rest - footPosition).sqrMagnitude;
			if (allowUpdate && step.update && (stepAllowedExternally || distanceToRestSqr >= step.threshold * step.threshold))
			{
				stepInProgress = true;
				stepStartTime = time;
				stepFrom = footPosition;
				stepTo = rest;
			}
		}

		if (stepInProgress)
			distanceToRestSqr = (rest - footPosition).sqrMagnitude;

		if (footTarget != null)
			footTarget.position = footPosition;
	}

	public void OnDrawGizmos(ItemVisualLegStepConfig step, Vector3 velocity)
	{
		Vector3 rest = GetRestPosition(step, velocity);
		Gizmos.color = stepInProgress ? Color.yellow : Color.cyan;
		Gizmos.DrawLine(footPosition, rest);
		Gizmos.DrawSphere(rest, 0.1f);
	}
}
