using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    using Components;
    using Data;

    /// <summary>
    /// Positions, scales and colors beam graphics from the projection computed by
    /// BeamProjectionSystem; it does not change simulation state.
    /// </summary>
    public class BeamVizSystem : IExecuteSystem
    {
        CombatContext combat;
        IGroup<CombatEntity> beamGroup;

        public BeamVizSystem(Contexts contexts)
        {
            beamGroup = contexts.combat.GetGroup(CombatMatcher.EnergyBeamProjection);
            combat = Contexts.sharedInstance.combat;
        }
        
        public void Execute()
        {
            // Only process while combat is active
            if (!combat.hasSimulationTime)
                return;
            
            // Do not process while replay is simulated
            if (CombatReplayHelper.IsReplayActive())
                return;

            // Cache current time for updating various fields
            float currentTime = combat.simulationTime.f;

            // Process beams
            foreach (CombatEntity beamEnt in beamGroup)
            {
                // Get data
                var projection = beamEnt.energyBeamProjection;
                // Can be null when the emitter is gone; the beam is then treated as not friendly.
                CombatEntity emitterEnt = IDUtility.GetCombatEntity(beamEnt.beamEmitter.combatID);

                // Always update beam start position to match that of the emitter
                beamEnt.ReplacePosition(projection.startPt);

                // Wait for object to be available for assignment first time
                // Create new instance and attach 

                if (!beamEnt.hasAssetLink && beamEnt.hasParentSubsystem)
                {
                    // Try to get graphics
                    var weaponData = IDUtility.GetEquipmentEntity(beamEnt.parentSubsystem.equipmentID)?.dataLinkSubsystem.data;
                    DataBlockAssetProjectile beamData = weaponData?.beamProcessed?.body;
                    bool isFriendly = emitterEnt != null && CombatUIUtility.IsUnitFriendly(emitterEnt);

                    string keyMain = null;
                    bool success = false;
                    DataBlockColorInterpolated colorMain = null;

                    if (beamData != null)
                    {
                        // Enemy beams fall back to the default key when no enemy key is set.
                        keyMain = isFriendly || string.IsNullOrEmpty(beamData.keyEnemy) ? beamData.key : beamData.keyEnemy;
                        // An empty key means no graphics are configured, so nothing is attached
                        // and the lookup repeats next frame.
                        success = !string.IsNullOrEmpty(keyMain); // need key to determine if graphics are properly set up
                        colorMain = isFriendly || beamData.colorOverrideEnemy == null ? beamData.colorOverride : beamData.colorOverrideEnemy;
                    }

                    if (success)
                    {
                        // attach asset with state initialization 
                        AssetPoolUtility.AttachInstance(keyMain, beamEnt, false);
                        // The attach may fail to produce a link, so the instance is checked before
                        // use.
                        AssetLinker instance = beamEnt.hasAssetLink ? beamEnt.assetLink.instance : null;
                        if (instance != null)
                        {
                            instance.fxHelperBeam.OnBeamStart();
                            instance.UpdateColors(null, colorMain);
                        }
                    }
                }

                // Process transform for the graphics model
                if (beamEnt.hasAssetLink)
                {
                    AssetLinker instance = beamEnt.assetLink.instance;
                    if (instance != null)
                    {
                        var offset = projection.endPt - projection.startPt;
                        float beamLength = offset.magnitude;

                        // A zero-length beam has no direction, and LookRotation needs a non-zero
                        // vector, so forward is used.
                        Quaternion rotation = beamLength > 0f ? Quaternion.LookRotation(offset.normalized) : Quaternion.LookRotation(Vector3.forward);
                        Transform t = instance.transform;
                        t.position = projection.startPt;
                        t.rotation = rotation;

                        // The model is built along local Z, so the Z scale equals the beam length
                        // in world units.
                        Vector3 scaleLocal = new Vector3(1f, 1f, beamLength);
                        instance.fxHelperBeam.SetScale(scaleLocal);

                        float finishTime = (projection.endPt - projection.startPt).magnitude / beamEnt.beamStats.weaponProjectileSpeed;
                        // Time alive divided by the time needed to travel the full length, clamped to
                        // 0..1. Example: length 50 at speed 500 gives 0.1 s, so at 0.05 s alive the
                        // extension is 0.5. With no creation time it is fully extended.
                        float timeAlive = beamEnt.hasCreationTime ? currentTime - beamEnt.creationTime.f : float.MaxValue;
                        float currentExtension = finishTime > 0f ? Mathf.Clamp01(timeAlive / finishTime) : 1f;
                        instance.fxHelperBeam.SetExtension(currentExtension);

                        // A start point at the origin is taken as not yet set, so the replay is
                        // not fed that transform.
                        if (projection.startPt != Vector3.zero)
                        {
                            CombatReplayHelper.OnBeamTransform(beamEnt, false);
                        }
                    }
                }
            }
        }
    }
}
