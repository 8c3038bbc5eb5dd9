/*
 * An empty edit-mode component that declares no fields or methods.
 */
using UnityEngine;

[ExecuteInEditMode]
public class InspectorNote : MonoBehaviour
{
}
