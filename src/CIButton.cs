/*
 * Turns a CIBase into an interactive button. Setup subscribes to NGUI hover, press, double-click
 * and drag events on the collider, and each event plays audio, shows or hides a tooltip and
 * invokes the matching UICallback. Visual state is one progress value: 0 at rest, 0.5 when
 * hovered, up to 1 when pressed. LeanTween animates that value, and TweenFromInput spreads it over
 * panels and elements, while availability has its own tween. Long presses are timed in Update, and
 * tooltip text can be loaded from or saved to the text library.
 */
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using System.Collections.Generic;
using UnityEngine;

public class CIButton : CIBase, IViewLocalized
{
	/// <summary> Indexes of the sprites in a button's hierarchy, for TryGetSprite, the icon first. </summary>
	public enum Sprite
	{
		Icon,
		BorderStatic,
		BorderGlow,
		Lit,
		Background
	}

	/// <summary> Indexes of the labels in a button's hierarchy, for TryGetLabel. </summary>
	public enum Label
	{
		Primary
	}

	public PhantomBrigade.Game.DataBlockAudioEventsInButton audio;
	public float animationTime = 0.25f;
	public string toggleSpriteNameOn = "s_toggle_on";
	public string toggleSpriteNameOff = "s_toggle_off";
	public List<CIButtonFill> longPressElements = new List<CIButtonFill>();
	public UISprite toggleSprite;

	public bool longPressUsed = false;
	public float longPressTime = 1f;
	/// <summary>
	/// Used as the press ease from 0.5 to 1. The value jumps to 1 at 15% of the time, eases to
	/// 0.825 at half, and settles back to the hover level 0.5 at the end.
	/// </summary>
	static AnimationCurve clickCurve = new AnimationCurve(new Keyframe[4] {
		new Keyframe(0f, 0f), new Keyframe(0.15f, 1f), new Keyframe(0.5f, 0.65f), new Keyframe(1f, 0f)
	});

	[System.NonSerialized] public UICallback callbackOnClick;
	[System.NonSerialized] public UICallback callbackOnClickSecondary;
	[System.NonSerialized] public UICallback callbackOnClickLong;
	[System.NonSerialized] public UICallback callbackOnHoverStart;
	[System.NonSerialized] public UICallback callbackOnHoverEnd;
	[System.NonSerialized] public UICallback callbackOnDragHorizontal;
	[System.NonSerialized] public UICallback callbackOnDragEnd;

	private bool hoverOverride_ = false;
	public bool hoverOverride
	{
		get
		{
			return hoverOverride_;
		}
		set
		{
			// Setting the override fires a hover event with the override value, or with the real
			// cursor state when cleared; OnHoverEvent then drops any event whose isOver differs
			// from the override value.
			hoverOverride_ = value;
			if (value)
			{
				OnHoverEvent(gameObject, hoverOverrideValue);
			}
			else
			{
				OnHoverEvent(gameObject, col != null ? UICamera.hoveredObject == col.gameObject : false);
			}
		}
	}
	/// <summary>
	/// Hover state forced while hoverOverride is set; hover events with the other isOver value are
	/// dropped.
	/// </summary>
	public bool hoverOverrideValue = true;

	public bool tooltipUsed = false;
	public bool tooltipColorCustom = false;
	public bool tooltipStyleLarge = false;

	public bool tooltipFromLibrary = true;
	public string tooltipSector = string.Empty;
	public string tooltipKey = string.Empty;

	[Space(8f)]
	public string tooltipHeader = string.Empty;
	[Multiline(5)]
	public string tooltipContent = string.Empty;
	public Vector3 tooltipOffset = Vector3.zero;
	public int tooltipWidth = 256;
	public Color tooltipColor = UtilityColor.WithAlpha(Color.cyan, 0.5f);
	public bool tooltipDelay = true;
	public UIWidget.Pivot tooltipPivot = UIWidget.Pivot.BottomLeft;

	public bool logEvents = false;

	// Values set manually
	public bool interactiveUnavailable = false; // whether button with availability set to false should still play general effects like clicks
	/// <summary>
	/// Set while availability or highlight-flash tweens run. Hover, press and Update all return
	/// early until the tween's completion clears it.
	/// </summary>
	private bool busy;

