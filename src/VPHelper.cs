/*
 * Finds or creates NGUI components on Unity GameObjects and sets them up, and also serves a shared
 * sprite atlas and a name-to-color table. Each Check method takes a cached reference that may be
 * null. It looks for the component on the host or on a named child, and adds the component only
 * when none is found. CheckReference and CheckReferenceInChild report through an existed flag
 * whether the component was already there. The widget, sprite, label, scroll view and panel
 * helpers use that flag to apply their defaults only to new components, unless an override is
 * requested. The atlas and the color table sit in static fields that are filled on first use, so
 * every caller shares one instance of each.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using UnityEngine.UI;

public static class VPHelper
{
	/// <summary>
	/// Plain constants shared with other UI code; the sprite names are looked up in atlasMain.
	/// </summary>
	public const float durationScreenOffset = 0.5f;
	public const int layerUI = 5;
	public const string spriteNameRectFrame = "rect_frame";
	public const string spriteNameRectFill = "rect_fill";
	public const string spriteNameRectLineVert = "line_vertical_2px";
	public const string spriteNameRectLineHor = "line_hhorizontal_2px";
	public const string spriteNameBarOutline = "element_bar_outside";
	public const string spriteNameBarAlertEmpty = "icon_point_hit";
	public const string spriteNameBarFrame = "element_frame_bar";
	public const string spriteNameArrowHor = "icon_arrow_forward";
	public const string spriteNameArrowBack = "icon_arrow_back";
	public const string spriteNameArrowTab = "icon_keyboard_tab";
	public const string spriteNameRing = "icon_ring";
	/// <summary>
	/// Cache behind atlasMain; holds null until the first access loads the asset.
	/// </summary>
	private static UIAtlas _atlasMain;
	public static bool logAwakes = false;
	private const float fontAlphaFull = 1f;
	private const float fontAlphaHigh = 0.90f;
	private const float fontAlphaSemi = 0.75f;
	private const int fontSizeSmall = 12;
	private const int fontSizeMain = 16;
	private const int fontSizeHeader = 24;
	private const int fontSizeHeadline = 64;
	private const int fontSpacingNormal = 0;
	private const int fontSpacingUppercase = 6;

	public static UIAtlas atlasMain
	{
		// Unity's overloaded null check also treats a destroyed atlas as null, so the asset is
		// reloaded then. If the asset is missing, every access tries Resources.Load again.
		get
		{
			if (_atlasMain == null)
			{
				_atlasMain = Resources.Load<UIAtlas>("Content/UI/Sprites/atlas_main");
			}
			return _atlasMain;
		}
	}

	/// <summary>
	/// Gate checked before any helper creates objects or components; when it returns false, the
	/// helpers return only what they were given or what they found.
	/// </summary>
	private static bool IsSafeToWork()
	{
		return true;
	}

	/// <summary>
	/// A non-null reference is returned as is with existed true, even if it does not sit under
	/// parent. Otherwise there are three outcomes: the child has the component (existed true), the
	/// child exists without it (the component is added to that child, existed false), or there is
	/// no child (NGUITools.AddChild makes one, existed false).
	/// </summary>
	public static T CheckReferenceInChild<T>(T reference, GameObject parent, string nameChild, out bool existed) where T : Component
	{
		existed = true;
		if (reference == null)
		{
			var childTransform = parent.transform.Find(nameChild);
			if (childTransform != null)
			{
				reference = childTransform.gameObject.GetComponent<T>();
			}
			if (reference == null && IsSafeToWork())
			{
				GameObject go;
				// A child that already exists keeps its GameObject, so its other components and
				// its children survive.
				go = (childTransform == null) ? NGUITools.AddChild(parent) : childTransform.gameObject;
				
				// Gives a new child the requested name, so the next call finds it through
				// transform.Find.
				go.name = nameChild;
				// Every GameObject already has a Transform and Unity will not add a second one, so
				// Transform is fetched instead of added. existed then stays true even when the
				// child was just created.
				if (typeof(T) != typeof(Transform))
				{
					reference = go.AddComponent<T>();
					existed = false;
				}
				else
				{
					reference = go.GetComponent<T>();
				}
			}
		}
		return reference;
	}
	/// <summary>
	/// Same search as CheckReferenceInChild, but on target itself; existed is false only when the
	/// component had to be added.
	/// </summary>
	private static T CheckReference<T>(T reference, GameObject target, out bool existed) where T : Component
	{
		existed = true;
		if (reference == null)
		{
			reference = target.GetComponent<T>();
			if (reference == null && IsSafeToWork())
			{
				existed = false;
				reference = target.AddComponent<T>();
			}
		}
		return reference;
	}

	/// <summary>
	/// Fills the parent exactly: relative (0, 1, 1, 0) pins each edge to the matching parent edge,
	/// with zero offsets.
	/// </summary>
	public static void CheckAnchoring(UIWidget reference, UIRect parent)
	{
		CheckAnchoring(reference, parent, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f);
	}
	/// <summary>
	/// Keeps the full-parent pins but moves each edge by an offset. For example, (10, -10, -10, 10)
	/// leaves a 10-unit inset on every side.
	/// </summary>
	public static void CheckAnchoring(UIWidget reference, UIRect parent, float offsetLeft, float offsetRight, float offsetTop, float offsetBottom)
	{
		CheckAnchoring(reference, parent, offsetLeft, offsetRight, offsetTop, offsetBottom, 0f, 1f, 1f, 0f);
	}
	public static void CheckAnchoring
		(UIWidget reference
		, UIRect parent
		, float offsetLeft
		, float offsetRight
		, float offsetTop
		, float offsetBottom
		, float relativeLeft
		, float relativeRight
		, float relativeTop
		, float relativeBottom)
	{
		if (parent != null)
		{
			// Each anchor is a relative position on the parent's matching axis (0 is the left or
			// bottom edge, 1 the right or top edge) plus an absolute offset in pixels.
			reference.leftAnchor.Set(parent.transform, relativeLeft, offsetLeft);
			reference.rightAnchor.Set(parent.transform, relativeRight, offsetRight);
			reference.topAnchor.Set(parent.transform, relativeTop, offsetTop);
			reference.bottomAnchor.Set(parent.transform, relativeBottom, offsetBottom);
			// Recomputes the anchors every frame, so the widget follows the parent when it is
			// resized or moved.
			reference.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

			// The type must match UILabel exactly, so subclasses of UILabel keep their overflow.
			// ShrinkContent makes the text fit the anchored size, and it replaces any overflow
			// CheckLabel set earlier.
			if (reference.GetType() == typeof(UILabel))
			{
				(reference as UILabel).overflowMethod = UILabel.Overflow.ShrinkContent;
			}
			
			// Applies the new anchors at once instead of waiting for the next update.
			reference.ResetAndUpdateAnchors();
		}
		else
		{
			// A null parent clears all anchoring; the typed local picks the Transform overload of
			// SetAnchor.
			Transform myParent = null;
			reference.SetAnchor(myParent);
		}
	}

	/// <summary>
	/// A missing object is created under parent with an identity local transform, so it sits at the
	/// parent's origin at scale 1. An existing reference is returned without being renamed or moved
	/// to a new parent.
	/// </summary>
	public static GameObject CheckGameObject(GameObject reference, Transform parent, string name)
	{
		if (!IsSafeToWork())
		{
			return reference;
		}
		if (reference == null)
		{
			reference = new GameObject();
			reference.name = name;
			reference.transform.parent = parent;
			reference.transform.localPosition = Vector3.zero;
			reference.transform.localRotation = Quaternion.identity;
			reference.transform.localScale = Vector3.one;
		}
		return reference;
	}
	/// <summary>
	/// Shorthand for a panel on parent itself with a 1x1 clip region.
	/// </summary>
	public static UIPanel CheckPanel(UIPanel reference, GameObject parent, int depth, UIDrawCall.Clipping clipping)
	{
		return CheckPanel(reference, parent, depth, clipping, false, string.Empty, new Vector2(1f, 1f));
	}
	public static UIPanel CheckPanel(UIPanel reference, GameObject parent, int depth, UIDrawCall.Clipping clipping, bool child, string nameObject)
	{
		return CheckPanel(reference, parent, depth, clipping, child, nameObject, new Vector2(1f, 1f));
	}
	/// <summary>
	/// child chooses between a named child and parent itself. depth, clipping and the clip settings
	/// are written only when the panel was just added, so panels that already existed keep their
	/// settings.
	/// </summary>
	public static UIPanel CheckPanel(UIPanel reference, GameObject parent, int depth, UIDrawCall.Clipping clipping, bool child, string nameObject, Vector2 clipRegion)
	{
		if (!IsSafeToWork())
		{
			return reference;
		}
		if (reference != null)
		{
			depth = reference.depth;
			clipping = reference.clipping;
			clipRegion = new Vector2(reference.baseClipRegion.x, reference.baseClipRegion.y);
		}
		bool existed;
		if (child)
		{
			reference = CheckReferenceInChild<UIPanel>(reference, parent, nameObject, out existed);
		}
		else
		{
			reference = CheckReference<UIPanel>(reference, parent, out existed);
		}
		if (reference != null && !existed)
		{
			reference.depth = depth;
			reference.clipping = clipping;
			// Soft clipping keeps the current clip center but sizes the region to the panel's own
			// width and height. It also zeroes softness and offset, and puts the panel at its
			// parent's origin so the clip area starts there.
			if (clipping == UIDrawCall.Clipping.SoftClip)
			{
				reference.baseClipRegion = new Vector4(reference.baseClipRegion.x, reference.baseClipRegion.y, reference.width, reference.height);
				reference.clipSoftness = Vector2.zero;
				reference.clipOffset = Vector2.zero;
				reference.transform.localPosition = Vector3.zero;
			}
		}
		return reference;
	}
	/// <summary>
	/// If nameChild is null, the widget lives on host itself. If overrideIfExists is true, every
	/// property below is written even on an existing widget, and any argument left out falls back
	/// to its default instead of keeping the current value.
	/// </summary>
	public static UIWidget CheckWidget(UIWidget reference, GameObject host, bool overrideIfExists, string nameChild = null, int? width = null, int? height = null, int? depth = null, UIWidget.Pivot? pivot = null)
	{
		bool existed;

		if (nameChild != null)
		{
			reference = CheckReferenceInChild<UIWidget>(reference, host, nameChild, out existed);
		}
		else
		{
			reference = CheckReference<UIWidget>(reference, host, out existed);
		}
		
		// A widget that was found is left alone unless an override was requested. A null result
		// means nothing was found and nothing could be created.
		if (reference == null || (existed && !overrideIfExists))
		{
			return reference;
		}

		// Example: CheckWidget(null, host, false, "Frame", width: 200) on a host with no child
		// named Frame creates one with a 200x100 widget at depth 0, pivot Center.
		int w = width ?? 100;
		int h = height ?? 100;
		int dep = depth ?? 0;
		UIWidget.Pivot piv = pivot ?? UIWidget.Pivot.Center;

		reference.width = w;
		reference.height = h;
		reference.depth = dep;
		reference.pivot = piv;

		// Marks the widget so NGUI rebuilds its geometry with the new size, depth and pivot.
		reference.SetDirty();
		return reference;
	}

	/// <summary>
	/// Looks only on the widget's own GameObject. A reference that is passed in is returned as is.
	/// </summary>
	public static Collider CheckCollider(Collider reference, UIWidget parent)
	{
		
		if (reference == null)
		{
			reference = parent.GetComponent<Collider>();
			if (reference == null && IsSafeToWork()) 
			{
				// NGUITools sizes the new collider to the widget, and the collider is then read
				// back through GetComponent.
				NGUITools.AddWidgetCollider(parent.gameObject);
				reference = parent.GetComponent<Collider>();
			}
		}
		
		return reference;
	}

	/// <summary>
	/// Follows CheckWidget's create-or-override rules. The sprite also gets the shared atlas, an
	/// empty sprite name unless one is given, gray color, Simple type and horizontal fill.
	/// </summary>
	public static UISprite CheckSprite(UISprite reference, GameObject host, bool overrideIfExists, string nameChild = null, string nameSprite = null, Color? color = null, UIBasicSprite.Type? type = null, UIWidget.Pivot? pivot = null, UIBasicSprite.FillDirection? fillDirection = null, int? width = null, int? height = null, int? depth = null)
	{
		bool existed;

		if (nameChild != null)
		{
			reference = CheckReferenceInChild<UISprite>(reference, host, nameChild, out existed);
		}
		else
		{
			reference = CheckReference<UISprite>(reference, host, out existed);
		}

		if (reference == null || (existed && !overrideIfExists))
		{
			return reference;
		}

		string spr = nameSprite ?? string.Empty;
		int w = width ?? 100;
		int h = height ?? 100;
		int dep = depth ?? 0;
		Color col = color ?? Color.gray;
		UIBasicSprite.Type typ = type ?? UIBasicSprite.Type.Simple;
		UIWidget.Pivot pivt = pivot ?? UIWidget.Pivot.Center;
		UIBasicSprite.FillDirection fill = fillDirection ?? UIBasicSprite.FillDirection.Horizontal;

		// Reading atlasMain here loads the atlas on first use.
		reference.atlas = atlasMain;
		reference.spriteName = spr;
		reference.width = w;
		reference.height = h;
		reference.depth = dep;
		reference.color = col;
		reference.type = typ;
		reference.pivot = pivt;
		reference.fillDirection = fill;
		// This runs after width and height are set. For Simple or Filled sprites, or sprites
		// without a border, a sprite found in the atlas takes its size from the sprite's own
		// pixels and replaces the given width and height. Tiled sprites keep the given size.
		reference.MakePixelPerfect();
		reference.SetDirty();
		return reference;
	}
	/// <summary>
	/// overrideIfExists defaults to false, so with no arguments an existing label is returned
	/// untouched. A new label gets empty text, a 100x100 size, white color, Regular style and
	/// automatic alignment.
	/// </summary>
	public static UILabel CheckLabel(UILabel reference, GameObject host, bool overrideIfExists = false, string nameChild = null, string text = null, int? width = null, int? height = null, int? spacingX = null, int? spacingY = null, int? depth = null, UIWidget.Pivot? pivot = null, LabelStyle? style = null, NGUIText.Alignment? alignment = null, UILabel.Overflow? overflow = null, Color? color = null)
	{
		bool existed;
		
		if (nameChild != null)
		{
			reference = CheckReferenceInChild<UILabel>(reference, host, nameChild, out existed);
		}
		else
		{
			reference = CheckReference<UILabel>(reference, host, out existed);
		}

		if (reference == null || (existed && !overrideIfExists))
		{
			return reference;
		}
		
		string txt = text ?? string.Empty;
		int w = width ?? 100;
		int h = height ?? 100;
		int spX = spacingX ?? 0;
		int spY = spacingY ?? 0;
		int dep = depth ?? 0;
		UIWidget.Pivot pivt = pivot ?? UIWidget.Pivot.Center;
		LabelStyle stl = style ?? LabelStyle.Regular;
		NGUIText.Alignment aln = alignment ?? NGUIText.Alignment.Automatic;
		// ClampContent is the default overflow here, but CheckAnchoring on a UILabel switches it
		// to ShrinkContent, so the order of the two calls decides which one wins.
		UILabel.Overflow ovf = overflow ?? UILabel.Overflow.ClampContent;
		Color col = color ?? Color.white;
		
		reference.text = txt;
		reference.width = w;
		reference.height = h;
		reference.spacingX = spX;
		reference.spacingY = spY;
		reference.depth = dep;
		reference.pivot = pivt;
		reference.SetLabelToStyle(stl);
		reference.alignment = aln;
		reference.overflowMethod = ovf;
		reference.color = col;
		
		reference.SetDirty();
		return reference;
	}
	/// <summary>
	/// The condition differs from the other helpers: overrideIfExists forces the settings even onto
	/// a scroll bar that existed. The background and fill sprites are assigned as given, so passing
	/// null clears them. The default fill runs top to bottom.
	/// </summary>
	public static UIScrollBar CheckScrollBar(UIScrollBar reference, GameObject host, bool overrideIfExists, string nameChild = null, UIProgressBar.FillDirection? fillDirection = null, UISprite spriteBackground = null, UISprite spriteFill = null)
	{
		bool existed;
		if (nameChild != null)
		{
			reference = CheckReferenceInChild<UIScrollBar>(reference, host, nameChild, out existed);
		}
		else
		{
			reference = CheckReference<UIScrollBar>(reference, host, out existed);
		}
		
		if ((reference != null && !existed) || overrideIfExists)
		{
			UIProgressBar.FillDirection dir = fillDirection ?? UIProgressBar.FillDirection.TopToBottom;
			
			reference.fillDirection = dir;
			reference.backgroundWidget = spriteBackground;
			reference.foregroundWidget = spriteFill;
		}
		return reference;
	}
	/// <summary>
	/// NGUI's UIScrollView requires a UIPanel on the same GameObject, so a panel is present for the
	/// GetComponent call below. A new or overridden view gets soft clipping with the given depth
	/// and softness, and vertical movement unless stated.
	/// </summary>
	public static UIScrollView CheckScrollView(UIScrollView reference, GameObject host, bool overrideIfExists, string nameChild = null, int? depth = null, UIScrollBar scrollBar = null, Vector2? clipSoftness = null, UIScrollView.Movement? movement = null)
	{
		bool existed;
		
		if (nameChild != null)
		{
			reference = CheckReferenceInChild<UIScrollView>(reference, host, nameChild, out existed);
		}
		else
		{
			reference = CheckReference<UIScrollView>(reference, host, out existed);
		}
		
		if (reference == null || (existed && !overrideIfExists))
		{
			return reference;
		}
		
		int dep = depth ?? 0;
		Vector2 spn = clipSoftness ?? Vector2.zero;
		
		UIPanel panel = reference.gameObject.GetComponent<UIPanel>();
		
		panel.clipping = UIDrawCall.Clipping.SoftClip;
		panel.depth = dep;
		panel.clipSoftness = spn;
		
		reference.movement = movement ?? UIScrollView.Movement.Vertical;
		
		return reference;
	}

	public static void SetLabelToStyle(this UILabel reference, LabelStyle style, bool preserveAlpha = false)
	{
		
	}

	/// <summary>
	/// Maps a LabelFormat to a .NET numeric format string. For example, 3.14159.ToString("F2")
	/// gives "3.14", and 7.ToString("000") gives "007". Values not listed here give an empty
	/// string.
	/// </summary>
	public static string ToStringFormat(this LabelFormat format)
	{
		string result;
		switch (format)
		{
			case LabelFormat.FixedPointZero :
				result = "F0";
				break;
			case LabelFormat.FixedPointOne :
				result = "F1";
				break;
			case LabelFormat.FixedPointTwo :
				result = "F2";
				break;
			case LabelFormat.FixedPointThree :
				result = "F3";
				break;
			case LabelFormat.LeadingZeroTwo :
				result = "00";
				break;
			case LabelFormat.LeadingZeroThree :
				result = "000";
				break;
			case LabelFormat.LeadingZeroFour :
				result = "0000";
				break;
			default :
				result = string.Empty;
				break;
		}
		return result;
	}

	#region MaterialColorUtilities
	/// <summary>
	/// Style choices passed to SetLabelToStyle; Regular is CheckLabel's default.
	/// </summary>
	public enum LabelStyle
	{
		Small,
		Regular,
		Medium,
		Header,
		Headline,
		Outlined
	}
	/// <summary>
	/// Number formats that ToStringFormat turns into format strings: fixed decimals, or integers
	/// padded with leading zeros.
	/// </summary>
	public enum LabelFormat
	{
		FixedPointZero,
		FixedPointOne,
		FixedPointTwo,
		FixedPointThree,
		LeadingZeroTwo,
		LeadingZeroThree,
		LeadingZeroFour
	}

	/// <summary>
	/// Maps a name to a color; public and shared. It stays empty until ColorLibraryLoad runs, which
	/// GetColor and GetColorList trigger when needed.
	/// </summary>
	public static Dictionary<string, Color> colorLibrary = new Dictionary<string, Color>();

	/// <summary>
	/// Set only at the end of a full load, and checked by the readers to decide whether to load.
	/// </summary>
	public static bool colorLibraryLoaded = false;

	/// <summary>
	/// Starts from a new dictionary, so a second call drops any entries other code added.
	/// Dictionary.Add throws on a duplicate key, so every name below must stay unique or the load
	/// stops before the flag is set.
	/// </summary>
	public static void ColorLibraryLoad()
	{
		colorLibrary = new Dictionary<string, Color>();
		colorLibrary.Add("Red500Primary", new Color(0.9568329f, 0.2627258f, 0.2117615f, 1f));
		colorLibrary.Add("Red100", new Color(0.9999847f, 0.8038788f, 0.8235016f, 1f));
		colorLibrary.Add("Red300", new Color(0.897995f, 0.4509583f, 0.4509583f, 1f));
		colorLibrary.Add("Red700", new Color(0.8274078f, 0.1842957f, 0.1842957f, 1f));
		colorLibrary.Add("RedA200", new Color(0.9999847f, 0.3215637f, 0.3215637f, 1f));
		colorLibrary.Add("RedA400", new Color(0.9999847f, 0.09017944f, 0.2666626f, 1f));
		colorLibrary.Add("Pink500Primary", new Color(0.913681f, 0.1176453f, 0.3882141f, 1f));
		colorLibrary.Add("Pink100", new Color(0.9725189f, 0.7332916f, 0.8156586f, 1f));
		colorLibrary.Add("Pink300", new Color(0.9411469f, 0.3843079f, 0.572525f, 1f));
		colorLibrary.Add("Pink700", new Color(0.7607574f, 0.09411621f, 0.356842f, 1f));
		colorLibrary.Add("PinkA200", new Color(0.9999847f, 0.2509766f, 0.5058441f, 1f));
		colorLibrary.Add("PinkA400", new Color(0.9607391f, 0f, 0.341156f, 1f));
		colorLibrary.Add("Purple500Primary", new Color(0.6117401f, 0.1529236f, 0.6901703f, 1f));
		colorLibrary.Add("Purple100", new Color(0.882309f, 0.7450714f, 0.905838f, 1f));
		colorLibrary.Add("Purple300", new Color(0.7293854f, 0.4078369f, 0.7842865f, 1f));
		colorLibrary.Add("Purple700", new Color(0.4823303f, 0.1215515f, 0.6352692f, 1f));
		colorLibrary.Add("PurpleA200", new Color(0.8784027f, 0.2509766f, 0.9842682f, 1f));
		colorLibrary.Add("PurpleA400", new Color(0.8352509f, 0f, 0.9764252f, 1f));
		colorLibrary.Add("DeepPurple500Primary", new Color(0.4039001f, 0.2274475f, 0.7176056f, 1f));
		colorLibrary.Add("DeepPurple100", new Color(0.8195648f, 0.7686005f, 0.913681f, 1f));
		colorLibrary.Add("DeepPurple300", new Color(0.5842743f, 0.4588013f, 0.8038788f, 1f));
		colorLibrary.Add("DeepPurple700", new Color(0.317627f, 0.1764526f, 0.6587982f, 1f));
		colorLibrary.Add("DeepPurpleA200", new Color(0.4862671f, 0.3019409f, 0.9999847f, 1f));
		colorLibrary.Add("DeepPurpleA400", new Color(0.3960571f, 0.1215515f, 0.9999847f, 1f));
		colorLibrary.Add("Indigo500Primary", new Color(0.2470398f, 0.317627f, 0.7097626f, 1f));
		colorLibrary.Add("Indigo100", new Color(0.7725067f, 0.7921295f, 0.913681f, 1f));
		colorLibrary.Add("Indigo300", new Color(0.4744873f, 0.5254669f, 0.7960358f, 1f));
		colorLibrary.Add("Indigo700", new Color(0.1882324f, 0.2470398f, 0.6234894f, 1f));
		colorLibrary.Add("IndigoA200", new Color(0.32547f, 0.4274292f, 0.996048f, 1f));
		colorLibrary.Add("IndigoA400", new Color(0.2391968f, 0.3529358f, 0.996048f, 1f));
		colorLibrary.Add("Blue500", new Color(0.1293945f, 0.5882111f, 0.9528961f, 1f));
		colorLibrary.Add("Blue100", new Color(0.7332916f, 0.8705597f, 0.9842682f, 1f));
		colorLibrary.Add("Blue300", new Color(0.3921509f, 0.7097626f, 0.9646759f, 1f));
		colorLibrary.Add("Blue700", new Color(0.09802246f, 0.462738f, 0.8235016f, 1f));
		colorLibrary.Add("BlueA200", new Color(0.2666626f, 0.541153f, 0.9999847f, 1f));
		colorLibrary.Add("BlueA400", new Color(0.1607666f, 0.4744873f, 0.9999847f, 1f));
		colorLibrary.Add("LightBlue500Primary", new Color(0.01174927f, 0.6627045f, 0.9568329f, 1f));
		colorLibrary.Add("LightBlue100", new Color(0.7019196f, 0.897995f, 0.988205f, 1f));
		colorLibrary.Add("LightBlue300", new Color(0.3097839f, 0.7646637f, 0.9685822f, 1f));
		colorLibrary.Add("LightBlue700", new Color(0.007843018f, 0.5333099f, 0.8195648f, 1f));
		colorLibrary.Add("LightBlueA200", new Color(0.2509766f, 0.7686005f, 0.9999847f, 1f));
		colorLibrary.Add("LightBlueA400", new Color(0f, 0.6901703f, 0.9999847f, 1f));
		colorLibrary.Add("Cyan500Primary", new Color(0f, 0.7372284f, 0.8313446f, 1f));
		colorLibrary.Add("Cyan100", new Color(0.6980133f, 0.921524f, 0.9489899f, 1f));
		colorLibrary.Add("Cyan300", new Color(0.3019409f, 0.8156586f, 0.882309f, 1f));
		colorLibrary.Add("Cyan700", new Color(0f, 0.5921173f, 0.6548615f, 1f));
		colorLibrary.Add("CyanA200", new Color(0.09411621f, 0.9999847f, 0.9999847f, 1f));
		colorLibrary.Add("CyanA400", new Color(0f, 0.897995f, 0.9999847f, 1f));
		colorLibrary.Add("Teal500Primary", new Color(0f, 0.5882111f, 0.5333099f, 1f));
		colorLibrary.Add("Teal100", new Color(0.6980133f, 0.8744659f, 0.8587799f, 1f));
		colorLibrary.Add("Teal300", new Color(0.3019409f, 0.7136993f, 0.6744843f, 1f));
		colorLibrary.Add("Teal700", new Color(0f, 0.4744873f, 0.4195862f, 1f));
		colorLibrary.Add("TealA200", new Color(0.3921509f, 0.9999847f, 0.8548737f, 1f));
		colorLibrary.Add("TealA400", new Color(0.1137085f, 0.913681f, 0.7136993f, 1f));
		colorLibrary.Add("Green500", new Color(0.2980347f, 0.6862335f, 0.3137207f, 1f));
		colorLibrary.Add("Green100", new Color(0.7842865f, 0.9019318f, 0.7881927f, 1f));
		colorLibrary.Add("Green300", new Color(0.5058441f, 0.7803497f, 0.5176239f, 1f));
		colorLibrary.Add("Green700", new Color(0.2196045f, 0.556839f, 0.2352905f, 1f));
		colorLibrary.Add("GreenA200", new Color(0.4117432f, 0.9411469f, 0.6823273f, 1f));
		colorLibrary.Add("GreenA400", new Color(0f, 0.9019318f, 0.462738f, 1f));
		colorLibrary.Add("LightGreen500Primary", new Color(0.5450592f, 0.7646637f, 0.2901917f, 1f));
		colorLibrary.Add("LightGreen100", new Color(0.8627167f, 0.9293671f, 0.7842865f, 1f));
		colorLibrary.Add("LightGreen300", new Color(0.6823273f, 0.8352509f, 0.5058441f, 1f));
		colorLibrary.Add("LightGreen700", new Color(0.4078369f, 0.6234894f, 0.2196045f, 1f));
		colorLibrary.Add("LightGreenA200", new Color(0.6980133f, 0.9999847f, 0.348999f, 1f));
		colorLibrary.Add("LightGreenA400", new Color(0.462738f, 0.9999847f, 0.01174927f, 1f));
		colorLibrary.Add("Lime500Primary", new Color(0.8038788f, 0.8627167f, 0.2235107f, 1f));
		colorLibrary.Add("Lime100", new Color(0.9411469f, 0.9568329f, 0.7646637f, 1f));
		colorLibrary.Add("Lime300", new Color(0.8627167f, 0.905838f, 0.4588013f, 1f));
		colorLibrary.Add("Lime700", new Color(0.6862335f, 0.7058563f, 0.1686096f, 1f));
		colorLibrary.Add("LimeA200", new Color(0.9333038f, 0.9999847f, 0.2548828f, 1f));
		colorLibrary.Add("LimeA400", new Color(0.7764435f, 0.9999847f, 0f, 1f));
		colorLibrary.Add("LightYellow500Primary", new Color(0.9999847f, 0.921524f, 0.2313538f, 1f));
		colorLibrary.Add("LightYellow100", new Color(0.9999847f, 0.9764252f, 0.7686005f, 1f));
		colorLibrary.Add("LightYellow300", new Color(0.9999847f, 0.9450531f, 0.462738f, 1f));
		colorLibrary.Add("LightYellow700", new Color(0.9842682f, 0.7529144f, 0.1764526f, 1f));
		colorLibrary.Add("LightYellowA200", new Color(0.9999847f, 0.9999847f, 0f, 1f));
		colorLibrary.Add("LightYellowA400", new Color(0.9999847f, 0.9176178f, 0f, 1f));
		colorLibrary.Add("Yellow500", new Color(0.9764252f, 0.8078156f, 0.1137085f, 1f));
		colorLibrary.Add("Yellow100", new Color(0.9921112f, 0.9372101f, 0.7293854f, 1f));
		colorLibrary.Add("Yellow300", new Color(0.9803619f, 0.8666229f, 0.3764648f, 1f));
		colorLibrary.Add("Yellow700", new Color(0.9607391f, 0.6587982f, 0.08627319f, 1f));
		colorLibrary.Add("YellowA200", new Color(0.9999847f, 0.8038788f, 0.2509766f, 1f));
		colorLibrary.Add("YellowA400", new Color(0.9999847f, 0.7372284f, 0f, 1f));
		colorLibrary.Add("Orange500Primary", new Color(0.9999847f, 0.5960541f, 0f, 1f));
		colorLibrary.Add("Orange100", new Color(0.9999847f, 0.8784027f, 0.6980133f, 1f));
		colorLibrary.Add("Orange300", new Color(0.9999847f, 0.7176056f, 0.3019409f, 1f));
		colorLibrary.Add("Orange700", new Color(0.9607391f, 0.4862671f, 0f, 1f));
		colorLibrary.Add("OrangeA200", new Color(0.9999847f, 0.6705475f, 0.2509766f, 1f));
		colorLibrary.Add("OrangeA400", new Color(0.9999847f, 0.5685883f, 0f, 1f));
		colorLibrary.Add("DeepOrange500Primary", new Color(0.9999847f, 0.341156f, 0.1333313f, 1f));
		colorLibrary.Add("DeepOrange100", new Color(0.9999847f, 0.7999725f, 0.7372284f, 1f));
		colorLibrary.Add("DeepOrange300", new Color(0.9999847f, 0.541153f, 0.3960571f, 1f));
		colorLibrary.Add("DeepOrange700", new Color(0.9019318f, 0.2901917f, 0.09802246f, 1f));
		colorLibrary.Add("DeepOrangeA200", new Color(0.9999847f, 0.431366f, 0.2509766f, 1f));
		colorLibrary.Add("DeepOrangeA400", new Color(0.9999847f, 0.2391968f, 0f, 1f));
		colorLibrary.Add("Grey500Primary", new Color(0.6195831f, 0.6195831f, 0.6195831f, 1f));
		colorLibrary.Add("Grey100", new Color(0.9607391f, 0.9607391f, 0.9607391f, 1f));
		colorLibrary.Add("Grey300", new Color(0.8784027f, 0.8784027f, 0.8784027f, 1f));
		colorLibrary.Add("Grey700", new Color(0.3803711f, 0.3803711f, 0.3803711f, 1f));
		colorLibrary.Add("BlueGrey500Primary", new Color(0.3764648f, 0.4901733f, 0.5450592f, 1f));
		colorLibrary.Add("BlueGrey100", new Color(0.8117218f, 0.8470306f, 0.8627167f, 1f));
		colorLibrary.Add("BlueGrey300", new Color(0.564682f, 0.6431122f, 0.6823273f, 1f));
		colorLibrary.Add("BlueGrey700", new Color(0.2705688f, 0.3529358f, 0.3921509f, 1f));
		colorLibrary.Add("Brown500Primary", new Color(0.4744873f, 0.333313f, 0.2823486f, 1f));
		colorLibrary.Add("Brown100", new Color(0.8430939f, 0.7999725f, 0.7842865f, 1f));
		colorLibrary.Add("Brown300", new Color(0.6313324f, 0.5333099f, 0.4980164f, 1f));
		colorLibrary.Add("Brown700", new Color(0.3646851f, 0.2509766f, 0.2156677f, 1f));
		colorLibrary.Add("Black", new Color(0f, 0f, 0f, 1f));
		colorLibrary.Add("White", new Color(0.9999847f, 0.9999847f, 0.9999847f, 1f));
		
		// Base colors for app surfaces. Background, foreground and surface share one light gray,
		// and the shifted surface is a step darker.
		colorLibrary.Add("DefaultBackground", new Color(0.90f, 0.90f, 0.90f, 1.00f));
		colorLibrary.Add("DefaultForeground", new Color(0.90f, 0.90f, 0.90f, 1.00f));
		colorLibrary.Add("DefaultSurface", new Color(0.90f, 0.90f, 0.90f, 1.00f));
		colorLibrary.Add("DefaultSurfaceShifted", new Color(0.8f, 0.8f, 0.8f, 1.00f));

		colorLibraryLoaded = true;
	}

	/// <summary>
	/// Loads the library on first use. The lookup is case-sensitive. On a miss, TryGetValue writes
	/// default(Color), all four components zero, over the white initial value; that color is
	/// returned and the name is logged. A null name makes the dictionary throw.
	/// </summary>
	public static Color GetColor(string colorName)
	{
		if (!colorLibraryLoaded)
		{
			ColorLibraryLoad();
		}
		Color color = Color.white;
		if (!colorLibrary.TryGetValue(colorName, out color))
		{
			Debug.Log("Color " + colorName + " was not found");
		}
		return color;
	}

	/// <summary>
	/// Returns a new list, so callers can change it without touching the library. The order follows
	/// the dictionary's enumeration, which is not specified.
	/// </summary>
	public static List<string> GetColorList()
	{
		if (!colorLibraryLoaded)
		{
			ColorLibraryLoad();
		}
		return new List<string>(colorLibrary.Keys);
	}
	#endregion
	/// <summary>
	/// Prefixes the name only if it does not already start with expectedName, so repeated calls add
	/// the prefix once. For example, expectedName "Panel" turns "Main" into "Panel_Main" but leaves
	/// "PanelMain" unchanged.
	/// </summary>
	public static void CheckGameObjectName(GameObject reference, string expectedName)
	{
		if (!reference.name.StartsWith(expectedName))
		{
			reference.name = reference.name.Insert(0, expectedName + "_");
		}
	}
	
}
