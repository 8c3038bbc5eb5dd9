/*
 * Turns the names of Animator controller parameters into the integer IDs that Unity's Animator
 * setters and getters accept, so callers can pass a cached int instead of a string on every call.
 * Each public static readonly field of AnimParamsHashed gets its value once, during that class's
 * type initialization, by passing the matching constant from the nested AnimParams class to
 * Animator.StringToHash. The nested class has no access modifier, so it is private and outside
 * code sees only the hashes. A hash field is paired with its string by member name alone, and in
 * several places the string differs from the field name, so the string is what has to match the
 * controller.
 */
using UnityEngine;

namespace PhantomBrigade.Combat
{
    /// <summary>
    /// Callers read these fields as AnimParamsHashed.name and hand them to Animator methods that
    /// take an int id. The fields are static readonly rather than const because
    /// Animator.StringToHash runs at runtime. As a result they cannot be used as switch case labels
    /// or attribute arguments, where C# demands compile-time constants. The first touch of any
    /// member runs the type initializer, which computes every hash in the class together rather
    /// than one at a time.
    /// </summary>
    public static class AnimParamsHashed
    {
        /// <summary>
        /// Inside these initializers the name AnimParams resolves to the nested class at the
        /// bottom, because a nested type is in scope for its enclosing class. Its members are const
        /// strings that the compiler folds straight into each initializer, so the order in which
        /// the two classes initialize makes no difference.
        /// </summary>
        public static readonly int audioAnimStateIndex = Animator.StringToHash(AnimParams.audioAnimStateIndex);
        public static readonly int pilotIdleStateProgress = Animator.StringToHash(AnimParams.pilotIdleStateProgress);
        /// <summary>
        /// pilotIdleStateProgress and mechIdleStateProgress are different strings, as are the P and
        /// M offsets that follow, so each pair gives two separate ints; setting one leaves the
        /// other controller parameter untouched.
        /// </summary>
        public static readonly int mechIdleStateProgress = Animator.StringToHash(AnimParams.mechIdleStateProgress);
        public static readonly int idleStateTransOffsetP = Animator.StringToHash(AnimParams.idleStateTransOffsetP);
        public static readonly int idleStateTransOffsetM = Animator.StringToHash(AnimParams.idleStateTransOffsetM);
        public static readonly int hipDrop = Animator.StringToHash(AnimParams.hipDrop);
        public static readonly int femaleAnimInfluence = Animator.StringToHash(AnimParams.femaleAnimInfluence);
        public static readonly int maleAnimInfluence = Animator.StringToHash(AnimParams.maleAnimInfluence);
        public static readonly int pilotHeadTurn = Animator.StringToHash(AnimParams.pilotHeadTurn);
        public static readonly int pilotActionPoseIntensity = Animator.StringToHash(AnimParams.pilotActionPoseIntensity);
        
        public static readonly int idleLookAheadWeight = Animator.StringToHash(AnimParams.idleLookAheadWeight);
        public static readonly int idlePoseWeight = Animator.StringToHash(AnimParams.idlePoseWeight);
        public static readonly int idlePersonalityIndex = Animator.StringToHash(AnimParams.idlePersonalityIndex);
        public static readonly int animatedBaseIdleWeight = Animator.StringToHash(AnimParams.animatedBaseIdleWeight);
        
        /// <summary>
        /// A hash carries no parameter type with it. Whether a caller must use SetBool, SetFloat,
        /// SetInteger or SetTrigger with a given field is fixed by how the controller declares that
        /// name, not by anything in this class.
        /// </summary>
        public static readonly int isDashUpcoming = Animator.StringToHash(AnimParams.isDashUpcoming);
        public static readonly int isDashingIn = Animator.StringToHash(AnimParams.isDashingIn);
        public static readonly int isDashingOut = Animator.StringToHash(AnimParams.isDashingOut);
        public static readonly int dashAnyStatePossible = Animator.StringToHash(AnimParams.dashAnyStatePossible);
        public static readonly int transitionOutOfDash = Animator.StringToHash(AnimParams.transitionOutOfDash);

        /// <summary>
        /// Fields here need not follow the order of the strings in AnimParams. For example,
        /// isRightSideMelee comes last in this group but second among the melee strings. Lookup
        /// goes by identifier, so reordering either class, or moving a line between groups, leaves
        /// every value the same.
        /// </summary>
        public static readonly int isMeleeAttacker = Animator.StringToHash(AnimParams.isMeleeAttacker);
        public static readonly int isMeleeVictim = Animator.StringToHash(AnimParams.isMeleeVictim);
        public static readonly int isStrikingMeleePrimary = Animator.StringToHash(AnimParams.isStrikingMeleePrimary);
        public static readonly int isStrikingMeleeSecondary = Animator.StringToHash(AnimParams.isStrikingMeleeSecondary);
        public static readonly int meleeAnimationVariant = Animator.StringToHash(AnimParams.meleeAnimationVariant);
        public static readonly int inMeleeState = Animator.StringToHash(AnimParams.inMeleeState);
        public static readonly int isMeleeCurrentlyStriking = Animator.StringToHash(AnimParams.isMeleeCurrentlyStriking);
        public static readonly int isMeleeUpcoming = Animator.StringToHash(AnimParams.isMeleeUpcoming);
        public static readonly int transitionDashToMelee = Animator.StringToHash(AnimParams.transitionDashToMelee);
        public static readonly int isRightSideMelee = Animator.StringToHash(AnimParams.isRightSideMelee);

