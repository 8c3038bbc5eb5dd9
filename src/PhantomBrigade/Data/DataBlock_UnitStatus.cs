/*
 * Data blocks for unit status definitions: damage flags, related status keys, stacking rules,
 * start and stop audio keys, and effects. Effects run targeted combat functions either on the host
 * or through keyed blackboard entries. A blackboard entry can also carry a directional damage
 * event and a list of interpolated assets.
 */
using System.Collections.Generic;
using PhantomBrigade.Game;
using PhantomBrigade.Functions;
using UnityEngine;
using YamlDotNet.Serialization;
using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{	
	public class DataBlockUnitStatFlags
	{
		public bool isDamage;
	}

	public class DataBlockUnitStatStatusRelationship
	{
		public string key;
	}

	public class DataBlockUnitStatusStackable
	{
		public bool composite;
        /// <summary>
        /// Stacking starts with a limit of one instance unless the data raises it.
        /// </summary>
        public int limit = 1;
	}

	public class DataBlockUnitStatusAudio
	{
        public string audioOnStart;
		public string audioOnStop;

        /// <summary>
        /// Returns the game's audio event keys as the choices for the start and stop sounds.
        /// </summary>
        private IEnumerable<string> GetAudioKeys() => PhantomBrigade.Game.AudioEvents.GetKeys();
	}

	public class DataBlockUnitStatusEffectBlackboard
	{
		public string key;
        public bool indexed;
        public CombatUnitDamageEvent damageEventDirectional;
        public List<DataBlockAssetInterpolated> fx;
		public List<ICombatFunctionTargeted> functions;
    }

	public class DataBlockUnitStatusEffect
	{
        public DataBlockComment comment;
        public List<ICombatFunctionTargeted> functionsOnHost;
        public List<DataBlockUnitStatusEffectBlackboard> functionsOnBlackboard;
    }
}
