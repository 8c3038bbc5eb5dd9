/*
 * Marks recast navmesh nodes unwalkable wherever a color texture has a hue near zero, rerun after
 * scans, cache loads and graph updates.
 */
using UnityEngine;

namespace Pathfinding
{
	[AddComponentMenu("Pathfinding/SampleTexture")]
	public class SampleNavMeshModifierTexture : GraphModifier {
		public Texture2D provinceColorTexture;
		private float hue;

		public override void OnPostCacheLoad() {
			OnLatePostScan();
		}

		public override void OnGraphsPostUpdate() {
			OnLatePostScan();
		}

		public override void OnLatePostScan() {
			if(AstarPath.active.astarData == null) return;
			NavmeshTile[] tiles = AstarPath.active.astarData.recastGraph.GetTiles();

			foreach (var tile in tiles) {
				foreach (TriangleMeshNode node in tile.nodes) {
					var position = (Vector3)node.position;
					// Pixel coordinates are world x and z plus 1024, divided by 3 and rounded, so
					// x = 2 maps to column 342.
					Color pixelColor =
						provinceColorTexture.GetPixel(Mathf.RoundToInt((position.x + 1024f) / 3f),
							Mathf.RoundToInt((position.z + 1024f) / 3f));
					HSBColor hsbColor = new HSBColor(pixelColor);

					hue = hsbColor.h * 360f;
					// Hues within 9 degrees of 0 or 360 match, so 355 blocks a node and 10 does
					// not.
					if (System.Math.Abs(hue) < 9f || System.Math.Abs(hue) > 351f) {
						node.Walkable = false;
					}
				}
			}
		}
	}
}
