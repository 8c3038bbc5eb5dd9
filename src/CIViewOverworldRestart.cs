/*
 * Shows a countdown panel while restart is locked. OnLockChange enters the view if needed, writes
 * the readable remaining time and shows the locked holder. OnLockLifted hides that holder without
 * exiting, and the exit button closes the view.
 */
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;

public class CIViewOverworldRestart : CIView
{
	public static CIViewOverworldRestart ins;

	public GameObject holderLocked;
	public GameObject holderOpen;
	public UILabel labelTime;
	public CIButton buttonExit;

	static bool IsSafe() { return ins != null && Application.isPlaying; }

	protected override void Awake()
	{
		base.Awake();

		ins = this;
	}

	protected override void Start()
	{
		base.Start();

		buttonExit.callbackOnClick = new UICallback(() => { TryExit(); return; });
	}

	public override void TryEntry()
	{
		base.TryEntry();
	}

	public void OnLockChange(float countdown)
	{
		if (!entered)
		{
			TryEntry();
		}

		var remainingTime = OverworldTimeUtility.GetReadableTime(countdown);
		labelTime.text = remainingTime;

		// The active-state check avoids calling SetActive on every countdown update.
		if (!holderLocked.gameObject.activeSelf)
		{
			holderLocked.gameObject.SetActive(true);
		}
	}

	public void OnLockLifted()
	{
		if (holderLocked.gameObject.activeSelf)
		{
			holderLocked.gameObject.SetActive(false);
		}
	}
}
