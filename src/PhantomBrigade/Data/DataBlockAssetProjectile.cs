/*
 * Names a projectile body asset for each side, with an interpolated color override for each side
 * and a unit default scale.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
	public class DataBlockAssetProjectile
	{
		public string key;
		public string keyEnemy;
		public DataBlockColorInterpolated colorOverride;
		public DataBlockColorInterpolated colorOverrideEnemy;
		public Vector3 scale = new Vector3(1f, 1f, 1f);
	}
}
