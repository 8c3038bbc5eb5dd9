using UnityEngine;

/// <summary>
/// The object placed for a field of the combat area, instantiated from an AreaFieldLinkPrefab.
/// </summary>
public class AreaFieldLink : MonoBehaviour
{
}
