/*
 * Groups a UI object's panels and elements behind one component. On first need it finds the UIRoot
 * in the parents, takes its own UIWidget and collider, and runs Setup on every panel and element
 * once. The root, widget and col getters trigger that setup themselves, and Awake calls it too.
 * Filtered views of the element widgets are built lazily and cached for index lookups through the
 * TryGet methods. The color methods rewrite the state colors of tintable elements from a hue or an
 * HSB source.
 */
using UnityEngine;
using System.Collections.Generic;

public class CIBase : MonoBehaviour
{
	/// <summary>
	/// Child panels and elements that CheckSetup sets up once. The cached lists below are built
	/// from elements on first read and never rebuilt, so elements added or removed later are
	/// missing from them.
	/// </summary>
	public List<CIPanel> panels;
	public List<CIElement> elements;

	/// <summary>
	/// When assigned, this is used as the collider instead of the one on this GameObject.
	/// </summary>
	public Collider colliderCustom;

	public bool logUpdateRoot = false;

	private UIRoot rootPrivate;
	private UIWidget widgetPrivate;
	private Collider colPrivate;

	/// <summary>
	/// Not serialized, so every loaded instance starts unset and runs CheckSetup once. The root,
	/// widget and col getters all trigger it, so setup can run before Awake if another component
	/// reads them first.
	/// </summary>
	[System.NonSerialized] public bool setupPerformed = false;

	internal UIRoot root
	{
		get
		{
			CheckSetup();
			return rootPrivate;
		}
		private set
		{
			rootPrivate = value;
		}
	}

	internal UIWidget widget
	{
		get
		{
			CheckSetup();
			return widgetPrivate;
		}
		private set
		{
			widgetPrivate = value;
		}
	}

	internal Collider col
	{
		get
		{
			CheckSetup();
			return colPrivate;
		}
		private set
		{
			colPrivate = value;
		}
	}

	private List<UIWidget> _widgetsExclusive;
	/// <summary>
	/// Holds element widgets that are neither UILabel nor UISprite, in element order, and skips
	/// elements without a widget. With elements holding a label, a sprite and a texture widget,
	/// this list holds only the texture widget, at index 0.
	/// </summary>
	internal List<UIWidget> widgetsExclusive
	{
		get
		{
			if (_widgetsExclusive == null)
			{
				_widgetsExclusive = new List<UIWidget>();
				for (int i = 0; i < elements.Count; i++)
				{
					CIElement element = elements[i];
					if (element.widget != null)
					{
						if (!(element.widget is UILabel) && !(element.widget is UISprite))
						{
							_widgetsExclusive.Add(element.widget);
						}
					}
				}
			}
			return _widgetsExclusive;
		}
	}

	private List<UIWidget> _widgetsInclusive;
	/// <summary>
	/// Holds all non-null element widgets in element order, so its indexes line up with elements
	/// only when every element has a widget.
	/// </summary>
	internal List<UIWidget> widgetsInclusive
	{
		get
		{
			if (_widgetsInclusive == null)
			{
				_widgetsInclusive = new List<UIWidget>();
				for (int i = 0; i < elements.Count; i++)
				{
					CIElement element = elements[i];
					if (element.widget != null)
					{
						_widgetsInclusive.Add(element.widget);
					}
				}
			}
			return _widgetsInclusive;
		}
	}

	private List<UILabel> _labels;
	internal List<UILabel> labels
	{
		get
		{
			if (_labels == null)
			{
				_labels = new List<UILabel>();
				for (int i = 0; i < elements.Count; i++)
				{
					CIElement element = elements[i];
					if (element.widget is UILabel)
					{
						_labels.Add((UILabel)element.widget);
					}
				}
			}
			return _labels;
		}
	}

	private List<UISprite> _sprites;
	internal List<UISprite> sprites
	{
		get
		{
			if (_sprites == null)
			{
				_sprites = new List<UISprite>();
				for (int i = 0; i < elements.Count; i++)
				{
					CIElement element = elements[i];
					if (element.widget is UISprite)
					{
						_sprites.Add((UISprite)element.widget);
					}
				}
			}
			return _sprites;
		}
	}

	private List<CIElement> _elementsTintable;
	internal List<CIElement> elementsTintable
	{
		get
		{
			if (_elementsTintable == null)
			{
				_elementsTintable = new List<CIElement>();
				for (int i = 0; i < elements.Count; i++)
				{
					CIElement element = elements[i];
					if (element.isTintable)
					{
						_elementsTintable.Add(element);
					}
				}
			}
			return _elementsTintable;
		}
	}

	private void Awake()
	{
		CheckSetup();
	}

	public void UpdateRoot()
	{
		// Searches up the parent chain, so a reparented object needs another call to pick up a
		// different root.
		root = NGUITools.FindInParents<UIRoot>(gameObject);

		if (logUpdateRoot)
		{
			if (root == null)
			{
				Debug.LogWarning("UI element " + transform.GetNameWithParent() + " (" + GetType().Name + ") has no root in parents", transform);
			}
			else
			{
				Debug.LogWarning("UI element " + transform.GetNameWithParent() + " (" + GetType().Name + ") has root in parents", transform);
			}
		}
	}

