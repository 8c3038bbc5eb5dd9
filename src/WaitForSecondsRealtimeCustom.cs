/*
 * A coroutine yield instruction that waits a set number of seconds, measured by
 * TimeCustom.unscaledTime, with the deadline fixed the first time keepWaiting is read.
 */
using UnityEngine;

public class WaitForSecondsRealtimeCustom : CustomYieldInstruction
{
    /// <summary>
    /// Negative means no deadline is set. It returns to -1 when the wait ends or Reset runs, so the
    /// same instance can be yielded again and will start a fresh wait.
    /// </summary>
    private float m_WaitUntilTime = -1.0f;
    public float waitTime { get; set; }

    public WaitForSecondsRealtimeCustom(float time)
    {
        waitTime = time;
    }

    public override bool keepWaiting
    {
        get
        {
            if (m_WaitUntilTime < 0)
            {
                // First time: calculate the time to resume the process at
                m_WaitUntilTime = TimeCustom.unscaledTime + waitTime;
            }
            bool keepWaiting = TimeCustom.unscaledTime < m_WaitUntilTime;
            if (!keepWaiting)
                m_WaitUntilTime = -1; // reset
            return keepWaiting;
        }
    }

    public override void Reset()
    {
        m_WaitUntilTime = -1.0f;
    }
}
