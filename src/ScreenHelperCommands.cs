/*
 * Console commands, registered through Quantum Console under the "screen-helper." prefix, that
 * inspect and adjust the AspectRatioController singleton. Each command first checks
 * AspectRatioController.ins and, if it is null, logs a message instead of acting. Otherwise it
 * applies the change and reports the outcome to the console.
 */
using UnityEngine;
using QFSW.QC;

[CommandPrefix("screen-helper.")]
public static class ScreenHelperCommands
{
	[Command]
	public static void Print()
	{
		if(AspectRatioController.ins == null)
		{
			QuantumConsole.Instance.LogToConsole("Screen helper singleton not found",true);
			return;
		}
		AspectRatioController scr = AspectRatioController.ins;
		QuantumConsole.Instance.LogToConsole(string.Format("Screen helper enabled: {0} / calls allowed: {1}",scr.enabled,scr.allowScreenCalls),true);
	}

	[Command]
	public static void AllowUpdates(bool enabled)
	{
		if(AspectRatioController.ins == null)
		{
			QuantumConsole.Instance.LogToConsole("Screen helper singleton not found",true);
			return;
		}
		// This toggles the component's enabled flag itself, not a separate setting.
		AspectRatioController.ins.enabled = enabled;
		QuantumConsole.Instance.LogToConsole("Screen helper enforcing window size and aspect ratio is now " + (enabled ? "active" : "inactive"),true);
	}

	[Command]
	public static void AllowCalls(bool enabled)
	{
		if(AspectRatioController.ins == null)
		{
			QuantumConsole.Instance.LogToConsole("Screen helper singleton not found",true);
			return;
		}
		// Independent of enabled: only the allowScreenCalls field changes here.
		AspectRatioController.ins.allowScreenCalls = enabled;
		QuantumConsole.Instance.LogToConsole("Screen helper enforcing window size and aspect ratio is now " + (enabled ? "allowed to make calls" : "blocked from calls"),true);
	}

	[Command]
	public static void SetAspect(int width, int height)
	{
		if(AspectRatioController.ins == null)
		{
			QuantumConsole.Instance.LogToConsole("Screen helper singleton not found",true);
			return;
		}
		// Zero or negative sizes are rejected before they reach the controller, which also keeps
		// the division below from dividing by zero.
		if(width <= 0 || height <= 0)
		{
			QuantumConsole.Instance.LogToConsole("Invalid width or height",true);
			return;
		}
		AspectRatioController.ins.SetAspectRatio(width,height,false);
		float aspect = (float)width / height;
		// The report adds a 16:x equivalent: for 16 by 9 the aspect is about 1.778, and (1 /
		// aspect) * 16 rounds to 9.
		QuantumConsole.Instance.LogToConsole(string.Format("Screen helper will now enforce aspect ratio of {0} (16:{1}",aspect,Mathf.RoundToInt((1 / aspect) * 16)),true);
	}

	[Command]
	public static void SetLimits(int widthMin, int widthMax, int heightMin, int heightMax)
	{
		if(AspectRatioController.ins == null)
		{
			QuantumConsole.Instance.LogToConsole("Screen helper singleton not found",true);
			return;
		}
		// The four limits are passed through unchanged, in width-min, width-max, height-min,
		// height-max order, while the message prints them as minimum and maximum window sizes.
		AspectRatioController.ins.SetLimits(widthMin,widthMax,heightMin,heightMax);
		QuantumConsole.Instance.LogToConsole(string.Format("Screen helper will now limit window size from {0}x{1} to {2}x{3}",widthMin,heightMin,widthMax,heightMax),true);
	}
}
