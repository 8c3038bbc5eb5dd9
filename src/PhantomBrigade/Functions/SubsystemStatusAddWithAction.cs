using System;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// An action function of a subsystem: the unit status named by key comes with the action.
    /// </summary>
    [Serializable]
    public class SubsystemStatusAddWithAction : ISubsystemFunctionAction
    {
        public string key;
    }
}
