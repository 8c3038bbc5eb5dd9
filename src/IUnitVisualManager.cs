/*
 * Contract for a unit's visual layer. It receives per-socket integrity and destruction events, and
 * crash, destruction, elimination and pilot escape events. It sets faction, visibility, paint and
 * selection, and applies projection material properties. It also hands out transforms, socket
 * visuals, light and VFX managers, animation dependencies and recorded bones.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IUnitVisualManager
{
    void OnIntegrityChange(string socketName, float integrityNormalized);
    void OnSocketDestructionChange(string socketName, float progress);
    void OnUnitCrash(bool crashing);
    void OnUnitDestruction();
    void OnUnitElimination();
    void OnPilotEscape();
    void SetFaction(string faction);
    string GetFaction();
    void SetVisible(bool visible);
    void SetPainted(bool painted);
    void SetSelected(bool selected);
    bool IsSelected();
    void ApplyProjectionBlock(MaterialPropertyBlock mpb);
    Vector3 GetCorePosition();
    /// <summary>
    /// The hardpoint parameter defaults to null, so callers may pass only the socket.
    /// </summary>
    Transform GetFXTransform(string socket, string hardpoint = null);
    Transform GetFXTransformCustom(string socket, Vector3 position, Vector3 rotation, bool root);
    UnitSocketVisual GetSocketLink(string socketName);
    Dictionary<string, UnitSocketVisual> GetSocketLinks();
    bool IsInProjectionMode();
    void IgniteWeaponLight(Transform firingTransform, string socketName, Color color, float intensity, float durationBuildup, float durationStable, float durationFade, float positionOffset);
    UnitLightManager GetLightManager();
    UnitVFXManagerBase GetVFXManager();
    /// <summary>
    /// Both dependency getters return three values through out parameters, and implementers must
    /// assign all three before returning.
    /// </summary>
    void GetLandingDependencies(out AnimationClip clip, out GameObject root, out Transform joint);
    void GetAirliftDependencies(out AnimationClip clip, out GameObject root, out Transform joint);
    List<Transform> GetRecordedBones();
}
