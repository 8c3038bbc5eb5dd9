/*
 * Steps a UITexture's uvRect across a sprite sheet of x columns and y rows at framesPerSecond, on
 * unscaled time.
 */
using UnityEngine;

public class UITextureFrameAnimator : MonoBehaviour
{
	public UITexture uiTexture;

	public int x;

	public int y;

	public int framesPerSecond;

	public float yOffset;

	public int debugFrameIndex;

	public float debugFrameIndexIntermediateA;

	public float debugFrameIndexIntermediateB;

	public float debugTime;

	private void Update()
	{
		UpdateForTime(Time.unscaledTime);
	}

	private void UpdateForTime(float time)
	{
		if (uiTexture != null && x > 0 && y > 0 && framesPerSecond > 0)
		{
			// With 10 fps, 4 columns and time 1.35: floor(13.5) = 13, and 13 mod 4 = 1, giving a u
			// offset of 0.25. The row stays fixed at yOffset.
			int frameIndex = (int)(time * (float)framesPerSecond) % x;
			uiTexture.uvRect = new Rect(1f / (float)x * (float)frameIndex, yOffset, 1f / (float)x, 1f / (float)y);
			debugFrameIndex = frameIndex;
			debugFrameIndexIntermediateA = time * (float)framesPerSecond;
			debugFrameIndexIntermediateA = time * (float)framesPerSecond % (float)x;
		}
	}

	private void Apply()
	{
		// Shows the frame for debugTime instead of the current time.
		UpdateForTime(debugTime);
	}
}
