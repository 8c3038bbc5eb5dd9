/*
 * Builds a unit from a unit preset key and gives it to a UnitVisualManager for display. Each
 * UnitDescription in the inspector holds a preset key and a button that calls
 * ApplyUnitPresetStandalone through its parent reference. ApplyUnitPresetStandalone runs only in
 * play mode while coroutine is null. It builds a parts description using the fallback livery,
 * flags the previous unit as destroyed, and creates a new persistent unit for the manager.
 */
using System;
using System.Collections.Generic;
using QFSW.QC;
using PhantomBrigade.Data;
using Sirenix.OdinInspector;
using Cinemachine;
using UnityEngine;
using PhantomBrigade.Functions;
using PhantomBrigade;
using UnityEngine.Video;

[ExecuteInEditMode]
public class StandaloneUnitHelper : MonoBehaviour
{
    public enum VRPoseType
    {
        Relaxed,
        Action,
        Display
    }

    [Serializable]
    public class ShotDescription
    {
        public CinemachineVirtualCamera cameraVirtualOverride = null;
        public VRPoseType poseType = VRPoseType.Relaxed;
        public int poseIndexSecondary;
        public float unitRotation = 0f;
        public bool animatorPrimary = true;
    }

    [Serializable]
    public class JointSyncLink
    {
        public Transform source = null;
        public Transform target = null;
    }

    [Serializable]
    public class ShotLinkLiveryPreset
    {
        public string key;
        public bool enabled = true;
    }

    [Serializable]
    public class UnitDescription
    {
        public string preset;
        public bool enabled = true;

        public bool liveryShared = true;
        public List<string> liveryPresetKeys = new List<string>();

        public bool shotsShared = true;
        public List<ShotDescription> shots = new List<ShotDescription>();

        /// <summary>
        /// Not serialized, so the button does nothing until code assigns the owning helper.
        /// </summary>
        [NonSerialized, HideInInspector] public StandaloneUnitHelper parent = null;

        [Button("Apply Unit Preset", ButtonSizes.Large)]
        void ApplyUnitPreset()
        {
            if (parent == null)
                return;

            parent.ApplyUnitPresetStandalone(preset);
        }
    }

    private Coroutine coroutine = null;
    [NonSerialized]
    public PersistentEntity unitPersistentLast = null;

    public UnitVisualManager manager = null;
    /// <summary>
    /// This livery key is used for every unit built by ApplyUnitPresetStandalone.
    /// </summary>
    public string liveryPresetFallback = "inv_exp_g1";

    public void ApplyUnitPresetStandalone(string presetKey)
    {
        if (!Application.isPlaying || coroutine != null)
            return;

        var unitPreset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(presetKey, true);
        // An unknown preset key ends the call before anything is created or destroyed.
        if (unitPreset == null)
            return;

        var liveryPreset = DataMultiLinker<DataContainerUnitLiveryPreset>.GetEntry(liveryPresetFallback, true);

        var partsPersistent = UnitUtilities.CreatePersistentUnitDescription(unitPreset, 1, false, false, null, liveryPreset);

        if (unitPersistentLast != null)
        {
            // The previous unit is flagged as destroyed, so only the most recent one is kept.
            unitPersistentLast.isDestroyed = true;
        }

        string unitIdentifierNew = UnitUtilities.GetSafePersistentInternalName($"spawned_standalone_{unitPreset}");
        unitPersistentLast = UnitUtilities.CreatePersistentUnit(unitPreset, unitIdentifierNew, 1, null, null, null, -1, false, partsPersistent);

        // The manager field must be assigned, or this call throws a NullReferenceException.
        manager.ApplyUnit(unitPersistentLast);
    }
}
