/*
 * Unity behaviour that, only while the game state is combat, turns each configured rotation source
 * and axis target into a game-context entity carrying the source transform, the axis and the
 * target. It keeps the IDs of those entities so that Cleanup can mark them destroyed. Each
 * lifecycle callback calls Cleanup first, and Cleanup also creates the ID list on first use,
 * before anything is emitted.
 */
using Entitas;
using RootMotion;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Game
{
    public class RotationLink : MonoBehaviour
    {
		[System.Serializable]
		public class RotationConfigurationData
		{
			public Transform rotationSource;
			public Transform axisTargetX;
			public Transform axisTargetY;
			public Transform axisTargetZ;
		}

		public List<RotationConfigurationData> configurationData;
        /// <summary>
        /// IDs of entities created here; null until Cleanup first runs.
        /// </summary>
        private List<int> _processingEntities;

        private void Cleanup()
        {
            GameContext gameContext = Contexts.sharedInstance.game;
            // The first call only creates the list.
            if(_processingEntities == null)
            {
                _processingEntities = new List<int>();
                return;
            }
            for (int i = 0; i < _processingEntities.Count; i++)
            {
                GameEntity gameEntity = gameContext.GetEntityWithId(_processingEntities[i]);
                if(gameEntity != null)
                {
                    gameEntity.isDestroyed = true;
                }
            }
            _processingEntities.Clear();
        }
        private void CreateAxisBinding(Transform source, Transform destination, RootMotion.Axis axis)
        {
            // A missing source or target skips that axis, so one entry yields zero to three
            // entities.
            if (destination == null || source == null)
            {
              return;  
            }
            var entity = Contexts.sharedInstance.game.CreateEntity();
            entity.ReplaceReferenceTransform(source);
            entity.ReplaceRotationAxisLink(axis);
            entity.ReplaceTargetTransform(destination);
            _processingEntities.Add(entity.id.id);

        }

        public void EmitToECS()
	    {
	        if (!IDUtility.IsGameState("combat"))
	        {
	            return;
	        }

	        for (int i = 0; i < configurationData.Count; i++)
	        {
	            var current = configurationData[i];
	            CreateAxisBinding(current.rotationSource, current.axisTargetX, Axis.X);
	            CreateAxisBinding(current.rotationSource, current.axisTargetY, Axis.Y);
	            CreateAxisBinding(current.rotationSource, current.axisTargetZ, Axis.Z);
	        }
	    }

		public void Start()
		{
            Cleanup();
			EmitToECS();
		}
        public void OnDestroy()
        {
          Cleanup();	
        }
        
        private void OnDisable()
        {
            Cleanup();
        }

        /// <summary>
        /// Cleanup always leaves the list empty, so enabling re-emits; because Unity calls OnEnable
        /// before Start, Start then recreates them.
        /// </summary>
        private void OnEnable()
        {
            Cleanup();
            if (_processingEntities.Count <= 0)
            {
                EmitToECS();
            }
        }
    }
}
