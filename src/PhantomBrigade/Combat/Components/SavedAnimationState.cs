/*
 * Stores an integer stateHash, an integer layer and a float time together on a Combat entity.
 */
using Entitas;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class SavedAnimationState : IComponent
    {
        public int stateHash;
        public int layer;
        public float time;
    }
}
