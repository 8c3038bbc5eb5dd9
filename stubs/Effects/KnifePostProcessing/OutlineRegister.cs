// Stand-in for Knife's outline post-effect registration: keeps the renderer, material and tint; draws no outline.
using UnityEngine;

namespace Knife.PostProcessing
{
    public class OutlineData
    {
        public Renderer renderer;
        public Material overrideMaterial;
    }

    public class OutlineRegister : MonoBehaviour
    {
        private OutlineData data;

        public Color OutlineTint { get; private set; } = Color.white;

        public OutlineData GetDataSafely()
        {
            if (data == null)
                data = new OutlineData();
            return data;
        }

        public void SetColor(Color color)
        {
            OutlineTint = color;
        }

        public void SetAlpha(float alpha)
        {
            Color tint = OutlineTint;
            tint.a = alpha;
            OutlineTint = tint;
        }
    }
}
