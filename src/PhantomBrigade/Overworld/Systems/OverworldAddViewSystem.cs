/*
 * Builds a scene view for each overworld entity that is not destroyed whenever its Asset component
 * is added or replaced. Any view already on the entity is torn down first. The prefab is then
 * loaded from Resources by the asset path and instantiated under the shared view parent, and its
 * OverworldView is stored on the entity. Every IOverworldEntityLink in the new object is linked to
 * the entity, and the overlays are told of the change.
 */
using Entitas;
using System.Collections.Generic;
using PhantomBrigade.Linking;
using PhantomBrigade.Overworld.View;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAddViewSystem : Entitas.ReactiveSystem<OverworldEntity>
    {
        public OverworldAddViewSystem(Contexts contexts) : base(contexts.overworld)
        {
	        
        }

        protected override Entitas.ICollector<OverworldEntity> GetTrigger(Entitas.IContext<OverworldEntity> context)
        {
	        return context.CreateCollector(OverworldMatcher.Asset);
        }

        protected override bool Filter(OverworldEntity entity)
        {
	        return entity.hasAsset && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldEntity> overworldEntities)
        {
	        var viewParent = OverworldSceneHelper.GetViewParent();
	        // Without a parent the whole batch is dropped, and these entities are not collected
	        // again until their Asset changes.
	        if (viewParent == null)
	        {
		        Debug.LogWarning($"Failed to find parent for overworld views, {overworldEntities.Count} entities can't be processed!");
		        return;
	        }
	        
            for (int i = 0; i < overworldEntities.Count; i++)
            {
	            var entity = overworldEntities[i];
	            
                // A replaced asset would otherwise leave the previous view in the scene. Its
                // destroy link runs and the overlays drop the entity before the new view is made.
                if (entity.hasOverworldView)
                {
                    var oldOverworldView = entity.overworldView.view;
                    if (oldOverworldView != null)
                    {
	                    var onDestroyLink = (IOnDestroyLink) oldOverworldView;
	                    if (onDestroyLink != null)
	                    {
		                    Debug.LogWarning("Removing previous overworld view " + oldOverworldView.name + " from overworld entity " + entity.ToLog());
		                    onDestroyLink.OnDestroyLink();
		                    CIViewOverworldOverlays.ins.OnEntityRemoval(entity);
	                    }
                    }
                }

                var prefab = Resources.Load<GameObject>(entity.asset.s);
                if (prefab == null)
                {
                    Debug.LogWarning("Unable to find asset at " + entity.asset.s + " for entity " + entity.ToLog());
                    // Only this entity is skipped; later entities in the list are still processed.
                    continue;
                }
			
	            var go = Object.Instantiate(prefab, viewParent);
	            var id = entity.id.id.ToString();
	            // Example: prefab "unit_tank" for entity id 42 gives the object name
	            // "unit_tank_42".
	            go.name = prefab.name + "_" + id;
		
	            // The search includes inactive children. If no view is found, the object stays in
	            // the scene and its links below still run, but the entity's view component is not
	            // replaced.
	            if (!(go.GetComponentInChildren(typeof(OverworldView), true) is OverworldView overworldView))
	            {
		            Debug.LogWarning($"Failed to find valid view on prefab {prefab.name} instantiated for entity " + entity.ToLog());
	            }
	            else
	            {
		            entity.ReplaceOverworldView(overworldView);
	            }

	            foreach (var overworldEntityLink in go.GetComponentsInChildren<IOverworldEntityLink>(true))
	            {
		            overworldEntityLink.OnLink(entity);
		            // The overlay refresh runs once per link found, so a prefab with three links
		            // notifies the overlays three times.
		            CIViewOverworldOverlays.ins.OnEntityChange(entity);
	            }
            }
        }
    }
}
