/*
 * Data for an area's intro camera sequence. An intro holds a list of shots and the inputs for the
 * final camera. Each shot moves between a from keyframe and a to keyframe, each with position,
 * rotation and field of view, over a duration with a LeanTween easing type. A shot can optionally
 * fade at its end for fadeDuration. The intro's preview state is private and YAML-ignored, so it
 * is never part of the stored data.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{

    [Serializable]
    public class DataBlockAreaShotKeyframe
    {
        public UnityEngine.Vector3 position;
        public UnityEngine.Vector3 rotation;
        public float fov;
    }

    public class DataBlockAreaShotFade
    {
        public float duration;
    }

    public class DataBlockIntroCameraFinal
    {
        /// <summary>
        /// The target starts as a new instance, so it is non-null unless the data sets it to null.
        /// </summary>
        public Functions.TargetFromSource target = new Functions.TargetFromSource();
        public float rotationX = 45.000f;
        public float rotationY = 180.000f;
        public float zoom = 0.5f;
    }

    public class DataBlockAreaIntro
    {
        /// <summary>
        /// Preview state: whether preview is on, the current shot index and the progress through
        /// it.
        /// </summary>
        [YamlIgnore]
        private bool preview;
        [YamlIgnore]
        private int previewShot;
        [YamlIgnore]
        private float previewProgress;

        /// <summary>
        /// No default is set, so this stays null unless the data provides it.
        /// </summary>
        public DataBlockIntroCameraFinal cameraInputsFinal;

        public System.Collections.Generic.List<DataBlockAreaShot> shots = new System.Collections.Generic.List<DataBlockAreaShot>();
    }

    public class DataBlockAreaShot
    {
        /// <summary>
        /// fadeDuration only has meaning when this flag is set.
        /// </summary>
        public bool fadeOnEnd;
        public float duration = 2.00f;
        public LeanTweenType easing = LeanTweenType.linear;
        public float fadeDuration = 0.50f;
        /// <summary>
        /// Both keyframes start non-null, zeroed, with a field of view of 0.
        /// </summary>
        public DataBlockAreaShotKeyframe from = new DataBlockAreaShotKeyframe();
        public DataBlockAreaShotKeyframe to = new DataBlockAreaShotKeyframe();
    }
}
