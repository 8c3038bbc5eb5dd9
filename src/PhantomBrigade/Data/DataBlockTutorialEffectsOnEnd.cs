/*
 * Groups the effects shown when a tutorial ends, with one block for the overworld view and one for
 * combat.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;
using PhantomBrigade.Functions;
using PhantomBrigade.Data;
using UserInput = Rewired.Player;

namespace PhantomBrigade.Data
{
    public class DataBlockTutorialEffectsOnEnd
    {
        public DataBlockViewTutorialEffectsOverworld effectsOverworld;
        public DataBlockViewTutorialEffectsCombat effectsCombat;
    }
}
