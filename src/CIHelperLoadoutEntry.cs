/*
 * Fills one scroll-list row for an equipment part or a subsystem. Both Configure methods hide the
 * row when given null. Otherwise they show the row, write the name labels, tint the button and
 * pick a frame sprite from the rating, and toggle the selector, new-item and favorite markers.
 * Each ends by applying the width through SetWidth. The two paths differ only in where the text
 * comes from, whether the level label is shown, and how far the labels sit from the left edge.
 */
using PhantomBrigade;
using UnityEngine;

public class CIHelperLoadoutEntry : MonoBehaviour
{
	public CIScrollViewElementSimple scrollElement;

	public UILabel labelLevel;

	public UILabel labelPrimary;

	public UILabel labelSecondary;

	public UISprite spriteToggle;

	public UISprite spriteFrame;

	public UISprite spriteFrameFill;

	public UISprite spriteNew;

	public GameObject holderFavorite;

	private int baseWidth = 264;

	public void ConfigureForPart(EquipmentEntity part, bool selectorVisible, int width = 264, PhantomBrigade.Data.DataContainerPartSocket socketInfo = null)
	{
		if (part == null)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		base.gameObject.SetActive(value: true);
		_ = part.id.id;
		string partModelName = PhantomBrigade.Data.DataHelperEquipment.GetPartModelName(part);
		string equipmentGroupName = PhantomBrigade.Data.DataHelperEquipment.GetEquipmentGroupName(part);
		// The averaged level goes through Mathf.RoundToInt, which rounds halves to the even
		// number, so 2.5 shows as 2 and 3.5 shows as 4.
		int partLevel = Mathf.RoundToInt(PhantomBrigade.Data.DataHelperStats.GetAveragePartLevel(part));
		// An entity without a rating component is treated as rating 1, which gives the lowest
		// frame tier and its loadout color.
		int rating = (part.hasRating ? part.rating.i : 1);
		labelLevel.gameObject.SetActive(value: true);
		labelLevel.text = partLevel.ToString();
		labelPrimary.text = partModelName;
		labelSecondary.text = equipmentGroupName;
		// The labels shift 48 units right to leave room for the level label. The subsystem path
		// uses 16 because it hides that label.
		labelPrimary.leftAnchor.absolute = 48;
		labelSecondary.leftAnchor.absolute = 48;
		Color loadoutColor = PhantomBrigade.Data.DataHelperStats.GetLoadoutColor(rating);
		scrollElement.buttonBody.OverrideHueSaturation(loadoutColor);
		scrollElement.buttonBody.available = true;
		// A rating of 3 or more shares the top frame and 2 gets the middle one. A rating of 1 or
		// anything lower, such as 0 or a negative value, falls to the first frame.
		string spriteName = ((rating >= 3) ? "s_background_button3_st" : ((rating == 2) ? "s_background_button2_st" : "s_background_button1_st"));
		spriteFrame.spriteName = spriteName;
		spriteToggle.gameObject.SetActive(selectorVisible);
		spriteNew.gameObject.SetActive(part.isInventoryAddition);
		holderFavorite.SetActive(part.isFavorite);
		SetWidth(width);
	}

	public void ConfigureForSubsystem(EquipmentEntity subsystem, bool selectorVisible, int width = 264, PhantomBrigade.Data.DataContainerSubsystemHardpoint hardpointInfo = null)
	{
		if (subsystem == null)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		base.gameObject.SetActive(value: true);
		_ = subsystem.id.id;
		// When the caller passes no hardpoint data, it is looked up from the subsystem, because
		// the secondary label reads hardpointInfo.textName directly.
		if (hardpointInfo == null)
		{
			hardpointInfo = EquipmentUtility.GetHardpointInfoForSubsystem(subsystem);
		}
		PhantomBrigade.Data.DataContainerSubsystem data = subsystem.dataLinkSubsystem.data;
		string subsystemKey = subsystem.dataKeySubsystem.s;
		// Falls back to the raw data key when the subsystem data has no processed name.
		string subsystemName = ((data.textNameProcessed != null) ? data.textNameProcessed.s : subsystemKey);
		int rating = (subsystem.hasRating ? subsystem.rating.i : 1);
		labelLevel.gameObject.SetActive(value: false);
		labelPrimary.text = subsystemName;
		labelSecondary.text = hardpointInfo.textName;
		int labelOffset = 16;
		labelPrimary.leftAnchor.absolute = labelOffset;
		labelSecondary.leftAnchor.absolute = labelOffset;
		Color loadoutColor = PhantomBrigade.Data.DataHelperStats.GetLoadoutColor(rating);
		scrollElement.buttonBody.OverrideHueSaturation(loadoutColor);
		scrollElement.buttonBody.available = true;
		string spriteName = ((rating >= 3) ? "s_background_button3_st" : ((rating == 2) ? "s_background_button2_st" : "s_background_button1_st"));
		spriteFrame.spriteName = spriteName;
		spriteToggle.gameObject.SetActive(selectorVisible);
		spriteNew.gameObject.SetActive(subsystem.isInventoryAddition);
		holderFavorite.SetActive(subsystem.isFavorite);
		SetWidth(width);
	}

	private void SetWidth(int width)
	{
		// CheckSetup is called before the widget is touched, so the width is written only after
		// the button has run its own setup.
		scrollElement.buttonBody.CheckSetup();
		scrollElement.buttonBody.widget.width = width;
	}
}
