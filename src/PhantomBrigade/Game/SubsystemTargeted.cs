    /*
     * Equipment-context component naming a socket and hardpoint string pair, with no index.
     */
    using Entitas;

    namespace PhantomBrigade.Game
    {
        [Equipment]
        public sealed class SubsystemTargeted : IComponent
        {
            public string socket;
            public string hardpoint;
        }
    }
