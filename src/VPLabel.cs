/*
 * Unity component, also running in edit mode, that keeps an NGUI label's text and style in step
 * with its serialized fields. Setup finds the parent panel and makes sure a label exists. While
 * playing with animated text changes, it also builds a filled highlight sprite anchored to the
 * label one depth below it. Setting text stores the value and then either refreshes the label at
 * once or plays a highlight sweep that swaps the text at its peak before sweeping out. Flash
 * replays that sweep on demand.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VPLabel : VPBase
{
	[HideInInspector]
	[SerializeField]
	protected bool _labelStyleEnforced = true;

	[HideInInspector]
	[SerializeField]
	protected VPHelper.LabelStyle _labelStyle = VPHelper.LabelStyle.Regular;

	[HideInInspector]
	[SerializeField]
	protected string _text = string.Empty;
	
	public UIPanel panel;
	
	public UILabel label;

	public UISprite highlight;

	public bool labelForcesPanelRefresh;

	public bool textChangeAnimated;

	public void Upgrade()
	{
		_labelStyle = labelStyle;
		_labelStyleEnforced = labelStyleEnforced;
		_text = this.text;
	}

	public override void Setup()
	{
		panel = NGUITools.FindInParents<UIPanel>(gameObject);
		// Keeps the previous label so Setup can tell whether CheckLabel replaced it; a replacement
		// label's own text then becomes the stored text.
		UILabel uILabel = this.label;
		label = VPHelper.CheckLabel(label, gameObject);
		if (Application.isPlaying && textChangeAnimated)
		{
			highlight = VPHelper.CheckSprite(highlight, gameObject, true, "UISpriteHighlight", "rect_fill", UtilityColor.WithAlpha(label.color, 1f), UIBasicSprite.Type.Filled, null, UIBasicSprite.FillDirection.Horizontal, null, null, label.depth - 1);
			// Activated only while anchoring, then hidden until a text change or Flash shows it.
			highlight.gameObject.SetActive(true);
			VPHelper.CheckAnchoring((UIWidget)highlight, (UIRect)label);
			highlight.gameObject.SetActive(false);
		}
		if (labelStyleEnforced)
		{
			ApplyLabelStyle();
		}
		if (uILabel != label && label != null)
		{
			_text = label.text;
		}
		ApplyTextToLabel();
		base.Setup();
	}

	public bool labelStyleEnforced
	{
		get
		{
			return _labelStyleEnforced;
		}
		set
		{
			_labelStyleEnforced = value;
			if (labelStyleEnforced)
			{
				ApplyLabelStyle();
			}
		}
	}

	public VPHelper.LabelStyle labelStyle
	{
		get
		{
			return _labelStyle;
		}
		set
		{
			_labelStyle = value;
			if (labelStyleEnforced)
			{
				ApplyLabelStyle();
			}
		}
	}

	private void ApplyLabelStyle()
	{
		label.SetDirty();
	}

	public void SetColor(Color color)
	{
		// Only the hue changes; the label keeps its current alpha.
		label.color = UtilityColor.WithAlpha(color, this.label.alpha);
		label.SetDirty();
		if (highlight != null)
		{
			// The highlight takes the new hue at zero alpha, and the tween later sets its visible
			// alpha.
			highlight.color = UtilityColor.WithAlpha(color, 0f);
			highlight.SetDirty();
		}
	}

	public string text
	{
		get
		{
			return _text;
		}
		set
		{
			if (value == null)
			{
				value = string.Empty;
			}
			_text = value;
			ApplyTextToLabel();
		}
	}

	private void ApplyTextToLabel()
	{
		// The sweep needs play mode, completed setup and an existing highlight; in any other case
		// the text is applied immediately.
		if (Application.isPlaying && textChangeAnimated && setupPerformed && highlight != null)
		{
			highlight.gameObject.SetActive(true);
			highlight.invert = false;
			// Cancels any running tween on this object, so a new change restarts the sweep instead
			// of overlapping it.
			LeanTween.cancelIfTweening(gameObject);
			LeanTween.value(this.gameObject, 0f, 1f, 0.25f).setEase(LeanTweenType.easeOutQuad).setIgnoreTimeScale(true).setOnUpdate(AnimateTextApplication)
				.setOnComplete(FinishTextApplication);
		}
		else
		{
			RefreshLabel();
		}
	}

	private void RefreshLabel()
	{
		// Null or empty text disables the label rather than showing an empty one.
		label.enabled = !string.IsNullOrEmpty(this.text);
		label.text = text;
		label.SetDirty();
		if (labelForcesPanelRefresh && panel != null)
		{
			panel.ForceAnchoringRefresh();
		}
	}

	private void AnimateTextApplication(float value)
	{
		// Drives fill and alpha together from the 0 to 1 tween value.
		highlight.alpha = highlight.fillAmount = value;
	}

	private void FinishTextApplication()
	{
		RefreshLabel();
		// Inverting the fill makes the outgoing sweep shrink from the opposite end.
		highlight.invert = true;
		LeanTween.cancelIfTweening(gameObject);
		LeanTween.value(this.gameObject, 1f, 0f, 0.25f).setEase(LeanTweenType.easeInQuad).setIgnoreTimeScale(true).setOnUpdate(AnimateTextApplication)
			.setOnComplete(delegate
			{
				// The highlight is hidden again once the out-sweep reaches zero.
				highlight.gameObject.SetActive(value: false);
			});
	}

	/// <summary>
	/// Plays the same in-and-out sweep as an animated text change, re-applying the current text at
	/// its peak, and does nothing without a highlight.
	/// </summary>
	public void Flash()
	{
		if (highlight == null)
		{
			return;
		}
		highlight.gameObject.SetActive(true);
		highlight.invert = false;
		LeanTween.cancelIfTweening(gameObject);
		LeanTween.value(this.gameObject, 0f, 1f, 0.25f).setEase(LeanTweenType.easeInQuad).setIgnoreTimeScale(true).setOnUpdate(AnimateTextApplication)
			.setOnComplete(FinishTextApplication);
	}
}
