/*
 * Gives a scene component public methods that log and fire named audio events and set the
 * music_cinematic_state audio state. Its other methods move fade and blackout targets through
 * PostprocessingHelper.
 */
using UnityEngine;
using PhantomBrigade;

public class TimelineAudioHelper : MonoBehaviour
{
    public void PlayEvent(string eventName)
    {
        Debug.Log("Playing cutscene audio event " + eventName);
        AudioUtility.CreateAudioEvent(eventName);
    }

    public void ChangeMusicState(string state)
    {
        Debug.Log("Changing cutscene music to " + state);
        AudioUtility.CreateAudioStateEvent("music_cinematic_state", state);
    }

	/// <summary>
	/// Each fade or blackout pair sets target 1 on enter and 0 on exit. The bool is true only in
	/// the Instantly variants.
	/// </summary>
	public void EnterFade()
	{
		PostprocessingHelper.SetFadeTarget(1, false);
	}

	public void EnterFadeInstantly()
	{
		PostprocessingHelper.SetFadeTarget(1, true);
	}

	public void ExitFade()
	{
		PostprocessingHelper.SetFadeTarget(0, false);
	}

	public void ExitFadeInstantly()
	{
		PostprocessingHelper.SetFadeTarget(0, true);
	}

	public void EnterBlackout()
	{
		PostprocessingHelper.SetBlackoutTarget(1, false);
	}

	public void EnterBlackoutInstantly()
	{
		PostprocessingHelper.SetBlackoutTarget(1, true);
	}

	public void ExitBlackout()
	{
		PostprocessingHelper.SetBlackoutTarget(0, false);
	}

	public void ExitBlackoutInstantly()
	{
		PostprocessingHelper.SetBlackoutTarget(0, true);
	}
}
