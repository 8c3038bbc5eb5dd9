/*
 * Drives the visual effects of a mech unit: ground-slide particles under the feet, dash thrusters,
 * movement and footstep bursts, melee weapon trails and shockwave trails, overheat colouring,
 * destruction and pilot ejection. Initialize creates the particle instances and lists only once
 * visualManagerMech is set and not in projection mode, and most other methods assume those
 * instances exist. Event methods spawn pooled assets through AssetPoolUtility, while "last" fields
 * remember the previous state so particle systems are switched only when that state changes. Melee
 * trails follow a small stage machine that OnMeleePrep, OnMeleeStart and OnMeleeEnd advance and
 * that Update carries on each frame. Slide systems are reported to the replay helper as indices 0,
 * 1 and 2, and GetSystemTransform and GetHolderAndSystem use the same numbering.
 */
using System.Collections.Generic;
using Ara;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

public class UnitVFXManager : UnitVFXManagerBase
{
    /// <summary>
    /// Melee trail stages: OnMeleePrep sets Prep, OnMeleeStart sets Attack, OnMeleeEnd moves Attack
    /// to Fade, and the fade (or a start with no trail object) sets None. Prep is the first member,
    /// so a new manager starts in Prep, and Update does no trail work in that stage.
    /// </summary>
    private enum meleeVFXStage
    {
        Prep,
        Attack,
        Fade,
        None
    }

    private const string tgMovementPooled = "Basic Movement - Pooled";

    private const string tgMovementLocal = "Basic Movement - Local";

    private const string tgCombatPooled = "Combat - Pooled";

    private const string tgCombatLocal = "Combat - Local";

    private const string tgDestructionPooled = "Destruction - Pooled";

    private const string tgEjectionPooled = "Ejection - Pooled";

    private const string tgTransforms = "Transforms";

    /// <summary>
    /// Seconds spent in Attack before the trail alpha starts rising, used only when
    /// m_MeleeTrailFadeUsed is set.
    /// </summary>
    public float m_MeleeTrailDelayTime = 0.6f;

    /// <summary>
    /// Length of the linear alpha fall in Fade; with 0.4, alpha is 0.5 after 0.2 seconds. It
    /// divides the elapsed fade time, so it must stay above zero.
    /// </summary>
    public float m_MeleeTrailFadeTime = 0.4f;

    /// <summary>
    /// Seconds into Fade after which the helper is deactivated. It only has an effect when it is
    /// smaller than m_MeleeTrailFadeTime, because the fade ends in the same call in which the
    /// elapsed time reaches that value.
    /// </summary>
    public float m_MeleeTrailShutdownDelay = 0.4f;

    /// <summary>
    /// Overwritten in OnMeleePrep with half the weapon box collider's y size, then passed to the
    /// helper's Activate.
    /// </summary>
    [Range(0.0f, 10.0f)] public float m_MeleeWeaponPrimaryLength = 1.0f;

    [Range(0.0f, 10.0f)] public float m_MeleeWeaponSecondaryLength = 1.0f;

    /// <summary>
    /// Clamped thruster power must be strictly above this value for the horizontal thrusters to
    /// count as active.
    /// </summary>
    [Range(0.0f, 1.0f)] public float m_ThrusterActivationThreshold = 0.5f;

    /// <summary>
    /// Minimum horizontal distance from the previous accepted step of the same foot. It is compared
    /// as a squared value to avoid a square root.
    /// </summary>
    [Range(0.0f, 1.0f)] public float m_FootfallRejectionThreshold = 1.0f;

    /// <summary>
    /// The three sliding flags hold the last state sent to each slide system, so SetSystemPlaying
    /// is called only when that state flips. They are kept out of Unity serialization.
    /// </summary>
    [System.NonSerialized]
    public bool slidingMainLast;

    [System.NonSerialized]
    public bool slidingLeftLast;

    [System.NonSerialized]
    public bool slidingRightLast;

    /// <summary>
    /// Single-key gradient shared by both weapon helpers. Its one alpha key lives in the array
    /// below, and the array is written back to the gradient after it is edited.
    /// </summary>
    private Gradient meleeWeaponTrailGradient = new Gradient();

    private GradientAlphaKey[] meleeWeaponTrailGradientAlphaKeys = new GradientAlphaKey[1];

    private List<ParticleSystem> m_DashThrusterVertLeftSystems;

    private List<ParticleSystem> m_DashThrusterVertRightSystems;

    private List<ParticleSystem> m_DashThrusterHorizLeftSystems;

    private List<ParticleSystem> m_DashThrusterHorizRightSystems;

    private GameObject meleeWeaponPrimaryObject;

    private MeleeVFXHelper meleeWeaponPrimaryHelper;

