using UnityEngine;

/// <summary>
/// Asset holding the parameters of one pilot hair style, handed to the pilot visuals as they
/// are; the pilot settings load it by path.
/// </summary>
public class CharacterHairData : ScriptableObject
{
}
