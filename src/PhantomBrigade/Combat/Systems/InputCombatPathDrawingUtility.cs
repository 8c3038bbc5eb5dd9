using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Finishes or cancels path painting. Both paths reset the UI to Unit_Selection.
    /// </summary>
    public static class InputCombatPathDrawingUtility
    {
        public static void AttemptFinish()
        {
            InputContext input = Contexts.sharedInstance.input;

            // Also assumes paintedPath.points is non-empty, because index 0 and the last point are
            // read without a count check.
            if (!input.hasPaintedPath || !input.hasSelectedAction)
                return;

            CombatEntity entityCombat = IDUtility.GetSelectedCombatEntity();
            PersistentEntity entityPersistent = IDUtility.GetLinkedPersistentEntity(entityCombat);

            string actionKeyTemp = input.selectedAction.lookupKey;
            Vector3 pathOriginTemp = input.pathPaintOrigin.v;
            List<Vector3> pathPointsTemp = input.paintedPath.points;
            List<Area.AreaNavLink> pathLinksTemp = input.paintedPath.links;

            // replace origin marker in path points before checking the path
            if (pathOriginTemp != pathPointsTemp[0])
            {
                pathPointsTemp[0] = pathOriginTemp;
            }

            // verify destination before creating the action
            Vector3 pathDest = pathPointsTemp[pathPointsTemp.Count - 1];
            bool destValid = ScenarioUtility.IsNewTargetPositionAllowed(actionKeyTemp, entityPersistent, entityCombat, pathDest);
            // On a rejected destination only a sound plays; the mode and path stay unchanged so
            // the player can keep painting.
            if (!destValid)
            {
                AudioUtility.CreateAudioEvent("ui_unit_action_objective_invalid_2d");
                return;
            }

            // create a copy of the path points because of new action input lock code that resets points on unit selection cancel
            List<Vector3> pathPointsTempCopy = new List<Vector3>(pathPointsTemp.Count);
            pathPointsTempCopy.AddRange(pathPointsTemp);

            // create a copy of the link list for the same reason
            List<Area.AreaNavLink> pathLinksTempCopy = new List<Area.AreaNavLink>(pathLinksTemp.Count);
            // Links are rebuilt field by field so that the action does not share link objects with
            // the painted path.
            foreach (Area.AreaNavLink linkRef in pathLinksTemp)
            {
                Area.AreaNavLink linkCopy = new Area.AreaNavLink();
                linkCopy.type = linkRef.type;
                linkCopy.destinationIndex = linkRef.destinationIndex;
                pathLinksTempCopy.Add(linkCopy);
            }

            // automatically reads selected action from input context
            // paint steps are preserved because the source path isn't deleted until input is canceled or paint mode is exited entirely
            var actionEntity = ActionUtility.CreatePathAction(entityCombat, actionKeyTemp, pathPointsTempCopy, pathLinksTempCopy);
            // A null action means creation failed; painting stays active without feedback.
            if (actionEntity == null)
                return;

            AudioUtility.CreateAudioEvent("ui_unit_action_confirmed");
            ExitPathPainting(true);
        }

        public static void Cancel()
        {
            ExitPathPainting(false);
        }

        /// <summary>
        /// When refreshOrigin is true, the next paint starts from the unit's updated pathing
        /// origin, which comes after the new action, instead of the old one.
        /// </summary>
        private static void ExitPathPainting(bool refreshOrigin)
        {
            var input = Contexts.sharedInstance.input;
            var combat = Contexts.sharedInstance.combat;

            if (refreshOrigin)
            {
                CombatEntity entity = IDUtility.GetSelectedCombatEntity();
                if (entity != null)
                {
                    Vector3 origin = PathUtility.GetPathingOrigin(entity);
                    input.ReplacePathPaintOrigin(origin);
                    CIHelperWorldMarkers.OnUnitPathChange(entity, origin);
                }
            }

            CIViewCombatTimeline.ins.OnPaintedActionRemoval();
            CIHelperVectorLines.OnPaintedPathEnd();

            input.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
            // Re-sets the current value so that systems reacting to a prediction time change run
            // again.
            combat.ReplacePredictionTime(combat.predictionTime.f);

            ActionProjectionSystem.ForceNextUpdate();
            WorldUICombat.OnRangeEnd(IDUtility.invalidID, IDUtility.invalidID);
        }
    }
}
