/*
 * Draws a smoothed frame time and frame rate at the top left with immediate-mode GUI. Font and
 * label size come from the screen height at the time Setup runs.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    public bool active = true;

    public Vector2 offset = new Vector2(15f, 15f);

    private float deltaTime = 0.0f;
    private int w, h;
    private GUIStyle style = new GUIStyle();
    private Rect rect;

    void Awake()
    {
        Setup();
    }

    [ContextMenu("Setup")]
    void Setup()
    {
        w = Screen.width;
        h = Screen.height;

        style = new GUIStyle();
        style.alignment = TextAnchor.UpperLeft;
        // This is integer division: a 1080-pixel-high screen gives font size 14.
        style.fontSize = h * 2 / 150;
        style.normal.textColor = new Color(0, 0, 0, 1);

        rect = new Rect(offset.x, offset.y, w, h * 2 / 100);
    }

    void Update()
    {
        // Moving average that goes 10% of the way toward each new unscaled frame time, so the time
        // scale does not affect the reading.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        var ms = deltaTime * 1000.0f;
        var fps = 1.0f / deltaTime;
        var text = string.Format("{0:0.0} ms\n ({1:0.} fps)", ms, fps);

        GUI.Label(rect, text, style);
    }
}
