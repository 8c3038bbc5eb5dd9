/*
 * Per-unit visual effects for overheating and landing. Initialize runs only once
 * visualManagerSimple is set and not in projection mode; it links the interface, spawns the
 * overheat distortion and venting prefabs, and collects their emitting particle systems. Until
 * that succeeds, Update calls Initialize again every frame. After that, Update eases the overheat
 * level only while isOverheating is true. The landing calls form a sequence. OnLandingStart spawns
 * landing attachments for every socket item and gathers their particle systems, scalable
 * transforms and lights. OnLandingUpdate or OnLandingUpdateIndirect drives them each frame, and
 * OnLandingEnd stops them and fades them out before destroying them.
 */
using System;
using UnityEngine;
using PhantomBrigade.Data;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using PhantomBrigade.Game;
using Sirenix.OdinInspector;


    /// <summary>
    /// Subclasses can override Initialize, Update, UpdateOverheatVFX, OnCrash, ClearEffects and
    /// SetEffectsActive; the landing and overheat start and end calls are fixed.
    /// </summary>
    public class UnitVFXManagerBase : MonoBehaviour
    {
        /// <summary>
        /// Names of the Odin inspector tabs used by the TabGroup attributes below.
        /// </summary>
        protected const string tgGeneral = "General";
        protected const string tgOverheating = "Overheating - Local";
        protected const string tgDebug = "Debug";

        /// <summary>
        /// Not serialized. Initialize fills it from visualManagerSimple, and OnLandingStart reads
        /// socket links through it.
        /// </summary>
        [System.NonSerialized]
        public IUnitVisualManager visualManagerInterface = null;

        public UnitVisualManagerSimple visualManagerSimple;

        [TabGroup(tgGeneral)]
        public float m_OverheatLerpSpeed = 1;

        [TabGroup(tgGeneral)]
        public float m_OverheatColorMultiplier = 200;

        [TabGroup(tgGeneral)]
        public Gradient m_OverheatGrad;

        [TabGroup(tgGeneral), Space(10)]
        public string landingEngineDiscardEffect = "fx_landing_engine_discard";
        /// <summary>
        /// These four lists are cleared and refilled by each OnLandingStart;
        /// OnLandingUpdateIndirect takes its reference pose from the first instance.
        /// </summary>
        protected List<AssetLinker> landingThrusterInstances = new List<AssetLinker>();
        protected List<ParticleSystem> landingThrusterSystemsRoot = new List<ParticleSystem>();
        protected List<Transform> landingThrusterTransformsScaled = new List<Transform>();
        protected List<UL_FastLight> landingThrusterLights = new List<UL_FastLight>();

        [TabGroup(tgOverheating)]
        public Transform m_OverheatTransformDistortion;

        [TabGroup(tgOverheating)]
        public List<Transform> m_OverheatTransformsVenting;

        [TabGroup(tgOverheating)]
        public GameObject m_OverheatingVentingPrefab;

        [TabGroup(tgOverheating), Space(5)]
        public GameObject m_OverheatingDistortionPrefab;

        [TabGroup(tgGeneral)]
        public Transform landingShockwaveTransform = null;

        [TabGroup(tgGeneral)]
        public ParticleSystem landingShockwaveSystem = null;

        // Systems currently playing because of overheat setting
        protected List<ParticleSystem> m_OverheatingSystems;
        /// <summary>
        /// Current eases toward target in UpdateOverheatVFX, and current is the time value sampled
        /// on m_OverheatGrad.
        /// </summary>
        protected float m_OverheatVFXCurrent;
        protected float m_OverheatVFXTarget;
        /// <summary>
        /// Stays false when Initialize bails out early, which is what makes Update retry it.
        /// </summary>
        protected bool m_Initialized = false;
        /// <summary>
        /// Gates the per-frame UpdateOverheatVFX call in Update.
        /// </summary>
        protected bool isOverheating = false;
        /// <summary>
        /// Set by OnLandingStart and cleared by OnLandingEnd.
        /// </summary>
        protected bool isLanding = false;

        /// <summary>
        /// Shader property ID looked up once; the fade coroutine writes the fall progress into it.
        /// </summary>
        protected static int propertyID_Damage = Shader.PropertyToID("_Damage");
        /// <summary>
        /// Created lazily by the first fade coroutine, and cleared before each write so no earlier
        /// value carries over to another instance.
        /// </summary>
        protected static MaterialPropertyBlock mpbLandingFade = null; // shared for all VFX managers

        /// <summary>
        /// Returns the keys of the loaded asset pool data containers.
        /// </summary>
        protected IEnumerable<string> GetAssetKeys()
        {
            return DataMultiLinker<DataContainerAssetPool>.data.Keys;
        }

        public virtual void Initialize()
        {
            // Once initialized, repeated calls from Update do nothing.
            if (m_Initialized) return;
            if (visualManagerSimple != null)
            {
                visualManagerInterface = visualManagerSimple;
                // Projection mode returns without setting m_Initialized, so no overheat effects
                // are spawned and Update keeps calling back here.
                if (visualManagerSimple.projectionMode)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // The list is created only past the early returns, so it stays null until setup
            // succeeds.
            m_OverheatingSystems = new List<ParticleSystem>();
            InstantiateVFXPrefab(m_OverheatingDistortionPrefab, m_OverheatTransformDistortion, m_OverheatingSystems);
            foreach (var transform in m_OverheatTransformsVenting)
            {
                InstantiateVFXPrefab(m_OverheatingVentingPrefab, transform, m_OverheatingSystems);
            }
            // Marked only after every prefab has been instantiated.
            m_Initialized = true;
        }

        public virtual void Update()
        {
            if (!m_Initialized)
            {
                Initialize();
            }

            if (isOverheating)
            {
                UpdateOverheatVFX();
            }
        }

        /// <summary>
        /// Spawns the prefab under the holder at zero local offset and returns the instance, or
        /// null with a warning when the prefab or holder is missing. Every child particle system
        /// with emission enabled is added to the list, set not to play on awake, and stopped, so
        /// the list's owner decides when it plays. Systems with emission disabled have their
        /// ParticleSystem component destroyed; their GameObject is kept.
        /// </summary>
        protected GameObject InstantiateVFXPrefab(GameObject prefab, Transform holder, List<ParticleSystem> particleSystems)
        {
            if (prefab == null)
            {
                Debug.LogWarning("Null prefab reference, can't instantiate anything under transform VFX " + (holder != null ? holder.name : "null") + " transform");
                return null;
            }
            if (holder == null)
            {
                Debug.LogWarning("Null holder transform reference, can't instantiate prefab " + prefab.name);
                return null;
            }
            GameObject vfxGO = GameObject.Instantiate(prefab, holder);
            vfxGO.transform.localPosition = Vector3.zero;

            ParticleSystem[] collidingSystems = vfxGO.GetComponentsInChildren<ParticleSystem>();
            if (collidingSystems != null)
            {
                foreach (var collidingSystem in collidingSystems)
                {
                    if (collidingSystem.emission.enabled)
                    {
                        particleSystems.Add(collidingSystem);
                        var main = collidingSystem.main;
                        main.playOnAwake = false;
                        collidingSystem.Stop();
                    }
                    else
                    {
                        GameObject.Destroy(collidingSystem);
                    }
                }
            }

            return vfxGO;
        }

        /// <summary>
        /// Lighter overload with no particle handling. Unity's implicit bool check also treats a
        /// destroyed prefab as missing, and the holder is not checked.
        /// </summary>
        protected GameObject InstantiateVFXPrefab(GameObject prefab, Transform holder)
        {
            if (!prefab)
            {
                Debug.LogWarning("Tried to instantiate non-existant VFX prefab on " + transform.name);
                return null;
            }
            GameObject vfxGO = GameObject.Instantiate(prefab, holder);
            vfxGO.transform.localPosition = Vector3.zero;

            return vfxGO;
        }

        /// <summary>
        /// Only the root ParticleSystem is considered. It is set not to play on awake and is
        /// stopped with its children and cleared. The return value is that system, so a prefab
        /// without a root system still gets instantiated but yields null. The instance is named
        /// instanceName when given, otherwise after the prefab.
        /// </summary>
        protected ParticleSystem InstantiateVFXPrefabWithSystem(GameObject prefab, Transform holder, string instanceName = null)
        {
            if (prefab == null)
            {
                Debug.LogWarning("Null prefab reference, can't instantiate anything under transform VFX " + (holder != null ? holder.name : "null") + " transform");
                return null;
            }
            if (holder == null)
            {
                Debug.LogWarning("Null holder transform reference, can't instantiate prefab " + prefab.name);
                return null;
            }
            GameObject vfxGO = GameObject.Instantiate(prefab, holder);
            vfxGO.transform.localPosition = Vector3.zero;

            ParticleSystem particleSystemLead = vfxGO.GetComponent<ParticleSystem>();
            if (particleSystemLead != null)
            {
                var main = particleSystemLead.main;
                main.playOnAwake = false;
                particleSystemLead.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            if (instanceName != null)
            {
                vfxGO.name = instanceName;
            }
            else
            {
                vfxGO.name = prefab.name;
            }

            return particleSystemLead;
        }

        /// <summary>
        /// Plays every system collected during Initialize.
        /// </summary>
        public void OnOverheatStart()
        {
            UtilityParticles.SetSystemsPlaying(m_OverheatingSystems, true, false, false);
        }

        /// <summary>
        /// Zeroes the target before stopping the systems. isOverheating is already false on the
        /// UpdateOverheatVFX path, so this SetOverheatVFXAmount(0) does not restart anything.
        /// </summary>
        public void OnOverheatEnd()
        {
            SetOverheatVFXAmount(0);
            UtilityParticles.SetSystemsPlaying(m_OverheatingSystems, false, false, false);
        }

        /// <summary>
        /// The shockwave begins stopped and is switched on by OnLandingUpdate when its intensity is
        /// positive.
        /// </summary>
        public void OnLandingStart()
        {
            isLanding = true;

            // Shockwave related stuff

            if (landingShockwaveSystem != null)
            {
                UtilityParticles.SetSystemPlaying(landingShockwaveSystem, false, true, false);
            }

            // Without a linked visual manager, as before Initialize succeeds, only the shockwave
            // part runs.
            if (visualManagerInterface == null) return;

            // Thruster related stuff

            var allSocketVisuals = visualManagerInterface.GetSocketLinks();
            if (allSocketVisuals == null) return;

            // Drops references from the previous landing before the sockets are walked again.
            landingThrusterInstances.Clear();
            landingThrusterSystemsRoot.Clear();
            landingThrusterTransformsScaled.Clear();
            landingThrusterLights.Clear();

            // For each socket, go through all visual instances to get items in attachment points and check if they have smoke effects set up for landing

            foreach (var socketLink in allSocketVisuals)
            {
                string socketName = socketLink.Key;
                var socketVisual = socketLink.Value;
                if (socketVisual == null) continue;
                foreach (var itemLink in socketVisual.visuals)
                {
                    string itemID = socketLink.Key;
                    var itemVisualList = itemLink.Value;
                    // Empty or null item lists, items without landing attachments, and attachments
                    // lacking a holder or visual key are all skipped.
                    if (itemVisualList == null || itemVisualList.Count == 0) continue;
                    foreach (var itemVisual in itemVisualList)
                    {
                        if (itemVisual == null || itemVisual.attachmentsLanding == null || itemVisual.attachmentsLanding.Count == 0)  continue;
                        foreach (var attachmentLanding in itemVisual.attachmentsLanding)
                        {
                            if (attachmentLanding == null || attachmentLanding.holder == null || string.IsNullOrEmpty(attachmentLanding.visualKey)) continue;

                            // Spawns the attachment by its visual key; a null result skips it.
                            AssetLinker linker = AssetPoolUtility.ActivateInstanceStandalone(attachmentLanding.visualKey);
                            if (linker == null) continue;

                            Transform instanceTransform = linker.transform;
                            instanceTransform.parent = attachmentLanding.holder;
                            // Zeroing the local transform places the instance exactly on the
                            // holder's pose.
                            instanceTransform.SetLocalTransformationToZero();
                            linker.Play();
                            // The attachment keeps a reference to its live instance.
                            attachmentLanding.instance = linker;

                            landingThrusterInstances.Add(linker);

                            // Get main particle systems

                            ParticleSystem particleSystem = linker.GetComponent<ParticleSystem>();
                            // Only a particle system on the instance root is tracked; child
                            // systems are not collected here.
                            if (particleSystem != null)
                            {
                                landingThrusterSystemsRoot.Add(particleSystem);
                            }

                            // Get sub-transforms for scaling

                            List<Transform> transformsScaled = instanceTransform.FindChildrenDeep("fx_landing_thruster_root");
                            // Every deep child named fx_landing_thruster_root is scaled by
                            // thruster intensity in OnLandingUpdate.
                            landingThrusterTransformsScaled.AddRange(transformsScaled);

                            // Get lights

                            UL_FastLight[] lights = linker.gameObject.GetComponentsInChildren<UL_FastLight>();
                            // Lights found anywhere under the instance are toggled and scaled
                            // alongside the thrusters.
                            landingThrusterLights.AddRange(lights);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Packs both intensities into a scale with a +1 offset, which OnLandingUpdate removes
        /// again. For example, thruster 0.8 and shockwave 0 give (1.8, 1, 1): thrusters play at
        /// scale 0.8 and the shockwave stops. The position and rotation come from the first
        /// thruster instance, so nothing happens, shockwave included, when no instance was spawned.
        /// </summary>
        public void OnLandingUpdateIndirect(float thrusterIntensity, float shockwaveIntensity)
        {
            if (landingThrusterInstances == null || landingThrusterInstances.Count == 0) return;
            var landingThrusterInstance = landingThrusterInstances[0];
            if (landingThrusterInstance == null) return;
            var landingThrusterInstanceTransform = landingThrusterInstance.transform;
            Vector3 pos = landingThrusterInstanceTransform.position;
            Quaternion rot = landingThrusterInstanceTransform.rotation;
            Vector3 scale = new Vector3(1f + thrusterIntensity, 1f + shockwaveIntensity, 1f); // first component is for thrusters, second is for shockwave
            OnLandingUpdate(pos, rot, scale);
        }

        /// <summary>
        /// Treats scale.x - 1 as thruster intensity and scale.y - 1 as shockwave intensity; scale.z
        /// is unused.
        /// </summary>
        public void OnLandingUpdate(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            // The shockwave plays only for a strictly positive intensity: a scale.y of 1 means
            // off.
            bool playShockwave = (scale.y - 1f) > 0f;

            // Shockwave

            if (landingShockwaveSystem != null)
            {
                UtilityParticles.SetSystemPlaying(landingShockwaveSystem, playShockwave, true, false);
            }

            if (playShockwave)
            {
                // Run a raycast and see if there's anything land-related below, especially terrain
                // If so, set position of the shockwave appropriately

                var vectorDown = rot * Vector3.down;
                // Casts along the given rotation's down axis, up to 200 units against environment
                // layers, and moves the shockwave to the hit with a world-aligned rotation. Green
                // and red debug lines show hit and miss.
                Ray ray = new Ray(pos, vectorDown);
                if (Physics.Raycast(ray, out RaycastHit hit, 200f, PhantomBrigade.LayerMasks.environmentMask))
                {
                    var hitPoint = hit.point;
                    if (landingShockwaveTransform != null)
                    {
                        landingShockwaveTransform.position = hitPoint;
                        landingShockwaveTransform.rotation = Quaternion.identity;
                    }
                    Debug.DrawLine(pos, hitPoint, Color.green);
                }
                else
                {
                    Debug.DrawLine(pos, pos + vectorDown * 200f, Color.red);
                }
            }

            // Thrusters

            float thrusterValue = scale.x - 1f;
            // Any positive value plays the thrusters, but the visual scale is clamped to 0.5–2:
            // 0.3 gives 0.5, 1.2 stays 1.2, and 3 gives 2.
            bool playThrusters = thrusterValue > 0f;
            var newScale = Vector3.one * Mathf.Clamp(thrusterValue, 0.5f, 2f);

            if (landingThrusterSystemsRoot != null && landingThrusterSystemsRoot.Count > 0)
            {
                UtilityParticles.SetSystemsPlaying(landingThrusterSystemsRoot, playThrusters, true, false);
            }

            // Scale is written only while playing, so stopped thrusters keep their last scale.
            if (playThrusters)
            {
                if (landingThrusterTransformsScaled != null && landingThrusterTransformsScaled.Count > 0)
                {
                    foreach (var transformScaled in landingThrusterTransformsScaled)
                    {
                        transformScaled.localScale = newScale;
                    }
                }
            }

            if (landingThrusterLights != null && landingThrusterLights.Count > 0)
            {
                foreach (var light in landingThrusterLights)
                {
                    // Only writes enabled when the state actually changes.
                    if (light.enabled != playThrusters)
                    {
                        light.enabled = playThrusters;
                    }
                    if (playThrusters)
                    {
                        light.transform.localScale = newScale;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the shockwave and the thruster systems; each instance is then faded out and
        /// destroyed by its own coroutine.
        /// </summary>
        public void OnLandingEnd()
        {
            isLanding = false;

            if (landingShockwaveSystem != null)
            {
                UtilityParticles.SetSystemPlaying(landingShockwaveSystem, false, true, false);
            }

            if (landingThrusterSystemsRoot != null && landingThrusterSystemsRoot.Count > 0)
            {
                UtilityParticles.SetSystemsPlaying(landingThrusterSystemsRoot, false, true, false);
            }

            // Destroy instances but do that through coroutine so that discarded attachments have some time to fade away with the smoke

            foreach (var linker in landingThrusterInstances)
            {
                // Instances already destroyed are skipped.
                if (linker == null) continue;

                linker.Stop(false, 0f);
                Co.Run(LandingAttachmentFadeIE(linker));
            }
        }

        /// <summary>
        /// Waits one frame, then gathers the instance's mesh renderers. When it has any, it waits
        /// 0.75 s and spawns the discard effect. It also triggers a small forward hit reaction on
        /// the parent mech view. Over 0.5 s it then drops the instance 1.25 units with quadratic
        /// easing while ramping _Damage. A renderer-less instance is destroyed after one more end
        /// of frame.
        /// </summary>
        private IEnumerator LandingAttachmentFadeIE(AssetLinker linker)
        {
            yield return null;
            // The instance may have been destroyed during the first frame.
            if (linker == null) yield break;
            var eofWait = new WaitForEndOfFrame();
            var renderers = linker.gameObject.GetComponentsInChildren<MeshRenderer>();

            if (mpbLandingFade == null) mpbLandingFade = new MaterialPropertyBlock();

            if (renderers != null && renderers.Length > 0)
            {
                // Lets the thrusters stop before the attachment drops.
                yield return new WaitForSeconds(0.75f);
                
                
                var instanceTransform = linker.transform;
                Vector3 posOriginal = instanceTransform.position;
                Vector3 posFallen = posOriginal + Vector3.down * 1.25f;

                PhantomBrigade.Data.AssetPoolUtility.ActivateInstance(landingEngineDiscardEffect, posOriginal, instanceTransform.forward);

                var hitReacter = gameObject.GetComponentInParent<PhantomBrigade.Combat.View.CombatMechAnimationView>();
                if (hitReacter != null && hitReacter.hitReaction != null)
                {
                    hitReacter.hitReaction.Hit(hitReacter.damageCollider, hitReacter.transform.forward * 0.5f,  posOriginal);
                }
                
                // The fall timing uses Time.time, so it follows the game's time scale.
                float duration = 0.5f;
                float startTime = Time.time;
                float endTime = startTime + duration;
                while (Time.time < endTime)
                {
                    yield return eofWait;
                    // Stops if the instance is destroyed mid-fall.
                    if (linker == null) yield break;
                    // Squaring the progress makes the drop accelerate: at half time the progress
                    // is 0.5, giving 0.25 × 1.25 = 0.3125 units down.
                    float progress = (Time.time - startTime) / duration;

                    instanceTransform.position = Vector3.Lerp(posOriginal, posFallen, Mathf.Pow(progress, 2f));

                    // The same block is applied to every renderer, with both the x and y of
                    // _Damage set to the fall progress.
                    mpbLandingFade.Clear();
                    mpbLandingFade.SetVector(propertyID_Damage, new Vector4(progress, progress, 0f, 1f));
                    foreach (var renderer in renderers)
                    {
                        renderer.SetPropertyBlock(mpbLandingFade);
                    }
                }
            }

            yield return eofWait;

            GameObject.Destroy(linker.gameObject);
        }

        /// <summary>
        /// The base class ignores the direction and only clears effects.
        /// </summary>
        public virtual void OnCrash(Vector3 movementDirection)
        {
            ClearEffects();
        }

        /// <summary>
        /// The first positive intensity starts the overheat systems; zero or negative values never
        /// end overheating here, as UpdateOverheatVFX does that. With instant, the level jumps to
        /// the target and the colour is pushed at once. That colour is black when the target is 0.1
        /// or less.
        /// </summary>
        public void SetOverheatVFXAmount(float intensity, bool instant = false)
        {
            if (intensity > 0 && !isOverheating)
            {
                isOverheating = true;
                OnOverheatStart();
            }
            m_OverheatVFXTarget = intensity;
            if (instant)
            {
                m_OverheatVFXCurrent = m_OverheatVFXTarget;
                var col = m_OverheatVFXTarget > 0.1f ? m_OverheatGrad.Evaluate(m_OverheatVFXCurrent) * m_OverheatColorMultiplier : Color.black;
                if (visualManagerSimple != null)
                {
                    visualManagerSimple.OnHeatChange(col);
                }
            }
        }

        /// <summary>
        /// Lerps current toward target by deltaTime × m_OverheatLerpSpeed per frame, and twice as
        /// fast when cooling: from 0 toward 1 at speed 1 and 0.02 s frames the first step reaches
        /// 0.02. Colour updates stop once the two are within 0.1. At that point, if the target is
        /// below 0.1, the colour is set to black and overheating ends. A target of 0.5 simply holds
        /// there.
        /// </summary>
        public virtual void UpdateOverheatVFX()
        {
            if (Mathf.Abs(m_OverheatVFXCurrent - m_OverheatVFXTarget) > 0.1f)
            {
                if (m_OverheatVFXTarget > m_OverheatVFXCurrent)
                {
                    m_OverheatVFXCurrent = Mathf.Lerp(m_OverheatVFXCurrent, m_OverheatVFXTarget, Time.deltaTime * m_OverheatLerpSpeed);
                }
                else
                {
                    m_OverheatVFXCurrent = Mathf.Lerp(m_OverheatVFXCurrent, m_OverheatVFXTarget, Time.deltaTime * m_OverheatLerpSpeed * 2);
                }
                var col = m_OverheatGrad.Evaluate(m_OverheatVFXCurrent) * m_OverheatColorMultiplier;
                if (visualManagerSimple != null)
                {
                    visualManagerSimple.OnHeatChange(col);
                }
            }
            else
            {
                // For example, a target of 0.05 with current at 0.14 is within 0.1, so overheating
                // ends here.
                if (isOverheating && m_OverheatVFXTarget < 0.1f)
                {
                    if (visualManagerSimple != null)
                    {
                        visualManagerSimple.OnHeatChange(Color.black);
                    }
                    isOverheating = false;
                    OnOverheatEnd();
                }
            }
        }

        /// <summary>
        /// Does nothing unless overheating; otherwise it zeroes the target, and the next
        /// UpdateOverheatVFX passes fade the level out.
        /// </summary>
        public virtual void ClearEffects()
        {
            if (isOverheating)
            {
                SetOverheatVFXAmount(0f);
            }
        }

        public virtual void SetEffectsActive(bool set)
        {
            if (set)
            {
                // Get values from attachments in the visual manager
                if (visualManagerSimple != null)
                {
                    visualManagerSimple.SetEffectsActive(true, true);
                }
            }
            else
            {
                // Clearing isOverheating first means Update stops easing the level. The zero
                // target and stopped systems then leave the overheat effects off.
                isOverheating = false;
                SetOverheatVFXAmount(0f);
                UtilityParticles.SetSystemsPlaying(m_OverheatingSystems, false, false, false);
                // This call can push a lerped colour this frame; the black set afterwards
                // overwrites it.
                UpdateOverheatVFX();
                if (visualManagerSimple != null)
                {
                    visualManagerSimple.OnHeatChange(Color.black);
                    visualManagerSimple.SetEffectsActive(false, true);
                }
                else
                {
                    // Fallback when no simple manager is set: only a UnitVisualManager behind the
                    // interface gets its heat colour reset.
                    var unitVisualManager = visualManagerInterface as UnitVisualManager;
                    if (unitVisualManager != null)
                    {
                        unitVisualManager.OnHeatChange(Color.black);
                    }
                }
            }
        }
    }
