/*
 * Asset that holds resource database entries in a serialized list and a runtime list, with a
 * string-to-int dictionary alongside.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ResourceDatabaseContainer : ScriptableObject
{
	public List<ResourceDatabaseEntrySerialized> files = new List<ResourceDatabaseEntrySerialized>();
	public List<ResourceDatabaseEntryRuntime> entriesList = new List<ResourceDatabaseEntryRuntime>();
	/// <summary>
	/// Unity does not serialize Dictionary fields, so this is not saved with the asset.
	/// </summary>
	public Dictionary<string, int> entries;
}