        public static readonly int isWeaponMeleePrimary = Animator.StringToHash(AnimParams.isWeaponMeleePrimary);
        public static readonly int isWeaponMeleeSecondary = Animator.StringToHash(AnimParams.isWeaponMeleeSecondary);
        public static readonly int isMeleeWeapon = Animator.StringToHash(AnimParams.isMeleeWeapon);
        public static readonly int isFallBackMeleeAttack = Animator.StringToHash(AnimParams.isFallBackMeleeAttack);
        public static readonly int meleeNormalizedProgression = Animator.StringToHash(AnimParams.meleeNormalizedProgression);
        public static readonly int meleePossible = Animator.StringToHash(AnimParams.meleePossible);

        public static readonly int braceParallel = Animator.StringToHash(AnimParams.braceParallel);
        public static readonly int braceLateral = Animator.StringToHash(AnimParams.braceLateral);
        public static readonly int isBracing = Animator.StringToHash(AnimParams.isBracing);

        public static readonly int isLeftEquipmentShield = Animator.StringToHash(AnimParams.isLeftEquipmentShield);
        public static readonly int oppositeArmEquippedWeight = Animator.StringToHash(AnimParams.oppositeArmEquippedWeight);

        /// <summary>
        /// isAimingR and isAimingL are separate names from isAiming. A hash of a longer name is a
        /// separate int, not a variant of its prefix's hash, so setting isAiming does not reach the
        /// sided parameters.
        /// </summary>
        public static readonly int isAiming = Animator.StringToHash(AnimParams.isAiming);
        public static readonly int aimVerticalAngle = Animator.StringToHash(AnimParams.aimVerticalAngle);
        public static readonly int aimVerticalAngleNormalized = Animator.StringToHash(AnimParams.aimVerticalAngleNormalized);
        public static readonly int upcomingEquipmentActionCountDown = Animator.StringToHash(AnimParams.upcomingEquipmentActionCountDown);
        public static readonly int isAimingR = Animator.StringToHash(AnimParams.isAimingR);
        public static readonly int isAimingL = Animator.StringToHash(AnimParams.isAimingL);
        public static readonly int isAimingHeavy = Animator.StringToHash(AnimParams.isAimingHeavy);
        public static readonly int isAimingExcessive = Animator.StringToHash(AnimParams.isAimingExcessive);
        public static readonly int nextEquipmentActionIndex = Animator.StringToHash(AnimParams.nextEquipmentActionIndex);
        public static readonly int futureEquipmentActionIndex = Animator.StringToHash(AnimParams.futureEquipmentActionIndex);
        public static readonly int currentEquipmentActionIndex = Animator.StringToHash(AnimParams.currentEquipmentActionIndex);
        public static readonly int isLastFirearmActionLeftEquipment = Animator.StringToHash(AnimParams.isLastFirearmActionLeftEquipment);
        public static readonly int isRightEquipmentHeavy = Animator.StringToHash(AnimParams.isRightEquipmentHeavy);
        public static readonly int isRightEquipmentExcessive = Animator.StringToHash(AnimParams.isRightEquipmentExcessive);
        public static readonly int hasFunctionalRightEquipment = Animator.StringToHash(AnimParams.hasFunctionalRightEquipment);
        public static readonly int rWeaponInUse = Animator.StringToHash(AnimParams.rWeaponInUse);
        public static readonly int lWeaponInUse = Animator.StringToHash(AnimParams.lWeaponInUse);

        public static readonly int isSameActionChained = Animator.StringToHash(AnimParams.isSameActionChained);

        public static readonly int backHolsterPhase = Animator.StringToHash(AnimParams.backHolsterPhase);
        public static readonly int sideHolsterPhase = Animator.StringToHash(AnimParams.sideHolsterPhase);
        public static readonly int backHolstering = Animator.StringToHash(AnimParams.backHolstering);
        public static readonly int sideHolstering = Animator.StringToHash(AnimParams.sideHolstering);
        public static readonly int backHolsterWeight = Animator.StringToHash(AnimParams.backHolsterWeight);
        public static readonly int isHolsteringFiringAnimation = Animator.StringToHash(AnimParams.isHolsteringFiringAnimation);
        public static readonly int holsterFast = Animator.StringToHash(AnimParams.holsterFast);
        public static readonly int holsterImmediate = Animator.StringToHash(AnimParams.holsterImmediate);
        public static readonly int isInHolsteringState = Animator.StringToHash(AnimParams.isInHolsteringState);
        public static readonly int holsteringFiringAnimationWeight = Animator.StringToHash(AnimParams.holsteringFiringAnimationWeight);
        public static readonly int inverseSideHolsterWeight = Animator.StringToHash(AnimParams.inverseSideHolsterWeight);
        public static readonly int holsterWindow = Animator.StringToHash(AnimParams.holsterWindow);

