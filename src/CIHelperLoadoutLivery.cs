/*
 * Draws one livery swatch. Three sprites take the livery's three colors, each with a coating icon
 * chosen from that material's smoothness. The frame sprite shows the favorite, locked or rating
 * state, in that priority. The selected flag toggles a marker and sets the first button element's
 * color.
 */
using System.Text;
using UnityEngine;

public class CIHelperLoadoutLivery : MonoBehaviour
{
	public CIButton button;

	public UISprite spriteColorPrimary;

	public UISprite spriteColorSecondary;

	public UISprite spriteColorTertiary;

	public UISprite spriteFrame;

	public UISprite spriteSelected;

	private string textContentDesc;

	private static StringBuilder sb = new StringBuilder();

	/// <summary>
	/// These are shared by all instances: full white for the selected element and a light gray for
	/// every other element.
	/// </summary>
	private static Color colorWhite = UtilityColor.WithAlpha(Color.white);

	private static Color colorGray = new Color(0.8f, 0.8f, 0.8f);

	private const string spriteNameMaterialNormal = "icon_customization_coating_rect_normal";

	private const string spriteNameMaterialMatte = "icon_customization_coating_rect_matte";

	private const string spriteNameMaterialReflective = "icon_customization_coating_rect_reflective";

	public void Redraw(PhantomBrigade.Data.DataContainerEquipmentLivery liveryData, bool unlocked, bool selected, bool favorite)
	{
		spriteColorPrimary.color = UtilityColor.WithAlpha(liveryData.colorPrimary);
		spriteColorSecondary.color = UtilityColor.WithAlpha(liveryData.colorSecondary);
		spriteColorTertiary.color = UtilityColor.WithAlpha(liveryData.colorTertiary);
		// The y component of each material vector is read as smoothness and drives which coating
		// icon the swatch shows.
		spriteColorPrimary.spriteName = GetSpriteNameForSmoothness(liveryData.materialPrimary.y);
		spriteColorSecondary.spriteName = GetSpriteNameForSmoothness(liveryData.materialSecondary.y);
		spriteColorTertiary.spriteName = GetSpriteNameForSmoothness(liveryData.materialTertiary.y);
		button.tooltipUsed = false;
		// The button needs at least one element, since the first one is indexed directly and
		// receives the selection color below.
		CIElement element = button.elements[0];
		// Favorite takes priority over locked, and locked over rating, so a livery that is both
		// favorite and locked still shows the favorite frame.
		if (favorite)
		{
			spriteFrame.spriteName = "s_background_button7";
		}
		else if (!unlocked)
		{
			spriteFrame.spriteName = "s_background_button6_st";
		}
		else
		{
			// Ratings below 1 are raised to 1, so a livery with rating 0 shows the first-tier
			// frame.
			int rating = Mathf.Max(1, liveryData.rating);
			spriteFrame.spriteName = ((rating >= 3) ? "s_background_button3_st" : ((rating == 2) ? "s_background_button2_st" : "s_background_button1_st"));
		}
		spriteSelected.gameObject.SetActive(selected);
		element.colorMain = (selected ? colorWhite : colorGray);
	}

	/// <summary>
	/// Smoothness below 0.3 maps to matte, from 0.3 up to below 0.6 maps to normal, and 0.6 or more
	/// maps to reflective. For example, 0.45 gives the normal icon.
	/// </summary>
	private string GetSpriteNameForSmoothness(float smoothness)
	{
		if (smoothness < 0.3f)
		{
			return "icon_customization_coating_rect_matte";
		}
		if (smoothness < 0.6f)
		{
			return "icon_customization_coating_rect_normal";
		}
		return "icon_customization_coating_rect_reflective";
	}
}