    private GameObject meleeWeaponSecondaryObject;

    private MeleeVFXHelper meleeWeaponSecondaryHelper;

    /// <summary>
    /// Filled only by the primary weapon's trail instance and played by OnMeleeStart.
    /// </summary>
    private List<ParticleSystem> m_MeleeTrailSystems;

    /// <summary>
    /// Seconds elapsed in Fade. It is reset by OnMeleeEnd.
    /// </summary>
    private float meleeWeaponTrailFadeCurrent;

    /// <summary>
    /// Seconds elapsed in Attack. It is reset by OnMeleeStart and compared with
    /// m_MeleeTrailDelayTime.
    /// </summary>
    private float meleeWeaponTrailDelayCurrent;

    /// <summary>
    /// True when the current attack is offhand; it selects the secondary object and helper
    /// everywhere.
    /// </summary>
    private bool meleeWeaponLeft;
    /// <summary>
    /// Both last footfall positions start at the origin, so a first step within the rejection
    /// distance of the origin is skipped.
    /// </summary>
    private Vector3 footfallPosLeftLast = Vector3.zero;
    private Vector3 footfallPosRightLast = Vector3.zero;
    private meleeVFXStage currentMeleeVFXStage;

    private bool inDash;

    private bool wasCrashing;

    public UnitVisualManager visualManagerMech;

    public string m_MovementStartAsset;

    public string m_MovementStopAsset;

    public string m_MovementStepAsset;

    public string m_DashStartThrusterAsset;

    public string m_DashStartShockwaveAsset;

    public string m_DashEndShockwaveAsset;

    public string m_MeleeStartShockwaveAsset;

    public string m_MeleeEndShockwaveAsset;

    public GameObject m_FootSlideLocalPrefab;

    public GameObject m_FootSlideWidePrefab;

    public GameObject m_DashThrusterVertPrefab;

    public GameObject m_DashThrusterHorizPrefab;

    public string m_MeleeImpactAsset;

    public bool m_MeleeTrailFadeUsed;

    public GameObject m_MeleeTrailPrefab;

    public AraTrail m_MeleeTrailShockwave;

    public Material m_MeleeTrailShockwaveMaterialMain;

    public Material m_MeleeTrailShockwaveMaterialPrediction;

    public string m_MechDestructionAsset;

    public string m_MechCrashAsset;

    public string m_MechEjectionShaftAsset;

    public string m_MechEjectionShockwaveAsset;

    public Transform m_FootLeftVFXTransform;

    public Transform m_FootRightVFXTransform;

    public Transform m_GroundVFXTransform;

    public Transform m_CrashingVFXTransform;

    public Transform m_DestructionVFXTransform;

    public Transform m_DashShockwaveStartVFXTransform;

    public Transform m_DashShockwaveEndVFXTransform;

    public Transform m_ThrusterVertLeftVFXTransform;

    public Transform m_ThrusterVertRightVFXTransform;

    public Transform m_ThrusterHorizLeftVFXTransform;

    public Transform m_ThrusterHorizRightVFXTransform;

    public Transform m_MeleeWeaponPrimaryVFXTransform;

    public Transform m_MeleeWeaponSecondaryVFXTransform;

    private ParticleSystem footSlideLeftSystem;

    private ParticleSystem footSlideRightSystem;

    private ParticleSystem footSlideWideSystem;

    /// <summary>
    /// Holds the last clamped power; thrusterActiveLast below gives OnThrusterChange its edge
    /// detection.
    /// </summary>
    private float thrusterPowerLast;

    /// <summary>
    /// Cache key for the shockwave preset, checked by OnMeleeShockwaveUpdate to reload materials
    /// only when the key changes.
    /// </summary>
    private string shockwavePresetLast;

    private bool thrusterActiveLast;

