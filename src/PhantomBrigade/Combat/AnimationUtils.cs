/*
 * Names pilot personality animation strings and fixes the layer indexes for the mech and pilot
 * animators. The indexes run contiguously from 0 to 18 for mech layers and from 0 to 6 for pilot
 * layers. Unity addresses animator layers by position, so each value must match its layer's place
 * in the controller, and inserting a layer shifts every later index.
 */
namespace PhantomBrigade.Combat
{
	public static class AnimString
	{
		/// <summary>
		/// Each value equals its field name, so these constants only guard against typos in the
		/// string.
		/// </summary>
		public const string pilot_personality_aggressive = "pilot_personality_aggressive";
		public const string pilot_personality_brave = "pilot_personality_brave";
		public const string pilot_personality_cocky = "pilot_personality_cocky";
		public const string pilot_personality_cautious = "pilot_personality_cautious";
		public const string pilot_personality_sneaky = "pilot_personality_sneaky";
		public const string pilot_personality_menacing = "pilot_personality_menacing";

	}

	public static class AnimLayerIndexes
	{
        public const int BaseLayer = 0;
		public const int Injured = 1;
		public const int Melee = 2;
		public const int Melee_Secondary = 3;
		public const int Shield = 4;

		public const int Brace = 5;
		public const int Heavy = 6;
        public const int UltraHeavy = 7;
		public const int InjuredLegOverride = 8;

		/// <summary>
		/// Weapon layers come as a left and right pair at 9 and 10, and arm action overrides pair
		/// the same way at 12 and 13.
		/// </summary>
		public const int L_Weapon = 9;
		public const int R_Weapon = 10;

		public const int UpperBody_Override = 11;

		public const int LArmAction_Override = 12;
		public const int RArmAction_Override = 13;

		public const int HitDirection = 14;

        public const int Banking_Additive = 15;

		public const int IdlePose_Additive = 16;
		public const int IdlePose_LArm_Additive = 17;
		public const int IdlePose_RArm_Additive = 18;
	}

	public static class PilotAnimLayerIndexes
	{
		public const int BaseLayer = 0;
		public const int Locomotion = 1;
		public const int HitReact = 2;
		public const int Equipment_faceHead_override_female = 3;
		public const int Equipment_faceHead_override_male = 4;
		public const int Turning = 5;
		public const int HeadTurning = 6;

	}
}
