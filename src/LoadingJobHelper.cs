/*
 * Measures two update rates, refreshed once per second. Update counts Unity frames on the main
 * thread. SuperFastLoop, run on a background thread by StartThread, counts its own iterations. The
 * public fields expose the latest counts, and StopThread aborts, joins and clears the thread.
 */
using System;
using UnityEngine;

public class LoadingJobHelper : MonoBehaviour
{
    [NonSerialized] //making them nonserialized because inspector won't matter here.
    public int regularUpdatesPerSecond;

    [NonSerialized]
    public int threadedUpdatesPerSecond;
    [NonSerialized]
    public double threadedTime;

    object threadLock = new object();
    System.Threading.Thread updateThread;
    int updateCount;
    float regularUpdateTime;
    int propertyID;

    /// <summary>
    /// True between StartThread and StopThread, while a thread object is held.
    /// </summary>
    bool IsThreadPresent
    {
        get
        {
            return updateThread != null;
        }
    }

    void StartThread()
    {
        propertyID = Shader.PropertyToID("_TimeFromThread");
        //start the thread/pretend actual calculations being processed.
        updateThread = new System.Threading.Thread(SuperFastLoop);
        updateThread.Start();
        regularUpdateTime = Time.time;
    }

    void StopThread()
    {
        updateThread.Abort();
        updateThread.Join();
        updateThread = null;
    }

    private void Update()
    {
        // On the first frame at least one second after the last reset, the frames counted since
        // that reset are published and counting starts again.
        if (Time.time - regularUpdateTime >= 1f)
        {
            regularUpdatesPerSecond = updateCount;
            updateCount = 0;
            regularUpdateTime = Time.time;
        }
        updateCount++;
    }

    void SuperFastLoop()
    {
        long thresholdTime = DateTime.UtcNow.Ticks;
        int count = 0;
        while (true)
        {
            // DateTime ticks are 100 ns, so 10,000,000 ticks is one second. With a 16 ms sleep per
            // pass, the published count can reach at most about 62 (1000 / 16 = 62.5).
            // threadedTime receives the tick value at the start of the window that just ended.
            if (DateTime.UtcNow.Ticks - thresholdTime >= 10000000)
            {
                threadedUpdatesPerSecond = count;
                threadedTime = thresholdTime;

                count = 0;
                thresholdTime = DateTime.UtcNow.Ticks;
            }
            count++;
            System.Threading.Thread.Sleep(16);
        }
    }
}