        public static readonly int isWrecked = Animator.StringToHash(AnimParams.isWrecked);
        public static readonly int isDestroyed = Animator.StringToHash(AnimParams.isDestroyed);
        public static readonly int isCrashing = Animator.StringToHash(AnimParams.isCrashing);
        public static readonly int isLimping = Animator.StringToHash(AnimParams.isLimping);
        public static readonly int isStunned = Animator.StringToHash(AnimParams.isStunned);
        public static readonly int isOverheated = Animator.StringToHash(AnimParams.isOverheated);
        public static readonly int stunnedHitVectorX = Animator.StringToHash(AnimParams.stunnedHitVectorX);
        public static readonly int stunnedHitVectorY = Animator.StringToHash(AnimParams.stunnedHitVectorY);
        public static readonly int injuredIntensity = Animator.StringToHash(AnimParams.injuredIntensity);
        public static readonly int isConcussed = Animator.StringToHash(AnimParams.isConcussed);
        public static readonly int hitMagnitude = Animator.StringToHash(AnimParams.hitMagnitude);
        public static readonly int hitVectorX = Animator.StringToHash(AnimParams.hitVectorX);
        /// <summary>
        /// The Y in these field names does not reach the controller: AnimParamsHashed.hitVectorY
        /// reads AnimParams.hitVectorY, whose value is "hitVectorZ", so the hash is
        /// Animator.StringToHash("hitVectorZ"). hitVectorYPilot works the same way with
        /// "hitVectorZPilot".
        /// </summary>
        public static readonly int hitVectorY = Animator.StringToHash(AnimParams.hitVectorY);
        public static readonly int hitVectorXPilot = Animator.StringToHash(AnimParams.hitVectorXPilot);
        public static readonly int hitVectorYPilot = Animator.StringToHash(AnimParams.hitVectorYPilot);
        public static readonly int mechHit = Animator.StringToHash(AnimParams.mechHit);
        /// <summary>
        /// concussedHitVectorY here, and stunnedHitVectorY above, follow the same pattern, each
        /// taking a string that ends in Z instead of Y.
        /// </summary>
        public static readonly int concussedHitVectorX = Animator.StringToHash(AnimParams.concussedHitVectorX);
        public static readonly int concussedHitVectorY = Animator.StringToHash(AnimParams.concussedHitVectorY);
        /// <summary>
        /// This field hashes an all-capitals string. Animator.StringToHash works on the exact
        /// characters given, so the controller's parameter must use the same case.
        /// </summary>
        public static readonly int GETUP_ANIM_WEIGHT = Animator.StringToHash(AnimParams.GETUP_ANIM_WEIGHT);

        public static readonly int bankingMultiplier = Animator.StringToHash(AnimParams.bankingMultiplier);
        public static readonly int bankingIntensityTarget = Animator.StringToHash(AnimParams.bankingIntensityTarget);
        public static readonly int bankingIntensity = Animator.StringToHash(AnimParams.bankingIntensity);
        public static readonly int bankingVectorX = Animator.StringToHash(AnimParams.bankingVectorX);

