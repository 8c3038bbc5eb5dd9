/*
 * Picks trajectory sprites for a guided part. It maps peak onto the list of sprite names and shows
 * the neighboring entries on the support sprites.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIHelperLoadoutPartGuided : MonoBehaviour
{
	private const string onValueChanged = "Redraw";

	public float peakMin;

	public float peakMax = 60f;

	public float peak = 16f;

	public List<string> spriteNamesTrajectories = new List<string>();

	public UISprite spriteTrajectoryMain;

	public UISprite spriteTrajectorySupportLower;

	public UISprite spriteTrajectorySupportHigher;

	public void Redraw()
	{
		// For example, peak 16 in the range 0..60 with 5 names normalizes to about 0.267.
		// Multiplied by 4 that is 1.07, so the index is 1, the higher support shows name 2 and the
		// lower support shows name 0.
		float peakNormalized = Mathf.Clamp01(UtilityMath.RemapTo01(peak, peakMin, peakMax));
		int count = spriteNamesTrajectories.Count;
		int lastIndex = count - 1;
		int index = Mathf.RoundToInt(peakNormalized * (float)(count - 1));
		// At least one name is required, because the computed index is read directly and is 0 for
		// a one-entry list.
		spriteTrajectoryMain.spriteName = spriteNamesTrajectories[index];
		bool hasHigher = index < lastIndex;
		spriteTrajectorySupportHigher.gameObject.SetActive(hasHigher);
		if (hasHigher)
		{
			spriteTrajectorySupportHigher.spriteName = spriteNamesTrajectories[index + 1];
		}
		bool hasLower = index > 0;
		spriteTrajectorySupportLower.gameObject.SetActive(hasLower);
		if (hasLower)
		{
			spriteTrajectorySupportLower.spriteName = spriteNamesTrajectories[index - 1];
		}
	}
}
