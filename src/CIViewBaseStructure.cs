/*
 * Eases a UI holder's local position, Z rotation and alpha toward target values, one smoothing
 * step per Animate call. It turns the GameObject off whenever the eased alpha is not above zero.
 * The hideable subclass only chooses which preset targets to aim at, so Animate must keep being
 * called each frame for SetVisible to have an effect.
 */
using System;
using UnityEngine;

[Serializable]
public class CIHolderAnimated
{
	public Transform transform;

	[NonSerialized]
	public Vector3 positionTarget;

	[NonSerialized]
	public float rotationTarget;

	[NonSerialized]
	public float alphaTarget;

	[NonSerialized]
	public UIWidget widget;

	private bool widgetFound;

	[NonSerialized]
	public UIPanel panel;

	private bool panelFound;

	private Vector3 positionCurrent;

	private float rotationCurrent;

	private float alphaCurrent;

	private bool setupComplete;

	public void Setup()
	{
		if (setupComplete)
		{
			return;
		}
		// Setup is marked complete before the lookups, so a transform that has neither a panel nor
		// a widget is not searched again on later calls.
		setupComplete = true;
		if (transform != null)
		{
			panel = transform.GetComponent<UIPanel>();
			panelFound = panel != null;
			widget = transform.GetComponent<UIWidget>();
			widgetFound = widget != null;
		}
	}

	public void Animate()
	{
		if (!setupComplete)
		{
			Setup();
		}
		positionCurrent = UtilityEasing.SmoothOverTime(positionCurrent, positionTarget);
		rotationCurrent = UtilityEasing.SmoothOverTime(rotationCurrent, rotationTarget);
		alphaCurrent = UtilityEasing.SmoothOverTime(alphaCurrent, alphaTarget, 0.1f, 0.01f);
		// The current values start at zero, so a new holder begins hidden and fades in from the
		// origin once it gets a positive alpha target. While it is hidden, nothing is written to
		// the transform or alpha.
		bool visible = alphaCurrent > 0f;
		if (visible)
		{
			transform.localPosition = positionCurrent;
			transform.localRotation = Quaternion.Euler(0f, 0f, rotationCurrent);
			if (widgetFound)
			{
				widget.alpha = alphaCurrent;
			}
			if (panelFound)
			{
				panel.alpha = alphaCurrent;
			}
		}
		if (visible != transform.gameObject.activeSelf)
		{
			transform.gameObject.SetActive(visible);
		}
	}
}
[Serializable]
public class CIHolderHideable : CIHolderAnimated
{
	public Vector3 positionHidden;

	public Vector3 positionVisible;

	public float rotationHidden;

	public float rotationVisible;

	public float alphaHidden;

	public float alphaVisible = 1f;

	public void SetVisible(bool visible)
	{
		if (visible)
		{
			positionTarget = positionVisible;
			rotationTarget = rotationVisible;
			alphaTarget = alphaVisible;
		}
		else
		{
			positionTarget = positionHidden;
			rotationTarget = rotationHidden;
			alphaTarget = alphaHidden;
		}
	}
}