	// Values calculated via internal processes
	private float tweenProgress;
	/// <summary>
	/// Set only by a left-button press, and it drives the long-press timer in Update.
	/// pressedPosition lets Update cancel the long press if the button moves while held.
	/// </summary>
	private bool pressed;
	private bool hovered;
	private float pressedTime;
	private Vector3 pressedPosition = Vector3.zero;
	/// <summary>
	/// Set by drags and cleared by the next press event, which then fires callbackOnDragEnd.
	/// </summary>
	private bool wasDragged = false;
	/// <summary>
	/// True only when there are panels or elements to animate. Without them, hover, press and
	/// availability changes skip their tweens.
	/// </summary>
	private bool tweeningUsed = false;
	private bool clickAnimationInProgress = false;

	[SerializeField, HideInInspector] protected bool _available = true;
	/// <summary>
	/// Assigning a different value runs the animated transition, and assigning the same value does
	/// nothing. SetAvailableInstantly changes it without animating.
	/// </summary>
	public bool available
	{
		get
		{
			return _available;
		}
		set
		{
			if (value != available)
			{
				_available = value;
				OnAvailabilityChange();
			}
		}
	}

	internal override void CheckSetup()
	{
		if (setupPerformed)
		{
			return;
		}
		base.CheckSetup();

		// Listeners go on the collider's GameObject, which may be colliderCustom on another
		// object. An object whose exact type is CIBar gets only hover events, while subclasses of
		// CIBar still get press, double-click and drag.
		if (col != null)
		{
			UIEventListener.Get(col.gameObject).onHover += OnHoverEvent;

			if (GetType() != typeof(CIBar))
			{
				UIEventListener.Get(col.gameObject).onPress += OnPressEvent;
				UIEventListener.Get(col.gameObject).onDoubleClick += OnDoubleClickEvent;
				UIEventListener.Get(col.gameObject).onDrag += OnDragEvent;
			}
		}

		if (longPressUsed)
		{
			// Puts every fill sprite at its fillFrom before the first press.
			OnLongPressAnimation(0f);
		}

		tweeningUsed = (panels != null && panels.Count > 0) || (elements != null && elements.Count > 0);
	}

	private void Start()
	{
		// Snaps panels and elements to the current hover and availability state with no tween.
		// Registration and tooltip loading happen only in play mode.
		hovered = col != null ? UICamera.hoveredObject == col.gameObject : false;

		for (int i = 0; i < elements.Count; i++)
		{
			elements[i].Update(hovered ? 1f : 0f, 0f);
			elements[i].UpdateAvailability(available ? 1f : 0f);
		}
		for (int i = 0; i < panels.Count; i++)
		{
			panels[i].Update(hovered ? 1f : 0f, 0f);
			panels[i].UpdateAvailability(available ? 1f : 0f);
		}

		if (Application.isPlaying)
		{
			CIViewLoader.RegisterButton(this);
			RefreshLocalization();
		}
	}

	private void OnDisable()
	{
		if (logEvents)
		{
			Debug.Log("OnDisable: " + gameObject.name, gameObject);
		}
		// Sends a hover end so the tooltip and callbackOnHoverEnd close out before the button
		// stops receiving events.
		if (hovered)
		{
			OnHoverEvent(null, false);
		}
	}

	private void Update()
	{
		if (busy)
		{
			return;
		}
		if (pressed && available)
		{
			pressedTime += TimeCustom.unscaledDeltaTime;
			if (longPressUsed)
			{
				// If the button moved since the press, such as inside a scrolled list, the long
				// press is cancelled and its fill reset.
				bool playerVerticalDrag = pressedPosition != gameObject.transform.position;
				if (!playerVerticalDrag)
				{
					if (pressedTime < longPressTime)
					{
						// Progress is held time over longPressTime, dividing by at least 0.1 s.
						// Holding 0.4 s with longPressTime 1 gives 0.4. Reaching longPressTime
						// triggers only once per press, since OnLongPressTriggered clears pressed.
						var longPressProgress = pressedTime / Mathf.Max(0.1f, longPressTime);
						OnLongPressAnimation(longPressProgress);
					}
					else
					{
						OnLongPressTriggered();
					}
				}
				else
				{
					pressedTime = 0f;
					pressed = false;
					OnLongPressAnimation(0f);
				}
			}
		}
	}