        /// <summary>
        /// currentMovementSpeed and its Damped and Flattened forms are three independent
        /// parameters. Nothing in this class derives one from another, so any damping or flattening
        /// comes from whatever code sets them or from the controller itself.
        /// </summary>
        public static readonly int speedLimit = Animator.StringToHash(AnimParams.speedLimit);
        public static readonly int speedNormalized = Animator.StringToHash(AnimParams.speedNormalized);
        public static readonly int currentMovementSpeed = Animator.StringToHash(AnimParams.currentMovementSpeed);
        public static readonly int currentMovementSpeedDamped = Animator.StringToHash(AnimParams.currentMovementSpeedDamped);
        public static readonly int currentMovementSpeedFlattened = Animator.StringToHash(AnimParams.currentMovementSpeedFlattened);
        public static readonly int aboveMinViableSpeed = Animator.StringToHash(AnimParams.aboveMinViableSpeed);
        public static readonly int isSpawnAirDrop = Animator.StringToHash(AnimParams.isSpawnAirDrop);
        public static readonly int deltaRotation = Animator.StringToHash(AnimParams.deltaRotation);
        public static readonly int quickTurnWarranted = Animator.StringToHash(AnimParams.quickTurnWarranted);
        public static readonly int skipRunToSlideTransition = Animator.StringToHash(AnimParams.skipRunToSlideTransition);
        public static readonly int slidingIntensity = Animator.StringToHash(AnimParams.slidingIntensity);
        public static readonly int slidingParallel = Animator.StringToHash(AnimParams.slidingParallel);
        public static readonly int runningParallel = Animator.StringToHash(AnimParams.runningParallel);
        public static readonly int lastMovingSlidingParallel = Animator.StringToHash(AnimParams.lastMovingSlidingParallel);
        public static readonly int lastMovingSlidingLateral = Animator.StringToHash(AnimParams.lastMovingSlidingLateral);
        public static readonly int slidingLateral = Animator.StringToHash(AnimParams.slidingLateral);
        public static readonly int runningLateral = Animator.StringToHash(AnimParams.runningLateral);
        public static readonly int isSliding = Animator.StringToHash(AnimParams.isSliding);
        public static readonly int isMoving = Animator.StringToHash(AnimParams.isMoving);
        public static readonly int directionTargetSecondaryRotationCountdown = Animator.StringToHash(AnimParams.directionTargetSecondaryRotationCountdown);
        public static readonly int cacheSlideValues = Animator.StringToHash(AnimParams.cacheSlideValues);
        public static readonly int stoppingDurationIndex = Animator.StringToHash(AnimParams.stoppingDurationIndex);
        public static readonly int isTransitionToEquipmentActionPoseViable = Animator.StringToHash(AnimParams.isTransitionToEquipmentActionPoseViable);
        public static readonly int isStopping = Animator.StringToHash(AnimParams.isStopping);
        public static readonly int IS_STOP_RECOVERY = Animator.StringToHash(AnimParams.IS_STOP_RECOVERY);
        public static readonly int stoppingParallel = Animator.StringToHash(AnimParams.stoppingParallel);
        public static readonly int stoppingLateral = Animator.StringToHash(AnimParams.stoppingLateral);
        public static readonly int startParallel = Animator.StringToHash(AnimParams.startParallel);
        public static readonly int startLateral = Animator.StringToHash(AnimParams.startLateral);
        public static readonly int isNewJump = Animator.StringToHash(AnimParams.isNewJump);
        public static readonly int jumpType = Animator.StringToHash(AnimParams.jumpType);
        public static readonly int linkID = Animator.StringToHash(AnimParams.linkID);
        public static readonly int rightFootPlanted = Animator.StringToHash(AnimParams.rightFootPlanted);
        public static readonly int movementSpeedMultiplier = Animator.StringToHash(AnimParams.movementSpeedMultiplier);
        /// <summary>
        /// Underscored names are hashed exactly as written. rightFootPlanted and R_Foot_Planted are
        /// different strings, so they name two distinct parameters even though the names look
        /// alike.
        /// </summary>
        public static readonly int L_Foot_Planted = Animator.StringToHash(AnimParams.L_Foot_Planted);
        public static readonly int R_Foot_Planted = Animator.StringToHash(AnimParams.R_Foot_Planted);
        public static readonly int L_Foot_Final_Plant = Animator.StringToHash(AnimParams.L_Foot_Final_Plant);
        public static readonly int R_Foot_Final_Plant = Animator.StringToHash(AnimParams.R_Foot_Final_Plant);
        public static readonly int L_Foot_Sliding = Animator.StringToHash(AnimParams.L_Foot_Sliding);
        public static readonly int R_Foot_Sliding = Animator.StringToHash(AnimParams.R_Foot_Sliding);
        public static readonly int L_Foot_Blend = Animator.StringToHash(AnimParams.L_Foot_Blend);
        
        public static readonly int AC_blendImportedDriverToFiringPosition = Animator.StringToHash(AnimParams.AC_blendImportedDriverToFiringPosition);
        
        public static readonly int idleBreakType = Animator.StringToHash(AnimParams.idleBreakType);
        public static readonly int inIdleBreak = Animator.StringToHash(AnimParams.inIdleBreak);

        public static readonly int turnParallel = Animator.StringToHash(AnimParams.turnParallel);
        public static readonly int turnLateral = Animator.StringToHash(AnimParams.turnLateral);

        public static readonly int equipmentActionIdleState = Animator.StringToHash(AnimParams.equipmentActionIdleState);
        /// <summary>
        /// From here on, several initializers put a space before the opening parenthesis. That is
        /// layout only; the call and its result are the same.
        /// </summary>
        public static readonly int weaponPoseIndex = Animator.StringToHash (AnimParams.weaponPoseIndex);
        public static readonly int weaponLArmPoseIndex = Animator.StringToHash (AnimParams.weaponLArmPoseIndex);
        public static readonly int weaponRArmPoseIndex = Animator.StringToHash (AnimParams.weaponRArmPoseIndex);
        public static readonly int mechStanding = Animator.StringToHash (AnimParams.mechStanding);
        public static readonly int stoppingRecoveryIndex = Animator.StringToHash (AnimParams.stoppingRecoveryIndex);
        public static readonly int rotationSpeed = Animator.StringToHash (AnimParams.rotationSpeed);
    
