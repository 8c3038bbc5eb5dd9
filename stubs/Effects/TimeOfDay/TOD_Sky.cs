// Stand-in for the Time of Day sky: keeps the hour, weather values and its child objects; lights and renders nothing.
using UnityEngine;

public class TOD_CycleParameters
{
    public float Hour = 12f;
}

public class TOD_AtmosphereParameters
{
    public float Fogginess;
}

public class TOD_CloudParameters
{
    public float Coverage;
}

// The sky's child objects, made on the sky's own object the first time they are asked for.
public class TOD_Components
{
    public GameObject Light;
    public Light LightSource;
    public GameObject Panorama;
    public GameObject Clouds;
    public GameObject Billboards;
    public Transform SunTransform;

    internal TOD_Components(Transform sky)
    {
        Light = Child(sky, "Light");
        LightSource = Light.AddComponent<Light>();
        LightSource.type = LightType.Directional;
        Panorama = Child(sky, "Panorama");
        Clouds = Child(sky, "Clouds");
        Billboards = Child(sky, "Billboards");
        SunTransform = Child(sky, "Sun").transform;
    }

    private static GameObject Child(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }
}

public class TOD_Sky : MonoBehaviour
{
    public static TOD_Sky Instance { get; private set; }

    public TOD_CycleParameters Cycle = new TOD_CycleParameters();
    public TOD_AtmosphereParameters Atmosphere = new TOD_AtmosphereParameters();
    public TOD_CloudParameters Clouds = new TOD_CloudParameters();
    public float warEscalation;

    // The stand-in works out no sun path: the sun rises and sets at the times of an equatorial sky.
    public float SunriseTime { get; set; } = 6f;
    public float SunsetTime { get; set; } = 18f;
    public Color LightColor { get; set; } = Color.white;
    public Vector3 LightDirection => -Components.SunTransform.forward;

    private TOD_Components components;

    public TOD_Components Components
    {
        get
        {
            if (components == null)
                components = new TOD_Components(transform);
            return components;
        }
    }

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        if (Instance == this)
            Instance = null;
    }

    // Ambient light, reflections and sky shader values are rendering state, which the stand-in does not keep.
    public void UpdateAmbient() { }
    public void UpdateReflection() { }
    public void UpdateShaderProperties() { }
    public void OnGameStateChange(string gameState) { }
}

public class TOD_Time : MonoBehaviour
{
    public event System.Action OnSunrise;
    public event System.Action OnSunset;
}
