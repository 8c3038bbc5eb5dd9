using System;

/// <summary>
/// A file entry of the resource database, as it is saved with the database asset.
/// </summary>
[Serializable]
public class ResourceDatabaseEntrySerialized
{
}
