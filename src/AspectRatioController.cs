using UnityEngine;

/// <summary>
/// Singleton that keeps the game window at a set aspect ratio and within set size limits. While
/// the component is enabled it checks the window each frame; it resizes the window only while
/// allowScreenCalls is set.
/// </summary>
public class AspectRatioController : MonoBehaviour
{
	public static AspectRatioController ins;

	public bool allowScreenCalls = true;

	public int aspectWidth = 16;
	public int aspectHeight = 9;

	public int widthMin = 640;
	public int widthMax = 8192;
	public int heightMin = 360;
	public int heightMax = 8192;

	private void Awake()
	{
		ins = this;
	}

	private void OnDestroy()
	{
		if (ins == this)
			ins = null;
	}

	/// <summary>
	/// Sets the ratio to width:height; applyNow resizes the window at once instead of on the next
	/// frame.
	/// </summary>
	public void SetAspectRatio(int width, int height, bool applyNow)
	{
		if (width <= 0 || height <= 0)
			return;

		aspectWidth = width;
		aspectHeight = height;
		if (applyNow)
			Enforce();
	}

	public void SetLimits(int widthMin, int widthMax, int heightMin, int heightMax)
	{
		this.widthMin = widthMin;
		this.widthMax = widthMax;
		this.heightMin = heightMin;
		this.heightMax = heightMax;
	}

	private void Update()
	{
		Enforce();
	}

	private void Enforce()
	{
		if (!allowScreenCalls || Screen.width <= 0 || Screen.height <= 0)
			return;

		// Keep the current width within its limits, derive the height from the ratio, and if the
		// height hits a limit, derive the width back from the clamped height.
		float ratio = (float)aspectWidth / aspectHeight;
		int width = Mathf.Clamp(Screen.width, widthMin, widthMax);
		int height = Mathf.RoundToInt(width / ratio);
		int heightClamped = Mathf.Clamp(height, heightMin, heightMax);
		if (heightClamped != height)
		{
			height = heightClamped;
			width = Mathf.RoundToInt(height * ratio);
		}

		if (width != Screen.width || height != Screen.height)
			Screen.SetResolution(width, height, false);
	}
}
