/*
 * Main menu view that publishes itself through the static ins on Awake and otherwise relies on the
 * base CIView behaviour; its active and inactive update hooks do nothing.
 */
using PhantomBrigade.Data;
using UnityEngine;

public class CIViewMainMenu : CIView
{
    #region Basics

    public static CIViewMainMenu ins;

    public UIWidget holderDemo;
    public UIWidget holderMain;

    public CIButton buttonDemoScenario;
    public CIButton buttonOverworld;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void TryEntry()
    {
        // Calling entry again while the view is already entered does nothing.
        if (entered)
        {
            return;
        }

        base.TryEntry();
    }

	protected override void UpdateActive()
	{
	}

	protected override void UpdateInactive()
	{
	}
	#endregion
}
