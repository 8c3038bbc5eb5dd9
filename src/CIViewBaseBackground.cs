/*
 * A view with no behaviour of its own, published through the static ins when Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CIViewBaseBackground : CIView
{
    public static CIViewBaseBackground ins;

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }
    
    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }
}
