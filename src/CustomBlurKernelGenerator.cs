/*
 * Builds a ring-shaped set of jittered 2D sample offsets with per-sample weights, and writes them
 * into CodeResult as shader-style constant array declarations. The cached lists and partial
 * strings are rebuilt on every run, and the random jitter makes each run's output different.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[ExecuteInEditMode]
public class CustomBlurKernelGenerator : MonoBehaviour
{
	public int Rings = 2;
	public int RingSteps = 8;
	public float RandomDeviationSize = 0.15f;
	[NonSerialized]
	public string CodeResult = "";

	private string iterations_string = "";
	private string xcor_string = "";
	private string ycor_string = "";
	private string strength_string = "";
	private List<Vector2> coordsCached = new List<Vector2>();
	private List<float> strengthCached = new List<float>();

	private void GenerateKernelValues()
	{
		// The angle advances before each sample is placed, so with 8 steps the first sample is at
		// 45 degrees and the last at 360, not 0.
		float angle_inc = Mathf.PI * 2 / Tayx.Graphy.Utils.NumString.G_FloatString.ToFloat(RingSteps);
		coordsCached.Clear();
		strengthCached.Clear();
		int totalSamples = RingSteps * Rings;

		iterations_string = "static const int iterations = " + totalSamples.ToString();
		xcor_string = "static const float offsetsArrayX[" + totalSamples.ToString() + "] = {";
		ycor_string = "static const float offsetsArrayY[" + totalSamples.ToString() + "] = {";

		for (int i = 1; i <= Rings; i++)
		{
			// Rings are spaced evenly out to radius 1: with 2 rings the radii are 0.5 and 1.0
			// before jitter.
			float ring_i = i / Tayx.Graphy.Utils.NumString.G_FloatString.ToFloat(Rings);
			float angle_offset = 0;

			for (int j = 0; j < RingSteps; j++)
			{
				angle_offset += angle_inc;
				Vector2 final_pos = new Vector2(Mathf.Cos(angle_offset), Mathf.Sin(angle_offset)) * ring_i;
				Vector2 random_offset = new Vector2(UnityEngine.Random.Range(-RandomDeviationSize, RandomDeviationSize), UnityEngine.Random.Range(-RandomDeviationSize, RandomDeviationSize));

				final_pos += random_offset;

				xcor_string += Math.Round(final_pos.x, 3).ToString(CultureInfo.InvariantCulture) + ", ";
				ycor_string += Math.Round(final_pos.y, 3).ToString(CultureInfo.InvariantCulture) + ", ";

				coordsCached.Add(final_pos);
			}
		}

		strength_string = "static const float strengthArray[" + totalSamples.ToString() + "] = {";
		Vector2 center = new Vector2(0, 0);
		foreach (Vector2 co in coordsCached)
		{
			// The weight is lowest near radius 1 and rises in both directions, with a floor of
			// 0.05. For 2 rings without jitter, radius 0.5 gives 0.5 and radius 1.0 gives 0.05.
			float str = Mathf.Clamp(Mathf.Abs(1 - Vector2.Distance(center, co)), 0.05f, 1.5f);
			strengthCached.Add(str);
		}

		float max = 0;

		foreach (float s in strengthCached)
		{
			max = Mathf.Max(s, max);
		}

		for (int x = 0; x < strengthCached.Count; x++)
		{
			// Dividing by the largest weight scales the peak to 1, so the example above becomes
			// 1.0 and 0.1.
			strengthCached[x] = strengthCached[x] / max;
			strength_string += Math.Round(strengthCached[x], 3).ToString(CultureInfo.InvariantCulture) + ", ";
		}

		// Each list was built with a trailing comma and space, which are removed before the
		// closing brace.
		xcor_string = xcor_string.Remove(xcor_string.Length - 2) + "};";
		ycor_string = ycor_string.Remove(ycor_string.Length - 2) + "};";
		strength_string = strength_string.Remove(strength_string.Length - 2) + "};";

		CodeResult = iterations_string + "\n" + xcor_string + "\n" + ycor_string + "\n" + strength_string;
	}
}
