/*
 * Eases a CanvasGroup's alpha toward a target set by In, Out or SetAlpha. Each frame it closes a
 * fraction of the remaining gap, using unscaled time so the fade keeps running while the game is
 * paused. Without a CanvasGroup, alpha reads as 0 and writes are ignored.
 */
using UnityEngine;

public class Fade : MonoBehaviour
{
	public float duration = 0.25f;

	public CanvasGroup group;

	public float m_target_alpha;

	public float alpha
	{
		get
		{
			float result;
			if (!this.group)
			{
				result = 0f;
			}
			else
			{
				result = this.group.alpha;
			}
			return result;
		}
		set
		{
			if (this.group)
			{
				this.group.alpha = value;
			}
		}
	}

	protected void Awake()
	{
		this.group = base.GetComponent<CanvasGroup>();
		if (this.group)
		{
			this.m_target_alpha = this.group.alpha;
		}
	}

	public void In()
	{
		this.SetAlpha(1f);
	}

	public void Out()
	{
		this.SetAlpha(0f);
	}

	public void SetAlpha(float p_alpha)
	{
		this.m_target_alpha = p_alpha;
	}

	private void Update()
	{
		if (this.group)
		{
			if (Mathf.Abs(this.m_target_alpha - this.alpha) >= 1E-07f)
			{
				float d = Mathf.Max(this.duration, 0.001f);
				// With duration 0.25 and a 0.016 s frame, t is 0.064, so each frame covers 6.4% of
				// what is left and the curve slows near the target; a frame longer than the
				// duration pushes t past 1, which Lerp clamps, so alpha lands exactly on the
				// target.
				this.alpha = Mathf.Lerp(this.alpha, this.m_target_alpha, Time.unscaledDeltaTime / d);
			}
		}
	}
}
