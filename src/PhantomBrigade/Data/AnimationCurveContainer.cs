using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds the engine curve that a data block evaluates; its YAML form is AnimationCurveSerialized.
    /// </summary>
    public class AnimationCurveContainer
    {
        public AnimationCurve curve;

        public AnimationCurveContainer()
        {
            curve = new AnimationCurve();
        }

        public AnimationCurveContainer(AnimationCurve curve)
        {
            this.curve = curve;
        }

        /// <summary>
        /// The curve's value at the given time; a missing curve gives 0.
        /// </summary>
        public float GetCurveSample(float time)
        {
            return curve != null ? curve.Evaluate(time) : 0f;
        }
    }
}
