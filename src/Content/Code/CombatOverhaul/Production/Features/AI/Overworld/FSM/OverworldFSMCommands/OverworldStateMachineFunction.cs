using System;
using Content.Code.Utility;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.FSM.OverworldFSMCommands {
    /// <summary>
    /// This class and its children are dependent on reflection from the TypeHintedAttribute attribute to appear in the custom editors for FSM
    /// action function lists. You can freely add new classes and they will be searchable.
    /// </summary>
    [Serializable]
    [TypeHinted]
    public abstract class OverworldStateMachineFunction {
        /// <summary>
        /// Implementations must check the entity's components themselves, since nothing here
        /// guarantees a blackboard or state machine exists.
        /// </summary>
        public abstract void Run (OverworldEntity entity);
    }
}
