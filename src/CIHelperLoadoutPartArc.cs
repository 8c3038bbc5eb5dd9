/*
 * Draws a firing arc as two nested cones. Redraw clamps the angles, then sizes a radial-fill
 * sprite and rotates the two boundary lines for the main arc. It shows the wide arc only when its
 * angle differs from the main one. Finally it recolors the main widgets and shifts the offset
 * widget by a remapped main angle.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIHelperLoadoutPartArc : MonoBehaviour
{
	private const string onValueChanged = "Redraw";

	public UIWidget widgetOffset;

	public GameObject holderWide;

	public UIBasicSprite spriteArcMain;

	public UISprite spriteLineMainTop;

	public UISprite spriteLineMainBottom;

	public UIBasicSprite spriteArcWide;

	public UISprite spriteLineWideTop;

	public UISprite spriteLineWideBottom;

	public Color colorMain;

	public Color colorWide;

	public List<UIWidget> widgetsColoredMain;

	public List<UIWidget> widgetsColoredWide;

	public float angleMain = 30f;

	public float angleWide = 45f;

	public float angleOffsetMain = 5f;

	public float angleOffsetWide = 5f;

	public Vector4 offsetInputOutput;

	public void Redraw()
	{
		// The wide angle is clamped to at least the main angle, so the wide cone is never drawn
		// narrower than the main one.
		angleMain = Mathf.Clamp(angleMain, 1f, 120f);
		angleWide = Mathf.Clamp(angleWide, angleMain, 120f);
		angleOffsetMain = Mathf.Max(0f, angleOffsetMain);
		angleOffsetWide = Mathf.Max(0f, angleOffsetWide);
		float angleMainTotal = angleMain + angleOffsetMain;
		float halfAngleMain = angleMainTotal * 0.5f;
		// A fill of 1 covers 180 degrees. For example, angle 30 with offset 5 totals 35, which
		// gives a fill of about 0.194 and a half angle of 17.5. The arc then rotates to -17.5 and
		// the lines sit at -72.5 and -107.5.
		float fillMain = Mathf.Clamp01(angleMainTotal / 180f);
		spriteArcMain.fillAmount = fillMain;
		spriteArcMain.transform.localRotation = Quaternion.Euler(0f, 0f, 0f - halfAngleMain);
		spriteLineMainTop.transform.localRotation = Quaternion.Euler(0f, 0f, -90f + halfAngleMain);
		spriteLineMainBottom.transform.localRotation = Quaternion.Euler(0f, 0f, -90f - halfAngleMain);
		bool isWideShown = !UtilityMath.RoughlyEqual(angleWide, angleMain);
		holderWide.SetActive(isWideShown);
		if (isWideShown)
		{
			// The wide total adds both offsets, so its edges sit past the main arc's edges even
			// before the wide angle grows.
			float angleWideTotal = angleWide + angleOffsetMain + angleOffsetWide;
			float halfAngleWide = angleWideTotal * 0.5f;
			float fillWide = Mathf.Clamp01(angleWideTotal / 180f);
			spriteArcWide.fillAmount = fillWide;
			spriteArcWide.transform.localRotation = Quaternion.Euler(0f, 0f, 0f - halfAngleWide);
			spriteLineWideTop.transform.localRotation = Quaternion.Euler(0f, 0f, -90f + halfAngleWide);
			spriteLineWideBottom.transform.localRotation = Quaternion.Euler(0f, 0f, -90f - halfAngleWide);
		}
		// The main widgets take colorMain when the wide arc is visible and colorWide when it is
		// hidden.
		Color color = (isWideShown ? colorMain : colorWide);
		foreach (UIWidget widget in widgetsColoredMain)
		{
			widget.color = color;
		}
		// The remapped value is clamped to 0..1, so the offset widget only moves between x -36 and
		// -35.
		float offsetRemapped = UtilityMath.RemapToRange(angleMain, offsetInputOutput.x, offsetInputOutput.y, offsetInputOutput.z, offsetInputOutput.w);
		float offset = Mathf.Clamp01(offsetRemapped);
		widgetOffset.transform.localPosition = new Vector3(-36f + offset, 0f, 0f);
	}
}
