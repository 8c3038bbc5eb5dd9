/*
 * Plays an audio event on demand through Play, or, when independent is set, repeatedly from Update
 * at most once per interval of unscaled time while the component and object are active.
 */
using PhantomBrigade.Game;
using PhantomBrigade.Mods;
using UnityEngine;

public class UIAudioTrigger : MonoBehaviour
{
    public bool independent = false;
    public DataBlockAudioEvent audio = null;
    public float interval = 1f;

    float timeLast;

    void Update()
    {
        if (!independent || !enabled || !audio.enabled || !gameObject.activeInHierarchy)
            return;

        float time = TimeCustom.unscaledTime;
        // timeLast starts at zero, so the first repeat waits until unscaled time reaches interval.
        if (timeLast + interval <= time)
        {
            timeLast = time;
            audio.Play();
        }
    }

    public void Play()
    {
        if (audio.enabled)
            audio.Play();
    }
}
