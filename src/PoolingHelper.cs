/*
 * Declares PoolingHelper, an empty component with no fields or methods.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PoolingHelper : MonoBehaviour
{
}
