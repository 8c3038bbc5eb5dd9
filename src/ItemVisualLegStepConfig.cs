/*
 * Serializable step tuning for a leg group, holding default values, effect and audio keys, and a
 * method that copies all of them from another config.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemVisualLegStepConfig
{
	public bool update = true;

	public int liftoffLimit = 1;

	public float threshold = 5f;

	public float elevation = 5f;

	public float duration = 0.5f;

	public float velocityLimit = 1f;

	public float velocityInfluence = 1f;

	public float raycastDistance;

	/// <summary>
	/// The default elevation curve rises from 0 to 1 at mid-step and falls back to 0 at the end.
	/// </summary>
	public AnimationCurve curveElevation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));

	public AnimationCurve curveTranslation = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	public string fxContact = "fx_mech_movement_foot_brake";

	public string fxLiftoff = "fx_mech_movement_foot_launch";

	public string audioContact;

	public string audioLiftoff;

	/// <summary>
	/// Copies every field from source, and a null source leaves this config unchanged.
	/// AnimationCurve is a reference type, so both curves end up shared with source rather than
	/// cloned, and editing one afterwards changes both.
	/// </summary>
	public void FillFromSource(ItemVisualLegStepConfig source)
	{
		if (source == null)
		{
			return;
		}
		update = source.update;
		liftoffLimit = source.liftoffLimit;
		threshold = source.threshold;
		elevation = source.elevation;
		duration = source.duration;
		velocityLimit = source.velocityLimit;
		velocityInfluence = source.velocityInfluence;
		raycastDistance = source.raycastDistance;
		curveElevation = source.curveElevation;
		curveTranslation = source.curveTranslation;
		fxContact = source.fxContact;
		fxLiftoff = source.fxLiftoff;
		audioContact = source.audioContact;
		audioLiftoff = source.audioLiftoff;
	}
}