	internal virtual void CheckSetup()
	{
		if (setupPerformed)
		{
			return;
		}
		// Set before any other work because UpdateRoot reads root through its getter, which calls
		// CheckSetup again. Setting the flag first makes that nested call return at once instead
		// of recursing.
		setupPerformed = true;

		UpdateRoot();
		widget = gameObject.GetComponent<UIWidget>();
		col = colliderCustom != null ? colliderCustom : gameObject.GetComponent<Collider>();

		for (int i = 0, iend = panels.Count; i < iend; i++)
		{
			panels[i].Setup();
		}
		for (int i = 0, iend = elements.Count; i < iend; i++)
		{
			elements[i].Setup();
		}
	}

	public void GenerateSimpleColors()
	{
		for (int i = 0; i < elements.Count; i++)
		{
			CIElement element = elements[i];
			if (element.colorDynamic && element.colorGeneration)
			{
				element.GenerateSimpleColors();
			}
		}
	}

	/// <summary>
	/// Each state color is rebuilt from its stored original, so repeated calls with different
	/// sources don't compound. The CIButton override reads colorRefreshFromState.
	/// </summary>
	public virtual void OverrideHueSaturation(Color colorSource, bool colorRefreshFromState = false)
	{
		CheckSetup();

		HSBColor hsb = new HSBColor(colorSource);

		for (int i = 0; i < elements.Count; i++)
		{
			CIElement element = elements[i];
			if (element.isTintable)
			{
				HSBColor hsbOriginal = new HSBColor(element.colorMainOriginal);
				hsbOriginal.h = hsb.h;
				hsbOriginal.s *= hsb.s;
				hsbOriginal.b *= hsb.b;

				element.colorMain = UtilityColor.OverrideFromHSB(element.colorMainOriginal, hsb);
				element.colorHover = UtilityColor.OverrideFromHSB(element.colorHoverOriginal, hsb);
				element.colorPress = UtilityColor.OverrideFromHSB(element.colorPressOriginal, hsb);
				element.colorDisabled = UtilityColor.OverrideFromHSB(element.colorDisabledOriginal, hsb);
			}
		}
	}

	public void OverrideHue(float hue, bool updateWidget = true)
	{
		CheckSetup();

		// Hue is kept in 0..1, so 1.3 becomes 1.
		hue = Mathf.Clamp01(hue);

		for (int i = 0; i < elements.Count; i++)
		{
			CIElement element = elements[i];
			if (element.isTintable)
			{
				// Works from the current colors, not the originals, and replaces only the hue, so
				// saturation and brightness survive. The new main color goes to colorMainCached
				// and, when updateWidget is set, to the widget, leaving colorMain as it was.
				HSBColor hsbMain = new HSBColor(element.colorMain);
				HSBColor hsbHover = new HSBColor(element.colorHover);
				HSBColor hsbPress = new HSBColor(element.colorPress);
				HSBColor hsbDisabled = new HSBColor(element.colorDisabled);

				hsbMain.h = hue;
				hsbHover.h = hue;
				hsbPress.h = hue;
				hsbDisabled.h = hue;

				Color colorNew = hsbMain.ToColor();
				element.colorMainCached = colorNew;

				if (updateWidget && element.widget != null)
				{
					element.widget.color = colorNew;
				}

				element.colorHover = hsbHover.ToColor();
				element.colorPress = hsbPress.ToColor();
				element.colorDisabled = hsbDisabled.ToColor();
			}
		}
	}

	/// <summary> Use only in cases where you have script knowledge of CI hierarchy. Don't use for buttons that get civar updates! </summary>
	internal UIWidget TryGetWidget(int index, bool inclusive = true)
	{
		// The index refers to widgetsInclusive or widgetsExclusive, whose positions differ when
		// labels or sprites come before other widgets. An out-of-range index returns null.
		if (inclusive)
		{
			if (UtilityMath.IsValidIndex(index, widgetsInclusive))
			{
				return widgetsInclusive[index];
			}
		}
		else
		{
			if (UtilityMath.IsValidIndex(index, widgetsExclusive))
			{
				return widgetsExclusive[index];
			}
		}
		return null;
	}

	/// <summary> Use only in cases where you have script knowledge of CI hierarchy. Don't use for buttons that get civar updates! </summary>
	internal UILabel TryGetLabel(int index)
	{
		if (UtilityMath.IsValidIndex(index, labels))
		{
			return labels[index];
		}
		return null;
	}

	/// <summary> Use only in cases where you have script knowledge of CI hierarchy. Don't use for buttons that get civar updates! </summary>
	internal void TrySetLabelText(int index, string text)
	{
		// Out-of-range indexes and null labels are ignored without a warning.
		if (UtilityMath.IsValidIndex(index, labels))
		{
			UILabel label = labels[index];
			if (label != null)
			{
				label.text = text;
			}
		}
	}

	/// <summary> Use only in cases where you have script knowledge of CI hierarchy. Don't use for buttons that get civar updates! </summary>
	internal UISprite TryGetSprite(int index)
	{
		if (UtilityMath.IsValidIndex(index, sprites))
		{
			return sprites[index];
		}
		return null;
	}
}

[System.Serializable]
public class CIButtonFill
{
	/// <summary>
	/// Long-press progress drives fillAmount linearly from fillFrom at 0 to fillTo at 1. CIButton
	/// resets it to fillFrom at setup and on each press and release.
	/// </summary>
	public UISprite sprite;
	public float fillFrom = 0f;
	public float fillTo = 1f;
}
