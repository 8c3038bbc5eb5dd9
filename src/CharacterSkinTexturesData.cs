using UnityEngine;

/// <summary>
/// Asset holding the texture set of one pilot skin, handed to the pilot visuals as it is; the
/// pilot settings load it by path.
/// </summary>
public class CharacterSkinTexturesData : ScriptableObject
{
}
