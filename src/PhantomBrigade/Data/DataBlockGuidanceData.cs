namespace PhantomBrigade.Data
{
    /// <summary>
    /// How a guided projectile flies: the inputs of its guidance program over time (target point,
    /// height, blend, update, offset, steering, throttle), how it leads targets, the PID settings
    /// of its steering and pitch, the forces of its driver, and its rigidbody.
    /// </summary>
    public class DataBlockGuidanceData
    {
        /// <summary>
        /// With inputProgressFromTarget, the program advances by the distance to the target
        /// rather than by time.
        /// </summary>
        public bool inputProgressFromTarget;

        public IDataBlockGuidanceInput inputTargetPointLateral;
        public LateralOffsetMode inputTargetPointLateralMode;
        public IDataBlockGuidanceInput inputTargetHeight;
        public float inputTargetHeightScale;
        public IDataBlockGuidanceInput inputTargetBlend;
        public IDataBlockGuidanceInput inputTargetUpdate;
        public IDataBlockGuidanceInput inputTargetOffset;

        /// <summary>
        /// Shapes the random spread of the first target offset: 1 spreads evenly over the disc,
        /// more pulls toward the centre.
        /// </summary>
        public float inputTargetOffsetPower = 1f;
        public IDataBlockGuidanceInput inputSteering;
        public IDataBlockGuidanceInput inputThrottle;
        public IDataBlockGuidanceInput inputThrottleDotPower;
        public float inputThrottleDotPowerScale;

        public DataBlockGuidanceDirectionCheck directionCheck;
        public DataBlockGuidanceVelocityCompensation velocityCompensation;

        public SimplePIDSettings steeringPID;
        public SimplePIDSettings pitchPID;

        public float driverSteeringForce;
        public float driverPitchForce;
        public float driverAccelerationForce;
        public float driverAccelerationMin;

        public float rigidbodyMass = 1f;
        public float rigidbodyDrag;
        public float rigidbodyDriftDrag;
        public float rigidbodyAngularDrag;
        public float rigidbodyLift;
    }
}
