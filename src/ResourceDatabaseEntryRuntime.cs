using System;

/// <summary>
/// A resource database entry as used at run time; the database's lookup maps keys to these.
/// </summary>
[Serializable]
public class ResourceDatabaseEntryRuntime
{
}
