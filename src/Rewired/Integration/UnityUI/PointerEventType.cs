namespace Rewired.Integration.UnityUI {
  #region Enums
  // Rewired.Integration.UnityUI.PointerEventType
  public enum PointerEventType : int {
    // Rewired.Integration.UnityUI.PointerEventType.Mouse
    Mouse = 0,
    // Rewired.Integration.UnityUI.PointerEventType.Touch
    Touch = 1,
  }
  #endregion
}