	public override void OverrideHueSaturation(Color colorSource, bool colorRefreshFromState = false)
	{
		base.OverrideHueSaturation(colorSource, colorRefreshFromState);

		// Applies the state color at once instead of waiting for the next tween. Press wins over
		// hover and hover over main, and an unavailable button always shows colorDisabled.
		if (colorRefreshFromState)
		{
			foreach (var element in elements)
			{
				if (element == null || element.widget == null)
				{
					continue;
				}

				if (available)
				{
					if (pressed)
					{
						element.widget.color = element.colorPress;
					}
					else if (hovered)
					{
						element.widget.color = element.colorHover;
					}
					else
					{
						element.widget.color = element.colorMain;
					}
				}
				else
				{
					element.widget.color = element.colorDisabled;
				}
			}
		}
	}

	private void OnLongPressAnimation(float value)
	{
		foreach (var element in longPressElements)
		{
			if (element != null && element.sprite != null)
			{
				element.sprite.fillAmount = Mathf.Lerp(element.fillFrom, element.fillTo, value);
			}
		}
	}

	public void SetAvailableInstantly(bool value)
	{
		// Skips the availability tween. It cancels running tweens, clears busy and click state,
		// and ends the tooltip and hover without sound. Then it applies the final availability
		// value in one step.
		_available = value;

		clickAnimationInProgress = false;
		LeanTween.cancelIfTweening(gameObject);
		busy = false;

		if (tooltipUsed)
		{
			CIHelperTooltip.OnTooltipHoverEnd(tooltipHeader, tooltipContent);
		}
		if (UICamera.hoveredObject == gameObject)
		{
			OnHoverEvent(gameObject, false, true);
		}

		TweenAvailability(available ? 1f : 0f);
	}

	private void OnAvailabilityChange()
	{
		// Without panels or elements the flag changes with no animation, and busy is never set.
		if (!tweeningUsed)
		{
			return;
		}

		busy = true;

		if (logEvents)
		{
			Debug.Log(string.Format("OnAvailabilityChange {0} | Available: {1} | Starting animation", gameObject.name, available));
		}
		// When the button becomes available, hover and press progress are reset to zero first, so
		// the fade-in starts from the rest state.
		if (available)
		{
			tweenProgress = 0f;
			for (int i = 0; i < elements.Count; i++)
			{
				elements[i].Update(0f, 0f, false);
			}
			for (int i = 0; i < panels.Count; i++)
			{
				panels[i].Update(0f, 0f, false);
			}
		}

		clickAnimationInProgress = false;
		LeanTween.cancelIfTweening(gameObject);

		// Runs from 0 to 1 when the button becomes available and from 1 to 0 otherwise. It ignores
		// time scale and feeds TweenAvailability.
		LTDescr tween = LeanTween.value(gameObject, available ? 0f : 1f, available ? 1f : 0f, animationTime);
		tween.setEase(LeanTweenType.easeInOutCubic);
		tween.setIgnoreTimeScale(true);
		tween.setOnUpdate(TweenAvailability);
		// On completion the button accepts input again. If it is the hovered object, a silent
		// not-over hover event resets its hover state.
		tween.setOnComplete(() =>
		{
			busy = false;

			if (tooltipUsed)
			{
				CIHelperTooltip.OnTooltipHoverEnd(tooltipHeader, tooltipContent);
			}
			if (UICamera.hoveredObject == gameObject)
			{
				OnHoverEvent(gameObject, false, true);
			}
		});
	}

	protected virtual void OnHoverEvent(GameObject reference, bool isOver)
	{
		OnHoverEvent(reference, isOver, false);
	}

