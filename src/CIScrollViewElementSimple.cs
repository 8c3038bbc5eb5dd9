/*
 * Extends the list entry with a list of sections, each an optional label, background, icon and
 * button, and offers setters for them by section index. Every setter checks the index against
 * sections.Count and ignores an out-of-range index, a null section or a null target widget instead
 * of throwing. SetContentColor builds on the base class, which only records the current color, by
 * tinting the tintable parts of each section.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIScrollViewElementSimple : CIScrollViewElement
{
	/// <summary>
	/// Sections are addressed by their position in this list; with three sections the valid indices
	/// are 0 to 2, and 3 or -1 is silently ignored.
	/// </summary>
	public List<CIScrollViewElementSection> sections;

	public override void SetContentColor(Color color)
	{
		// Keeps colorContentCurrent in step with the tint applied below.
		base.SetContentColor(color);
		int i = 0;
		for (int count = sections.Count; i < count; i++)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[i];
			// Sections with contentTintable off keep their own colors; background sprites are
			// never tinted here.
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.contentTintable)
			{
				if (cIScrollViewElementSection.label != null)
				{
					// Each widget's new color comes from UtilityColor.WithAlpha, given the new
					// color and that widget's own current alpha value.
					cIScrollViewElementSection.label.color = UtilityColor.WithAlpha(color, cIScrollViewElementSection.label.alpha);
				}
				if (cIScrollViewElementSection.spriteIcon != null)
				{
					cIScrollViewElementSection.spriteIcon.color = UtilityColor.WithAlpha(color, cIScrollViewElementSection.spriteIcon.alpha);
				}
				if (cIScrollViewElementSection.button != null)
				{
					// A section button may list further tintable elements and labels, and each
					// gets the same treatment, using the alpha of colorMain for elements.
					if (cIScrollViewElementSection.button.elementsTintable != null)
					{
						foreach (CIElement item in cIScrollViewElementSection.button.elementsTintable)
						{
							item.colorMain = UtilityColor.WithAlpha(color, item.colorMain.a);
						}
					}
					if (cIScrollViewElementSection.button.labels != null)
					{
						foreach (UILabel label in cIScrollViewElementSection.button.labels)
						{
							label.color = UtilityColor.WithAlpha(color, label.alpha);
						}
					}
				}
			}
		}
	}

	public CIScrollViewElementSection GetSection(int sectionIndex)
	{
		// Returns null instead of throwing for an index outside the list.
		if (sectionIndex < 0 || sectionIndex >= sections.Count)
		{
			return null;
		}
		return sections[sectionIndex];
	}

	public void SetVisible(int sectionIndex, bool visible)
	{
		if (sectionIndex < 0 || sectionIndex >= sections.Count)
		{
			return;
		}
		CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
		// Unlike SetIconVisibility, this toggles the GameObjects of all four parts of the section
		// at once.
		if (cIScrollViewElementSection != null)
		{
			if (cIScrollViewElementSection.label != null)
			{
				cIScrollViewElementSection.label.gameObject.SetActive(visible);
			}
			if (cIScrollViewElementSection.spriteIcon != null)
			{
				cIScrollViewElementSection.spriteIcon.gameObject.SetActive(visible);
			}
			if (cIScrollViewElementSection.spriteBackground != null)
			{
				cIScrollViewElementSection.spriteBackground.gameObject.SetActive(visible);
			}
			if (cIScrollViewElementSection.button != null)
			{
				cIScrollViewElementSection.button.gameObject.SetActive(visible);
			}
		}
	}

	public void SetText(int sectionIndex, string text)
	{
		// A null text is ignored, so this cannot set a label's text to null.
		if (text != null && sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.label != null)
			{
				cIScrollViewElementSection.label.text = text;
			}
		}
	}

	public void SetIconVisibility(int sectionIndex, bool visible)
	{
		if (sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.spriteIcon != null)
			{
				cIScrollViewElementSection.spriteIcon.gameObject.SetActive(visible);
			}
		}
	}

	public void SetIconSprite(int sectionIndex, string spriteName)
	{
		if (sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.spriteIcon != null)
			{
				cIScrollViewElementSection.spriteIcon.spriteName = spriteName;
				// Resizes the icon to the new sprite's native size; SetBackgroundSpriteName does
				// not, so backgrounds keep their dimensions.
				cIScrollViewElementSection.spriteIcon.MakePixelPerfect();
			}
		}
	}

	public void SetIconColor(int sectionIndex, Color color)
	{
		if (sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.spriteIcon != null)
			{
				// Sets the icon color directly, alpha included; a later SetContentColor on a
				// tintable section reassigns it.
				cIScrollViewElementSection.spriteIcon.color = color;
			}
		}
	}

	public void SetIconFlip(int sectionIndex, UIBasicSprite.Flip flip)
	{
		if (sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.spriteIcon != null)
			{
				cIScrollViewElementSection.spriteIcon.flip = flip;
			}
		}
	}

	public void SetIconFill(int sectionIndex, float fill)
	{
		if (sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.spriteIcon != null)
			{
				// Passes the fill amount straight to the sprite without clamping.
				cIScrollViewElementSection.spriteIcon.fillAmount = fill;
			}
		}
	}

	public void SetBackgroundColor(int sectionIndex, Color color)
	{
		if (sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.spriteBackground != null)
			{
				cIScrollViewElementSection.spriteBackground.color = color;
			}
		}
	}

	public void SetBackgroundSpriteName(int sectionIndex, string spriteName)
	{
		if (sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.spriteBackground != null)
			{
				cIScrollViewElementSection.spriteBackground.spriteName = spriteName;
			}
		}
	}

	public void SetButtonCallback(int sectionIndex, UICallback callback)
	{
		// A null callback is ignored, so this replaces a section button's click handler but cannot
		// remove it.
		if (callback != null && sectionIndex >= 0 && sectionIndex < sections.Count)
		{
			CIScrollViewElementSection cIScrollViewElementSection = sections[sectionIndex];
			if (cIScrollViewElementSection != null && cIScrollViewElementSection.button != null)
			{
				cIScrollViewElementSection.button.callbackOnClick = callback;
			}
		}
	}
}
