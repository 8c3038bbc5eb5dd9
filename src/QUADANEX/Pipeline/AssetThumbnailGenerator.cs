using UTJ.FrameCapturer;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace QUADANEX.Pipeline
{
    /// <summary>
    /// Editor tool that instantiates each listed prefab at the origin, renders it through the
    /// camera and writes one PNG per settings entry. The camera's local position, rotation and
    /// field of view are restored afterwards.
    /// </summary>
    public class AssetThumbnailGenerator : MonoBehaviour
    {
        [System.Serializable]
        public class ThumbnailSettings
        {
            // camera angle for the thumbnail capture
            public Vector3 cameraRotation = Vector3.zero;
            // field of view on the camera when capturing the thumbnail
            public float cameraFieldOfView = 35f;
            // height of the thumbnail capture
            public int height = 256;
            // width of the thumbnail capture
            public int width = 256;
        }

        [System.Serializable]
        public class ThumbnailSubjectOverrides
        {
            // isolate things
            public string nameMask;
            // set the angle for things matching the filter
            public Vector3 rotationOverride;
        }

        // the camera used to shoot the thumbnails
        public Camera cameraComponent;
        // the G-buffer recorder on this object; generation stops if it is missing
        public GBufferRecorder gbufferComponent;
        // the billboard base material
        public Material materialBillboardTemplate;
        // the settings for how many thumbnails to shoot and at what angles
        public List<ThumbnailSettings> settings;
        // overrides allow us to set different angles by using masks
        public List<ThumbnailSubjectOverrides> overrides;
        // the prefabs to shoot
        public List<GameObject> prefabs;
        // alpha flip toggle
        public bool alphaIsFlipped = false;
        // if a thumbnail shot is shooting over an existing thumbnail shot, just write to an incremented name instead of overwriting
        public bool protectExistingFiles = false;
        // skips over all of the camera aiming and zooming code, so that we can shoot scenes at 1 unit = 1 thumbnail without moving the camera
        public bool skipAllCameraLogic = true;
        // supersampling toggle
        public bool useSupersamplingComponent = true;
        // use this to leave some room around your object
        public float framingFactor = 1f;

        [ContextMenu("Generate GB test")]
        public void GenerateGBTest()
        {
        }

        /// <summary>
        /// The path sits beside the Assets folder. Prefab "Crate" with setting 3 gives
        /// ".../Capture/Crate_s03".
        /// </summary>
        private string GetPathToCaptureFolder(string prefabName, int settingIndex)
        {
            return Application.dataPath + "/../Capture/" + prefabName + "_s" + settingIndex.ToString("00");
        }

        // not currently used
        private System.Collections.IEnumerator GenerateGBTestIE()
        {
            yield return null;
        }

        // had to implement dilation because we are using Albedo-Emissive encoding that uses alpha to measure brightness
        // apply it 2x in order to properly extend edges and make the color influence stronger
        // since we're 95% usually working with a single object per shot dilation could probably be done without a temporary buffer
        // but this also allows for overlapping contributions, producing more fuzzy edges than a single pass would
        private void Dilate(Color[] pixels, Color[] pixelsTemporary, int width, int height, int offsetOnX, int offsetOnY)
        {
            // Reads come from the copy, so every pixel samples values from before this pass and
            // writes do not cascade across the row. Clamping sends edge pixels back to themselves.
            System.Array.Copy(pixels, pixelsTemporary, pixels.Length);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int iSelf = GetPixelIndexFromCoords(width, x, y);
                    Color pixelColor = pixelsTemporary[iSelf];

                    // look at pixel in the given direction
                    int xDir = Mathf.Clamp(x + offsetOnX, 0, width - 1);
                    int yDir = Mathf.Clamp(y + offsetOnY, 0, height - 1);
                    int iDir = GetPixelIndexFromCoords(width, xDir, yDir);

                    // linearly interpolate between pixel in the direction of the offset and the current pixel based on the current pixel's alpha value
                    // based on the desired behavior, grabbing the opaque pixel from the first pass should either do nothing or be mildly helpful
                    Color colorDilated = Color.Lerp(pixelsTemporary[iDir], pixelColor, pixelColor.a);
                    // Alpha weights the blend. At alpha 0 the neighbour's colour is taken whole,
                    // at alpha 1 the pixel keeps its own, and at 0.25 it is 75% neighbour. Alpha
                    // stays unchanged, so only colour spreads, not coverage.
                    pixels[iSelf] = colorDilated.WithAlpha(pixelColor.a);
                }
            }
        }

        /// <summary>
        /// Row-major indexing. With width 256, the pixel at (3, 2) has index 3 + 2 * 256 = 515.
        /// </summary>
        private int GetPixelIndexFromCoords(int width, int x, int y)
        {
            return x + y * width;
        }

        private Vector3Int GetCoordsFromPixelIndex(int width, int i)
        {
            return new Vector3Int(Mathf.FloorToInt((float) i / width), i % width, 0);
        }

        // loops over all the supplied prefabs and generates 1 thumbnail per settings element
        [ContextMenu("Generate all frames")]
        public void GenerateAll()
        {
            // Missing references fall back to components on this GameObject. If either is still
            // missing, generation stops without rendering anything.
            if (cameraComponent == null)
            {
                cameraComponent = gameObject.GetComponent<Camera>();
            }

            if (gbufferComponent == null)
            {
                gbufferComponent = gameObject.GetComponent<GBufferRecorder>();
            }

            if (cameraComponent == null || gbufferComponent == null)
            {
                return;
            }

            // The camera is moved and rezoomed for every setting, so its starting state is saved
            // here and restored after all prefabs.
            Vector3 cameraPositionOriginal = cameraComponent.transform.localPosition;
            Quaternion cameraRotationOriginal = cameraComponent.transform.localRotation;
            float cameraFieldOfViewOriginal = cameraComponent.fieldOfView;

            for (int i = 0; i < prefabs.Count; i++)
            {
                GameObject prefabToInstantiate = prefabs[i];

                if (prefabToInstantiate == null)
                {
                    continue;
                }

                Debug.Log("ATG | GenerationProcessIE | Starting work on prefab " + i.ToString() + ": " + prefabToInstantiate.name);
                // Placing the instance at the origin with identity rotation and unit scale lets
                // the fixed camera framing used with skipAllCameraLogic line up.
                GameObject instance = GameObject.Instantiate(prefabToInstantiate);
                instance.transform.localPosition = Vector3.zero;
                instance.transform.localRotation = Quaternion.identity;
                instance.transform.localScale = Vector3.one;
                instance.name = prefabToInstantiate.name;

                for (int s = 0; s < overrides.Count; s++)
                {
                    ThumbnailSubjectOverrides overrideToApply = overrides[s];

                    // Only the first override whose mask appears in the prefab name is applied, so
                    // list order decides between overlapping masks.
                    if (prefabToInstantiate.name.Contains(overrideToApply.nameMask))
                    {
                        instance.transform.localRotation = Quaternion.Euler(overrideToApply.rotationOverride);
                        break;
                    }
                }

                if (!skipAllCameraLogic)
                {
                    for (int s = 0; s < settings.Count; s++)
                    {
                        ThumbnailSettings setting = settings[s];
                        cameraComponent.transform.localRotation = Quaternion.Euler(setting.cameraRotation);
                        cameraComponent.fieldOfView = setting.cameraFieldOfView;

                        // zooms the camera automatically
                        Zoom(instance);
                        Generate(instance, setting, s);
                    
                        Debug.Log("ATG | GenerationProcessIE | Capturing frame " + s.ToString());
                    }
                }
                else
                {
                    // This path uses only the first settings entry and always writes index 0. The
                    // settings list must hold at least one entry.
                    ThumbnailSettings setting = settings[0];
                    Generate(instance, setting, 0);
                    Debug.Log("ATG | GenerationProcessIE | Capturing frame");
                }

                // DestroyImmediate is used because this runs from a context menu in edit mode,
                // where Unity does not allow deferred Destroy.
                DestroyImmediate(instance);
            }

            cameraComponent.transform.localPosition = cameraPositionOriginal;
            cameraComponent.transform.localRotation = cameraRotationOriginal;
            cameraComponent.fieldOfView = cameraFieldOfViewOriginal;
        }

        // sets up and generates the thumbnail for the given object using the supplied settings and index into the settings list
        public void Generate(GameObject target, ThumbnailSettings settings, int index)
        {
            int width = settings.width;
            int height = settings.height;

            RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
            cameraComponent.targetTexture = rt;
            cameraComponent.Render();
            
            Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
            // ReadPixels copies from the active render texture, so rt must be made active first.
            // It is reset to null after the file is written.
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);

            byte[] data = tex.EncodeToPNG();
            DestroyImmediate(tex);

            string path = Application.dataPath + "/../Screenshots/thumbnail_" + target.name + "_" + index;
            string pathFile = path + ".png";

            if (protectExistingFiles)
            {
                // With protection on, if thumbnail_Crate_0.png and thumbnail_Crate_0_1.png already
                // exist, this writes thumbnail_Crate_0_2.png.
                if (File.Exists(pathFile))
                {        
                    int count = 1;
                    while (File.Exists(path + "_" + count + ".png"))
                    {
                        count++;
                        // The counter stops at int.MaxValue so it cannot wrap around.
                        if (count == int.MaxValue)
                        {
                            break;
                        }
                    }

                    pathFile = path + "_" + count + ".png";
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(pathFile));
            File.WriteAllBytes(pathFile, data);

            RenderTexture.active = null;

            cameraComponent.targetTexture = null;
            rt.DiscardContents();
            rt.Release();
            DestroyImmediate(rt);
        }

        // handles zooming
        public void Zoom(GameObject target)
        {
            Bounds bounds = new Bounds();
            bounds.Encapsulate(CalculateBounds(target));

            Vector3 size = bounds.size;
            // Distance is the largest extent divided by the sine of half the field of view, then
            // scaled by framingFactor. An extent of 2 at 35 degrees gives 2 / sin(17.5) ≈ 6.65
            // units.
            float distance = Mathf.Max(size.x, Mathf.Max(size.y, size.z)) / Mathf.Sin(cameraComponent.fieldOfView * Mathf.Deg2Rad / 2f) * framingFactor;
            cameraComponent.transform.position = bounds.center;
            // Translate works in the camera's local space, so the camera backs away along the view
            // direction set by the current setting's rotation.
            cameraComponent.transform.Translate(0, 0, -distance);
        }
        
        // helper: recursively calculates the bounding box for a given game object
        public Bounds CalculateBounds (GameObject objectToCheck)
        {
            // The box starts as a zero-size box at the object's pivot, so the pivot is always
            // inside it. With no renderers, the pivot point is all that is returned.
            Bounds bounds = new Bounds (objectToCheck.transform.position, Vector3.zero);
            Object[] childrenRenderers;
            childrenRenderers = objectToCheck.GetComponentsInChildren (typeof(Renderer));
            
            foreach (Renderer current in childrenRenderers) 
            {
                bounds.Encapsulate(current.bounds);
            }
            
            return bounds;
        }
    }
}