        /// <summary>
        /// hasCurrentEquipmentAction and hasCurrentMovementAction are listed in the opposite order
        /// among the strings. As with every field here, only the identifier links a hash to its
        /// text.
        /// </summary>
        public static readonly int hasCurrentEquipmentAction = Animator.StringToHash (AnimParams.hasCurrentEquipmentAction);
        public static readonly int hasCurrentMovementAction = Animator.StringToHash (AnimParams.hasCurrentMovementAction);
        public static readonly int isStationaryTurningCycle = Animator.StringToHash (AnimParams.isStationaryTurningCycle);
        public static readonly int twistingVectorX = Animator.StringToHash (AnimParams.twistingVectorX);

        public static readonly int disableIKFeet = Animator.StringToHash(AnimParams.disableIKFeet);
        /// <summary>
        /// IKRArmWeight and IK_R_Arm_Weight are both kept and hash different strings. Code that
        /// sets one has no effect on the other, so a change to arm IK weighting has to pick the
        /// name the controller actually reads.
        /// </summary>
        public static readonly int IKRArmWeight = Animator.StringToHash(AnimParams.IKRArmWeight);
        public static readonly int IKLArmWeight = Animator.StringToHash(AnimParams.IKLArmWeight);
        public static readonly int IK_R_Arm_Weight = Animator.StringToHash(AnimParams.IK_R_Arm_Weight);
        public static readonly int IK_L_Arm_Weight = Animator.StringToHash(AnimParams.IK_L_Arm_Weight);
        public static readonly int IK_L_ArmPV_Weight = Animator.StringToHash(AnimParams.IK_L_ArmPV_Weight);
        public static readonly int IK_Torso_Weight = Animator.StringToHash(AnimParams.IK_Torso_Weight);
        public static readonly int IK_L_Arm_Brace_Weight = Animator.StringToHash(AnimParams.IK_L_Arm_Brace_Weight);
        public static readonly int IKTorsoWeight = Animator.StringToHash(AnimParams.IKTorsoWeight);
        public static readonly int animStateIKBlendMultiplier = Animator.StringToHash(AnimParams.animStateIKBlendMultiplier);
        /// <summary>
        /// The inverted leg weights are separate names rather than a flag on the arm or leg weights
        /// above. Their value relation to any other parameter is decided where they are set, not
        /// here.
        /// </summary>
        public static readonly int IK_R_Leg_Weight_inverted = Animator.StringToHash(AnimParams.IK_R_Leg_Weight_inverted);
        public static readonly int IK_L_Leg_Weight_inverted = Animator.StringToHash(AnimParams.IK_L_Leg_Weight_inverted);

        public static readonly int jetpackIntensity = Animator.StringToHash(AnimParams.jetpackIntensity);
        public static readonly int jetpackIntensityAnim = Animator.StringToHash(AnimParams.jetpackIntensityAnim);

        // -- AC Tank --
        public static readonly int tankBlendTiltParallel = Animator.StringToHash (AnimParams.tankBlendTiltParallel);
        public static readonly int tankBlendTiltLateral = Animator.StringToHash (AnimParams.tankBlendTiltLateral);
        public static readonly int tankBlendMovement = Animator.StringToHash (AnimParams.tankBlendMovement);
        
        // -- Hologram --
        public static readonly int isHologramMoving = Animator.StringToHash (AnimParams.isHologramMoving);
        /// <summary>
        /// The hologram fields are hashed by the same mechanism as the rest; the group comment only
        /// sorts them for reading and has no effect on the values.
        /// </summary>
        public static readonly int isRightEquipmentBeingUsed = Animator.StringToHash (AnimParams.isRightEquipmentBeingUsed);
        public static readonly int isLeftEquipmentBeingUsed = Animator.StringToHash (AnimParams.isLeftEquipmentBeingUsed);
        public static readonly int rEquipmentType = Animator.StringToHash (AnimParams.rEquipmentType);
        public static readonly int lEquipmentType = Animator.StringToHash (AnimParams.lEquipmentType);
        public static readonly int isHologramDashing = Animator.StringToHash (AnimParams.isHologramDashing);
        public static readonly int airDrop = Animator.StringToHash(AnimParams.airDrop);
        

