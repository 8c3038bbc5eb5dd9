using System;
using UnityEngine;

/// <summary>
/// Rain and snow around the player's view. The weather sets how much of each falls and the
/// wind; each frame update places the volume on the player and turns it with the wind, and
/// works out the slant of each kind from the wind strength and its fall speed.
/// </summary>
public class PrecipitationManager : MonoBehaviour
{
    [Serializable]
    public class PrecipitationSettings
    {
        public float amount;
        public float fallSpeed = 10f;
        public Vector2 sizeRange = new Vector2(0.01f, 0.02f);
        public ParticleSystem system;

        [NonSerialized] public Vector3 fallDirection = Vector3.down;
    }

    public PrecipitationSettings rain = new PrecipitationSettings();
    public PrecipitationSettings snow = new PrecipitationSettings { fallSpeed = 1f };

    public Transform playerTransform;
    public float windYRotation;
    public float windStrength;

    public void UpdateFrame()
    {
        var root = transform;
        if (playerTransform != null)
            root.position = playerTransform.position;
        root.rotation = Quaternion.Euler(0f, windYRotation, 0f);

        UpdateSettings(rain);
        UpdateSettings(snow);
    }

    private void UpdateSettings(PrecipitationSettings settings)
    {
        if (settings == null)
            return;

        // Wind pushes along the volume's forward axis; stronger wind or slower fall slants more.
        var fall = new Vector3(0f, -Mathf.Max(0.01f, settings.fallSpeed), windStrength);
        settings.fallDirection = fall.normalized;

        if (settings.system != null)
        {
            bool active = settings.amount > 0f;
            if (settings.system.gameObject.activeSelf != active)
                settings.system.gameObject.SetActive(active);
        }
    }
}
