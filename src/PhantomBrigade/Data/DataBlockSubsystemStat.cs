namespace PhantomBrigade.Data
{
    /// <summary>
    /// One stat of a subsystem: its value and how it applies (targetMode, one of TargetMode).
    /// </summary>
    public class DataBlockSubsystemStat
    {
        /// <summary>
        /// The values of targetMode; the same numbers as SubsystemTargetType.
        /// </summary>
        public static class TargetMode
        {
            public const int Base = (int)SubsystemTargetType.Self;
            public const int Add = (int)SubsystemTargetType.Add;
            public const int Multiply = (int)SubsystemTargetType.Multiply;
            public const int Assign = (int)SubsystemTargetType.Assign;
        }

        public float value;
        public int targetMode = TargetMode.Base;

        /// <summary>
        /// The socket of the part the stat applies to, when it doesn't apply to its own part.
        /// </summary>
        public string targetSocket;
        public string targetHardpoint;
    }
}
