/*
 * Static access to the main menu scene holder, with the latest instance registered on Awake. An
 * active flag is mirrored onto holderMain, and activation turns off the sky light and sets a flat
 * ambient color.
 */
using UnityEngine;

#pragma warning disable 0649

public class MainMenuSceneHelper : MonoBehaviour {
    public static MainMenuSceneHelper ins;
    public GameObject holderMain;
    public Color colorAmbient;
    public ShotController shotController;
    private bool active = false;

    private void Awake() {
        // Each Awake overwrites ins, so the latest instance wins.
        ins = this;
    }

    /// <summary>
    /// False outside play mode or before any instance has woken.
    /// </summary>
    public static bool IsActive() {
        if (!Application.isPlaying || ins == null)
            return false;
        return ins.active;
    }

    public static void SetActive(bool active) {
        if (!Application.isPlaying || ins == null)
            return;
        ins.SetActiveDirectly(active);
    }

    public void SetActiveDirectly(bool active) {
        this.active = active;
        holderMain.SetActive(active);
        // Only activation touches lighting; deactivation leaves the lighting settings as they are.
        if (active) {
            TOD_Sky.Instance.Components.Light.gameObject.SetActive(false);
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientSkyColor = colorAmbient;
        }
    }
}
