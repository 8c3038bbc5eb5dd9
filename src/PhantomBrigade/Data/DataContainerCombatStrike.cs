/*
 * Defines a combat strike as a list of firings plus a visual block. It forwards the serialization
 * hooks to the visual's linker and animation references after running the base hooks. Test queues
 * the strike through CombatStrikeHelper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerCombatStrike : DataContainer
    {
        /// <summary>
        /// Has no initializer, so it may be null when the data omits it.
        /// </summary>
        public List<DataBlockCombatStrikeFiring> firings;

        public DataBlockCombatStrikeVisual visual;
        /// <summary>
        /// The base hook runs first, then each reference resolves itself; a null visual or a null
        /// reference is skipped.
        /// </summary>
        public override void OnAfterDeserialization(string key)
        {
            base.OnAfterDeserialization(key);

            if (visual != null && visual.linker != null)
            {
                visual.linker.OnAfterDeserialization();
            }

            if (visual != null && visual.animation != null)
            {
                visual.animation.OnAfterDeserialization();
            }
        }

        /// <summary>
        /// Follows the same order as deserialization: base first, then linker, then animation.
        /// </summary>
        public override void OnBeforeSerialization()
        {
            base.OnBeforeSerialization();
            
            if (visual != null && visual.linker != null)
            {
                visual.linker.OnBeforeSerialization();
            }

            if (visual != null && visual.animation != null)
            {
                visual.animation.OnBeforeSerialization();
            }
        }

        /// <summary>
        /// Runs only in play mode with a game loaded and in the "combat" state.
        /// </summary>
        public void Test()
        {
            if (!Application.isPlaying || !IDUtility.IsGameLoaded() || !IDUtility.IsGameState("combat"))
            {
                return;
            }
            
            CombatStrikeHelper.AddStrike(this);
        }
    }
}