	/// <summary>
	/// Tooltips and hover callbacks follow the pointer even on an unavailable button; only the
	/// tween and the sounds need availability.
	/// </summary>
	private void OnHoverEvent(GameObject reference, bool isOver, bool suppressAudio)
	{
		if (busy)
		{
			return;
		}
		if (hoverOverride)
		{
			if (isOver != hoverOverrideValue)
			{
				return;
			}
		}
		if (available)
		{
			// Hover tweens from the current progress to 0.5 on enter or to 0 on exit. While a
			// click animation plays, a further over event doesn't restart it, but an exit always
			// does.
			if (tweeningUsed && (!clickAnimationInProgress || !isOver))
			{
				clickAnimationInProgress = false;

				LeanTween.cancelIfTweening(gameObject);

				LTDescr tween = LeanTween.value(gameObject, tweenProgress, isOver ? 0.5f : 0f, animationTime);
				tween.setEase(LeanTweenType.easeInOutCubic);
				tween.setIgnoreTimeScale(true);
				tween.setOnUpdate(TweenFromInput);

				if (logEvents)
				{
					Debug.Log(string.Format("OnHoverEvent {0} | isOver: {1} | clickAnimationInProgress: {2} | Starting animation to hover state", gameObject.name, isOver, clickAnimationInProgress));
				}
			}
		}

		// Tooltip, audio and callbacks run only when the hover state really changes. Repeated
		// events with the same isOver only retarget the tween.
		if (isOver != hovered)
		{
			if (isOver)
			{
				if (tooltipUsed && !hoverOverride)
				{
					Vector3 tooltipPosition = transform.TransformPoint(tooltipOffset);
					string tooltipHeader = this.tooltipHeader;
					string tooltipContent = this.tooltipContent;
					Vector3 tooltipAnchor = tooltipPosition;
					UIWidget.Pivot tooltipPivot = this.tooltipPivot;
					Color? tooltipColor = tooltipColorCustom ? (Color?)this.tooltipColor : null;
					int tooltipWidth = this.tooltipWidth;
					bool tooltipDelay = this.tooltipDelay;
					CIHelperTooltip.OnTooltipHoverStart(tooltipHeader, tooltipContent, tooltipAnchor, tooltipPivot, tooltipColor, tooltipWidth, tooltipDelay, tooltipStyleLarge);
				}
				if (audio.enabled)
				{
					if (audio.onHoverStart.enabled && !suppressAudio && available)
					{
						audio.onHoverStart.Play();
					}
				}
				var callbackU = callbackOnHoverStart; callbackU?.Invoke();
			}
			else
			{
				if (tooltipUsed && !hoverOverride)
				{
					CIHelperTooltip.OnTooltipHoverEnd(tooltipHeader, tooltipContent);
				}
				if (audio.enabled)
				{
					if (audio.onHoverEnd != null)
					{
						if (audio.onHoverEnd.enabled && !suppressAudio && available)
						{
							audio.onHoverEnd.Play();
						}
					}
				}
				var callbackU = callbackOnHoverEnd; callbackU?.Invoke();
			}
		}
		hovered = isOver;
	}

	protected void OnDoubleClickEvent(GameObject reference)
	{
		if (!longPressUsed || busy || !available)
		{
			return;
		}
		// Only the left button counts, as NGUI touch ID -1. A double click triggers the long-press
		// action at once.
		if (UICamera.currentTouchID != -1)
		{
			return;
		}

		if (logEvents)
		{
			Debug.Log("OnDoubleClickEvent " + reference.name);
		}

		OnLongPressTriggered();
	}

