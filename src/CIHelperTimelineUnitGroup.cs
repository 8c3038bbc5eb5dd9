/*
 * Holds the widget, number label, left holder and list of background sprites for a group of
 * timeline units, with no behavior.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIHelperTimelineUnitGroup : MonoBehaviour
{
	public UIWidget widget;
	public UILabel labelNumber;
	public GameObject holderLeft;
	public List<UISprite> spritesColorBackground;
}
