// Stand-in for the engine's Camera: keeps its settings and does the projection math from its pose, field of view and viewport; renders nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        /// <summary>Called after a camera renders; nothing renders here, so it is kept but never called.</summary>
        public static CameraCallback onPostRender;

        private Owned<Dictionary<CameraEvent, List<CommandBuffer>>> own;
        private Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers => Owned<Dictionary<CameraEvent, List<CommandBuffer>>>.Get(this, ref own,
            () => new Dictionary<CameraEvent, List<CommandBuffer>>(),
            d => { var c = new Dictionary<CameraEvent, List<CommandBuffer>>(); foreach (var kv in d) c[kv.Key] = new List<CommandBuffer>(kv.Value); return c; });

        /// <summary>The first enabled camera tagged MainCamera in an active object, as in the engine.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int targetDisplay { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }

        /// <summary>The normalized viewport rectangle, clamped to the unit square.</summary>
        public Rect rect
        {
            get => viewport;
            set
            {
                float xMin = Mathf.Clamp01(value.x), yMin = Mathf.Clamp01(value.y);
                float xMax = Mathf.Clamp01(value.x + value.width), yMax = Mathf.Clamp01(value.y + value.height);
                viewport = new Rect(xMin, yMin, Mathf.Max(0f, xMax - xMin), Mathf.Max(0f, yMax - yMin));
            }
        }
        private Rect viewport = new Rect(0f, 0f, 1f, 1f);

        private float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect => new Rect(viewport.x * TargetWidth, viewport.y * TargetHeight, viewport.width * TargetWidth, viewport.height * TargetHeight);
        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
        public float aspect => pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f;

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!commandBuffers.TryGetValue(evt, out var list)) commandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (commandBuffers.TryGetValue(evt, out var list)) list.Remove(buffer);
        }

        /// <summary>Nothing is rendered.</summary>
        public void Render() { }

        // Camera space: x right, y up, z forward along the view, measured from the camera's position and rotation.
        private Vector3 ToCameraSpace(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        private Vector3 FromCameraSpace(Vector3 local) => transform.position + transform.rotation * local;

        /// <summary>Half the view's height at the given distance in front of the camera.</summary>
        private float HalfHeightAt(float distance) => distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = ToCameraSpace(position);
            float halfHeight = HalfHeightAt(Mathf.Abs(local.z));
            if (halfHeight == 0f) return new Vector3(0.5f, 0.5f, local.z);
            // Behind the camera the projection flips, as the engine's does.
            float sign = local.z < 0f ? -1f : 1f;
            float x = sign * local.x / (halfHeight * aspect);
            float y = sign * local.y / halfHeight;
            return new Vector3(x * 0.5f + 0.5f, y * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            var local = new Vector3((position.x * 2f - 1f) * halfHeight * aspect, (position.y * 2f - 1f) * halfHeight, position.z);
            return FromCameraSpace(local);
        }

        private Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>A ray from the camera's position through the viewport point, starting on the near plane.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, (origin - transform.position).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
}
