using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade
{
    /// <summary>
    /// Finds which province a point or an overworld entity lies in, from the province border
    /// outlines, and reads the colour a province is marked with on the province layer.
    /// </summary>
    public static class DataHelperProvince
    {
        /// <summary>
        /// Key of the first used province whose border contains the point (on the ground plane),
        /// or null outside every province. Tests every province outline, hence expensive.
        /// </summary>
        public static string GetProvinceKeyAtPositionExpensive(Vector3 position)
        {
            var provinces = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.data;
            if (provinces == null)
                return null;

            foreach (var kvp in provinces)
            {
                var province = kvp.Value;
                if (province == null || !province.used)
                    continue;

                // The bounds are a cheap rejection when they were computed from the border.
                if (province.borderBounds.size.sqrMagnitude > 0f)
                {
                    var b = province.borderBounds;
                    if (position.x < b.min.x || position.x > b.max.x || position.z < b.min.z || position.z > b.max.z)
                        continue;
                }

                if (province.IsInsideBorder(position))
                    return kvp.Key;
            }

            return null;
        }

        /// <summary>
        /// Province key under an overworld entity: the province a static resident is assigned to,
        /// otherwise the province at its position.
        /// </summary>
        public static string GetProvinceKeyAtEntity(this OverworldEntity entity)
        {
            if (entity == null)
                return null;

            if (entity.hasProvinceResidentStatic && !string.IsNullOrEmpty(entity.provinceResidentStatic.provinceNameInternal))
                return entity.provinceResidentStatic.provinceNameInternal;

            if (!entity.hasPosition)
                return null;

            return GetProvinceKeyAtPositionExpensive(entity.position.v);
        }

        public static bool IsPositionInBounds(Vector3 position)
        {
            return !string.IsNullOrEmpty(GetProvinceKeyAtPositionExpensive(position));
        }

        /// <summary>
        /// Samples the province layer (whose texture marks each province with its own colour) at
        /// the point, mapping the layer's bounds on the ground plane onto the texture. False when
        /// there is no overworld scene, no readable layer texture or the point is off the layer.
        /// </summary>
        public static bool GetProvinceColorAtPositionExpensive(Vector3 position, out Color color)
        {
            color = Color.clear;

            var scene = OverworldSceneHelper.ins;
            if (scene == null || scene.provinceLayerRenderer == null)
                return false;

            var material = scene.provinceLayerRenderer.sharedMaterial;
            var texture = material != null ? material.mainTexture as Texture2D : null;
            if (texture == null || texture.width <= 0 || texture.height <= 0)
                return false;

            var bounds = scene.provinceLayerRenderer.bounds;
            if (bounds.size.x <= 0f || bounds.size.z <= 0f)
                return false;

            float u = (position.x - bounds.min.x) / bounds.size.x;
            float v = (position.z - bounds.min.z) / bounds.size.z;
            if (u < 0f || u > 1f || v < 0f || v > 1f)
                return false;

            int x = Mathf.Min(texture.width - 1, Mathf.FloorToInt(u * texture.width));
            int y = Mathf.Min(texture.height - 1, Mathf.FloorToInt(v * texture.height));
            color = texture.GetPixel(x, y);
            return true;
        }
    }
}
