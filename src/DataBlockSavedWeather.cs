/*
 * Plain holder for a saved wind state: offset, change progress toward a target, current and target
 * direction, intensity and a Perlin vector.
 */
using UnityEngine;

	public class DataBlockSavedWeather
	{
		public Vector4 windOffset = new Vector4();
		public float windChangeProgress = 0;
        public float windChangeTarget = 0;
		public Vector3 windDirection = new Vector3();
        public Vector3 windDirectionTarget = new Vector3();
		public float windIntensity = 0;
        public Vector2 windPerlin = new Vector2();
	}
