/*
 * Places the scene's audio listener every frame: Initialize finds the object tagged AudioListener
 * once and keeps it across scene loads. Execute follows the real camera during cutscenes or
 * scenario intros. Otherwise it puts the listener between the camera focus point and the virtual
 * camera, at a point chosen by a curve of their distance.
 */
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;
using UnityEngine.Audio;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatListenerSystem : IInitializeSystem, IExecuteSystem
    {
        /// <summary>
        /// Null until Initialize finds a tagged object; Execute does nothing while it is null.
        /// </summary>
        private GameObject listener;

        private readonly GameContext game;
        private readonly CombatContext combat;
        
        public CombatListenerSystem(Contexts contexts)
        {
            game = contexts.game;
            combat = contexts.combat;
        }

        public void Execute()
        {
            Camera cam = GameCameraSystem.GetCamera();

            if (listener == null || cam == null)
            {
                return;
            }

            Transform transformCamera = cam.transform;
            
            // In cutscenes and intros the listener matches the rendering camera exactly, not the
            // virtual camera.
            if (game.isCutsceneInProgress || combat.isScenarioIntroInProgress)
            {
                listener.transform.position = transformCamera.position;
                listener.transform.rotation = transformCamera.rotation;
                return;
            }

            Vector3 focusPos = GameCameraSystem.GetFocusPoint();
            Vector3 cameraPos = GameCameraSystem.GetVirtualCameraPosition();
            Quaternion cameraRot = GameCameraSystem.GetVirtualCameraRotation();
            
            float dist = Vector3.Distance(focusPos, cameraPos);
            // The curve maps focus-to-camera distance to a blend factor: 0 puts the listener at
            // the focus point, 1 at the virtual camera.
            float t = DataShortcuts.anim.listenerPositionCurveCombat.Evaluate(dist);
            
            Vector3 lerpPos = Vector3.Lerp(focusPos, cameraPos, t);
            
            listener.transform.position = lerpPos;
            listener.transform.rotation = cameraRot;
        }
        
        public void Initialize()
        {
            if (listener == null)
            {
                listener = GameObject.FindWithTag("AudioListener");
                if (listener != null)
                    GameObject.DontDestroyOnLoad(listener);
            }
        }
    }
}
