using System;

namespace RootMotion.FinalIK {
  #region Enums
  // RootMotion.FinalIK.FullBodyBipedChain
  [Serializable]
  public enum FullBodyBipedChain : int {
    // RootMotion.FinalIK.FullBodyBipedChain.LeftArm
    LeftArm = 0,
    // RootMotion.FinalIK.FullBodyBipedChain.RightArm
    RightArm = 1,
    // RootMotion.FinalIK.FullBodyBipedChain.LeftLeg
    LeftLeg = 2,
    // RootMotion.FinalIK.FullBodyBipedChain.RightLeg
    RightLeg = 3,
  }
  #endregion
}
