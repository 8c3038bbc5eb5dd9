/*
 * Stores an original mesh, a modified mesh and original materials, with no behaviour.
 */
using UnityEngine;

public class MeshTool : MonoBehaviour
{
    public Mesh meshOriginal;
    public Mesh meshModified;
    public Material[] materialsOriginal;
}