	protected virtual void OnPressEvent(GameObject reference, bool isDown)
	{
		if (logEvents)
		{
			Debug.Log(string.Format("OnPressEvent {0} | isDown: {1}", reference.name, isDown));
		}

		if (busy)
		{
			return;
		}
		// An unavailable button plays the locked sound and stops there, unless
		// interactiveUnavailable lets the click go on to effects and callbacks.
		if (!available)
		{
			if (audio.enabled)
			{
				if (audio.onClickLocked.enabled)
				{
					audio.onClickLocked.Play();
				}
			}
			if (!interactiveUnavailable)
			{
				return;
			}
		}

		// Make sure MB drags can't cause conflicts with drag handling

		if (wasDragged)
		{
			wasDragged = false;
			if (callbackOnDragEnd != null)
			{
				callbackOnDragEnd.Invoke();
			}
		}

		// Either clear the pressed state because of MB click or process new LMB and RMB clicks

		if (isDown)
		{
			// Right button: the secondary callback fires on press down, with click audio only when
			// that callback exists, and InputHelper.BlockFrame is called after it.
			if (UICamera.currentTouchID == -2)
			{
				if (callbackOnClickSecondary != null)
				{
					if (audio.enabled && audio.onClick.enabled)
					{
						audio.onClick.Play();
					}
					callbackOnClickSecondary.Invoke();

					InputHelper.BlockFrame();
				}
				if (tooltipUsed)
				{
					CIHelperTooltip.OnTooltipHoverEnd(tooltipHeader, tooltipContent);
				}
			}
			else if (UICamera.currentTouchID == -1)
			{
				// Left button: records time and position for the long-press check in Update, then
				// plays the press pulse from the hover level 0.5 up toward 1 and back.
				pressed = true;
				pressedTime = 0f;
				pressedPosition = gameObject.transform.position;
				if (tweeningUsed)
				{
					LeanTween.cancelIfTweening(gameObject);

					LTDescr tween = LeanTween.value(gameObject, 0.5f, 1f, animationTime);
					tween.setEase(clickCurve);
					tween.setIgnoreTimeScale(true);
					tween.setOnUpdate(TweenFromInput);
					tween.setOnComplete(() =>
					{
						clickAnimationInProgress = false;
					});
					tween.setIgnoreTimeScale(true);
					clickAnimationInProgress = true;

					if (logEvents)
					{
						Debug.Log(string.Format("OnPressEvent {0} | isDown: {1} | LMB | Starting animation to over state", reference.name, isDown));
					}
				}
				// The click sound plays when either click callback is set, so a button with only a
				// long-press callback still clicks. callbackOnClick itself fires on press down,
				// not on release.
				if (callbackOnClick != null || callbackOnClickLong != null)
				{
					if (audio.enabled && audio.onClick.enabled)
					{
						audio.onClick.Play();
					}
				}
				if (callbackOnClick != null)
				{
					callbackOnClick.Invoke();

					InputHelper.BlockFrame();
				}
			}
		}
		else
		{
			// Release ends the press and any long-press timing.
			if (tooltipUsed)
			{
				CIHelperTooltip.OnTooltipHoverEnd(tooltipHeader, tooltipContent);
			}
			pressed = false;
			pressedTime = 0f;
		}

		if (longPressUsed)
		{
			// The long-press fill resets on each left press and release; right-button events leave
			// it as it is.
			if (available && UICamera.currentTouchID != -2)
			{
				OnLongPressAnimation(0f);
			}
		}
	}

	public void OnLongPressTriggered()
	{
		pressed = false;

		if (tooltipUsed)
		{
			CIHelperTooltip.OnTooltipHoverEnd(tooltipHeader, tooltipContent);
		}

		// Returns hover and press progress to rest from wherever it is.
		if (tweeningUsed)
		{
			LTDescr tween = LeanTween.value(gameObject, tweenProgress, 0f, animationTime);
			tween.setEase(LeanTweenType.easeInOutCubic);
			tween.setIgnoreTimeScale(true);
			tween.setOnUpdate(TweenFromInput);
			tween.setIgnoreTimeScale(true);
		}

		if (audio.enabled && audio.onClickLong.enabled)
		{
			audio.onClickLong.Play();
		}
		var callbackU = callbackOnClickLong; callbackU?.Invoke();

		InputHelper.BlockFrame();

		OnLongPressAnimation(0f);
	}

	public void ForceHoverEvent(bool isHovered)
	{
		OnHoverEvent(gameObject, isHovered);
	}

