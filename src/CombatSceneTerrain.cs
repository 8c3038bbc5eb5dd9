using UnityEngine;

/// <summary>
/// The terrain around the combat area; its collider tells hits on the ground from hits on the level.
/// </summary>
public class CombatSceneTerrain : MonoBehaviour
{
    public MeshCollider meshCollider;
}
