namespace UtilityData {
  #region Interfaces
  // UtilityData.Identifiable
  public interface Identifiable {
    #region Methods
    // UtilityData.Identifiable
    string GetInternalName();
    // UtilityData.Identifiable
    int GetUniqueID();
    // UtilityData.Identifiable
    Identifier GetIdentifier();
    #endregion
  }
  #endregion
}
