/*
 * A PID controller that drives an error signal toward zero. Settings supplies the three gains.
 * GetCorrection accumulates the integral and remembers the previous signal across calls, and Reset
 * clears both.
 */
using System;

[Serializable]
public class SimplePIDSettings
{
    [UnityEngine.Tooltip("Proportional gain is tweaked first: it's how strongly you correct, based on how far off the target you are. The problem with only using P, is that you might never reach your goal. Take the example of two cars following eachother on the highway. As you get closer you ease off the gas. You'll never actually catch up to them.")]
    public float proportionalGain;
    [UnityEngine.Tooltip("Derivative gain is tweaked second: it controls how sensitive the controller is to rate of change. For example, if you're catching up on that car, and slowing down because you're getting closer, this can compensate for that, by applying more gas, since the rate of change is slowing down. You'll essentially \"catch up\". In cruise control it also can account for hills, since it takes more gas to maintain your speed.")]
    public float derivativeGain;
    [UnityEngine.Tooltip("Integral gain is tweaked third: it is keeping track over time of how long you've been off your target at a given side, and pushes the output to return to 0. You could for example, spin a dial around any number of times, and have it remember by how much in total it's off from its target rotation. It could then unwind all the way back as many rotations to the original position as needed.")]
    public float integralGain;
}

[Serializable]
public class SimplePID
{
    public SimplePIDSettings settings;

    private float integral;
    private float previousError;

    public float GetCorrection(float errorSignal, float deltaTime)
    {
        if (settings == null)
            return 0;
        // The target is zero, so the error is the negated signal; a signal of 2 gives an error of
        // -2.
        float error = 0 - errorSignal;
        integral = integral + error * deltaTime;
        // The derivative is taken on the raw signal, which is why it is subtracted below.
        // deltaTime must be above zero, because float division by zero yields an infinite or NaN
        // correction. Example: P=1, I=0, D=0.5, with the signal going from 0 to 2 over 0.1: error
        // -2, derivative 20, correction -2 - 10 = -12.
        float derivative = (errorSignal - previousError) / deltaTime;
        float correctionSignal = error * settings.proportionalGain + integral * settings.integralGain - derivative * settings.derivativeGain;
        previousError = errorSignal;
        return correctionSignal;
    }

    /// <summary>
    /// previousError goes back to 0, so the first call after a reset treats the whole signal as a
    /// jump from 0 and the derivative term can spike.
    /// </summary>
    public void Reset()
    {
        integral = 0;
        previousError = 0;
    }
}
