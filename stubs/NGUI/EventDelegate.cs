// Stand-in for NGUI's EventDelegate: a registered callback, and running a list of them.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    private Callback mCallback;

    /// <summary>Removed from its list after it next runs.</summary>
    public bool oneShot;

    public EventDelegate() { }

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public bool isValid => mCallback != null;

    public void Set(Callback call)
    {
        mCallback = call;
    }

    public bool Execute()
    {
        if (mCallback == null)
            return false;
        mCallback();
        return true;
    }

    /// <summary>Runs each delegate in order; one-shot delegates leave the list once run.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        for (int i = 0; i < list.Count;)
        {
            EventDelegate del = list[i];
            if (del == null)
            {
                list.RemoveAt(i);
                continue;
            }
            del.Execute();
            if (i >= list.Count)
                break;
            if (list[i] != del)
                continue;
            if (del.oneShot)
            {
                list.RemoveAt(i);
                continue;
            }
            ++i;
        }
    }

    public static void Add(List<EventDelegate> list, Callback callback)
    {
        if (list != null)
            list.Add(new EventDelegate(callback));
    }
}