        /// <summary>
        /// Holds the literal controller parameter names. Because it is nested and has no access
        /// modifier it is private, so these strings can only be read through AnimParamsHashed. As
        /// const members they have no runtime storage of their own and are compiled into the
        /// initializers that use them.
        /// </summary>
        static class AnimParams
        {
            /// <summary>
            /// Each value must equal the controller's parameter name character for character. The
            /// identifier on the left is only the key that AnimParamsHashed uses to find it, so
            /// changing the text changes which parameter the matching hash addresses.
            /// </summary>
            public const string audioAnimStateIndex = "audioAnimStateIndex";
            public const string pilotIdleStateProgress = "pilotIdleStateProgress";
            public const string mechIdleStateProgress = "mechIdleStateProgress";
            public const string idleStateTransOffsetP = "idleStateTransOffsetP";
            public const string idleStateTransOffsetM = "idleStateTransOffsetM";
            public const string hipDrop = "hipDrop";
            public const string femaleAnimInfluence = "femaleAnimInfluence";
            public const string maleAnimInfluence = "maleAnimInfluence";
            public const string pilotHeadTurn = "pilotHeadTurn";
            public const string pilotActionPoseIntensity = "pilotActionPoseIntensity";
            
            public const string idleLookAheadWeight = "idleLookAheadWeight";
            public const string idlePoseWeight = "idlePoseWeight";
            public const string idlePersonalityIndex = "idlePersonalityIndex";
            public const string animatedBaseIdleWeight = "animatedBaseIdleWeight";
            
            public const string isDashUpcoming = "isDashUpcoming";
            public const string isDashingIn = "isDashingIn";
            public const string isDashingOut = "isDashingOut";
            public const string dashAnyStatePossible = "dashAnyStatePossible";
            public const string transitionOutOfDash = "transitionOutOfDash";
            
            /// <summary>
            /// The melee strings are listed in their own order, which differs from the hash fields
            /// above. Keeping identifiers identical across the two classes is what matters; if an
            /// identifier exists in only one of them, the file stops compiling.
            /// </summary>
            public const string isMeleeAttacker = "isMeleeAttacker";
            public const string isRightSideMelee = "isRightSideMelee";
            public const string isMeleeVictim = "isMeleeVictim";
            public const string meleeAnimationVariant = "meleeAnimationVariant";
            public const string isMeleeWeapon = "isMeleeWeapon";
            public const string isFallBackMeleeAttack = "isFallBackMeleeAttack";
            public const string meleeNormalizedProgression = "meleeNormalizedProgression";
            public const string inMeleeState = "inMeleeState";
            public const string isMeleeCurrentlyStriking = "isMeleeCurrentlyStriking";
            public const string isMeleeUpcoming = "isMeleeUpcoming";
            public const string transitionDashToMelee = "transitionDashToMelee";
            public const string isWeaponMeleePrimary = "isWeaponMeleePrimary";
            public const string isWeaponMeleeSecondary = "isWeaponMeleeSecondary";
            public const string isStrikingMeleePrimary = "isStrikingMeleePrimary";
            public const string isStrikingMeleeSecondary = "isStrikingMeleeSecondary";
            public const string meleePossible = "meleePossible";

            public const string backHolsterWeight = "backHolsterWeight";
            public const string inverseSideHolsterWeight = "inverseSideHolsterWeight";
            /// <summary>
            /// This identifier ends in Weight but its value ends in Active, and the controller sees
            /// only the value. Renaming the identifier in both classes leaves the hash unchanged.
            /// </summary>
            public const string holsteringFiringAnimationWeight = "holsteringFiringAnimationActive";
            public const string isHolsteringFiringAnimation = "isHolsteringFiringAnimation";
            public const string isInHolsteringState = "isInHolsteringState";
            public const string holsterFast = "holsterFast";
            public const string holsterImmediate = "holsterImmediate";
            public const string backHolsterPhase = "backHolsterPhase";
            public const string sideHolsterPhase = "sideHolsterPhase";
            /// <summary>
            /// Both holstering strings end in Holstered. AnimParamsHashed.backHolstering and
            /// sideHolstering therefore hash "backHolsteringHolstered" and
            /// "sideHolsteringHolstered", not the bare identifiers.
            /// </summary>
            public const string backHolstering = "backHolsteringHolstered";
            public const string sideHolstering = "sideHolsteringHolstered";
            public const string holsterWindow = "holsterWindow";

            public const string bankingMultiplier = "bankingMultiplier";
            public const string bankingIntensityTarget = "bankingIntensityTarget";
            public const string bankingIntensity = "bankingIntensity";
            public const string bankingVectorX = "bankingVectorX";

            public const string isLastFirearmActionLeftEquipment = "isLastFirearmActionLeftEquipment";
            public const string aimVerticalAngle = "aimVerticalAngle";
            public const string aimVerticalAngleNormalized = "aimVerticalAngleNormalized";
            public const string isAiming = "isAiming";
            public const string isAimingR = "isAimingR";
            public const string isAimingL = "isAimingL";
            public const string isAimingHeavy = "isAimingHeavy";
            public const string isAimingExcessive = "isAimingExcessive";
            public const string nextEquipmentActionIndex = "nextEquipmentActionIndex";
            public const string currentEquipmentActionIndex = "currentEquipmentActionIndex";
            public const string futureEquipmentActionIndex = "futureEquipmentActionIndex";
            public const string isRightEquipmentHeavy = "isRightEquipmentHeavy";
            /// <summary>
            /// The value says Weapon where the identifier says Equipment.
            /// AnimParamsHashed.isRightEquipmentExcessive therefore addresses the controller
            /// parameter "isRightWeaponExcessive".
            /// </summary>
            public const string isRightEquipmentExcessive = "isRightWeaponExcessive";
            public const string hasFunctionalRightEquipment = "hasFunctionalRightEquipment";
            public const string rWeaponInUse = "rWeaponInUse";
            public const string lWeaponInUse = "lWeaponInUse";
            public const string upcomingEquipmentActionCountDown = "upcomingEquipmentActionCountDown";