    public override void Initialize()
    {
        // A second call does nothing once setup has finished.
        if (m_Initialized)
        {
            return;
        }

        if (visualManagerMech != null)
        {
            visualManagerInterface = visualManagerMech;

            // Projection mode and a missing visual manager both return before m_Initialized is
            // set, so later calls check again and no particle instances are created meanwhile.
            if (visualManagerMech.projectionMode)
            {
                return;
            }
        }
        else
        {
            return;
        }

        m_DashThrusterVertLeftSystems = new List<ParticleSystem>();
        m_DashThrusterVertRightSystems = new List<ParticleSystem>();
        m_DashThrusterHorizLeftSystems = new List<ParticleSystem>();
        m_DashThrusterHorizRightSystems = new List<ParticleSystem>();
        m_OverheatingSystems = new List<ParticleSystem>();
        m_MeleeTrailSystems = new List<ParticleSystem>();

        // Weapon transforms are cleared so that OnMeleePrep takes the ones it is given on the
        // first prep of each hand.
        m_MeleeWeaponPrimaryVFXTransform = null;
        m_MeleeWeaponSecondaryVFXTransform = null;

        // Each slide instance is placed under the ground transform with its own name; the left and
        // right ones share a prefab.
        footSlideLeftSystem = InstantiateVFXPrefabWithSystem(m_FootSlideLocalPrefab, m_GroundVFXTransform, "fx_sliding_left");
        footSlideRightSystem = InstantiateVFXPrefabWithSystem(m_FootSlideLocalPrefab, m_GroundVFXTransform, "fx_sliding_right");
        footSlideWideSystem = InstantiateVFXPrefabWithSystem(m_FootSlideWidePrefab, m_GroundVFXTransform, "fx_sliding_wide");

        // Each thruster prefab is instanced once per side, and its particle systems are collected
        // into that side's list.
        InstantiateVFXPrefab(m_DashThrusterVertPrefab, m_ThrusterVertLeftVFXTransform, m_DashThrusterVertLeftSystems);
        InstantiateVFXPrefab(m_DashThrusterVertPrefab, m_ThrusterVertRightVFXTransform, m_DashThrusterVertRightSystems);
        InstantiateVFXPrefab(m_DashThrusterHorizPrefab, m_ThrusterHorizLeftVFXTransform, m_DashThrusterHorizLeftSystems);
        InstantiateVFXPrefab(m_DashThrusterHorizPrefab, m_ThrusterHorizRightVFXTransform, m_DashThrusterHorizRightSystems);
        InstantiateVFXPrefab(m_OverheatingDistortionPrefab, m_OverheatTransformDistortion, m_OverheatingSystems);

        // Each venting transform gets its own instance, and all of them go into the same
        // overheating list as the distortion effect.
        foreach (Transform ventingTransform in m_OverheatTransformsVenting)
        {
            InstantiateVFXPrefab(m_OverheatingVentingPrefab, ventingTransform, m_OverheatingSystems);
        }

        m_Initialized = true;
    }

    public override void Update()
    {
        base.Update();

        // Prep and None need no per-frame trail work.
        if (currentMeleeVFXStage == meleeVFXStage.Fade ||
            currentMeleeVFXStage == meleeVFXStage.Attack)
        {
            UpdateMeleeTrailFade();
        }
    }

    /// <summary>
    /// Called every frame while moving. It aligns the slide systems with the movement direction,
    /// puts them at the feet, switches them on or off, and reports each one to the replay helper.
    /// </summary>
    public void UpdateMovementVFX(Vector3 movementDirection, bool slidingInProgress, CombatEntity unitCombat)
    {
        Quaternion rotation = Quaternion.LookRotation(movementDirection.Flatten());
        Transform wideTransform = footSlideWideSystem.transform;
        Transform leftTransform = footSlideLeftSystem.transform;
        Transform rightTransform = footSlideRightSystem.transform;
        Vector3 groundPosition = m_GroundVFXTransform.position;
        Vector3 footLeftPosition = m_FootLeftVFXTransform.position;
        Vector3 footRightPosition = m_FootRightVFXTransform.position;

        wideTransform.rotation = rotation;
        leftTransform.rotation = rotation;
        rightTransform.rotation = rotation;

        // Foot systems keep each foot's x and z but take the ground transform's height, so they
        // stay on the ground when a foot is lifted.
        leftTransform.position = new Vector3(footLeftPosition.x, groundPosition.y, footLeftPosition.z);
        rightTransform.position = new Vector3(footRightPosition.x, groundPosition.y, footRightPosition.z);

        // Wide sliding needs an active slide, a unit that is not crashing and at least one planted
        // foot; each foot system also needs its own foot planted. For example, sliding with only
        // the left foot down plays the wide and left systems and stops the right one.
        bool slidingMain = slidingInProgress && !unitCombat.isCrashing && (visualManagerMech.leftFootPlanted || visualManagerMech.rightFootPlanted);

        if (slidingMainLast != slidingMain)
        {
            slidingMainLast = slidingMain;
            UtilityParticles.SetSystemPlaying(footSlideWideSystem, slidingMain);
        }

        bool slidingLeft = slidingMain && visualManagerMech.leftFootPlanted;

        if (slidingLeftLast != slidingLeft)
        {
            slidingLeftLast = slidingLeft;
            UtilityParticles.SetSystemPlaying(footSlideLeftSystem, slidingLeft);
        }

        bool slidingRight = slidingMain && visualManagerMech.rightFootPlanted;

        if (slidingRightLast != slidingRight)
        {
            slidingRightLast = slidingRight;
            UtilityParticles.SetSystemPlaying(footSlideRightSystem, slidingRight);
        }

        // Indices 0, 1 and 2 stand for the wide, left and right systems, the same mapping used by
        // GetSystemTransform and GetHolderAndSystem.
        CombatReplayHelper.OnUnitAdvParticleUpdate(unitCombat, 0, slidingMain, wideTransform.position, wideTransform.rotation);
        CombatReplayHelper.OnUnitAdvParticleUpdate(unitCombat, 1, slidingLeft, leftTransform.position, leftTransform.rotation);
        CombatReplayHelper.OnUnitAdvParticleUpdate(unitCombat, 2, slidingRight, rightTransform.position, rightTransform.rotation);
    }

