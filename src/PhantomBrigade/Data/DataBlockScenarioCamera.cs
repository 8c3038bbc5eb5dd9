/*
 * Camera settings for a scenario step. Position, rotation X, rotation Y and zoom each have their
 * own override flag. ApplyToCamera reads the camera's current targets, replaces only the flagged
 * values, and hands all four back to GameCameraSystem in one call.
 */
using UnityEngine;
using PhantomBrigade.Combat.View;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioCamera
    {
        public bool positionOverride;
        public Vector3 position = Vector3.zero;
        public string positionFromEntityName;

        public bool rotationXOverride;
        public float rotationX = 45f;

        public bool rotationYOverride;
        public float rotationY = 180f;
        
        public bool zoomOverride;
        public float zoom = 0.5f;

        public void ApplyToCamera()
        {
            // Starting from the current targets means any value whose flag is false is passed back
            // unchanged.
            Vector3 positionTarget = GameCameraSystem.GetPositionTarget();
            float rotationXTarget = GameCameraSystem.GetRotationX();
            float rotationYTarget = GameCameraSystem.GetRotationY();
            float zoomTarget = GameCameraSystem.GetZoomTarget();

            if (positionOverride)
            {
                // A named entity takes precedence over the fixed position. If that entity has no
                // linked combat entity or combat view, the current position target is kept; it
                // does not fall back to position.
                if (!string.IsNullOrEmpty(positionFromEntityName))
                {
                    PersistentEntity persistentEntity = Contexts.sharedInstance.persistent.GetEntityWithNameInternal(positionFromEntityName);
                    CombatEntity combatEntity = IDUtility.GetLinkedCombatEntity(persistentEntity);
                    CombatView combatView = combatEntity?.hasCombatView ?? false ? combatEntity.combatView.view : null;
                    
                    if (combatView != null)
                    {
                        positionTarget = combatView.transform.position;
                    }
                }
                else
                    positionTarget = position;
            }
            
            if (rotationXOverride)
                rotationXTarget = rotationX;
            
            if (rotationYOverride)
                rotationYTarget = rotationY;
            
            if (zoomOverride)
                zoomTarget = zoom;

            // Rotation Y is passed before rotation X here.
            GameCameraSystem.OverrideInputTargets(positionTarget, rotationYTarget, rotationXTarget, zoomTarget, false);
        }
    }
}
