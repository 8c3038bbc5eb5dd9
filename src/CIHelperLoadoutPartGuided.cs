using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the trajectory sprite for a guided weapon's peak height, with neighbouring sprites as
/// support.
/// </summary>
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
		// Peak is mapped into 0..1 between peakMin and peakMax. For example, with 5 sprites and a
		// peak of 16 out of 60, 0.27 × 4 rounds to index 1.
		float f = Mathf.Clamp01(UtilityMath.RemapTo01(peak, peakMin, peakMax));
		int count = spriteNamesTrajectories.Count;
		int num = count - 1;
		int num2 = Mathf.RoundToInt(f * (float)(count - 1));
		spriteTrajectoryMain.spriteName = spriteNamesTrajectories[num2];
		// The higher and lower neighbours are hidden at either end of the list, which keeps the
		// indexes inside the list.
		bool num3 = num2 < num;
		spriteTrajectorySupportHigher.gameObject.SetActive(num3);
		if (num3)
		{
			spriteTrajectorySupportHigher.spriteName = spriteNamesTrajectories[num2 + 1];
		}
		bool flag = num2 > 0;
		spriteTrajectorySupportLower.gameObject.SetActive(flag);
		if (flag)
		{
			spriteTrajectorySupportLower.spriteName = spriteNamesTrajectories[num2 - 1];
		}
	}
}
