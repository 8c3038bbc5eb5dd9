using System;

namespace RootMotion.FinalIK {
  #region Enums
  // RootMotion.FinalIK.FullBodyBipedEffector
  [Serializable]
  public enum FullBodyBipedEffector : int {
    // RootMotion.FinalIK.FullBodyBipedEffector.Body
    Body = 0,
    // RootMotion.FinalIK.FullBodyBipedEffector.LeftShoulder
    LeftShoulder = 1,
    // RootMotion.FinalIK.FullBodyBipedEffector.RightShoulder
    RightShoulder = 2,
    // RootMotion.FinalIK.FullBodyBipedEffector.LeftThigh
    LeftThigh = 3,
    // RootMotion.FinalIK.FullBodyBipedEffector.RightThigh
    RightThigh = 4,
    // RootMotion.FinalIK.FullBodyBipedEffector.LeftHand
    LeftHand = 5,
    // RootMotion.FinalIK.FullBodyBipedEffector.RightHand
    RightHand = 6,
    // RootMotion.FinalIK.FullBodyBipedEffector.LeftFoot
    LeftFoot = 7,
    // RootMotion.FinalIK.FullBodyBipedEffector.RightFoot
    RightFoot = 8,
  }
  #endregion
}