    /// <summary>
    /// Returns local rather than world position and rotation. For an index outside 0 to 2 it logs a
    /// warning and leaves zero and identity.
    /// </summary>
    public void GetSystemTransform(int index, out Vector3 position, out Quaternion rotation)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;

        if (index == 0)
        {
            Transform wideTransform = footSlideWideSystem.transform;
            position = wideTransform.localPosition;
            rotation = wideTransform.localRotation;
        }
        else if (index == 1)
        {
            Transform leftTransform = footSlideLeftSystem.transform;
            position = leftTransform.localPosition;
            rotation = leftTransform.localRotation;
        }
        else if (index == 2)
        {
            Transform rightTransform = footSlideRightSystem.transform;
            position = rightTransform.localPosition;
            rotation = rightTransform.localRotation;
        }
        else
        {
            Debug.LogWarning($"VFX index {index} is invalid for this effects manager");
        }
    }

    /// <summary>
    /// Gives the same index mapping as GetSystemTransform, returning the system and its own
    /// transform. Both outputs stay null for an unknown index.
    /// </summary>
    public void GetHolderAndSystem(int index, out Transform holder, out ParticleSystem system)
    {
        holder = null;
        system = null;

        if (index == 0)
        {
            holder = footSlideWideSystem.transform;
            system = footSlideWideSystem;
        }
        else if (index == 1)
        {
            holder = footSlideLeftSystem.transform;
            system = footSlideLeftSystem;
        }
        else if (index == 2)
        {
            holder = footSlideRightSystem.transform;
            system = footSlideRightSystem;
        }
        else
        {
            Debug.LogWarning($"VFX index {index} is invalid for this effects manager");
        }
    }

    public override void UpdateOverheatVFX()
    {
        // Eases the current heat toward the target only while they differ by more than 0.1.
        // Cooling lerps twice as fast; for example, with deltaTime times speed at 0.1, a current
        // value of 0.8 and a target of 0 give 0.64 in one step.
        if (Mathf.Abs(m_OverheatVFXCurrent - m_OverheatVFXTarget) > 0.1f)
        {
            if (m_OverheatVFXTarget > m_OverheatVFXCurrent)
            {
                m_OverheatVFXCurrent = Mathf.Lerp(m_OverheatVFXCurrent, m_OverheatVFXTarget, Time.deltaTime * m_OverheatLerpSpeed);
            }
            else
            {
                m_OverheatVFXCurrent = Mathf.Lerp(m_OverheatVFXCurrent, m_OverheatVFXTarget, Time.deltaTime * m_OverheatLerpSpeed * 2f);
            }

            // The gradient colour at the current heat, scaled by the multiplier, is pushed to the
            // visual manager every step while easing.
            Color toColor = m_OverheatGrad.Evaluate(m_OverheatVFXCurrent) * m_OverheatColorMultiplier;
            visualManagerMech.OnHeatChange(toColor);
        }
        else if (isOverheating && m_OverheatVFXTarget < 0.1f)
        {
            visualManagerMech.OnHeatChange(Color.black);
            isOverheating = false;
            OnOverheatEnd();
        }
    }

    /// <summary>
    /// The direction argument is ignored; a crash only clears the running effects.
    /// </summary>
    public override void OnCrash(Vector3 movementDirection)
    {
        ClearEffects();
    }

    public void OnMovementStart()
    {
        // Spawns one burst at the unit and one step under each foot, at the unit's height and
        // facing the unit's forward direction.
        Vector3 forward = this.transform.forward;
        Vector3 position = this.transform.position;
        AssetPoolUtility.ActivateInstance(m_MovementStartAsset, position, forward);
        Vector3 footLeftPosition = m_FootLeftVFXTransform.position;
        Vector3 stepLeftPosition = new Vector3(footLeftPosition.x, position.y, footLeftPosition.z);
        AssetPoolUtility.ActivateInstance(m_MovementStepAsset, stepLeftPosition, forward);
        Vector3 footRightPosition = m_FootRightVFXTransform.position;
        Vector3 stepRightPosition = new Vector3(footRightPosition.x, position.y, footRightPosition.z);
        AssetPoolUtility.ActivateInstance(m_MovementStepAsset, stepRightPosition, forward);
    }

    public void OnMovementStop()
    {
        Vector3 forward = this.transform.forward;
        Vector3 position = this.transform.position;
        AssetPoolUtility.ActivateInstance(m_MovementStopAsset, position, forward);
    }

    public void OnUnitDestruction()
    {
        // Does nothing without a destruction transform. The running effects are cleared only when
        // an asset key exists, and the destruction effect is parented to the unit.
        if (m_DestructionVFXTransform == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(m_MechDestructionAsset))
        {
            ClearEffects();
            AssetPoolUtility.ActivateInstance(m_MechDestructionAsset, m_DestructionVFXTransform.position, base.transform.forward, base.transform);
        }
        else
        {
            Debug.Log("Main destruction event on this unit was missing an asset pool reference", base.gameObject);
        }
    }

    public void OnThrusterChange(float thrusterPower)
    {
        // Works only on transitions. With a threshold of 0.5, a power of 0.6 starts the horizontal
        // thrusters and a ground shockwave, a later 0.7 does nothing, and 0.3 stops them and plays
        // the end shockwave facing backward. The RoughlyEqual test also keeps near-zero power
        // inactive when the threshold is 0.
        thrusterPower = Mathf.Clamp01(thrusterPower);
        thrusterPowerLast = thrusterPower;
        bool thrusterActive = !thrusterPower.RoughlyEqual(0f) && thrusterPower > m_ThrusterActivationThreshold;

        if (thrusterActiveLast == thrusterActive)
        {
            return;
        }

        thrusterActiveLast = thrusterActive;

        if (thrusterActive)
        {
            UtilityParticles.SetSystemsPlaying(m_DashThrusterHorizLeftSystems, true);
            UtilityParticles.SetSystemsPlaying(m_DashThrusterHorizRightSystems, true);
            // The start shockwave is parented to the ground transform and moves with the unit; the
            // end shockwave is not parented.
            AssetPoolUtility.ActivateInstance(m_DashStartShockwaveAsset, m_GroundVFXTransform.position, m_GroundVFXTransform.forward, m_GroundVFXTransform);
        }
        else
        {
            UtilityParticles.SetSystemsPlaying(m_DashThrusterHorizLeftSystems, false);
            UtilityParticles.SetSystemsPlaying(m_DashThrusterHorizRightSystems, false);
            AssetPoolUtility.ActivateInstance(m_DashEndShockwaveAsset, m_GroundVFXTransform.position, -m_GroundVFXTransform.forward);
        }
    }

    public void OnFootfall(bool rightFoot)
    {
        Transform footTransform = (rightFoot ? m_FootRightVFXTransform : m_FootLeftVFXTransform);
        Vector3 footPosition = footTransform.position;
        // The step is placed at the foot's x and z and at the unit's own height.
        Vector3 stepPosition = new Vector3(footPosition.x, base.transform.position.y, footPosition.z);

        Vector3 offsetFromLast = (rightFoot ? footfallPosRightLast : footfallPosLeftLast) - stepPosition;
        // With a threshold of 1, a last step at the origin and a new one at (0.6, 0, 0.6) give
        // 0.72, which is below 1, so the step is skipped. The stored position is not updated, so
        // the distance is always measured from the last accepted step.
        if (offsetFromLast.sqrMagnitude < m_FootfallRejectionThreshold * m_FootfallRejectionThreshold)
        {
            return;
        }

        if (rightFoot)
        {
            footfallPosRightLast = stepPosition;
        }
        else
        {
            footfallPosLeftLast = stepPosition;
        }

        AssetPoolUtility.ActivateInstance(m_MovementStepAsset, stepPosition, footTransform.forward.Flatten().normalized, null, true, true);
    }

    public void OnPilotEscape()
    {
        // Running effects are cleared first. The shaft comes from the pod bone along its forward
        // axis, and the shockwave sits at the unit position facing world forward.
        ClearEffects();
        Transform podTransform = visualManagerMech.podBone.transform;
        Vector3 position = podTransform.position;
        Vector3 forward = podTransform.forward;
        AssetPoolUtility.ActivateInstance(m_MechEjectionShaftAsset, position, forward);
        AssetPoolUtility.ActivateInstance(m_MechEjectionShockwaveAsset, base.transform.position, Vector3.forward);
    }

    public void OnDashStart()
    {
        // Starts the vertical thrusters on both sides; OnDashEnd only resets the flag.
        inDash = true;
        UtilityParticles.SetSystemsPlaying(m_DashThrusterVertLeftSystems, true);
        UtilityParticles.SetSystemsPlaying(m_DashThrusterVertRightSystems, true);
    }

    public void OnDashEnd()
    {
        inDash = false;
    }

    public void OnMeleePrep(Transform VFXTransform, bool offhand)
    {
        // On the first prep of each hand, a trail instance is built on the weapon transform, sized
        // from its box collider and left hidden. Later preps reuse it because the transform is
        // already set.
        currentMeleeVFXStage = meleeVFXStage.Prep;

        if (!offhand)
        {
            if (m_MeleeWeaponPrimaryVFXTransform == null)
            {
                m_MeleeWeaponPrimaryVFXTransform = VFXTransform;
                BoxCollider boxCollider = m_MeleeWeaponPrimaryVFXTransform.GetComponent<BoxCollider>();

                // The transform stays assigned even when the collider is missing, so later preps
                // skip setup, the trail object stays null and OnMeleeStart drops to None.
                if (boxCollider == null)
                {
                    Debug.LogWarning("Melee prefab VFX transform missing a box collider!");
                    return;
                }

                // Half the collider's y size is passed to the helper as the trail length, and the
                // trail object is centred on the collider's y centre.
                m_MeleeWeaponPrimaryLength = boxCollider.size.y * 0.5f;
                meleeWeaponPrimaryObject = InstantiateVFXPrefab(m_MeleeTrailPrefab, m_MeleeWeaponPrimaryVFXTransform, m_MeleeTrailSystems);
                meleeWeaponPrimaryHelper = meleeWeaponPrimaryObject.GetComponent<MeleeVFXHelper>();
                meleeWeaponPrimaryHelper.Deactivate();
                meleeWeaponPrimaryObject.transform.localPosition = new Vector3(0.0f, boxCollider.center.y, 0.0f);
                meleeWeaponPrimaryObject.SetActive(false);
            }
        }
        else if (m_MeleeWeaponSecondaryVFXTransform == null)
        {
            m_MeleeWeaponSecondaryVFXTransform = VFXTransform;
            BoxCollider boxCollider = m_MeleeWeaponSecondaryVFXTransform.GetComponent<BoxCollider>();

            if (boxCollider == null)
            {
                Debug.LogWarning("Melee prefab VFX transform missing a box collider!");
                return;
            }

            m_MeleeWeaponSecondaryLength = boxCollider.size.y * 0.5f;
            meleeWeaponSecondaryObject = InstantiateVFXPrefab(m_MeleeTrailPrefab, m_MeleeWeaponSecondaryVFXTransform);
            meleeWeaponSecondaryHelper = meleeWeaponSecondaryObject.GetComponent<MeleeVFXHelper>();
            meleeWeaponSecondaryHelper.Deactivate();
            meleeWeaponSecondaryObject.transform.localPosition = new Vector3(0.0f, boxCollider.center.y, 0.0f);
            meleeWeaponSecondaryObject.SetActive(false);
        }

        // Puts the single alpha key at the start of the gradient.
        meleeWeaponTrailGradientAlphaKeys[0].time = 0.0f;
    }

    public void OnMeleeLungeStart()
    {
        if (!string.IsNullOrEmpty(m_MeleeStartShockwaveAsset))
        {
            AssetPoolUtility.ActivateInstance(m_MeleeStartShockwaveAsset, m_DashShockwaveStartVFXTransform.position, m_DashShockwaveStartVFXTransform.forward);
        }
    }

    public void OnMeleeStart(bool offhand)
    {
        // Starts each attack with a transparent trail and a fresh delay timer before choosing the
        // weapon side.
        meleeWeaponLeft = offhand;
        currentMeleeVFXStage = meleeVFXStage.Attack;
        meleeWeaponTrailGradientAlphaKeys[0].alpha = 0.0f;
        meleeWeaponTrailGradient.alphaKeys = meleeWeaponTrailGradientAlphaKeys;
        meleeWeaponTrailDelayCurrent = 0.0f;

        if (!meleeWeaponLeft)
        {
            // Without a prepared trail for this hand, the stage returns to None so Update does no
            // fade work.
            if (m_MeleeWeaponPrimaryVFXTransform == null || meleeWeaponPrimaryObject == null)
            {
                currentMeleeVFXStage = meleeVFXStage.None;
                return;
            }

            meleeWeaponPrimaryObject.SetActive(true);
            meleeWeaponPrimaryHelper.Activate(m_MeleeWeaponPrimaryLength);
        }
        else
        {
            if (m_MeleeWeaponSecondaryVFXTransform == null || meleeWeaponSecondaryObject == null)
            {
                currentMeleeVFXStage = meleeVFXStage.None;
                return;
            }

            meleeWeaponSecondaryObject.SetActive(true);
            meleeWeaponSecondaryHelper.Activate(m_MeleeWeaponSecondaryLength);
        }

        UtilityParticles.SetSystemsPlaying(m_MeleeTrailSystems, true);
    }

    public void OnMeleeEnd()
    {
        // Only an attack in progress moves to Fade and restarts the fade timer. When fading is
        // off, the helper is deactivated right away.
        if (currentMeleeVFXStage == meleeVFXStage.Attack)
        {
            currentMeleeVFXStage = meleeVFXStage.Fade;
            meleeWeaponTrailFadeCurrent = 0.0f;

            if (!m_MeleeTrailFadeUsed)
            {
                if (!meleeWeaponLeft)
                {
                    meleeWeaponPrimaryHelper.Deactivate();
                }
                else
                {
                    meleeWeaponSecondaryHelper.Deactivate();
                }
            }
        }

        // The end shockwave fires on every call, whatever the stage.
        if (!string.IsNullOrEmpty(m_MeleeEndShockwaveAsset))
        {
            AssetPoolUtility.ActivateInstance(m_MeleeEndShockwaveAsset, m_DashShockwaveEndVFXTransform.position, m_DashShockwaveEndVFXTransform.forward);
        }
    }

    public void OnMeleeImpact(Vector3 position, Vector3 direction)
    {
        // The impact effect faces the hit direction after FlattenAndNormalize.
        Vector3 forward = direction.FlattenAndNormalize();
        AssetPoolUtility.ActivateInstance(m_MeleeImpactAsset, position, forward);
    }

    public void OnMeleeShockwaveSetup(string presetKey)
    {
        // The key is cached even when no preset is found, and in that case both materials become
        // null.
        ShockwaveVisualPreset shockwavePreset = DataShortcuts.anim.GetShockwavePreset(presetKey);
        shockwavePresetLast = presetKey;

        if (shockwavePreset != null)
        {
            m_MeleeTrailShockwaveMaterialMain = shockwavePreset.materialMain;
            m_MeleeTrailShockwaveMaterialPrediction = shockwavePreset.materialPrediction;
        }
        else
        {
            m_MeleeTrailShockwaveMaterialMain = null;
            m_MeleeTrailShockwaveMaterialPrediction = null;
        }
    }

    public void OnMeleeShockwaveUpdate(string presetKey, List<ReplayKeyframeTrailPoint> trail, float duration, float time, bool predictionMode)
    {
        // The trail object is shown only when there are at least two points, and its active state
        // is written only when it differs.
        bool hasTrail = trail != null && trail.Count >= 2;

        if (m_MeleeTrailShockwave.gameObject.activeSelf != hasTrail)
        {
            m_MeleeTrailShockwave.gameObject.SetActive(hasTrail);
        }

        if (shockwavePresetLast != presetKey)
        {
            OnMeleeShockwaveSetup(presetKey);
        }

        // Prediction mode chooses the prediction material; otherwise the main material is used.
        Material material = (predictionMode ? m_MeleeTrailShockwaveMaterialPrediction : m_MeleeTrailShockwaveMaterialMain);
        m_MeleeTrailShockwave.materials[0] = material;

        if (hasTrail)
        {
            AssetPoolUtility.UpdateTrailFromReplay(m_MeleeTrailShockwave, trail, duration, time);
        }
    }

    public void OnMeleeShockwaveClear()
    {
        if (m_MeleeTrailShockwave.gameObject.activeSelf)
        {
            m_MeleeTrailShockwave.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With fading off this does nothing. In Attack, after the delay, alpha rises at 10 per second,
    /// which takes 0.1 seconds to go from 0 to 1. In Fade, alpha is 1 minus elapsed time over fade
    /// time, worked out before the timer advances: with a fade of 0.4 and steps of 0.1 it gives 1,
    /// 0.75, 0.5 and 0.25, then the object is hidden and the stage becomes None.
    /// </summary>
    public void UpdateMeleeTrailFade()
    {
        if (!m_MeleeTrailFadeUsed)
        {
            return;
        }

        if (currentMeleeVFXStage == meleeVFXStage.Attack)
        {
            meleeWeaponTrailDelayCurrent += Time.deltaTime;

            if (meleeWeaponTrailDelayCurrent >= m_MeleeTrailDelayTime)
            {
                meleeWeaponTrailGradientAlphaKeys[0].alpha = Mathf.MoveTowards(meleeWeaponTrailGradientAlphaKeys[0].alpha, 1.0f, Time.deltaTime * 10.0f);

                if (!meleeWeaponLeft)
                {
                    meleeWeaponPrimaryHelper.Animate(meleeWeaponTrailGradient);
                }
                else
                {
                    meleeWeaponSecondaryHelper.Animate(meleeWeaponTrailGradient);
                }
            }
        }
        else if (currentMeleeVFXStage == meleeVFXStage.Fade)
        {
            if (meleeWeaponTrailFadeCurrent >= m_MeleeTrailShutdownDelay)
            {
                if (!meleeWeaponLeft)
                {
                    meleeWeaponPrimaryHelper.Deactivate();
                }
                else
                {
                    meleeWeaponSecondaryHelper.Deactivate();
                }
            }

            meleeWeaponTrailGradientAlphaKeys[0].alpha = 1.0f - meleeWeaponTrailFadeCurrent / m_MeleeTrailFadeTime;
            meleeWeaponTrailFadeCurrent += Time.deltaTime;

            // Ending the fade hides the weapon's trail object and sets the stage to None, so
            // Update stops calling this method.
            if (meleeWeaponTrailFadeCurrent >= m_MeleeTrailFadeTime)
            {
                meleeWeaponTrailGradientAlphaKeys[0].alpha = 0.0f;

                if (!meleeWeaponLeft)
                {
                    meleeWeaponPrimaryObject.SetActive(false);
                }
                else
                {
                    meleeWeaponSecondaryObject.SetActive(false);
                }

                currentMeleeVFXStage = meleeVFXStage.None;
            }
        }

        // The helper is animated on every call. The edited keys are copied into the gradient only
        // after this, so each Animate call sees the alpha written on the previous call.
        if (!meleeWeaponLeft)
        {
            meleeWeaponPrimaryHelper.Animate(meleeWeaponTrailGradient);
        }
        else
        {
            meleeWeaponSecondaryHelper.Animate(meleeWeaponTrailGradient);
        }

        meleeWeaponTrailGradient.alphaKeys = meleeWeaponTrailGradientAlphaKeys;
    }

    public override void ClearEffects()
    {
        base.ClearEffects();

        // An attack in progress is ended, which also ends the dash flag, before the horizontal
        // thrusters stop. The dash end shockwave plays every time.
        if (currentMeleeVFXStage == meleeVFXStage.Attack)
        {
            OnMeleeEnd();
            OnDashEnd();
        }

        UtilityParticles.SetSystemsPlaying(m_DashThrusterHorizLeftSystems, false);
        UtilityParticles.SetSystemsPlaying(m_DashThrusterHorizRightSystems, false);
        AssetPoolUtility.ActivateInstance(m_DashEndShockwaveAsset, m_GroundVFXTransform.position, -m_GroundVFXTransform.forward);
    }

    /// <summary>
    /// Reacts only when a melee action is in progress and the destroyed socket is the attacker's
    /// side, either "optional_right" or "optional_left"; in that case it ends the melee trail and
    /// the dash.
    /// </summary>
    public void OnPartDestructionClearEffects(CombatEntity unitCombat, string socket)
    {
        EquipmentUtility.GetPartInUnit(unitCombat.GetLinkedPersistentEntity(), socket, false);

        if (!unitCombat.hasCurrentMeleeAction)
        {
            return;
        }

        ActionEntity actionEntity = unitCombat.currentMeleeAction.actionID.GetActionEntity();

        string meleeSocket = (actionEntity.movementMeleeAttacker.isSocketRight ? "optional_right" : "optional_left");

        if (meleeSocket == socket)
        {
            OnMeleeEnd();
            OnDashEnd();
        }
    }

    /// <summary>
    /// Switches each listed effect transform's GameObject along with the base effects. Unassigned
    /// transforms are skipped.
    /// </summary>
    public override void SetEffectsActive(bool set)
    {
        base.SetEffectsActive(set);

        if (m_CrashingVFXTransform != null)
        {
            m_CrashingVFXTransform.gameObject.SetActive(set);
        }

        if (m_DestructionVFXTransform != null)
        {
            m_DestructionVFXTransform.gameObject.SetActive(set);
        }

        if (m_ThrusterVertLeftVFXTransform != null)
        {
            m_ThrusterVertLeftVFXTransform.gameObject.SetActive(set);
        }

        if (m_ThrusterVertRightVFXTransform != null)
        {
            m_ThrusterVertRightVFXTransform.gameObject.SetActive(set);
        }

        if (m_ThrusterHorizLeftVFXTransform != null)
        {
            m_ThrusterHorizLeftVFXTransform.gameObject.SetActive(set);
        }

        if (m_ThrusterHorizRightVFXTransform != null)
        {
            m_ThrusterHorizRightVFXTransform.gameObject.SetActive(set);
        }
    }
}
