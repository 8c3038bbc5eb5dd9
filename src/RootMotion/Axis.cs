using System;

namespace RootMotion {
  #region Enums
  // RootMotion.Axis
  [Serializable]
  public enum Axis : int {
    // RootMotion.Axis.X
    X = 0,
    // RootMotion.Axis.Y
    Y = 1,
    // RootMotion.Axis.Z
    Z = 2,
  }
  #endregion
}
