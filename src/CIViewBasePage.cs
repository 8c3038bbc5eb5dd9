/*
 * A page view whose entry switches the camera to its location key and shows or hides the shared
 * background as backgroundUsed says.
 */
using UnityEngine;

public class CIViewBasePage : CIView
{
	public override void TryEntry()
	{
		// An already-entered page returns before the base entry, camera change or background
		// toggle.
		if (this.entered)
		{
			return;
		}
		base.TryEntry();
		if (!string.IsNullOrEmpty(this.locationKey))
		{
			HQHelperCameras.ChangeCamera(this.locationKey);
		}
		if (this.backgroundUsed)
		{
			CIViewBaseBackground.ins.TryEntry();
			return;
		}
		CIViewBaseBackground.ins.TryExit(null);
	}

	public Color headerColor;

	public string headerTextMain;

	public string headerTextSubtitle;

	public string locationKey;

	public bool backgroundUsed = true;
}