	public void ForceTooltipRefresh()
	{
		CIHelperTooltip.OnTooltipHoverEndUnchecked();
		{
			Vector3 tooltipPosition = transform.TransformPoint(tooltipOffset);
			string tooltipHeader = this.tooltipHeader;
			string tooltipContent = this.tooltipContent;
			Vector3 tooltipAnchor = tooltipPosition;
			UIWidget.Pivot tooltipPivot = this.tooltipPivot;
			Color? tooltipColor = tooltipColorCustom ? (Color?)this.tooltipColor : null;
			int tooltipWidth = this.tooltipWidth;
			bool tooltipDelay = this.tooltipDelay;
			CIHelperTooltip.OnTooltipHoverStart(tooltipHeader, tooltipContent, tooltipAnchor, tooltipPivot, tooltipColor, tooltipWidth, tooltipDelay, tooltipStyleLarge);
		}
	}

	/// <summary>
	/// Runs only the callback, with no audio, animation, tooltip change or frame blocking. It does
	/// nothing when the button is unavailable.
	/// </summary>
	public void ForceClick(bool useSecondaryCallback = false)
	{
		if (!available)
		{
			return;
		}

		if (!useSecondaryCallback)
		{
			if (callbackOnClick != null)
			{
				callbackOnClick.Invoke();
			}
		}
		else
		{
			if (callbackOnClickSecondary != null)
			{
				callbackOnClickSecondary.Invoke();
			}
		}
	}

	private void TweenFromInput(float value)
	{
		tweenProgress = value;

		// Maps progress onto two element inputs. 0..0.5 drives forward from 0 to 1, and 0.5..1
		// drives backward from 0 to 1 while forward stays at 1. Example: 0.75 gives forward 1 and
		// backward 0.5, and the hover level 0.5 gives 1 and 0.
		float valueToElementForward = Mathf.Clamp01(value * 2f);
		float valueToElementBackward = Mathf.Clamp01((value - 0.5f) * 2f);

		for (int i = 0; i < elements.Count; i++)
		{
			elements[i].Update(valueToElementForward, valueToElementBackward);
		}
		for (int i = 0; i < panels.Count; i++)
		{
			panels[i].Update(valueToElementForward, valueToElementBackward);
		}
	}

	private void TweenAvailability(float value)
	{
		for (int i = 0; i < elements.Count; i++)
		{
			elements[i].UpdateAvailability(value);
		}
		for (int i = 0; i < panels.Count; i++)
		{
			panels[i].UpdateAvailability(value);
		}
	}

	public void HighlightFlashStart()
	{
		clickAnimationInProgress = false;
		// Sets busy so hover and press can't interrupt the flash; HighlightFlashEnd clears it once
		// the fade-out completes.
		busy = true;

		LeanTween.cancelIfTweening(gameObject);

		// Rises to the full press level 1 over 0.5 s, then HighlightFlashEnd brings it back to 0
		// over 0.25 s.
		LTDescr tween = LeanTween.value(gameObject, 0f, 1f, 0.5f);
		tween.setEase(LeanTweenType.easeOutSine);
		tween.setIgnoreTimeScale(true);
		tween.setOnUpdate(TweenFromInput);
		tween.setOnComplete(HighlightFlashEnd);

		if (logEvents)
		{
			Debug.Log(string.Format("HighlightFlashStart {0}", available));
		}
	}

	private void HighlightFlashEnd()
	{
		clickAnimationInProgress = false;

		LeanTween.cancelIfTweening(gameObject);

		LTDescr tween = LeanTween.value(gameObject, 1f, 0f, 0.25f);
		tween.setEase(LeanTweenType.easeInCubic);
		tween.setIgnoreTimeScale(true);
		tween.setOnUpdate(TweenFromInput);
		tween.setOnComplete(() =>
		{
			busy = false;
		});

		if (logEvents)
		{
			Debug.Log(string.Format("HighlightFlashStart {0}", available));
		}
	}

	private void OnDragEvent(GameObject reference, Vector2 delta)
	{
		wasDragged = true;
		if (callbackOnDragHorizontal != null)
		{
			// The horizontal delta is handed over through argumentFloat before invoking, so the
			// callback reads it from itself.
			callbackOnDragHorizontal.argumentFloat = delta.x;
			callbackOnDragHorizontal.Invoke();
		}
		if (tooltipUsed)
		{
			CIHelperTooltip.OnTooltipHoverEnd(tooltipHeader, tooltipContent);
		}
	}

