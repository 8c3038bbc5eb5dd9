/*
 * Turns an eye bone's local rotation into texture-coordinate offsets for an eyeball material, in
 * edit mode as well as play mode. Awake picks the first shared material whose name ends in EyeBall
 * and creates a property block. Update turns the bone's Euler angles into signed degrees and
 * scales them by offsetScale. It then writes the results into that material slot's block, and only
 * once both bones are assigned and a material matched.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
public class EyeLookVector : MonoBehaviour
{
    public Transform m_EyeBone;
    public Transform m_FaceBone;
    [Range(0.0025f, 0.01f)] public float offsetScale = 0.0035f;

    // Helper Private Variables
    [System.NonSerialized] private Renderer m_Renderer;
    [System.NonSerialized] private MaterialPropertyBlock m_PropertyBlock;
    [System.NonSerialized] bool awoken = false;

    [Space(20)]
    public Vector3 angles;
    public float angleHorizontal;
    public float angleVertical;
    public float offsetX;
    public float offsetY;

    [System.NonSerialized] private Material[] charMaterials;
    /// <summary>
    /// -1 means no material name matched, which turns off the offset writes in Update.
    /// </summary>
    [System.NonSerialized] private int eyeMaterialIndex = -1;
    [System.NonSerialized] private string charMaterialName;

    void Awake()
    {
        m_Renderer = GetComponent<Renderer>();
        m_PropertyBlock = new MaterialPropertyBlock();

        charMaterials = m_Renderer.sharedMaterials;
        for (var i = 0; i < charMaterials.Length; i++)
        {
            charMaterialName = charMaterials[i].name;
            if(charMaterialName.EndsWith("EyeBall", System.StringComparison.Ordinal))
            {
                eyeMaterialIndex = i;
                break;
            }
        }

        awoken = true;
        
    }

    void Update()
    {
        if (m_Renderer == null || m_PropertyBlock == null || m_EyeBone == null || m_FaceBone == null)
        {
            // Runs Awake once if it has not run yet; after that this branch just skips frames
            // until both bone references are assigned.
            if (!awoken)
                Awake();
            return;
        }

        if(eyeMaterialIndex != -1)
        {
            angles = m_EyeBone.localRotation.eulerAngles;

            angleHorizontal = WrapAngle(angles.y);
            angleVertical   = WrapAngle(angles.x);

            offsetX = angleHorizontal * offsetScale;
            offsetY = angleVertical  * offsetScale;

            // Reads the slot's current block first so any other values already stored in it are
            // kept.
            m_Renderer.GetPropertyBlock(m_PropertyBlock, eyeMaterialIndex);
            m_PropertyBlock.SetFloat("_EyeFixedTexCoordX", offsetX);
            m_PropertyBlock.SetFloat("_EyeFixedTexCoordY", offsetY);
            m_Renderer.SetPropertyBlock(m_PropertyBlock, eyeMaterialIndex);
        }

    }

    float WrapAngle(float angle)
    {
        // Maps Unity's 0 to 360 Euler range to -180 to 180. For example, a yaw of 350 becomes -10,
        // giving offsetX = -10 × 0.0035 = -0.035.
        if (angle > 180)
            angle -= 360;
        if (angle < -180)
            angle += 360;
        return angle;
    }
};
