/*
 * Serializable pairing of a string key with an AreaFieldLink prefab.
 */
using System;

[Serializable]
public class AreaFieldLinkPrefab {
	public string key;
	public AreaFieldLink prefab;
}