            public const string isSameActionChained = "isSameActionChained";
            
            public const string isBracing = "isBracing";
            public const string braceParallel = "braceParallel";
            public const string braceLateral = "braceLateral";

            public const string isLeftEquipmentShield = "isLeftEquipmentShield";
            public const string oppositeArmEquippedWeight = "oppositeArmEquippedWeight";

            /// <summary>
            /// If two constants here ever held the same text, their hashes would be equal and both
            /// fields would drive one controller parameter. Distinct text is what keeps, for
            /// example, IKTorsoWeight and IK_Torso_Weight apart.
            /// </summary>
            public const string disableIKFeet = "disableIKFeet";
            public const string IKRArmWeight = "IKRArmWeight";
            public const string IKLArmWeight = "IKLArmWeight";
            public const string IK_R_Arm_Weight = "IK_R_Arm_Weight";
            public const string IK_L_Arm_Weight = "IK_L_Arm_Weight";
            public const string IK_L_ArmPV_Weight = "IK_L_ArmPV_Weight";
            public const string IK_Torso_Weight = "IK_Torso_Weight";
            public const string IK_L_Arm_Brace_Weight = "IK_L_Arm_Brace_Weight";
            public const string IKTorsoWeight = "IKTorsoWeight";
            public const string IK_R_Leg_Weight_inverted = "IK_R_Leg_Weight_inverted";
            public const string IK_L_Leg_Weight_inverted = "IK_L_Leg_Weight_inverted";
            public const string animStateIKBlendMultiplier = "animStateIKBlendMultiplier";
            

            /// <summary>
            /// isSpawnAirDrop is a different string from airDrop at the end of this class, so the
            /// two yield unrelated hashes.
            /// </summary>
            public const string isSpawnAirDrop = "isSpawnAirDrop";
            
            /// <summary>
            /// The identifiers isWrecked, isDestroyed and isCrashing map to strings with a Debug
            /// suffix. The controller's parameters must carry that suffix for these hashes to match
            /// anything.
            /// </summary>
            public const string isWrecked = "isWreckedDebug";
            public const string isDestroyed = "isDestroyedDebug";
            public const string isCrashing = "isCrashingDebug";
            public const string isOverheated = "isOverheated";
            public const string isConcussed = "isConcussed";
            public const string isLimping = "isLimping";
            public const string isStunned = "isStunned";

            public const string concussedHitVectorX = "concussedHitVectorX";
            /// <summary>
            /// The stunned, concussed and plain hit vectors in this group all pair an X identifier
            /// with an X string and a Y identifier with a Z string.
            /// </summary>
            public const string concussedHitVectorY = "concussedHitVectorZ";
            public const string hitVectorX = "hitVectorX";
            public const string hitVectorY = "hitVectorZ";
            public const string hitVectorXPilot = "hitVectorXPilot";
            public const string hitVectorYPilot = "hitVectorZPilot";
            public const string mechHit = "mechHit";
            public const string hitMagnitude = "hitMagnitude";
            public const string injuredIntensity = "injuredIntensity";
            public const string stunnedHitVectorX = "stunnedHitVectorX";
            public const string stunnedHitVectorY = "stunnedHitVectorZ";
            public const string GETUP_ANIM_WEIGHT = "GETUP_ANIM_WEIGHT";
            
            /// <summary>
            /// The movement strings keep the same text as their identifiers, so only this group's
            /// ordering differs from the hash side.
            /// </summary>
            public const string currentMovementSpeed = "currentMovementSpeed";
            public const string currentMovementSpeedDamped = "currentMovementSpeedDamped";
            public const string currentMovementSpeedFlattened = "currentMovementSpeedFlattened";
            public const string speedLimit = "speedLimit";
            public const string speedNormalized = "speedNormalized";
            public const string aboveMinViableSpeed = "aboveMinViableSpeed";
            public const string quickTurnWarranted = "quickTurnWarranted";
            public const string isTransitionToEquipmentActionPoseViable = "isTransitionToEquipmentActionPoseViable";
            public const string isMoving = "isMoving";
            public const string isStopping = "isStopping";
            public const string IS_STOP_RECOVERY = "IS_STOP_RECOVERY";
            public const string skipRunToSlideTransition = "skipRunToSlideTransition";
            public const string isSliding = "isSliding";
            public const string slidingIntensity = "slidingIntensity";
            public const string slidingParallel = "slidingParallel";
            public const string slidingLateral = "slidingLateral";
            public const string runningParallel = "runningParallel";
            public const string runningLateral = "runningLateral";
            public const string lastMovingSlidingLateral = "lastMovingSlidingLateral";
            public const string lastMovingSlidingParallel = "lastMovingSlidingParallel";
            public const string stoppingParallel = "stoppingParallel";
            public const string stoppingLateral = "stoppingLateral";
            public const string startParallel = "startParallel";
            public const string startLateral = "startLateral";

