/*
 * Header bar shared by the base views. Other views set its title and accent colour, and they
 * supply the callback its back button runs through OnBackButtonStatus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CIViewBaseHeader : CIView
{
	public static CIViewBaseHeader ins;

	public UILabel labelHeader;

	public CIButton buttonBack;

	public List<UIWidget> widgetsAccent;

	public Transform holderOffset;

	public Vector3 positionStandard;

	public Vector3 positionDeploy;

	private bool locked;

	private Action callbackOnBack;

	private static bool IsSafe()
	{
		return ins != null && Application.isPlaying;
	}

	protected override void Awake()
	{
		base.Awake();
		// Other views reach the header only through this static reference, so the instance that
		// awoke last is the one they update.
		ins = this;
		buttonBack.callbackOnClick = new UICallback(OnBack);
	}

	public override void TryEntry()
	{
		if (!entered)
		{
			base.TryEntry();
		}
	}

	public override void TryExit(Action callbackOnComplete = null)
	{
		if (entered)
		{
			base.TryExit(callbackOnComplete);
		}
	}

	public void OnHeaderChange(string header, Color color)
	{
		labelHeader.text = header;
		foreach (UIWidget item in widgetsAccent)
		{
			if (item != null)
			{
				item.color = color;
			}
		}
	}

	private void OnBack()
	{
		if (callbackOnBack != null)
		{
			callbackOnBack();
		}
	}

	public void OnBackButtonStatus(bool enabled, Action callbackOnClick = null)
	{
		buttonBack.gameObject.SetActive(enabled);
		// Hiding the button, or passing no callback, leaves the earlier callback stored, so
		// showing the button again without a new one makes OnBack run the old action.
		if (enabled && callbackOnClick != null)
		{
			callbackOnBack = callbackOnClick;
		}
	}
}
