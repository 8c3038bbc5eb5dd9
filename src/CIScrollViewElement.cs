/*
 * Wraps one entry of a CIScrollView list around an optional CIButton and passes the button's
 * hover, click and long-click events on to callbacks stored on the entry. Each callback setter
 * installs one of this class's virtual handler methods on buttonBody, so subclasses can override
 * those handlers. After a confirm or long confirm callback runs, the parent list is asked to move
 * to this entry. Content colors are only recorded here; subclasses override SetContentColor to
 * paint their widgets.
 */
using System;
using UnityEngine;

public class CIScrollViewElement : MonoBehaviour
{
	public CIScrollView parent;

	public Color colorContentSelected = UtilityColor.Opaque(Color.black);

	public Color colorContentIdle = UtilityColor.Opaque(Color.white);

	public Color colorContentCurrent = UtilityColor.Opaque(Color.white);

	public Vector3 targetPosition;

	public UIWidget widget;

	public CIButton buttonBody;

	public int index;

	private int actionOnSelectionArgument;

	private Action<int> actionOnSelection;

	private int actionOnConfirmationArgument;

	private Action<int> actionOnConfirmation;

	private Action<bool> actionOnNavigation;

	private UICallback _callbackOnHoverStart;

	private UICallback _callbackOnHoverEnd;

	[HideInInspector]
	public UICallback callbackOnSelect;

	private UICallback _callbackOnConfirm;

	private UICallback _callbackOnConfirmLong;

	private void Awake()
	{
		// Sends clicks through OnConfirmFromClick by default, but keeps any click handler already
		// set on the button.
		if (buttonBody != null && buttonBody.callbackOnClick == null)
		{
			buttonBody.callbackOnClick = new UICallback(OnConfirmFromClick);
		}
	}

	public bool available
	{
		get
		{
			return buttonBody != null && buttonBody.available;
		}
		set
		{
			buttonBody.available = value;
			// Unavailable entries are drawn at half opacity.
			widget.alpha = value ? 1f : 0.5f;
		}
	}

	public void SetDimensions(int w, int h)
	{
		widget.SetDimensions(w, h);
	}

	public virtual void SetContentColor(Color color)
	{
		colorContentCurrent = color;
	}

	public void SetContentColorToIdle()
	{
		SetContentColor(colorContentIdle);
	}

	public UICallback callbackOnHoverStart
	{
		get
		{
			return _callbackOnHoverStart;
		}
		set
		{
			_callbackOnHoverStart = value;
			// The button is routed to OnHoverStart only while a callback exists, so clearing the
			// callback also stops the button from raising hover events through this entry.
			if (buttonBody != null)
			{
				if (_callbackOnHoverStart != null)
				{
					buttonBody.callbackOnHoverStart = new UICallback(OnHoverStart);
				}
				else
				{
					buttonBody.callbackOnHoverStart = null;
				}
			}
		}
	}

	public virtual void OnHoverStart()
	{
		if (callbackOnHoverStart != null)
		{
			callbackOnHoverStart.Invoke();
		}
	}

	public UICallback callbackOnHoverEnd
	{
		get
		{
			return _callbackOnHoverEnd;
		}
		set
		{
			_callbackOnHoverEnd = value;
			if (buttonBody != null)
			{
				if (_callbackOnHoverEnd != null)
				{
					buttonBody.callbackOnHoverEnd = new UICallback(OnHoverEnd);
				}
				else
				{
					buttonBody.callbackOnHoverEnd = null;
				}
			}
		}
	}

	public virtual void OnHoverEnd()
	{
		if (callbackOnHoverEnd != null)
		{
			callbackOnHoverEnd.Invoke();
		}
	}

	public virtual void OnSelection()
	{
		if (callbackOnSelect != null)
		{
			callbackOnSelect.Invoke();
		}
	}

	public UICallback callbackOnConfirm
	{
		get
		{
			return _callbackOnConfirm;
		}
		set
		{
			_callbackOnConfirm = value;
			if (buttonBody != null)
			{
				// Installed whatever the value, even null, so a click still reaches
				// OnConfirmFromClick and moves the parent list.
				buttonBody.callbackOnClick = new UICallback(OnConfirmFromClick);
			}
		}
	}

	public virtual void OnConfirm()
	{
		if (callbackOnConfirm != null)
		{
			callbackOnConfirm.Invoke();
		}
	}

	public virtual void OnConfirmFromClick()
	{
		OnConfirm();
		// The confirm callback runs first; the parent list, when one is set, is then told to move
		// to this entry.
		if (parent != null)
		{
			parent.MoveToEntry(this);
		}
	}

	public UICallback callbackOnConfirmLong
	{
		get
		{
			return _callbackOnConfirmLong;
		}
		set
		{
			_callbackOnConfirmLong = value;
			if (buttonBody != null)
			{
				buttonBody.callbackOnClickLong = new UICallback(OnConfirmFromClickLong);
			}
		}
	}

	public virtual void OnConfirmLong()
	{
		if (callbackOnConfirmLong != null)
		{
			callbackOnConfirmLong.Invoke();
		}
	}

	public virtual void OnConfirmFromClickLong()
	{
		OnConfirmLong();
		if (parent != null)
		{
			parent.MoveToEntry(this);
		}
	}
}
