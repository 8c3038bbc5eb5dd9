using UnityEngine;

public class FXParticleWind : MonoBehaviour
{
    // Height of the field above (and hence how much space it takes up).
    public float m_Height = 1.0f;

    // Size of the Perlin noise as relative to the transform's position.
    public float m_Scale = 1.0f;

    // How fast the noise moves per second.
    public float m_Speed = 1.0f;

    // How fast the noise scale modifier moves per second. This is a hacky method to make sure there is even direction distribution.
    public float m_ScaleInSpeed = 0.5f;

    [Range(0f, 1f)]
    [SerializeField]
    float m_CurrentScale;
    float m_PerlinPosition = 0.0f;

    Vector3 m_Half = new Vector3(0.5f, 0.5f, 0.5f);
    Vector3 m_CurrentValues = Vector3.zero;

    public ParticleSystemForceField thisPSFF;

    void Start()
    {
        // A random offset keeps several wind fields from moving in step.
        m_PerlinPosition = Random.Range(0f, 100f);
    }

    void Update()
    {
        m_PerlinPosition += Time.deltaTime * m_Speed;
        // The scale ramps from its serialized value up to 1 at m_ScaleInSpeed per second, so the
        // wind grows in gradually.
        m_CurrentScale = Mathf.Clamp01(m_CurrentScale + m_ScaleInSpeed * Time.deltaTime);

        m_CurrentValues.x = Mathf.PerlinNoise((m_PerlinPosition) / m_Scale, 0.0f);
        m_CurrentValues.y = Mathf.PerlinNoise(0.0f, (m_PerlinPosition) / m_Scale);
        // Z samples along the diagonal at 0.3 times the frequency, so it changes more slowly than
        // X and Y.
        m_CurrentValues.z = Mathf.PerlinNoise(m_PerlinPosition / m_Scale * 0.3f, m_PerlinPosition / m_Scale * 0.3f);

        // Perlin output of roughly 0..1 is centred and scaled; with a height of 2, a noise value
        // of 0.75 becomes (0.25)*2*2 = 1.
        m_CurrentValues = (m_CurrentValues - m_Half) * 2.0f * m_Height * m_CurrentScale;

        thisPSFF.directionX = m_CurrentValues.x;
        thisPSFF.directionY = m_CurrentValues.y;
        thisPSFF.directionZ = m_CurrentValues.z;
    }
}
