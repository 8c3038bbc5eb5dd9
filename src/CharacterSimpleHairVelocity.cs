/*
 * Sends a clamped per-frame motion vector to a hair material so its shader can react to movement.
 * Each Update samples a point one unit ahead along the object's forward axis and subtracts it from
 * the previous sample, so turning moves the point as well as moving does. The result is clamped to
 * length 0.1 and written as _HairInertiaVector only when it passes the threshold, and only if a
 * MeshFilter with a mesh and a MeshRenderer were found in Awake. OnEnable and OnDisable set both
 * samples to the current point, so the first frame after enabling sees no jump.
 */
using UnityEngine;

public class CharacterSimpleHairVelocity : MonoBehaviour
{
    public Vector3 velocityVector;
    public float velocityVectorMagnitude  = 0f;
    /// <summary>
    /// Compared against a squared length, so 0.001 means about 0.0316 units per frame. A move of
    /// 0.02 gives 0.0004, and nothing is sent, so the material keeps the last vector that passed.
    /// </summary>
    float velocityMagnitudeThreshold        = 0.001f;
    float velocityMaxMagnitude              = 0.1f;
    Vector3 positionCurrent;
    Vector3 positionLast;

    static readonly int ID_HairInertiaVector = Shader.PropertyToID("_HairInertiaVector");

    private MeshFilter hairMeshFilter;
    private MeshRenderer hairMeshRenderer;

    Vector3 GetPositionWithOffset()
    {

        return gameObject.transform.position + transform.forward;
    }

    private void Awake()
    {
        hairMeshFilter = gameObject.GetComponent<MeshFilter>();
        hairMeshRenderer = gameObject.GetComponent<MeshRenderer>();
    }

    private void OnEnable()
    {
        positionCurrent = GetPositionWithOffset();
        positionLast = positionCurrent;
    }

    private void OnDisable()
    {
        positionCurrent = GetPositionWithOffset();
        positionLast = positionCurrent;
    }

    private void Update()
    {
        if (this.gameObject.activeSelf)
        {
            if (hairMeshFilter != null && hairMeshRenderer != null)
            {
                if (hairMeshFilter.mesh != null)
                {
                    positionCurrent = GetPositionWithOffset();

                    velocityVector = Vector3.ClampMagnitude(positionLast - positionCurrent, velocityMaxMagnitude);
                    velocityVectorMagnitude  = velocityVector.sqrMagnitude;

                    if(velocityVectorMagnitude > velocityMagnitudeThreshold)
                    {
                        hairMeshRenderer.material.SetVector(ID_HairInertiaVector, velocityVector);
                    }

                    positionLast = positionCurrent;
                }
            }
        }
    }
}
