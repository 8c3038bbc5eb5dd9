/*
 * Declares TerrainGroupHolder as a component with no members of its own.
 */
using UnityEngine;

public class TerrainGroupHolder : MonoBehaviour
{
    
}
