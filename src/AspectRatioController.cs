using UnityEngine;

/// <summary>
/// Keeps the window at an aspect ratio and within size limits. While enabled it checks the window
/// every frame and, when calls are allowed, resizes it to the nearest size that fits.
/// </summary>
public class AspectRatioController : MonoBehaviour
{
	public static AspectRatioController ins;

	public bool allowScreenCalls = true;
	public int aspectWidth = 16;
	public int aspectHeight = 9;
	public int widthMin = 640;
	public int widthMax = 7680;
	public int heightMin = 360;
	public int heightMax = 4320;

	private void Awake()
	{
		ins = this;
	}

	private void Update()
	{
		Enforce();
	}

	/// <summary>
	/// Sets the enforced ratio; with apply, the window is resized to it at once.
	/// </summary>
	public void SetAspectRatio(int width, int height, bool apply)
	{
		aspectWidth = width;
		aspectHeight = height;
		if (apply)
			Enforce();
	}

	public void SetLimits(int widthMin, int widthMax, int heightMin, int heightMax)
	{
		this.widthMin = widthMin;
		this.widthMax = widthMax;
		this.heightMin = heightMin;
		this.heightMax = heightMax;
	}

	/// <summary>
	/// Keeps the window width (within limits) and derives the height from the ratio, clamped in
	/// turn; e.g. 1000 wide at 16:9 gives 1000x563.
	/// </summary>
	private void Enforce()
	{
		if (!allowScreenCalls || aspectWidth <= 0 || aspectHeight <= 0)
			return;

		float aspect = (float)aspectWidth / aspectHeight;
		int width = Mathf.Clamp(Screen.width, widthMin, widthMax);
		int height = Mathf.Clamp(Mathf.RoundToInt(width / aspect), heightMin, heightMax);
		if (width != Screen.width || height != Screen.height)
			Screen.SetResolution(width, height, false);
	}
}
