/*
 * Singleton bottom subtitle view; its static PushSubtitle drops calls until Awake has set ins, and
 * outside play mode.
 */
using UnityEngine;
using PhantomBrigade.Game.Systems;

public class CIViewSubtitleBottom : CIViewSubtitle
{
    public static CIViewSubtitleBottom ins;

    private static bool IsSafe()
    {
        return (ins != null && Application.isPlaying);
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    /// <summary>
    /// The cast selects the inherited instance method rather than this static one with the same
    /// signature.
    /// </summary>
    public static void PushSubtitle(float duration, string content)
    {
        if (!IsSafe()) { return; }
        ((CIViewSubtitle)ins).PushSubtitle(duration, content);
    }

    public static void ApplyLanguageSettings(int width, int labelSize, float fadeoutWait, string buffer)
    {
        if (!IsSafe()) { return; }
    }
}
