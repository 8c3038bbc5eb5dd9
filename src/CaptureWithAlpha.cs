/*
 * Saves screenshots of the main camera view when a key is released. In the default mode it writes
 * one image, either a PNG through ScreenCapture or a JPG encoded from a texture at the end of the
 * frame. In advanced mode a coroutine captures the view twice, over solid white and then solid
 * black backgrounds. It reloads both files and derives per-pixel transparency to write a PNG with
 * alpha. The base folder is resolved once through DataPathHelper and cached. The camera's
 * background and clear flags are kept in fields so they can be restored after the two captures.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using PhantomBrigade.Data;

public class CaptureWithAlpha : MonoBehaviour
{
    public string filename = "filename";
    public bool appendDateTime = true;
    public KeyCode key = KeyCode.F12;

    public bool advancedMode = false;
    public bool projectFolderUsed = false;
    public string projectSubfolder = "Assets/Resources";
    public bool lossless = false;

    [System.NonSerialized] public string dataPathCached;
    [System.NonSerialized] public string finalPathCached;

    private Camera cam;
    private Color camBackground;
    private CameraClearFlags camFlags;

    string GetProjectPath()
    {
        if (string.IsNullOrEmpty(finalPathCached))
        {
            // The folder is cached after the first call, so it is resolved once per instance.
            // "../" moves one level above the screenshot folder before the subfolder is combined
            // onto it.
            finalPathCached = DataPathHelper.GetScreenshotFolder() + "../";
        }

        return finalPathCached;
    }

    static void VerifyAndCreatePath(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    static string ReplaceSlashes(string path)
    {
        return path.Replace('\\', '/');
    }

    public void SaveScreenshot()
    {
        // The camera is looked up once from Camera.main and then reused; if no main camera exists
        // the method logs and does nothing.
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (cam == null)
        {
            Debug.Log("Failed to locate camera");

            return;
        }

        string folder = GetProjectPath();
        // With projectFolderUsed, projectSubfolder is combined onto the base folder; otherwise a
        // "Screenshots" subfolder is used.
        string path = (projectFolderUsed) ? Path.Combine(folder, projectSubfolder) : Path.Combine(folder, "Screenshots");
        // Path.Combine can produce backslashes on Windows, so all separators are normalized to
        // forward slashes.
        path = ReplaceSlashes(path);

        // In this mode the width and height are used only in the log message.
        Rect rect = Camera.main.pixelRect;
        int w = Mathf.RoundToInt(rect.width);
        int h = Mathf.RoundToInt(rect.height);

        string extension = lossless ? ".png" : ".jpg";
        // The timestamp (month, day, hour, minute and second, separated by dots) follows the
        // filename with no separator. For example, filename "shot" gives "Screenshot-shot" plus
        // the timestamp plus ".jpg". Without appendDateTime the name is just
        // "Screenshot-shot.jpg", so each capture replaces the last.
        string filenameFinal = "Screenshot-" + (appendDateTime ? filename + System.DateTime.Now.ToString("MM.dd.HH.mm.ss") : filename) + extension;
        string pathFinal = Path.Combine(path, filenameFinal);
        pathFinal = ReplaceSlashes(pathFinal);

        if (advancedMode == false)
        {
            Debug.Log(string.Format("Saving screenshot {0} | Resolution: {1}x{2}", pathFinal, w, h));
            VerifyAndCreatePath(path);

            //  Delete original. If file name is the same, new version may not rewrite the file if we use lossless.

            if (File.Exists(pathFinal))
            {
                File.Delete(pathFinal);
            }

            if (lossless)
            {
                // ScreenCapture writes the file itself once the frame has rendered, so no texture
                // is handled here.
                ScreenCapture.CaptureScreenshot(pathFinal);
            }
            else
            {
                // A JPG needs a texture to encode, and the screen can only be read after rendering
                // finishes, so the work is deferred to a coroutine.
                StartCoroutine(SaveByEndOfFrame(pathFinal));
            }
        }
        else
        {
            StartCoroutine(SaveIE());
        }
    }

    IEnumerator SaveByEndOfFrame(string pathFinal)
    {
        yield return new WaitForEndOfFrame();
    
        Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture();

        // If no texture is returned, nothing is written and nothing is logged.
        if (screenshot != null)
        {
            byte[] bytes = screenshot.EncodeToJPG();
            File.WriteAllBytes(pathFinal, bytes);
        }
    }

    IEnumerator SaveIE()
    {
        string folder = GetProjectPath();
        string path = (projectFolderUsed) ? Path.Combine(folder, projectSubfolder) : Path.Combine(folder, "Screenshots");

        Rect rect = Camera.main.pixelRect;
        int w = Mathf.RoundToInt(rect.width);
        int h = Mathf.RoundToInt(rect.height);

        // The current background and clear flags are saved before they are overridden, so they can
        // be restored after the final PNG is written.
        camBackground = cam.backgroundColor;
        camFlags = cam.clearFlags;

        // The white and black captures share the final name's base and differ only by the "_w" and
        // "_b" suffixes.
        string filenameWhite = "Screenshot-" + (appendDateTime ? filename + System.DateTime.Now.ToString("MM.dd.HH.mm.ss") : filename) + "_w.png";
        string filenameBlack = "Screenshot-" + (appendDateTime ? filename + System.DateTime.Now.ToString("MM.dd.HH.mm.ss") : filename) + "_b.png";

        string pathWhite = Path.Combine(path, filenameWhite);
        string pathBlack = Path.Combine(path, filenameBlack);

        pathWhite = ReplaceSlashes(pathWhite);
        pathBlack = ReplaceSlashes(pathBlack);

        VerifyAndCreatePath(path);

        Debug.Log(string.Format("Saving screenshot {0} | Resolution: {1}x{2}", filenameWhite, w, h));

        // SolidColor makes every pixel that no geometry covers show exactly the chosen background
        // color.
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.white;

        ScreenCapture.CaptureScreenshot(pathWhite);

        // ScreenCapture writes asynchronously, so the half-second wait gives the white file time
        // to land before the background changes and before it is read back.
        yield return new WaitForSeconds(0.5f);

        Debug.Log(string.Format("Saving screenshot {0} | Resolution: {1}x{2}", filenameBlack, w, h));

        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.black;

        ScreenCapture.CaptureScreenshot(pathBlack);

        yield return new WaitForSeconds(0.5f);

        // The intermediate captures are read back from disk, because
        // ScreenCapture.CaptureScreenshot does not return a texture.
        Texture2D texWhite = LoadTexture(pathWhite);
        Texture2D texBlack = LoadTexture(pathBlack);
        Texture2D texFinal = new Texture2D(w, h, TextureFormat.ARGB32, false);

        for (int j = 0; j < texFinal.height; ++j)
        {
            for (int i = 0; i < texFinal.width; ++i)
            {
                // For a pixel with opacity a and color c, the white capture shows c*a+(1-a) and
                // the black capture shows c*a, so white minus black equals 1-a. Only the red
                // channel is used for this. For example, white r 0.8 and black r 0.4 give a
                // difference of 0.4, so alpha is 0.6.
                float alpha = texWhite.GetPixel(i, j).r - texBlack.GetPixel(i, j).r;
                alpha = 1.0f - alpha;
                
                Color color;
                
                // Avoid a division by zero. "color" will be transparent in this case.
                if (alpha == 0)
                {
                    color = Color.clear;
                }
                else
                {
                    // Dividing the black capture by alpha undoes the premultiplication. Continuing
                    // the example, 0.4/0.6 gives a red of about 0.667.
                    color = texBlack.GetPixel(i, j) / alpha;
                }    

                // The division also scaled the alpha channel, so it is overwritten with the
                // derived opacity.
                color.a = alpha;
                texFinal.SetPixel(i, j, color);
            }
        }

        string filenameFinal = "Screenshot-" + (appendDateTime ? filename + System.DateTime.Now.ToString("MM.dd.HH.mm.ss") : filename) + ".png";
        string pathFinal = Path.Combine(path, filenameFinal);

        Debug.Log(string.Format("Saving screenshot {0} | Resolution: {1}x{2}", filenameFinal, w, h));

        var bytes = texFinal.EncodeToPNG();
        File.WriteAllBytes(pathFinal, bytes);

        // Restoring the camera settings happens only here, after the final file is written.
        cam.backgroundColor = camBackground;
        cam.clearFlags = camFlags;
    }

    public Texture2D LoadTexture(string filePath)
    {
        if (File.Exists(filePath))
        {
            var fileData = File.ReadAllBytes(filePath);
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image's
            // dimensions.
            var tex = new Texture2D(2, 2);
            if (tex.LoadImage(fileData))
                return tex;
        }
        Debug.LogWarning("LoadTexture | Failed to load texture from path " + filePath);
        return null;
    }

    public void Update()
    {
        // GetKeyUp fires on the single frame the key is released, so holding the key takes one
        // screenshot.
        if (Input.GetKeyUp(key))
        {
            SaveScreenshot();
        }
    }
}
