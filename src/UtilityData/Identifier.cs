namespace UtilityData {
  /// <summary>
  /// What identifies an Identifiable: its internal name and unique ID together.
  /// </summary>
  public struct Identifier {
    public string internalName;
    public int uniqueID;
  }
}
