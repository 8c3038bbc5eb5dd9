using UnityEngine;
using PhantomBrigade;

/// <summary>
/// Contains the <see cref="UnityEngine.Camera"/> component of the <see cref="GameObject"/> this script is attached to. 
/// Instance becomes null during playmode changes to avoid references to objects that are DontDestroyOnLoad and thus leak into all future play sessions.
/// </summary>
[ExecuteInEditMode]
public class MainCamera : MonoBehaviour
{
    #region Currently Serialized
    [SerializeField, HideInInspector]
    private Camera thisCamera;
    #endregion

    #region Static Accessors
    private static Camera m_camera;
    
	public static Camera Instance
    {
        // Falls back to Camera.main when no camera has registered.
        get { return m_camera != null ? m_camera : Camera.main; }
    }
    #endregion

    #region Callbacks
    void OnValidate ()
    {
        // Cached in the editor and serialized, so no GetComponent call is needed at runtime.
        thisCamera = GetComponent<Camera>();
    }

    void OnEnable ()
    {
        // Skipped during play-mode transitions so the static field doesn't hold a camera across
        // sessions.
        if (Utilities.isPlaymodeChanging) return;
        m_camera = thisCamera;
    }

    void OnDisable ()
    {
        if (Utilities.isPlaymodeChanging) return;
        // Only the registered camera clears itself, so disabling another camera leaves it in
        // place. The last camera enabled wins.
        if (m_camera == thisCamera) m_camera = null;
    }
	#endregion
}