            /// <summary>
            /// jumpType, linkID and isNewJump sit here in a different order than in
            /// AnimParamsHashed. Pairing by name keeps each hash correct regardless.
            /// </summary>
            public const string jumpType = "jumpType";
            public const string linkID = "linkID";
            public const string isNewJump = "isNewJump";
            public const string rightFootPlanted = "rightFootPlanted";
            public const string movementSpeedMultiplier = "movementSpeedMultiplier";
            public const string L_Foot_Planted = "L_Foot_Planted";
            public const string R_Foot_Planted = "R_Foot_Planted";
            public const string L_Foot_Final_Plant = "L_Foot_Final_Plant";
            public const string R_Foot_Final_Plant = "R_Foot_Final_Plant";
            public const string L_Foot_Sliding = "L_Foot_Sliding";
            public const string R_Foot_Sliding = "R_Foot_Sliding";
            public const string L_Foot_Blend = "L_Foot_Blend";

            /// <summary>
            /// The identifier is camel case, but the value uses underscores between words. The
            /// controller parameter must be spelled with the underscores.
            /// </summary>
            public const string AC_blendImportedDriverToFiringPosition = "AC_blend_importedDriver_to_firingPosition";

            public const string idleBreakType = "idleBreakType";
            public const string inIdleBreak = "inIdleBreak";
            
            public const string turnParallel = "turnParallel";
            public const string turnLateral = "turnLateral";
            
            public const string equipmentActionIdleState = "equipmentActionIdleState";
            public const string weaponPoseIndex = "weaponPoseIndex";
            public const string weaponLArmPoseIndex = "weaponLArmPoseIndex";
            public const string weaponRArmPoseIndex = "weaponRArmPoseIndex";
            public const string mechStanding = "mechStanding";
            public const string stoppingRecoveryIndex = "stoppingRecoveryIndex";
            public const string directionTargetSecondaryRotationCountdown = "directionTargetSecondaryRotationCountdown";
            /// <summary>
            /// The identifier deltaRotation carries the value "deltaRotateRoot". Code setting
            /// AnimParamsHashed.deltaRotation therefore writes to the controller parameter of that
            /// name.
            /// </summary>
            public const string deltaRotation = "deltaRotateRoot";
            public const string cacheSlideValues = "cacheSlideValues";
            public const string rotationSpeed = "rotationSpeed";
            public const string stoppingDurationIndex = "stoppingDurationIndex";
            public const string hasCurrentMovementAction = "hasCurrentMovementAction";
            public const string hasCurrentEquipmentAction = "hasCurrentEquipmentAction";
            public const string isStationaryTurningCycle = "isStationaryTurningCycle";

            public const string jetpackIntensity = "jetpackIntensity";
            /// <summary>
            /// jetpackIntensityAnim maps to an all-capitals name unlike its identifier, so it and
            /// jetpackIntensity address two different parameters.
            /// </summary>
            public const string jetpackIntensityAnim = "JETPACK_ANIM";
            
            // -- Upper Body -----------------------------
            public const string twistingVectorX = "twistingVectorX";

            // AC Tank ---------------------------
            public const string tankBlendTiltParallel = "blendTiltParallel";
            /// <summary>
            /// The tank identifiers carry a tank prefix that their values drop. tankBlendMovement
            /// maps to "blendElevation", so the hash addresses that parameter and not one named
            /// after movement.
            /// </summary>
            public const string tankBlendTiltLateral = "blendTiltLateral";
            public const string tankBlendMovement = "blendElevation";

            // -- Hologram --
            public const string isHologramMoving = "isHologramMoving";
            public const string isRightEquipmentBeingUsed = "isRightEquipmentBeingUsed";
            public const string isLeftEquipmentBeingUsed = "isLeftEquipmentBeingUsed";
            public const string rEquipmentType = "rEquipmentType";
            public const string lEquipmentType = "lEquipmentType";
            public const string isHologramDashing = "isHologramDashing";

            /// <summary>
            /// airDrop is hashed from this plain string, which is separate from isSpawnAirDrop, so
            /// each of the two fields sets its own controller parameter.
            /// </summary>
            public const string airDrop = "airDrop";
        }
    }
    
}