	public void SetToggle(ref bool source, bool value)
	{
		// Writes the value through the reference, then mirrors it on the toggle sprite.
		source = value;
		UpdateToggle(source);
	}

	public void UpdateToggle(bool source)
	{
		if (toggleSprite != null)
		{
			toggleSprite.spriteName = source ? toggleSpriteNameOn : toggleSpriteNameOff;
		}
	}

	public void RemoveTooltip()
	{
		// Only switches the flag; header and content stay set for a later AddTooltip.
		tooltipUsed = false;
	}

	public void AddTooltip(string header, string content)
	{
		tooltipUsed = true;
		this.tooltipHeader = header;
		this.tooltipContent = content;
	}

	public void SetHoverOverride(bool hoverOverride, bool hoverOverrideValue = true)
	{
		// Enabling sends the override value at once. Disabling sends the real cursor state only if
		// it differs from the current hover.
		if (this.hoverOverride != hoverOverride)
		{
			if (hoverOverride)
			{
				OnHoverEvent(gameObject, hoverOverrideValue);
			}
			else
			{
				bool newOverState = col != null ? UICamera.hoveredObject == col.gameObject : false;
				if (hovered != newOverState)
				{
					OnHoverEvent(gameObject, newOverState);
				}
			}
		}
		// Assigning the property fires another hover event with the override value, or with the
		// real cursor state when cleared.
		this.hoverOverrideValue = hoverOverrideValue;
		this.hoverOverride = hoverOverride;
	}

	public void LoadTooltipFromLibrary()
	{
		if (!tooltipFromLibrary || !tooltipUsed)
		{
			return;
		}

		if (string.IsNullOrEmpty(tooltipSector))
		{
			Debug.LogWarning("Can't load tooltip text: sector key not provided: " + UIHelper.GetPathToWidget(gameObject), this);
			return;
		}
		if (string.IsNullOrEmpty(tooltipKey))
		{
			Debug.LogWarning("Can't load tooltip text: root key not provided: " + UIHelper.GetPathToWidget(gameObject), this);
			return;
		}

		// Text keys are the root key plus a suffix, so tooltipKey "save" reads "save_header" and
		// "save_text" from tooltipSector.
		tooltipHeader = DataManagerText.GetText(tooltipSector, tooltipKey + "_header");
		tooltipContent = DataManagerText.GetText(tooltipSector, tooltipKey + "_text");
	}

	public void AddTooltipToLibrary()
	{
		if (!tooltipFromLibrary || !tooltipUsed)
		{
			Debug.LogWarning("Can't save tooltip text: tooltip not used or set to embed text: " + gameObject.name, this);
			return;
		}

		if (string.IsNullOrEmpty(tooltipSector))
		{
			Debug.LogWarning("Can't save tooltip text: sector key not provided: " + gameObject.name, this);
			return;
		}
		if (string.IsNullOrEmpty(tooltipKey))
		{
			Debug.LogWarning("Can't save tooltip text: root key not provided: " + gameObject.name, this);
			return;
		}

		// Empty texts are not written, but the library is saved either way.
		if (!string.IsNullOrEmpty(tooltipHeader))
		{
			DataManagerText.TryAddingTextToLibrary(tooltipSector, tooltipKey + "_header", tooltipHeader);
		}
		if (!string.IsNullOrEmpty(tooltipContent))
		{
			DataManagerText.TryAddingTextToLibrary(tooltipSector, tooltipKey + "_text", tooltipContent);
		}

		DataManagerText.SaveLibrary();
	}

	public virtual void RefreshLocalization()
	{
		LoadTooltipFromLibrary();
	}

	private Color GetTooltipColor
	{
		get
		{
			// White for embedded text; for library text, a fixed HSV color with hue 0.55,
			// saturation 0.5 and value 1.
			if (!tooltipFromLibrary)
			{
				return Color.white;
			}
			else
			{
				return Color.HSVToRGB(0.55f, 0.5f, 1f);
			}
		}
	}
}
