/*
 * Computes, caches and formats statistics for units that are built from parts, where each part
 * holds subsystems. GetFinalStatForPart evaluates one stat for one part: it collects self-targeted
 * subsystem outputs, then applies additive, multiplicative and pinpoint modifiers.
 * RefreshStatCacheForUnit writes those values into each part's cache and sums them into a unit
 * baseline. It then runs the derived calculations over that baseline and copies it into totals,
 * where multipliers and status offsets are applied. Static override fields let UI browsing
 * evaluate a unit as if another part or subsystem sat in one socket. Weapon range effectiveness is
 * also sampled here. All scratch collections are static and cleared on each call, so any returned
 * list or set is only valid until the next call that uses it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using UnityEngine;

namespace PhantomBrigade.Data
{
	/// <summary>
	/// Holds only static state: serial counters, override settings, an override stat cache and
	/// scratch buffers. Every caller shares them.
	/// </summary>
	public static class DataHelperStats
	{
		// Serial counters for parts and subsystems. Loaded serials can raise them so new serials never repeat.

		private static int serialPartLast;
		private static int serialSubsystemLast;

		// Simulated subsystem/part override settings are used to refresh unit statistics as if a given part or subsystem replaced
		//  the one in a socket, without adding new parts/subsystems to the actual unit entity. This is used during UI part/subsystem
		//  browsing; after browsing ends, overrides have to be turned off again.

		public static bool partOverrideUsed;
		/// <summary>
		/// Socket key compared against socket keys with ordinal string equality. It is only read
		/// while partOverrideUsed is true.
		/// </summary>
		public static string partOverrideSocket;
		/// <summary>
		/// Stands in for the real part wherever the shown code checks the override: weight class
		/// derivation, GetFinalStatForUnit, average level and the baseline rebuild in
		/// RefreshStatCacheForUnit. DeriveSpeed also reads it as the right-hand equipment part
		/// whenever the flag is set.
		/// </summary>
		private static EquipmentEntity partOverrideEntity;

		/// <summary>
		/// Read only by GetFinalStatForPart. When the evaluated part sits in
		/// subsystemOverrideSocket, any subsystem whose parent hardpoint equals
		/// subsystemOverrideHardpoint is swapped for subsystemOverrideEntity.
		/// </summary>
		public static bool subsystemOverrideUsed;
		public static string subsystemOverrideSocket;
		public static string subsystemOverrideHardpoint;
		private static EquipmentEntity subsystemOverrideEntity;

		// Stat cache used with overrides

		private static StatCacheUnit unitStatCacheOverride = new StatCacheUnit() 
		{ 
			totals = new Dictionary<string, float>(), 
			totalsBaseline = new Dictionary<string, float>() 
		};

		/// <summary>
		/// Normalized stat calculations. Each function takes a unit combat entity and returns a value of a specified type.
		/// </summary>
		public static Dictionary<string, Func<CombatEntity, float>> unitStatsNormalizedFunctions = new Dictionary<string, Func<CombatEntity, float>>()
		{
			{ 
				"ehp", 
				(CombatEntity unitCombat) => 
				{
					// Gives current effective HP (hp plus barrier, each scaled by its normalized
					// fill) divided by the maximum, summed over damageable parts. The current and
					// max outputs are discarded.
					PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
					DataHelperStats.GetUnitEHP(unitPersistent, out _, out _, out float ehpNormalized, out _);
					return ehpNormalized;
				}
			},
			{ 
				"speed", 
				(CombatEntity unitCombat) => 
				{
					// Returns whatever RefreshStatBasedCombatComponents last wrote. A null entity
					// or a missing component gives 0.
					if (unitCombat == null || !unitCombat.hasMovementSpeedCurrent)
						return 0f;
					
					return unitCombat.movementSpeedCurrent.f;
				}
			},
			{ 
				"mass", 
				(CombatEntity unitCombat) => 
				{ 
					// Mass as written by RefreshStatBasedCombatComponents from the unit's cached
					// "mass" total, or 0 when absent.
					if (unitCombat == null || !unitCombat.hasMass)
						return 0f;
					
					return unitCombat.mass.f;
				}
			},
			{ 
				"weight_class", 
				(CombatEntity unitCombat) => 
				{ 
					// The weight class is stored as an int index and returned as a float. A
					// missing component gives 0, which reads the same as the first class.
					if (unitCombat == null || !unitCombat.hasWeightClassIndex)
						return 0f;
					
					return unitCombat.weightClassIndex.i;
				}
			},
			{
				"weight_class_body",
				(CombatEntity unitCombat) =>
				{ 
					if (unitCombat == null || !unitCombat.hasWeightClassIndexBody)
						return 0f;
					
					return unitCombat.weightClassIndexBody.i;
				}
			},
			{
				"heat",
				(CombatEntity unitCombat) =>
				{
					// The heat limit comes from the unit's cached totals, not its baseline. It is
					// floored at 1, so a missing or zero limit cannot divide by zero. Example:
					// heat 30 and limit 120 give 0.25. The value is not clamped, so it goes above
					// 1 once heat passes the limit.
					PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
					float heatLimit = DataHelperStats.GetCachedStatForUnit("overheat_limit", unitPersistent);
					return (unitCombat.hasHeat ? unitCombat.heat.f : 0f) / Mathf.Max(1f, heatLimit);
				}
			},
			{
				"concussion",
				(CombatEntity unitCombat) =>
				{
					// Walks from the combat unit to its persistent entity and then to its pilot.
					// Any missing pilot component gives 0.
					PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
					PersistentEntity pilot = IDUtility.GetLinkedPilot(unitPersistent);

					if (pilot == null || !pilot.hasPilotStats || !pilot.hasPilotConcussionInputs || !pilot.hasPilotHealth)
						return 0f;

					float pilotHealth = pilot.pilotHealth.f;
					float healthOrigin = pilot.pilotConcussionInputs.healthOrigin;
					float healthThreshold = pilot.pilotConcussionInputs.concussionThreshold; // if pilot health is below this, we're concussed -- zero
					float healthDelta = healthOrigin - healthThreshold;

					// Maps health linearly from threshold (0) to origin (1) and then clamps.
					// Example: origin 100, threshold 40, health 70 gives (70-40)/60 = 0.5. A
					// health of 30 clamps to 0. The divisor is floored at 1 so equal origin and
					// threshold do not divide by zero.
					float concussionValue = (pilotHealth - healthThreshold) / Mathf.Max(1f, healthDelta);
					concussionValue = Mathf.Clamp01(concussionValue);

					return concussionValue;
				}
			},
		};

		/// <summary>
		/// Derived stat calculations. Each function takes unit persistent entity and uses it to calculate value indirectly. The calculations require
		/// mass, power, etc. values to be completed first.
		/// </summary>
		public static Dictionary<string, Func<PersistentEntity, Dictionary<string, float>, float>> derivedStatCalculations = new 
			Dictionary<string, Func<PersistentEntity, Dictionary<string, float>, float>>()
		{
			{ "drv_weight_class", DeriveWeightClass },
			{ "drv_pmr", MassDifferential },
			{ "drv_speed", DeriveSpeed },
			{ "drv_dash_distance", DeriveDashDistance },
			{ "drv_ehp", DeriveEHP },
			{ "drv_rlp", DeriveReactorLiftingPower },
		};

		/// <summary>
		/// Exposes the key set of the normalized dictionary, so callers can enumerate the valid
		/// inputs for GetNormalizedCombatStat.
		/// </summary>
		public static IEnumerable<string> GetNormalizedCombatStatKeys => unitStatsNormalizedFunctions.Keys;

		/// <summary>
		/// Returns 0 for a null, empty or unknown key. Otherwise it runs the matching function,
		/// which does its own null checks on the entity.
		/// </summary>
		public static float GetNormalizedCombatStat(CombatEntity unitCombat, string key)
		{
			if (string.IsNullOrEmpty(key))
				return 0f;

			if (!unitStatsNormalizedFunctions.TryGetValue(key, out var calculation))
				return 0f;
			
			return calculation.Invoke(unitCombat);
		}

		/// <summary>
		/// Clears only the flags. The socket, hardpoint and entity fields keep their last values
		/// but are ignored until a setter raises a flag again.
		/// </summary>
		public static void SetOverridesDisabled()
		{
			partOverrideUsed = false;
			subsystemOverrideUsed = false;
		}

		/// <summary>
		/// Only one override is active at a time: setting a part override switches off any
		/// subsystem override. Call SetOverridesDisabled when browsing ends, or every later stat
		/// read keeps substituting this part.
		/// </summary>
		public static void SetOverridePart(EquipmentEntity part, string socket)
		{
			subsystemOverrideUsed = false;
			partOverrideUsed = true;
			partOverrideSocket = socket;
			partOverrideEntity = part;
		}

		/// <summary>
		/// Switches off the part override, so a subsystem preview is always evaluated against the
		/// unit's real parts.
		/// </summary>
		public static void SetOverrideSubsystem(EquipmentEntity subsystem, string socket, string hardpoint)
		{
			partOverrideUsed = false;
			subsystemOverrideUsed = true;
			subsystemOverrideSocket = socket;
			subsystemOverrideHardpoint = hardpoint;
			subsystemOverrideEntity = subsystem;
		}

		/// <summary>
		/// After this, the first serial handed out for each kind is 1.
		/// </summary>
		public static void ClearSerials()
		{
			serialSubsystemLast = 0;
			serialPartLast = 0;
		}

		/// <summary>
		/// Increments before returning, so serials start at 1 and each call yields a value one
		/// higher than the previous one.
		/// </summary>
		public static int GetNextPartSerial()
		{
			serialPartLast++;
			return serialPartLast;
		}

		public static int GetNextSubsystemSerial()
		{
			serialSubsystemLast++;
			return serialSubsystemLast;
		}

		/// <summary>
		/// Only ever raises the counter. Example: counter 5 and a loaded serial 12 give 12, so the
		/// next new part gets 13. A loaded serial 3 leaves the counter at 5.
		/// </summary>
		public static void AdjustPartSerial(int serialOverride)
		{
			serialPartLast = Mathf.Max(serialPartLast, serialOverride);
		}

		public static void AdjustSubsystemSerial(int serialOverride)
		{
			serialSubsystemLast = Mathf.Max(serialSubsystemLast, serialOverride);
		}

		/// <summary>
		/// For mechs with unified weight classes, only parts in sockets whose socket data is
		/// flagged as body are summed. Each mass is read from that part's own stat cache, so part
		/// caches must already be filled; RefreshStatCacheForUnit fills them in its baseline loop
		/// before derived stats run. Every other unit is classified by the "mass" total in the
		/// cache it is given. The class index is returned as a float.
		/// </summary>
		public static float DeriveWeightClass(PersistentEntity unit, Dictionary<string, float> statCache)
		{
			if (unit.hasDataKeyUnitClass && string.Equals(UnitClassKeys.mech, unit.dataKeyUnitClass.s) && 
				DataShortcuts.sim.unifiedWeightClasses)
			{
				float massTotal = 0f;
				var partsAll = EquipmentUtility.GetPartsInUnit(unit);

				foreach (var part in partsAll)
				{
					var socket = part.partParentUnit.socket;
					var dataLink = DataMultiLinker<DataContainerPartSocket>.GetEntry(socket, false);
					
					if (dataLink != null && dataLink.body)
					{
						var partActive = part;

						// During part browsing, the previewed part's mass replaces the mass of the
						// part it would displace in that socket.
						if (partOverrideUsed && string.Equals(partOverrideSocket, socket))
							partActive = partOverrideEntity;

						float massStat = GetCachedStatForPart("mass", partActive);
						massTotal += massStat;
					}
				}

				return GetWeightClass(massTotal).index;
			}

			return GetWeightClass(GetCachedStatForUnit("mass", statCache)).index;
		}

		/// <summary>
		/// Positive when reactor lifting power exceeds mass. Example: power 100 with a
		/// powerToMassRatio of 2 lifts 200; a mass of 150 leaves +50. The value feeds DeriveSpeed.
		/// </summary>
		public static float MassDifferential(PersistentEntity unit, Dictionary<string, float> statCache)
		{
			float massTotal = GetCachedStatForUnit("mass", statCache);
			return DeriveReactorLiftingPower(unit, statCache) - massTotal;
		}

		/// <summary>
		/// Converts total power into a mass-equivalent lifting capacity using the global simulation
		/// ratio.
		/// </summary>
		public static float DeriveReactorLiftingPower(PersistentEntity unit, Dictionary<string, float> statCache)
		{
			float powerTotal = GetCachedStatForUnit("power", statCache);
			return powerTotal * DataShortcuts.sim.powerToMassRatio;
		}

		/// <summary>
		/// Both inputs are floored at 0.1, so a unit with no power or mass still yields a finite
		/// ratio. Example: power 0 and mass 50 give 0.1/50 = 0.002.
		/// </summary>
		public static float DerivePMR(PersistentEntity unit, Dictionary<string, float> statCache)
		{
			float massTotal = GetCachedStatForUnit("mass", statCache);
			float powerTotal = GetCachedStatForUnit("power", statCache);
			powerTotal = Mathf.Max(0.1f, powerTotal);
			massTotal = Mathf.Max(0.1f, massTotal);
			return powerTotal / massTotal;
		}

		/// <summary>
		/// Returns 0 without a blueprint. Otherwise the speed is base speed plus mass differential
		/// times massToSpeedRatio, clamped to the blueprint range. Example: base 10, differential
		/// 50 and ratio 0.02 give 11 before clamping.
		/// </summary>
		public static float DeriveSpeed(PersistentEntity unit, Dictionary<string, float> statCache)
		{
			if (unit == null || !unit.hasDataLinkUnitBlueprint)
				return 0f;

			float massTotal = MassDifferential(unit, statCache);
			float massSpeedBoost = massTotal * DataShortcuts.sim.massToSpeedRatio;

			var unitBlueprint = unit.dataLinkUnitBlueprint.data;
			float unitSpeed = unitBlueprint.movementSpeedBase + massSpeedBoost;
			unitSpeed = Mathf.Clamp(unitSpeed, unitBlueprint.movementSpeedMin, unitBlueprint.movementSpeedMax);

			// For mechs with the ultra-heavy limit enabled, a heavyweight-tagged right-hand part
			// caps speed at one below the mech run speed. The cap only applies when the speed is
			// above it, so it never raises a slower unit.
			if (unit.hasDataKeyUnitClass && string.Equals(UnitClassKeys.mech, unit.dataKeyUnitClass.s) && DataShortcuts.sim.speedLimitUltraHeavy)
			{
				float speedMinimum = DataShortcuts.anim.mechRunSpeed - 1f;

				if (speedMinimum < unitSpeed)
				{
					var partRight = EquipmentUtility.GetPartInUnit(unit, "equipment_right", false, null);
					
					// While any part override is active, the previewed part is tested for the
					// heavyweight tag in place of the real right-hand part.
					if (partOverrideUsed)
						partRight = partOverrideEntity;
					
					if (partRight != null && EquipmentUtility.IsPartTaggedAs(partRight, "type_heavyweight"))
						unitSpeed = speedMinimum;
				}
			}

			return unitSpeed;
		}

		/// <summary>
		/// Builds dash distance from thruster power minus mass, adds the blueprint base, remaps the
		/// sum from the global distribution range onto the blueprint's min/max, then optionally
		/// reshapes it through a curve. Without a blueprint the result is 0.
		/// </summary>
		public static float DeriveDashDistance(PersistentEntity unit, Dictionary<string, float> statCache)
		{
			if (unit == null || !unit.hasDataLinkUnitBlueprint)
				return 0f;

			// Get relevant stats

			float massTotal = GetCachedStatForUnit("mass", statCache);
			float thrusterTotal = GetCachedStatForUnit("thruster_power", statCache);

			// Calculate raw distance with settings

			float massDash = thrusterTotal * DataShortcuts.sim.thrusterPowerToMassRatio;
			// Example: thruster power 50 with a ratio of 4 gives 200. Minus a mass of 150 leaves
			// 50, and a massToDashRatio of 0.1 turns that into 5.
			massDash = massDash - massTotal;
			massDash = massDash * DataShortcuts.sim.massToDashRatio;

			// Stat-based distance

			var unitBlueprint = unit.dataLinkUnitBlueprint.data;
			// Example continued: a blueprint base of 20 plus 5 gives a raw distance of 25 before
			// remapping.
			float unitDash = unitBlueprint.dashDistanceBase + massDash;
			
			// Zero thrust forces the raw distance to 0. The value still passes through both remaps
			// below, so the result is whatever they map 0 to.
			if (thrusterTotal <= 0)
				unitDash = 0f;

			// Distance range remap

			float rangeInMin = DataShortcuts.sim.dashDistanceDistributionMin;
			float rangeInMax = DataShortcuts.sim.dashDistanceDistributionMax;
			unitDash = UtilityMath.RemapToRange(unitDash, rangeInMin, rangeInMax, unitBlueprint.dashDistanceMin, unitBlueprint.dashDistanceMax);

			// Min-max curve remap

			var distributionCheck = DataShortcuts.sim.dashDistanceRemap;
			// The curve step is skipped when either the remap settings or their curve are null.
			var distributionCurve = distributionCheck != null ? distributionCheck.curve : null;

			if (distributionCurve != null)
			{
				// Unity's InverseLerp and Lerp both clamp, so after the curve step the distance
				// always lies within the blueprint's dash range.
				unitDash = Mathf.InverseLerp(unitBlueprint.dashDistanceMin, unitBlueprint.dashDistanceMax, unitDash);
				unitDash = distributionCurve.Evaluate(unitDash);
				unitDash = Mathf.Lerp(unitBlueprint.dashDistanceMin, unitBlueprint.dashDistanceMax, unitDash);
			}

			return unitDash;
		}

		/// <summary>
		/// Only gets the speed using mass and power stats.
		/// </summary>

		public static float DeriveSpeedFast(PersistentEntity unit)
		{
			// Get relevant stats

			float powerTotal = GetCachedStatForUnit("power", unit);
			float massTotal = GetCachedStatForUnit("mass", unit);

			// Same formula as DeriveSpeed but read from the unit's final totals, which include
			// multipliers and status offsets. It skips the null, blueprint and heavyweight checks,
			// so the unit must have a blueprint link.
			float massDifferential = powerTotal * DataShortcuts.sim.powerToMassRatio;
			massDifferential = massDifferential - massTotal;

			float massSpeedBoost = massDifferential * DataShortcuts.sim.massToSpeedRatio;

			// Stat-based movement speed

			var unitBlueprint = unit.dataLinkUnitBlueprint.data;
			return Mathf.Clamp(unitBlueprint.movementSpeedBase + massSpeedBoost, unitBlueprint.movementSpeedMin, unitBlueprint.movementSpeedMax);
		}

		/// <summary>
		/// This reads hp and barrier from the statCache passed in, so during a baseline rebuild it
		/// sees the baseline being built.
		/// </summary>
		public static float DeriveEHP(PersistentEntity unit, Dictionary<string, float> statCache)
		{
			// Returns 0 for a null unit, or when no drv_ehp stat definition exists. Otherwise it
			// sums hp and barrier from the given cache. Example: hp 400 and barrier 100 give 500.
			float ehp = 0f;

			var statData = DataMultiLinker<DataContainerUnitStat>.GetEntry("drv_ehp");

			if (unit == null || statData == null)
				return ehp;

			float hp = GetCachedStatForUnit("hp", statCache);
			float barrier = GetCachedStatForUnit("barrier", statCache);

			ehp = hp + barrier;

			return ehp;
		}

		/// <summary>
		/// Indexes the weight class list directly. A negative or too-large index gives null rather
		/// than throwing.
		/// </summary>
		public static DataContainerUnitPerformanceClass GetWeightClassFromIndex(int i)
		{
			var classes = DataMultiLinkerUnitPerformanceClass.classesWeight;
			if (i >= 0 && i < classes.Count)
				return classes[i];

			return null;
		}

		/// <summary>
		/// Classifies a mass against the weight class list; the speed and dash variants below do
		/// the same for their own lists. Callers in this class read .index from the result
		/// directly.
		/// </summary>
		public static DataContainerUnitPerformanceClass GetWeightClass(float mass)
		{
			return DataMultiLinkerUnitPerformanceClass.GetPerformanceClass(DataMultiLinkerUnitPerformanceClass.classesWeight, mass);
		}

		public static DataContainerUnitPerformanceClass GetSpeedClass(float speed)
		{
			return DataMultiLinkerUnitPerformanceClass.GetPerformanceClass(DataMultiLinkerUnitPerformanceClass.classesSpeed, speed);
		}

		public static DataContainerUnitPerformanceClass GetDashClass(float distance)
		{
			return DataMultiLinkerUnitPerformanceClass.GetPerformanceClass(DataMultiLinkerUnitPerformanceClass.classesDash, distance);
		}

		/// <summary>
		/// At or above the threshold the value is rounded to a whole number; below it, at most one
		/// decimal is shown and a trailing zero is dropped. Example: 123.6 gives "124", 12.34 gives
		/// "12.3" and 5.0 gives "5". Formatting uses the current culture's decimal separator.
		/// </summary>
		public static string GetValueText(float value, float roundingThreshold = 100f, bool appendPercentage = false)
		{
			string suffix = appendPercentage ? suffixPercentage : string.Empty;

			if (value >= roundingThreshold)
				return string.Format("{0}{1}", Mathf.RoundToInt(value), suffix);

			return string.Format("{0:0.#}{1}", value, suffix);
		}

		/// <summary>
		/// The "0.#" format on an int prints the plain integer, so this only adds the optional
		/// percentage suffix.
		/// </summary>
		public static string GetValueText(int value, bool appendPercentage = false)
		{
			string suffix = appendPercentage ? suffixPercentage : string.Empty;
			return string.Format("{0:0.#}{1}", value, suffix);
		}

		/// <summary>
		/// Arrow markers appended after a changed value. They are wrapped in bold tags and sit
		/// inside the color tag when coloring is on.
		/// </summary>
		public const string compSymbolIncrease = "[b]↾[/b]";
		public const string compSymbolDecrease = "[b]⇂[/b]";
		public const string colorTagEnd = "[-]";

		/// <summary>
		/// Colors are picked from the sign of the change and flipped by colorInverted. colorTagEnd
		/// closes whichever one was opened.
		/// </summary>
		public const string colorTagPositive = "[81d3ff]";
		public const string colorTagNegative = "[ff8181]";

		/// <summary>
		/// Appended right after the number when appendPercentage is set, before any arrow.
		/// </summary>
		public const string suffixPercentage = "[aa]%[ff]";

		/// <summary>
		/// Used to shorten the amount of space taken by numbers in response to changes.
		/// Rounding threshold separates "shortened" and "precise" values. If the value is equal to or greater than the threshold, no decimal places show up.
		/// </summary>

		public static string GetComparedValueText(float value, float valueCompared, float roundingThreshold = 100f, bool colorTagUsed = true, 
			bool colorInverted = false, bool appendPercentage = false)
		{
			// At or above the threshold both values are rounded and passed to the int overload, so
			// the comparison sees rounded numbers. Example: 150.4 against 150.2 both become 150
			// and show no arrow.
			if (value >= roundingThreshold)
				return GetComparedValueText(Mathf.RoundToInt(value), Mathf.RoundToInt(valueCompared), colorTagUsed, colorInverted, appendPercentage);

			float valueDelta = value - valueCompared;
			string valueString = value.ToString("0.#");
			string suffix = appendPercentage ? suffixPercentage : string.Empty;

			// Near-zero differences count as no change and return the bare value plus suffix, with
			// no color or arrow.
			if (UtilityMath.RoughlyEqual(valueDelta, 0f))
				return valueString + suffix;

			bool increase = valueDelta > 0f;

			if (colorTagUsed)
			{
				// Output order is color tag, value, suffix, arrow, end tag. With colorInverted
				// set, an increase takes the negative color and a decrease the positive one.
				if (increase)
					return (colorInverted ? colorTagNegative : colorTagPositive) + valueString + suffix + compSymbolIncrease + colorTagEnd;
				else
					return (colorInverted ? colorTagPositive : colorTagNegative) + valueString + suffix + compSymbolDecrease + colorTagEnd;
			}
			else
			{
				if (increase)
					return valueString + suffix + compSymbolIncrease;
				else
					return valueString + suffix + compSymbolDecrease;
			}
		}
		
		/// <summary>
		/// Used to shorten the amount of space taken by numbers in response to changes.
		/// </summary>

		public static string GetComparedValueText(int value, int valueCompared, bool colorTagUsed = true, bool colorInverted = false, bool appendPercentage = false)
		{
			// The int overload compares exactly, so any difference of 1 or more shows an arrow.
			float valueDelta = value - valueCompared;
			string valueString = value.ToString();
			string suffix = appendPercentage ? suffixPercentage : string.Empty;

			if (valueDelta == 0f)
				return valueString + suffix;

			bool increase = valueDelta > 0f;

			if (colorTagUsed)
			{
				if (increase)
					return (colorInverted ? colorTagNegative : colorTagPositive) + valueString + suffix + compSymbolIncrease + colorTagEnd;
				else
					return (colorInverted ? colorTagPositive : colorTagNegative) + valueString + suffix + compSymbolDecrease + colorTagEnd;
			}
			else
			{
				if (increase)
					return valueString + suffix + compSymbolIncrease;
				else
					return valueString + suffix + compSymbolDecrease;
			}
		}

		/// <summary>
		/// Sets only the text, through GetValueText with the percentage suffix off. No color tag is
		/// added here.
		/// </summary>
		public static void SetTextAndColor(this UILabel label, float value, float roundingThreshold = 100f)
		{
			label.text = DataHelperStats.GetValueText(value, roundingThreshold, false);
		}

		public static void SetTextAndColor(this UILabel label, int value)
		{
			label.text = DataHelperStats.GetValueText(value);
		}

		/// <summary>
		/// Uses the comparison defaults: colors on, not inverted, no percentage suffix.
		/// </summary>
		public static void SetTextFromComparison(this UILabel label, float value, float valueCompared, float roundingThreshold = 100f)
		{
			label.text = DataHelperStats.GetComparedValueText(value, valueCompared, roundingThreshold);
		}

		public static void SetTextFromComparison(this UILabel label, int value, int valueCompared)
		{
			label.text = DataHelperStats.GetComparedValueText(value, valueCompared);
		}

		public static string GetComparedSymbol(bool increase)
		{
			if (increase)
				return DataHelperStats.compSymbolIncrease;
			else
				return DataHelperStats.compSymbolDecrease;
		}

		/// <summary>
		/// A side counts as active only when its part exists and is neither destroyed nor wrecked.
		/// Inactive sides report empty category and icon strings rather than null.
		/// </summary>
		public static void GetEquipmentUIData(PersistentEntity unit, out bool leftActive, out string leftCategory, out string leftIcon,
			out bool rightActive, out string rightCategory, out string rightIcon)
		{
			var partLeft = EquipmentUtility.GetPartInUnit(unit, "equipment_left");
			leftActive = partLeft != null && !partLeft.isDestroyed && !partLeft.isWrecked;
			leftCategory = string.Empty;
			leftIcon = string.Empty;

			if (leftActive)
			{
				leftCategory = DataHelperEquipment.GetEquipmentGroupName(partLeft);
				leftIcon = DataHelperEquipment.GetEquipmentGroupIcon(partLeft);
			}

			var partRight = EquipmentUtility.GetPartInUnit(unit, "equipment_right");
			rightActive = partRight != null && !partRight.isDestroyed && !partRight.isWrecked;
			rightCategory = string.Empty;
			rightIcon = string.Empty;

			if (rightActive)
			{
				rightCategory = DataHelperEquipment.GetEquipmentGroupName(partRight);
				rightIcon = DataHelperEquipment.GetEquipmentGroupIcon(partRight);
			}
		}

		/// <summary>
		/// Circumvents stat caching to get a stat value based on current equipment statistics. Mainly good for predictive calculations, for instance in the UI.
		/// </summary>

		public static float GetFinalStatForUnit(string key, PersistentEntity unit, HashSet<EquipmentEntity> parts = null)
		{
			// Derived stats are computed from the unit's stored baseline, so they reflect the last
			// cache refresh. Regular stats are evaluated fresh: each socket's part is run through
			// GetFinalStatForPart and the results are summed, then the unit min/max bounds are
			// applied. An empty socket contributes 0, because GetFinalStatForPart returns 0 for a
			// null part.
			float value = 0f;

			var stat = DataMultiLinker<DataContainerUnitStat>.GetEntry(key);

			if (stat == null)
			{
				Debug.LogError("Failed to calculate stat " + key + " for unit " + unit.nameInternal.s + ": couldn't find it in the library");
				return value;
			}

			if (unit == null)
			{
				Debug.LogError("Failed to calculate stat " + key + ": null unit entity");
				return value;
			}

			// If derived, get it and stop -- there is no point setting anything directly for derived, and iterating parts is wasted time

			if (stat.derived)
			{
				if (!derivedStatCalculations.ContainsKey(key))
				{
					Debug.LogWarning("Failed to find calculation for derived stat " + key);
					return value;
				}

				var calculationDerived = derivedStatCalculations[key];
				// Reads statCacheUnit without a presence check, so the unit must already have a
				// stat cache component.
				var statCache = unit.statCacheUnit.totalsBaseline;
				value = calculationDerived.Invoke(unit, statCache);
				return value;
			}

			// Regular stats need to be evaluated via contributions from subsystem sources

			if (parts == null)
				parts = EquipmentUtility.GetPartsInUnit(unit);

			if (parts != null)
			{
				var sockets = DataHelperUnitEquipment.GetSockets();

				foreach (var socket in sockets)
				{
					var partInSocket = EquipmentUtility.GetPartInUnit(unit, socket, false, parts);

					// While previewing, the browsed part is evaluated in place of whatever
					// occupies the override socket.
					if (partOverrideUsed && string.Equals(partOverrideSocket, socket))
						partInSocket = partOverrideEntity;
					
					value += GetFinalStatForPart(key, partInSocket);
				}
			}

			// Unit bounds apply to the summed value, after per-part bounds were applied inside
			// GetFinalStatForPart.
			if (stat.minInUnit != null)
				value = Mathf.Max(stat.minInUnit.f, value);

			if (stat.maxInUnit != null)
				value = Mathf.Min(stat.maxInUnit.f, value);

			return value;
		}

		/// <summary>
		/// A null cache or empty key logs an error and returns 0. A key missing from the cache
		/// returns 0 silently, so an absent stat reads the same as a stat of zero.
		/// </summary>
		public static float GetCachedStatForUnit(string key, Dictionary<string, float> statCache)
		{
			if (statCache == null)
			{
				Debug.LogError("Failed to get total from stat cache for key " + key + ": no cache found");
				return 0f;
			}

			if (string.IsNullOrEmpty(key))
			{
				Debug.LogError("Failed to get total from stat cache: null stat key");
				return 0f;
			}

			if (!statCache.ContainsKey(key))
			{
				return 0f;
			}

			return statCache[key];
		}

		/// <summary>
		/// Gets cached stat from unit. Note that the unit entity is not the unit combat entity -- ie. the unit is persistent, not combat. Use the other method if you already have the extracted stats dictionary.
		/// </summary>

		public static float GetCachedStatForUnit(string key, PersistentEntity unit, bool overrideUsed = false, bool baseline = false)
		{
			// With overrideUsed set, the shared override cache is read and the unit argument is
			// ignored. That cache is only filled by RefreshStatCacheForUnit with
			// refreshIntoOverride. The baseline flag picks the sums before persistent multipliers
			// and status offsets; otherwise the final totals are read.
			Dictionary<string, float> statCache = null;

			if (overrideUsed)
            {
				statCache = baseline ? unitStatCacheOverride.totalsBaseline : unitStatCacheOverride.totals;
            }
			else
            {
				if (unit == null)
				{
					Debug.LogError("Failed to get total from stat cache for key " + key + ": null unit entity");
					return 0f;
				}

				if (!unit.isUnitTag)
				{
					Debug.LogError("Failed to get total from stat cache for key " + key + " from entity " + unit.nameInternal.s + ": given entity is not a unit");
					return 0f;
				}

				if (!unit.hasStatCacheUnit)
				{
					Debug.LogError("Failed to get total from stat cache for key " + key + " from unit " + unit.nameInternal.s + ": no cache found");
					return 0f;
				}

				statCache = baseline ? unit.statCacheUnit.totalsBaseline : unit.statCacheUnit.totals;
			}

			return GetCachedStatForUnit(key, statCache);
		}

		/// <summary>
		/// A null part quietly returns 0, unlike a non-part entity or a missing cache, which both
		/// log errors. A missing key returns 0 silently.
		/// </summary>
		public static float GetCachedStatForPart(string key, EquipmentEntity part)
		{
			if (string.IsNullOrEmpty(key))
			{
				Debug.LogError("Failed to get total from stat cache: null stat key");
				return 0f;
			}

			if (part == null)
				return 0f;

			if (!part.isPart)
			{
				Debug.LogError("Failed to get total from stat cache for key " + key + " from entity " + part.nameInternal.s + ": given entity is not a part");
				return 0f;
			}

			if (!part.hasStatCache)
			{
				Debug.LogError("Failed to get total from stat cache for key " + key + " from part " + part.nameInternal.s + ": no cache found");
				return 0f;
			}

			var stats = part.statCache.totals;

			if (!stats.ContainsKey(key))
				return 0f;

			return stats[key];
		}

		/// <summary>
		/// The level is levelForced when it is 1 or more, else the parent part's level, else 1. A
		/// null entity or a non-subsystem returns 0 with valid false.
		/// </summary>
		public static float GetFinalStatForSubsystem(string key, EquipmentEntity subsystem, out bool valid, int levelForced = -1, 
			DataContainerUnitStat stat = null, float statMultiplier = 1f)
		{
			valid = false;
			float value = 0f;

			if (subsystem == null || !subsystem.isSubsystem)
				return value;

			var subsystemBlueprint = subsystem.dataLinkSubsystem.data;

			int level = 1;

			if (levelForced >= 1)
            {
				level = levelForced;
			}
			else if (subsystem.hasSubsystemParentPart)
            {
				var partEntity = EquipmentUtility.GetSubsystemParentPart(subsystem);

				if (partEntity != null && partEntity.hasLevel)
					level = partEntity.level.i;
			}

			return GetFinalStatForSubsystemBlueprint(key, subsystemBlueprint, out valid, level, stat, statMultiplier);
		}

		/// <summary>
		/// Skips the hardpoint check and discards the validity flag. Use it when a blueprint has to
		/// be evaluated outside any hardpoint context.
		/// </summary>
		public static float GetFinalStatForSubsystemBlueprintUnchecked(string key, DataContainerSubsystem subsystemBlueprint, int level = 1, 
			DataContainerUnitStat stat = null, float statMultiplier = 1f)
		{
			return GetFinalStatForSubsystemBlueprint(key, subsystemBlueprint, out bool valid, level, stat, statMultiplier, false);
		}

		/// <summary>
		/// Returns 0 with valid false when the blueprint is null, the stat key is unknown, or the
		/// subsystem lacks the key. With hardpointCheck on, it also does so when the first
		/// processed hardpoint has no hardpoint data or that data is marked visual. Stats that
		/// target something other than Self return the raw configured value, with no multiplier,
		/// level or scale, because they act as modifiers on other subsystems.
		/// </summary>
		public static float GetFinalStatForSubsystemBlueprint(string key, DataContainerSubsystem subsystemBlueprint, out bool valid, int level = 1, 
			DataContainerUnitStat stat = null, float statMultiplier = 1f, bool hardpointCheck = true)
		{
			valid = false;
			float value = 0f;

			if (subsystemBlueprint == null)
				return value;

			if (stat == null)
			{
				stat = DataMultiLinker<DataContainerUnitStat>.GetEntry(key, false);
			}

			if (stat == null)
				return value;

			if (hardpointCheck)
			{
				var subsystemHardpoints = subsystemBlueprint.hardpointsProcessed;
				// Only the first processed hardpoint is consulted; any further hardpoints play no
				// part in this check.
				string subsystemHardpointMain = subsystemHardpoints != null && subsystemHardpoints.Count > 0 ? System.Linq.Enumerable.First(subsystemHardpoints) : null;
				var subsystemHardpointDataLink = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(subsystemHardpointMain, false);

				if (subsystemHardpointDataLink == null || subsystemHardpointDataLink.visual)
					return value;
			}

			if (!subsystemBlueprint.statsProcessed.TryGetValue(key, out var subsystemStats))
				return value;

			value = subsystemStats.value;

			// If targetted to something other than the subsystem's host part, just return value

			if (subsystemStats.targetMode != (int)SubsystemTargetType.Self)
			{
				valid = true;
				return value;
			}

			// Self targeted stats can be modified by other things

			float statScale = stat.scale != null ? stat.scale.f : 1f;
			// Example: value 10, multiplier 1, level 3 and linear growth of 0.1 give 10 + 10×0.1×2
			// = 12. A stat scale of 2 then gives 24.
			value *= statMultiplier;

			// The presence of increasePerLevel only enables leveling. The growth rate itself comes
			// from the global simulation settings.
			if (stat.increasePerLevel != null)
				value = ApplyLevelToStat(value, level);

			value *= statScale;

			valid = true;
			
			return value;
		}

		/// <summary>
		/// Leaves the value unchanged when part levels are disabled. The level is clamped to
		/// 1..partLevelLimit and a negative increase is treated as 0, so level 1 never changes the
		/// value.
		/// </summary>
		public static float ApplyLevelToStat(float value, int level)
		{
			var sim = DataShortcuts.sim;

			if (!sim.partLevelUsed)
				return value;
			
			level = Mathf.Clamp(level, 1, sim.partLevelLimit);

			float increase = Mathf.Max(0f, sim.partLevelIncrease);
			float increaseMultiplier;
			
			if (sim.partLevelExponential)
			{
				// Exponential increase

				increaseMultiplier = Mathf.Pow(1f + increase, level - 1);
				// Exponential growth compounds per level. Example: an increase of 0.1 at level 4
				// multiplies by 1.1³ ≈ 1.331.
				value = value * increaseMultiplier;
			}
			else
			{
				// Linear increase

				float increaseLevels = level - 1;
				// Linear growth adds increase × (level − 1) of the original value. Example: 0.1 at
				// level 4 adds 30%, for 1.3× in total.
				increaseMultiplier = (value * increase) * increaseLevels;
				value = value + increaseMultiplier;
			}

			return value;
		}

		/// <summary>
		/// Result buffers shared by GetStatDataInPart and GetStatDataInSubsystem. A part call and a
		/// subsystem call with the same flag overwrite each other's list. The secondary buffer
		/// exists so two results can be held at once.
		/// </summary>
		private static List<DataContainerUnitStat> statDataInPart = new List<DataContainerUnitStat>();
		private static List<DataContainerUnitStat> statDataInPartSecondary = new List<DataContainerUnitStat>();

		/// <summary>
		/// Key-set buffers for the matching GetStatKeys methods, shared and aliased in the same way
		/// as the lists above.
		/// </summary>
		private static HashSet<string> statKeysInPart = new HashSet<string>();
		private static HashSet<string> statKeysInPartSecondary = new HashSet<string>();

		/// <summary>
		/// Gathers stat definitions for every key found in the part's subsystems, skipping keys
		/// absent from the stat library. When sort is set they are ordered by ascending uiPriority.
		/// </summary>
		public static List<DataContainerUnitStat> GetStatDataInPart(EquipmentEntity part, out HashSet<string> keys, bool sort = false, 
			bool useSecondaryCollection = false)
		{
			var result = useSecondaryCollection ? statDataInPartSecondary : statDataInPart;
			result.Clear();

			// Keys are computed before the part check, so for a null part the caller still
			// receives the cleared, empty key set.
			keys = GetStatKeysInPart(part, useSecondaryCollection);

			if (part == null || !part.isPart)
				return result;

			foreach (var key in keys)
			{
				var statData = DataMultiLinker<DataContainerUnitStat>.GetEntry(key);

				if (statData != null)
					result.Add(statData);
			}

			if (!sort)
				return result;

			result.Sort((DataContainerUnitStat x, DataContainerUnitStat y) =>
			{
				return x.uiPriority.CompareTo(y.uiPriority);
			});

			return result;
		}

		/// <summary>
		/// Builds the union of processed stat keys across all subsystems in the part, whatever
		/// their target mode. A subsystem with no processed stats adds nothing.
		/// </summary>
		public static HashSet<string> GetStatKeysInPart(EquipmentEntity part, bool useSecondaryCollection = false, bool allowTargeted = false)
		{
			var result = useSecondaryCollection ? statKeysInPartSecondary : statKeysInPart;
			result.Clear();

			if (part == null || !part.isPart)
				return result;

			// Find all stat entries

			var subsystems = EquipmentUtility.GetSubsystemsInPart(part);

			foreach (var subsystem in subsystems)
			{
				var subsystemData = subsystem.dataLinkSubsystem.data;
				var sp = subsystemData.statsProcessed;

				if (sp != null)
				foreach (var kvp in sp)
				{
					string key = kvp.Key;

					if (!result.Contains(key))
						result.Add(key);
				}
			}

			return result;
		}

		/// <summary>
		/// Same as GetStatDataInPart but for one subsystem. It writes into the same buffers, so it
		/// invalidates a part result taken with the same flag.
		/// </summary>
		public static List<DataContainerUnitStat> GetStatDataInSubsystem(EquipmentEntity subsystem, out HashSet<string> keys, bool sort = false,
			bool useSecondaryCollection = false)
		{
			var result = useSecondaryCollection ? statDataInPartSecondary : statDataInPart;
			result.Clear();

			keys = GetStatKeysInSubsystem(subsystem, useSecondaryCollection);

			if (subsystem == null || !subsystem.isSubsystem)
				return result;

			foreach (var key in keys)
			{
				var statData = DataMultiLinker<DataContainerUnitStat>.GetEntry(key);

				if (statData != null)
					result.Add(statData);
			}

			if (!sort)
				return result;

			result.Sort((DataContainerUnitStat x, DataContainerUnitStat y) =>
			{
				return x.uiPriority.CompareTo(y.uiPriority);
			});

			return result;
		}

		/// <summary>
		/// Lists a single subsystem's processed stat keys. A null entity, a non-subsystem or no
		/// processed stats give the cleared set.
		/// </summary>
		public static HashSet<string> GetStatKeysInSubsystem(EquipmentEntity subsystem, bool useSecondaryCollection = false, bool allowTargeted = false)
		{
			var result = useSecondaryCollection ? statKeysInPartSecondary : statKeysInPart;
			result.Clear();

			if (subsystem == null || !subsystem.isSubsystem)
				return result;

			var subsystemData = subsystem.dataLinkSubsystem.data;
			var sp = subsystemData.statsProcessed;

			if (sp == null)
				return result;
			
			foreach (var kvp in sp)
			{
				string key = kvp.Key;

				if (!result.Contains(key))
					result.Add(key);
			}

			return result;
		}

		/// <summary>
		/// Modifier outputs keyed by the subsystem that produced them. Both are cleared at the
		/// start of each GetFinalStatForPart and filled with Dictionary.Add, which throws on a
		/// repeated key.
		/// </summary>
		private static Dictionary<EquipmentEntity, float> statModifiersAdditive = new Dictionary<EquipmentEntity, float>();
		private static Dictionary<EquipmentEntity, float> statModifiersMultiplicative = new Dictionary<EquipmentEntity, float>();

		/// <summary>
		/// Self-targeted outputs keyed by subsystem entity id; these are the values modifiers act
		/// on.
		/// </summary>
		private static Dictionary<int, float> statOutputs = new Dictionary<int, float>();
		/// <summary>
		/// Snapshot of statOutputs taken before any modifier runs, so additive modifiers scale from
		/// unmodified values.
		/// </summary>
		private static Dictionary<int, float> statOutputsUnmodified = new Dictionary<int, float>();
		/// <summary>
		/// A separate copy of the output keys, so modifier loops can write into statOutputs without
		/// enumerating the dictionary they are changing.
		/// </summary>
		private static HashSet<int> statOutputsKeys = new HashSet<int>();

		/// <summary>
		/// Resolves the stat definition when none is passed, then delegates. A null or non-part
		/// entity returns 0 quietly; an unknown stat logs an error.
		/// </summary>
		public static float GetFinalStatForPart(string key, EquipmentEntity part, int levelForced = -1, DataContainerUnitStat stat = null, 
			bool evaluateFullUnit = true)
		{
			float value = 0f;

			if (part == null || !part.isPart)
				return value;

			if (stat == null)
				stat = DataMultiLinker<DataContainerUnitStat>.GetEntry(key, false);

			if (stat == null)
			{
				Debug.LogError("Failed to calculate stat " + key + ": couldn't find it in the library");
				return value;
			}

			return GetFinalStatForPart(stat, part, levelForced, evaluateFullUnit);
		}

		/// <summary>
		/// When the part sits in a unit and evaluateFullUnit is set, subsystems from every part of
		/// the unit are scanned, so modifiers hosted elsewhere can reach this part. Otherwise only
		/// the part's own subsystems are scanned. Self outputs are summed, additive modifiers are
		/// applied, then multiplicative ones, then optional averaging and pinpoint replacement,
		/// then part bounds.
		/// </summary>
		public static float GetFinalStatForPart(DataContainerUnitStat stat, EquipmentEntity part, int levelForced = -1, bool evaluateFullUnit = true)
		{
			float value = 0f;

			if (stat == null)
			{
				Debug.LogError("Failed to calculate stat: received null stat data container");
				return value;
			}

			string key = stat.key;

			// A part without a parent unit, such as one in storage, is evaluated on its own, and
			// the unit-based socket and ownership checks below are skipped.
			var unit = part.hasPartParentUnit ? IDUtility.GetPersistentEntity(part.partParentUnit.persistentID) : null;
			bool evaluateFromUnit = unit != null;

			HashSet<EquipmentEntity> subsystems = null;

			if (evaluateFromUnit && evaluateFullUnit)
				subsystems = EquipmentUtility.GetSubsystemsInUnit(unit);
			else
				subsystems = EquipmentUtility.GetSubsystemsInPart(part);

			// Always 1 here; it is forwarded so GetFinalStatForSubsystem can scale self-targeted
			// outputs.
			float statMultiplier = 1f;
			// Counts the accepted self-targeted outputs. It is the divisor when the stat averages
			// across subsystems.
			int subsystemsWithTarget = 0;

			statModifiersAdditive.Clear();
			statModifiersMultiplicative.Clear();

			statOutputsUnmodified.Clear();
			statOutputs.Clear();
			statOutputsKeys.Clear();

			// When several pinpoint modifiers match, the last one scanned wins, and it replaces
			// the summed result entirely.
			bool pinpoint = false;
			float pinpointValue = 0f;

			// Self = original value, modified by part and unit if applicable

			foreach (var subsystemInSet in subsystems)
			{
				var subsystem = subsystemInSet;
				var subsystemParentPart = subsystem.subsystemParentPart;
				int subsystemParentPartID = subsystemParentPart.equipmentID;
				var subsystemParentHardpoint = subsystemParentPart.hardpoint;

				// The swap is decided by the socket of the part being evaluated and the scanned
				// subsystem's parent hardpoint. The preview subsystem's blueprint then supplies
				// the value and the target data.
				if (subsystemOverrideUsed && evaluateFromUnit && part.partParentUnit.socket == subsystemOverrideSocket && 
					subsystemParentHardpoint == subsystemOverrideHardpoint)
				{
					subsystem = subsystemOverrideEntity;
				}

				// Non-self stats come back raw from this call. Self stats come back already
				// leveled and scaled.
				float statSubsystemOutput = GetFinalStatForSubsystem(key, subsystem, out var valid, levelForced, stat, statMultiplier);

				if (!valid)
					continue;

				// The indexer below cannot miss: valid is only true after the key was found in
				// statsProcessed.
				var stats = subsystem.dataLinkSubsystem.data.statsProcessed;

				var statSub = stats[key];

				// Collect self-targeted stat

				if (statSub.targetMode == (int)SubsystemTargetType.Self)
				{
					// When evaluating inside a unit, self stats from subsystems on other parts are
					// skipped, so each part sums only its own subsystems' base outputs.
					if (!evaluateFromUnit || subsystemParentPartID == part.id.id)
					{
						statOutputs.Add(subsystem.id.id, statSubsystemOutput);
						subsystemsWithTarget += 1;
					}

					continue;
				}

				// Apply modifier or pinpoint target

				bool targetSocketUsed = !string.IsNullOrEmpty(statSub.targetSocket);
				// The target fields choose the scope: no hardpoint and no socket means the host
				// part; a socket alone means the part in that socket; a hardpoint means a specific
				// hardpoint, optionally limited to a socket.
				bool targetHardpointUsed = !string.IsNullOrEmpty(statSub.targetHardpoint);

				// If no target hardpoint is specified, the modifier applies to the part hosting the subsystem
				//  or to the part in the target socket

				if (!targetHardpointUsed)
				{
					// Host-part scope: the part's blueprint must list the subsystem's hardpoint
					// and, inside a unit, the subsystem must belong to this part.
					if (!targetSocketUsed)
					{
						// Applies to subsystem hardpoint owner (part)

						if (part.partBlueprint.hardpoints.Contains(subsystemParentHardpoint) && 
							(!evaluateFromUnit || subsystemParentPartID == part.id.id))
						{
							if (statSub.targetMode == (int)SubsystemTargetType.Add)
								statModifiersAdditive.Add(subsystem, statSubsystemOutput);
							else if (statSub.targetMode == (int)SubsystemTargetType.Multiply)
								statModifiersMultiplicative.Add(subsystem, statSubsystemOutput);
							else if (statSub.targetMode == (int)SubsystemTargetType.Pinpoint)
							{
								pinpoint = true;
								pinpointValue = statSubsystemOutput;
							}
						}

						continue;
					}
					else
					{
						// Socket scope: inside a unit, the part must occupy the target socket
						// (case-insensitive match). In every case its blueprint must list that
						// socket.
						if (!evaluateFromUnit || string.Equals(part.partParentUnit.socket, statSub.targetSocket, StringComparison.OrdinalIgnoreCase))
						{
							if (part.partBlueprint.sockets.Contains(statSub.targetSocket))
							{
								if (statSub.targetMode == (int)SubsystemTargetType.Add)
									statModifiersAdditive.Add(subsystem, statSubsystemOutput);
								else if (statSub.targetMode == (int)SubsystemTargetType.Multiply)
									statModifiersMultiplicative.Add(subsystem, statSubsystemOutput);
								else if (statSub.targetMode == (int)SubsystemTargetType.Pinpoint)
								{
									pinpoint = true;
									pinpointValue = statSubsystemOutput;
								}
							}
						}
					}
				}
				else
				{
					// Hardpoint scope: with a socket, the part must sit in it and its blueprint
					// must list it. Without a socket, the modifying subsystem must belong to this
					// part. The target hardpoint must then exist on the part's blueprint.
					if (targetSocketUsed)
					{
						if (evaluateFromUnit && !string.Equals(part.partParentUnit.socket, statSub.targetSocket, StringComparison.OrdinalIgnoreCase))
							continue;

						if (!part.partBlueprint.sockets.Contains(statSub.targetSocket))
							continue;
					}
					else
					{
						if (evaluateFromUnit && subsystemParentPartID != part.id.id)
							continue;
					}

					// Applies to specific hardpoint at specific socket (or any socket if socket is not specified)

					bool hardpointValid = part.partBlueprint.hardpoints.Contains(statSub.targetHardpoint);

					if (hardpointValid)
					{
						if (statSub.targetMode == (int)SubsystemTargetType.Add)
							statModifiersAdditive.Add(subsystem, statSubsystemOutput);
						else if (statSub.targetMode == (int)SubsystemTargetType.Multiply)
							statModifiersMultiplicative.Add(subsystem, statSubsystemOutput);
						else if (statSub.targetMode == (int)SubsystemTargetType.Pinpoint)
						{
							pinpoint = true;
							pinpointValue = statSubsystemOutput;
						}
					}
				}
			}

			// Backup self-targeted values to be used as base values for stat target modifiers

			foreach (var kvp in statOutputs)
			{
				// Example: base 10 with two additive modifiers of 0.5 gives 10 + 5 + 5 = 20. Both
				// add half of the snapshot, so they do not compound to 22.5.
				statOutputsKeys.Add(kvp.Key);
				statOutputsUnmodified.Add(kvp.Key, kvp.Value);
			}

			// Apply additive and multiply modifiers

			foreach (var kvp in statModifiersAdditive)
			{
				var subsystemModifier = kvp.Key;
				float modifierStrength = kvp.Value;

				var generalStatData = subsystemModifier.dataLinkSubsystem.data.statsProcessed[key];

				// A modifier without a target hardpoint applies to every collected self output,
				// each scaled by its own unmodified value.
				if (string.IsNullOrEmpty(generalStatData.targetHardpoint))
				{
					// Modifier applies to all self-targeted stats of other subsystems

					foreach (var subsystemConfig in statOutputsKeys)
					{
						float statFull = statOutputs[subsystemConfig];
						float statUnmodified = statOutputsUnmodified[subsystemConfig];
						statOutputs[subsystemConfig] = statFull + (statUnmodified * modifierStrength);
					}

					continue;
				}

				// Modifier applies to the self-targeted stat of the subsystem in the target hardpoint

				var subsystemModifierTarget = EquipmentUtility.GetSubsystemInPart(part, generalStatData.targetHardpoint);
				// A targeted modifier changes only the self output of the subsystem in that
				// hardpoint of this part. If that subsystem has no output for the stat, the
				// modifier is dropped.
				int subsystemModifierTargetID = subsystemModifierTarget != null ? subsystemModifierTarget.id.id : IDUtility.invalidID;

				if (subsystemModifierTarget != null && statOutputs.ContainsKey(subsystemModifierTargetID))
				{
					float statFull = statOutputs[subsystemModifierTargetID];
					float statUnmodified = statOutputsUnmodified[subsystemModifierTargetID];
					statOutputs[subsystemModifierTargetID] = statFull + (statUnmodified * modifierStrength);
				}
			}

			// Multipliers run after all additive modifiers and act on the current value, so they
			// compound. Example: 10 plus 0.5 additive gives 15, then ×2 gives 30; a second ×2
			// gives 60.
			foreach (var kvp in statModifiersMultiplicative)
			{
				var subsystemModifier = kvp.Key;
				float modifierStrength = kvp.Value;

				var generalStatData = subsystemModifier.dataLinkSubsystem.data.statsProcessed[key];

				if (string.IsNullOrEmpty(generalStatData.targetHardpoint))
				{
					// Modifier applies to all self-targeted stats of other subsystems

					foreach (var subsystemConfig in statOutputsKeys)
					{
						float statFull = statOutputs[subsystemConfig];
						statOutputs[subsystemConfig] = statFull * modifierStrength;
					}

					continue;
				}

				// Modifier applies to the self-targeted stat of the subsystem in the target hardpoint

				var subsystemModifierTarget = EquipmentUtility.GetSubsystemInPart(part, generalStatData.targetHardpoint);
				int subsystemModifierTargetID = subsystemModifierTarget != null ? subsystemModifierTarget.id.id : IDUtility.invalidID;

				if (subsystemModifierTarget != null && statOutputs.ContainsKey(subsystemModifierTargetID))
				{
					float statFull = statOutputs[subsystemModifierTargetID];
					statOutputs[subsystemModifierTarget.id.id] = statFull * modifierStrength;
				}
			}

			// Add up the modified outputs

			foreach (var kvp in statOutputs)
			{
				// With no self outputs the sum is 0. Modifiers alone never create a value, only
				// pinpoint can.
				value += kvp.Value;
			}

			// Average the modifiers if they target stats of the subsystems and there were subsystems actually processed

			if (stat.averageSubsystemMultipliers && subsystemsWithTarget > 0)
			{
				// Example: self outputs of 10, 20 and 30 average to 20 instead of summing to 60.
				value = value / subsystemsWithTarget;
			}

			// Overriding modifier

			if (pinpoint)
			{
				// Pinpoint overrides the sum and the average but still passes through the part
				// bounds below.
				value = pinpointValue;
			}

			// Apply local bounds

			if (stat.minInPart != null)
				value = Mathf.Max(stat.minInPart.f, value);

			// The minimum bound is applied first and the maximum second, so if min exceeds max the
			// result equals max.
			if (stat.maxInPart != null)
				value = Mathf.Min(stat.maxInPart.f, value);

			return value;
		}
		
		/// <summary>
		/// Only parts that are not destroyed, have a normalized integrity and carry the damageable
		/// tag count. Wrecked parts are still included. Max HP is floored at 1, so a unit with no
		/// such parts reports 0 of 1. Example: 100 HP at 0.5 plus 200 HP at full gives 250/300 ≈
		/// 0.83.
		/// </summary>
		public static void GetUnitIntegrityValues(PersistentEntity unit, out float hpCurrent, out float hpMax, out float hpNormalized, out int socketsUsed)
		{
			hpCurrent = 0f;
			hpMax = 0f;
			hpNormalized = 0f;
			socketsUsed = 0;

			if (unit == null || !unit.isUnitTag)
				return;
			
			var parts = EquipmentUtility.GetPartsInUnit(unit);

			// Get current/max from all parts to make a combined bar. HP-utilizing parts only

			foreach (var part in parts)
			{
				if (part == null || part.isDestroyed || !part.hasIntegrityNormalized)
					continue;
				
				bool damageable = EquipmentUtility.IsPartTaggedAs(part, "type_damageable");

				if (!damageable)
					continue;

				float hp = GetCachedStatForPart("hp", part);
				hpMax += hp;
				hpCurrent += part.integrityNormalized.f * hp;
				socketsUsed += 1;
			}

			hpMax = Mathf.Max(1f, hpMax);
			hpNormalized = Mathf.Clamp01(hpCurrent / hpMax);
		}

		/// <summary>
		/// Same part filter as the integrity values, but barrier is added with its own normalized
		/// fill. The max is rounded to an integer, then floored at 1. Example: 100 HP at 0.5 and
		/// barrier 50 at full give 100/150 ≈ 0.67.
		/// </summary>
		public static void GetUnitEHP(PersistentEntity unit, out float ehpCurrent, out float ehpMax, out float ehpNormalized, out int socketsUsed)
		{
			ehpCurrent = 0f;
			ehpMax = 0f;
			ehpNormalized = 0f;
			socketsUsed = 0;

			if (unit == null || !unit.isUnitTag)
				return;

			var parts = EquipmentUtility.GetPartsInUnit(unit);

			// Get current/max from all parts to make a combined bar. HP-utilizing parts only

			foreach (var part in parts)
			{
				if (part == null || part.isDestroyed || !part.hasIntegrityNormalized)
					continue;

				bool damageable = EquipmentUtility.IsPartTaggedAs(part, "type_damageable");

				if (!damageable)
					continue;

				float hp = GetCachedStatForPart("hp", part);
				float barrier = GetCachedStatForPart("barrier", part);

				ehpMax += hp + barrier;
				ehpCurrent += (hp * part.integrityNormalized.f) + (barrier * part.barrierNormalized.f);
				socketsUsed += 1;
			}

			ehpMax = Mathf.Max(1f, Mathf.RoundToInt(ehpMax));
			ehpNormalized = Mathf.Clamp01(ehpCurrent / ehpMax);
		}

		/// <summary>
		/// A bunch of methods related to arithmetical average of part levels and ratings for units. Threat uses average level, not average rating.
		/// </summary>

		public static float GetAverageUnitRating(PersistentEntity unit)
		{
			// A part without a rating counts as 1, and the average is floored at 1. A null unit, a
			// non-unit or a unit with no parts gives 1. Example: ratings 3 and 2 plus one unrated
			// part give 6/3 = 2.
			if (unit == null || !unit.isUnitTag)
				return 1f;

			var parts = EquipmentUtility.GetPartsInUnit(unit);
			float ratingTotal = 0f;
			int count = 0;

			foreach (var part in parts)
			{
				ratingTotal += part.hasRating ? part.rating.i : 1;
				count += 1;
			}

			if (count <= 0)
				return 1f;

			return Mathf.Max(1f, ratingTotal / count);
		}

		/// <summary>
		/// The part-based mode averages the level of every part, with the override substituted by
		/// socket. The socket-based mode walks every socket definition: an empty, wrecked or
		/// destroyed socket counts as level 1 only if it is level-critical, and is skipped
		/// otherwise. Example: level 5 in one socket, an empty critical socket and an empty
		/// optional one give (5+1)/2 = 3.
		/// </summary>
		public static float GetAverageUnitLevel(PersistentEntity unit, bool socketBasedIteration = false)
		{
			if (unit == null || !unit.isUnitTag)
				return 1f;

			float levelTotal = 0f;
			int count = 0;

			var parts = EquipmentUtility.GetPartsInUnit(unit);

			if (socketBasedIteration)
			{
				// Precaution: if the unit misses any of the essential parts, factor them in as 1 star parts so the unit level
				//  is lower than a plain part-based average

				var datalinks = DataMultiLinker<DataContainerPartSocket>.GetDataList();

				foreach (var datalink in datalinks)
				{
					if (datalink == null)
						continue;

					string socket = datalink.key;
					bool required = datalink.levelCritical;
					var partInSocket = EquipmentUtility.GetPartInUnit(unit, socket, false, parts);

					if (partOverrideUsed && partOverrideSocket == socket)
						partInSocket = partOverrideEntity;

					if (partInSocket == null || partInSocket.isWrecked || partInSocket.isDestroyed)
					{
						if (required)
						{
							count += 1;
							levelTotal += 1f;
						}

						continue;
					}

					levelTotal += GetAveragePartLevel(partInSocket);
					count += 1;
				}
			}
			else
			{
				foreach (var part in parts)
				{
					var partActive = part;

					if (partOverrideUsed && part.partParentUnit.socket == partOverrideSocket)
						partActive = partOverrideEntity;

					levelTotal += GetAveragePartLevel(partActive);
					count += 1;
				}
			}

			// Make a final float based on total and part count

			if (count > 0)
				return levelTotal / count;

			// Nothing counted, such as a unit with no parts, falls back to level 1.
			return 1f;
		}

		/// <summary>
		/// Linear in average level. Example: level 1 gives 25 and level 4 gives 40.
		/// </summary>
		public static float GetUnitThreat(float averageLevel)
		{
			return 20f * (1f + 0.25f * averageLevel);
		}

		/// <summary>
		/// Despite averaging callers, this is one part's level. Null, non-part or level-less
		/// entities count as 1.
		/// </summary>
		public static float GetAveragePartLevel(EquipmentEntity part)
		{
			if (part == null)
				return 1f;

			if (!part.isPart || !part.hasLevel)
				return 1f;

			return part.level.i;
		}

		/// <summary>
		/// Builds a color key from the rounded level, with a highlight or fill suffix.
		/// </summary>
		public static Color GetRatingColor(int averageLevelRounded, bool highlight = false)
		{
			if (highlight)
				return DataHelperUI.GetColor("rating_" + averageLevelRounded + "_highlight");

			return DataHelperUI.GetColor("rating_" + averageLevelRounded + "_fill");
		}

		public static Color GetLoadoutColor(int rating, int variant = 0)
		{
			return DataHelperUI.GetColor("loadout_r" + rating + "_v" + variant);
		}

		/// <summary>
		/// Builds a level label from blocks and a number. Example: 3.4 with defaults gives three
		/// blocks, a space and "L3.4". With invert it gives "L3.4" then the blocks. A whole 4.0
		/// gives "L4". Uses the shared sbl builder.
		/// </summary>
		public static string GetAverageLevelString(float averageLevel, bool invert = false, bool appendNumber = true, bool appendBlocks = true, 
			bool appendHint = true, char block = '■')
		{
			int averageLevelRounded = Mathf.RoundToInt(averageLevel);
			// Whole levels print without decimals; anything else prints one decimal in the current
			// culture. Mathf.RoundToInt rounds halves to even, so 2.5 draws two blocks.
			string levelString = UtilityMath.RoughlyEqual(averageLevel % 1f, 0f) ? averageLevelRounded.ToString() : averageLevel.ToString("F1");

			sbl.Clear();

			// Prefix

			if (appendNumber && invert)
			{
				if (appendHint) sbl.Append('L');
				sbl.Append(levelString);
				if (appendBlocks) sbl.Append(' ');
			}
			
			if (appendBlocks)
			{
				// Add level blocks

				int levelCount = averageLevelRounded;

				// Block count is capped at 8, while the number is not.
				if (levelCount > 8)
					levelCount = 8;

				for (int i = 0; i < levelCount; i++)
				{
					sbl.Append(block);
				}
			}

			// Suffix

			if (appendNumber && !invert)
			{
				if (appendBlocks) sbl.Append(' ');
				if (appendHint) sbl.Append('L');
				sbl.Append(levelString);
			}

			return sbl.ToString();
		}

		/// <summary>
		/// Looks up localized text for the rating. Negative ratings or missing entries fall back to
		/// the "missing" text key.
		/// </summary>
		public static string GetRatingString(int rating, bool invert = false, bool appendNumber = true, bool appendBlocks = true)
		{
			string result = null;

			if (rating >= 0)
			{
				result = Txt.Get("ui_base", "item_info_rating_" + rating);
			}

			if (string.IsNullOrEmpty(result))
			{
				result = Txt.Get("ui_base", "item_info_rating_missing");
			}

			return result;
		}

		/// <summary>
		/// Builder for level strings, kept apart from sb, which the debug log and stat descriptions
		/// use.
		/// </summary>
		static StringBuilder sbl = new StringBuilder();

		/// <summary>
		/// A destroyed part is left untouched. Otherwise every stat is recomputed into the part
		/// cache with full-unit evaluation. Then the primary activation subsystem and recoil data
		/// are rebuilt, tags are rebuilt as the union of subsystem tags, effectiveness is
		/// recomputed, and the barrier limit and subsystem lookup are refreshed.
		/// </summary>
		public static void RefreshStatCacheForPart(EquipmentEntity part, bool refreshTags = true)
		{
			if (part == null)
			{
				Debug.LogError("Failed to refresh stat cache: null part entity");
				return;
			}

			if (part.isDestroyed)
				return;

			// Loop over stat data containers to generate stat values for all of them

			var stats = DataMultiLinker<DataContainerUnitStat>.GetDataList();

			// Each stat is written through the keyed overload, which also creates the cache on
			// first use.
			foreach (var statData in stats)
			{
				RefreshStatCacheForPart(statData.key, part, statData);
			}

			// Refresh part tags if needed

			var subsystems = EquipmentUtility.GetSubsystemsInPart(part);
			var partTags = part.tagCache.tags;

			if (refreshTags)
			{
				partTags.Clear();
			}

			bool primaryActivationSubsystemFound = false;
			bool activationExtraDataFound = false;

			foreach (var subsystem in subsystems)
			{
				var subsystemData = subsystem.dataLinkSubsystem.data;

				if (subsystemData.activationProcessed != null)
				{
					// Each subsystem with activation data replaces the previous one, so the last
					// such subsystem in the set's iteration order becomes primary.
					part.ReplacePrimaryActivationSubsystem(subsystem.id.id);
					primaryActivationSubsystemFound = true;

					var recoilLink = subsystemData.activationProcessed.recoil;
					var recoilData = recoilLink != null ? DataMultiLinker<DataContainerEquipmentRecoil>.GetEntry(recoilLink.key, false) : null;

					if (recoilData != null)
					{
						part.ReplaceDataLinkEquipmentRecoil(recoilData);
						activationExtraDataFound = true;
					}
				}

				if (refreshTags)
				{
					var subsystemTags = subsystemData.tagsProcessed;

					foreach (var tag in subsystemTags)
					{
						if (!string.IsNullOrEmpty(tag))
						{
							if (!partTags.Contains(tag))
								partTags.Add(tag);
						}
					}
				}
			}

			// Stale activation or recoil components are removed when no subsystem supplies them
			// any more.
			if (!primaryActivationSubsystemFound && part.hasPrimaryActivationSubsystem)
			{
				part.RemovePrimaryActivationSubsystem();
			}

			if (!activationExtraDataFound && part.hasDataLinkEquipmentRecoil)
			{
				part.RemoveDataLinkEquipmentRecoil();
			}

			// Must follow the stat loop and the activation update, since it reads range stats from
			// the cache and the primary activation subsystem.
			RefreshPartEffectiveness(part);

			if (refreshTags)
				part.ReplaceTagCache(partTags);

			// Barrier maximum limit setting based on the level 1 barrier stat

			float barrierMaximum = GetFinalStatForPart("barrier", part, 1);
			// Forcing level 1 makes the unscaled barrier limit independent of the part's actual
			// level.
			part.ReplaceBarrierLimitUnscaled(barrierMaximum);

			EquipmentUtility.RefreshPartSubsystemLookup(part);
		}

		/// <summary>
		/// Runs only in play mode. For each live subsystem whose projectile data uses either the
		/// given falloff or the given global falloff, it recomputes effectiveness on the parent
		/// part with logging suppressed and notifies the customization view. Stat caches are not
		/// recomputed.
		/// </summary>
		public static void RefreshPartEffectivenessFromProjectileConfig(DataBlockProjectileDamageFalloff falloff, DataBlockProjectileDamageFalloffGlobal falloffGlobal)
		{
			if (!Application.isPlaying)
				return;

			var subsystems = Contexts.sharedInstance.equipment.GetGroup(EquipmentMatcher.Subsystem).GetEntities();

			foreach (var subsystem in subsystems)
			{
				if (subsystem.isDestroyed || !subsystem.hasSubsystemParentPart || !subsystem.hasDataLinkSubsystem)
					continue;

				var subsystemBlueprint = subsystem.dataLinkSubsystem.data;

				if (subsystemBlueprint == null)
					continue;

				var subsystemProjectileData = subsystemBlueprint.projectileProcessed;

				if (subsystemProjectileData == null)
					continue;

				bool sameFalloff = false;

				if (subsystemProjectileData.falloff == falloff)
					sameFalloff = true;
				else if (subsystemProjectileData.falloffGlobal == falloffGlobal)
					sameFalloff = true;

				if (!sameFalloff)
					continue;

				var part = IDUtility.GetEquipmentEntity(subsystem.subsystemParentPart.equipmentID);

				if (part != null)
				{
					RefreshPartEffectiveness(part, true);

					if (Application.isPlaying && CIViewBaseCustomizationInfo.ins != null)
					{
						CIViewBaseCustomizationInfo.ins.OnPartRefreshIfDisplayedLast(part.id.id);
					}
				}
			}
		}

		/// <summary>
		/// Without a primary activation subsystem, neutral defaults are written. Otherwise basic
		/// bands come from the cached weapon range, and a sampling pass may replace them. Sampling
		/// is skipped, keeping the basic bands, when projectile data is missing, coverage constants
		/// are missing, a strict-range weapon is guided, the scatter angle is zero or the max range
		/// is zero.
		/// </summary>
		static void RefreshPartEffectiveness(EquipmentEntity part, bool suppressLog = false)
		{
			var weapon = part.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID) : null;

			if (weapon == null)
			{
				// Defaults: peak 1 at 50 m, bands at 0/10/90/100 m, UI multiplier 1 and an
				// all-zero coverage vector.
				part.ReplaceEffectivenessData(1f, 50f, new Vector4(0f, 10f, 90f, 100f), 1f, Vector4.zero);
				return;
			}

			var catalog = part.statCache.totals;
			float rangeMin = catalog.ContainsKey("wpn_range_min") ? catalog["wpn_range_min"] : 0f;
			float rangeMax = catalog.ContainsKey("wpn_range_max") ? catalog["wpn_range_max"] : 0f;

			// Example: range 20–120 gives useful bounds 30 and 110 and a peak distance of 70.
			float usefulRangeMin = Mathf.Lerp(rangeMin, rangeMax, 0.1f);
			float usefulRangeMax = Mathf.Lerp(rangeMin, rangeMax, 0.9f);

			// Set basic effectiveness bounds from the weapon range

			Vector4 effectivenessBounds = new Vector4(rangeMin, usefulRangeMin, usefulRangeMax, rangeMax);
			
			// Written before any early return, so every weapon part has at least the range-based
			// bands.
			part.ReplaceEffectivenessData(1f, (rangeMin + rangeMax) * 0.5f, effectivenessBounds, 1f, Vector4.zero);

			// Get projectile data from the subsystem to generate effectiveness curve data (damage falloff, optimal ranges with thresholds)

			var catalogWeapon = weapon.dataLinkSubsystem.data;
			var weaponProjectileData = catalogWeapon.projectileProcessed;

			if (weaponProjectileData == null)
				return;
			
			var damageFalloffContainer = weaponProjectileData.falloff?.curve;

			bool damageFalloffUsed = damageFalloffContainer != null && damageFalloffContainer.curve != null;
			var damageFalloffCurve = damageFalloffUsed ? damageFalloffContainer.curve : null;

			// Check coverage bonus settings

			if (DataShortcuts.sim.damageCoverageApproximation == null || DataShortcuts.sim.damageCoverageApproximation.curve == null)
			{
				Debug.LogWarning("Failed to calculate weapon effectiveness of part " + IDUtility.ToLog(part) + " due to missing coverage constants");
				return;
			}

			// Guided weapons tagged strict-range keep the basic range bands only.
			if (EquipmentUtility.IsPartTaggedAs(part, "type_range_strict") && weaponProjectileData.guidanceData != null)
				return;

			// Get scatter info

			float attackAngle = catalog.ContainsKey("wpn_scatter_angle") ? catalog["wpn_scatter_angle"] : 0f;

			// A zero scatter angle also stops before sampling, even when a falloff curve exists.
			if (UtilityMath.RoughlyEqual(attackAngle, 0f))
				return;

			if (UtilityMath.RoughlyEqual(rangeMax, 0f))
			{
				Debug.LogWarning("Failed to calculate weapon effectiveness of part " + IDUtility.ToLog(part) + " due to max range at 0");
				return;
			}

			// Calculate multipliers based on the range chunks

			var eqi = DataShortcuts.ui.efficiencyPrediction;

			// Slice count is clamped to 50–300 and the sampled distance to 100–300 m. Example: 200
			// m over 100 slices samples every 2 m, from 2 m to 198 m. Sampling covers this fixed
			// span regardless of the weapon's own range.
			int chunkCount = Mathf.Clamp(eqi.slices, 50, 300);
			float rangeChunkLength = Mathf.Clamp(eqi.distanceLimit, 100f, 300f);
			float chunkLength = rangeChunkLength / chunkCount;
			float distanceRange = rangeMax - rangeMin;

			// A zero-width range falls back to 1 so the normalized position below cannot divide by
			// zero.
			if (UtilityMath.RoughlyEqual(distanceRange, 0f))
				distanceRange = 1f;

			// Track damage peak to know what to multiply the damage levels by

			float falloffPeak = 0f;
			float falloffPeakNormalized = 0f;
			float falloffPeakDistance = 0f;

			bool damageFalloffGlobalUsed = weaponProjectileData.falloffGlobal != null;

			// Track effectiveness peak to know what to multiply the effectiveness levels by

			float effectivenessPeak = 0f;
			float effectivenessPeakNormalized = 0f;
			float effectivenessPeakDistance = 0f;

			// Track flag and values for the purposes of tracking where there is a noticeable drop from 1 (default, representing no damage vs coverage loss) and right ahead of that range

			bool coverageLossThresholdFound = false;
			float coverageLossThresholdDistance = 0f;
			float coverageLossThresholdNormalized = 0f;
			float coverageLossThresholdEffectiveness = 0f;

			// Check if coverage bonus settings apply to the currently evaluated weapon type, get weight of it

			bool coverageUsed = eqi.coverageUsed &&  weaponProjectileData.fuseProximity == null && weaponProjectileData.guidanceData == null && 
				attackAngle > 1f;

			// Global falloff alone does not trigger sampling; a falloff curve or coverage must be
			// in use. The weight check below can switch coverage off after this, while sampling
			// still goes ahead.
			bool evaluationNeeded = coverageUsed || damageFalloffUsed;

			float coverageWeight = coverageUsed ? 1f : 0f;

			if (coverageUsed && weaponProjectileData.uiCoverageWeight != null)
			{
				// A per-projectile weight scales coverage. A weight of 0.01 or less disables the
				// coverage factor entirely.
				coverageWeight = Mathf.Clamp01(weaponProjectileData.uiCoverageWeight.f);

				if (coverageWeight <= 0.0100f)
					coverageUsed = false;
			}

			// Do the loop

			if (evaluationNeeded)
			{
				// Do the first coverage-affected optimum range loop 

				var damageCoverageApproximationCurve = DataShortcuts.sim.damageCoverageApproximation.curve;
				// In offset mode the weight acts by widening the offset. Otherwise it acts by
				// blending the curve result toward 1.
				bool coverageWeightOffset = eqi.coverageWeightOffset;

				// Example: a weight of 0.6 in offset mode gives 2.5 + 0.4 × 10 = 6.5.
				float coverageOffset = 2.5f;
				if (coverageWeightOffset)
				{
					coverageOffset += (1f - coverageWeight) * 10f;
				}

				// tan(90° − a/2) equals 1/tan(a/2). Dividing a distance by it gives distance ×
				// tan(a/2), the half-width of the scatter cone at that distance.
				float coverageAngle = (90f - attackAngle * 0.5f) * Mathf.Deg2Rad;
				
				// First pass: finds the peak damage and the peak effectiveness, and the first
				// distance where coverage drops below 1.
				for (int sample = 1; sample < chunkCount; sample++)
				{
					// Measure current sample

					float rangeApprox = sample * chunkLength;

					if (rangeApprox <= 0f)
						continue;

					// Position within the weapon range, clamped, so samples beyond either end
					// reuse the curve's end values.
					float distancePositionNormalized = Mathf.Clamp01((rangeApprox - rangeMin) / distanceRange);

					float damageMultiplier = 1f;

					if (damageFalloffUsed)
					{
						damageMultiplier *= Mathf.Clamp01(damageFalloffCurve.Evaluate(distancePositionNormalized));
					}

					if (damageFalloffGlobalUsed)
					{
						// Global falloff takes the max range and the absolute sample distance
						// rather than the normalized position.
						damageMultiplier *= weaponProjectileData.falloffGlobal.GetDamageMultiplier(rangeMax, rangeApprox);
					}

					if (damageMultiplier > falloffPeak)
					{
						falloffPeak = damageMultiplier;
						falloffPeakNormalized = distancePositionNormalized;
						falloffPeakDistance = rangeApprox;
					}

					float efficiencyMultiplier = damageMultiplier;

					if (coverageUsed)
					{
						// Example: a 10° scatter at 100 m gives a half-width of about 8.75.
						float coverageAngleApprox = rangeApprox / Mathf.Tan(coverageAngle);
						// This reduces to offset ÷ half-width when the half-width exceeds the
						// offset, and to 1 otherwise. Example: 2.5 ÷ 8.75 ≈ 0.29 before the curve
						// and weighting.
						float coverageEffectiveness = 1f - Mathf.Max(0f, coverageAngleApprox - coverageOffset) / coverageAngleApprox;
						coverageEffectiveness = Mathf.Clamp01(coverageEffectiveness);
						coverageEffectiveness = damageCoverageApproximationCurve.Evaluate(coverageEffectiveness);
						if (!coverageWeightOffset)
						{
							coverageEffectiveness = Mathf.Lerp(1f, coverageEffectiveness, coverageWeight);
						}

						efficiencyMultiplier *= coverageEffectiveness;

						// Records only the first sample with coverage loss. The stored
						// effectiveness is the damage multiplier there, without the coverage
						// factor.
						if (!coverageLossThresholdFound && coverageEffectiveness < 1f)
						{
							coverageLossThresholdFound = true;
							coverageLossThresholdDistance = rangeApprox;
							coverageLossThresholdNormalized = distancePositionNormalized;
							coverageLossThresholdEffectiveness = damageMultiplier;
						}
					}

					if (efficiencyMultiplier > effectivenessPeak)
					{
						// A strict comparison keeps the earliest sample when later ones tie the
						// peak.
						effectivenessPeak = efficiencyMultiplier;
						effectivenessPeakNormalized = distancePositionNormalized;
						effectivenessPeakDistance = rangeApprox;
					}
				}

				// Finish limiting upper + lower bounds

				effectivenessPeak = Mathf.Clamp01(effectivenessPeak);
				// Both peaks are clamped to 0..1, so a global falloff that boosts damage cannot
				// push them above 1.
				falloffPeak = Mathf.Clamp01(falloffPeak);

				// Get effectiveness thresholds used to determine the ranges with distinctly different effectiveness rating in the UI

				float effectivenessBandBoundary = eqi.boundaryThreshold;
				float effectivenessBandOptimum = eqi.optimumThreshold;

				// A per-projectile optimum threshold replaces both global thresholds, with the
				// boundary set to a quarter of it. Example: 0.8 gives a boundary of 0.2.
				if (weaponProjectileData.uiOptimumThreshold != null)
				{
					float eth = Mathf.Clamp01(weaponProjectileData.uiOptimumThreshold.f);
					effectivenessBandBoundary = eth * 0.25f;
					effectivenessBandOptimum = eth;
				}

				// Normalization makes the thresholds relative to the peak. Example: peak 0.5 and
				// optimum 0.8 give an optimum threshold of 0.4.
				if (eqi.normalization)
				{
					effectivenessBandBoundary *= effectivenessPeak;
					effectivenessBandOptimum *= effectivenessPeak;
				}

				// Final loop to get positions of the effectiveness bands using the thresholds and effectiveness peak

				float boundaryInDistanceNormalized = 0f;
				float boundaryInDistance = 0f;
				float boundaryInDistanceEffectiveness = 0f;
				float optimumInDistanceNormalized = 0f;
				float optimumInDistance = 0f;
				float optimumInDistanceEffectiveness = 0f;
				float optimumOutDistanceNormalized = 0f;
				float optimumOutDistance = 0f;
				float optimumOutDistanceEffectiveness = 0f;
				float boundaryOutDistanceNormalized = 0f;
				float boundaryOutDistance = 0f;
				float boundaryOutDistanceEffectiveness = 0f;
				bool boundaryInFound = false;
				bool boundaryOutFound = false;
				bool optimumInFound = false;
				bool optimumOutFound = false;
				// Holds the last evaluated sample, used only in the debug log.
				Vector4 sampleLast = Vector4.zero;
				
				// Second pass: recomputes the same multipliers and walks four markers in order.
				// They are the first sample at or above the boundary threshold, then the first
				// later sample at or above the optimum, then the first later sample below the
				// optimum, then the first later sample below the boundary, which ends the loop.
				// Each sample can set at most one marker.
				for (int sample = 1; sample < chunkCount; sample++)
				{
					// Measure current sample

					float rangeApprox = sample * chunkLength;

					if (rangeApprox <= 0f)
						continue;

					float distancePositionNormalized = Mathf.Clamp01((rangeApprox - rangeMin) / distanceRange);

					float damageMultiplier = 1f;
					if (damageFalloffUsed)
					{
						damageMultiplier *= Mathf.Clamp01(damageFalloffCurve.Evaluate(distancePositionNormalized));
					}

					if (damageFalloffGlobalUsed)
					{
						damageMultiplier *= weaponProjectileData.falloffGlobal.GetDamageMultiplier(rangeMax, rangeApprox);
					}

					float efficiencyMultiplier = damageMultiplier;

					if (coverageUsed)
					{
						// This is an add-on for effectiveness independent from damage

						float coverageAngleApprox = rangeApprox / Mathf.Tan(coverageAngle);
						float coverageEffectiveness = 1f - Mathf.Max(0f, coverageAngleApprox - coverageOffset) / coverageAngleApprox;
						coverageEffectiveness = Mathf.Clamp01(coverageEffectiveness);
						coverageEffectiveness = damageCoverageApproximationCurve.Evaluate(coverageEffectiveness);
						if (!coverageWeightOffset)
						{
							coverageEffectiveness = Mathf.Lerp(1f, coverageEffectiveness, coverageWeight);
						}

						efficiencyMultiplier *= coverageEffectiveness;
					}

					// Record sample to track effectiveness per distance

					sampleLast = new Vector4(rangeChunkLength, distancePositionNormalized, damageMultiplier, efficiencyMultiplier);

					// Assign distance and effectiveness markers for all bands

					if (!boundaryInFound)
					{
						if (!(efficiencyMultiplier < effectivenessBandBoundary))
						{
							boundaryInFound = true;
							boundaryInDistanceNormalized = distancePositionNormalized;
							boundaryInDistanceEffectiveness = efficiencyMultiplier;
							boundaryInDistance = rangeApprox;
						}
					}
					else if (!optimumInFound)
					{
						if (!(efficiencyMultiplier < effectivenessBandOptimum))
						{
							optimumInFound = true;
							optimumInDistanceNormalized = distancePositionNormalized;
							optimumInDistanceEffectiveness = efficiencyMultiplier;
							optimumInDistance = rangeApprox;
						}
					}
					else if (!optimumOutFound)
					{
						if (!(efficiencyMultiplier >= effectivenessBandOptimum))
						{
							optimumOutFound = true;
							optimumOutDistanceNormalized = distancePositionNormalized;
							optimumOutDistanceEffectiveness = efficiencyMultiplier;
							optimumOutDistance = rangeApprox;
						}
					}
					else if (!(efficiencyMultiplier >= effectivenessBandBoundary))
					{
						boundaryOutFound = true;
						boundaryOutDistanceNormalized = distancePositionNormalized;
						boundaryOutDistanceEffectiveness = efficiencyMultiplier;
						boundaryOutDistance = rangeApprox;

						break;
					}
				}

				// Add fallback for distance bands that weren't set

				bool boundaryInBopped = false;
				// A marker that was never reached gets a fallback distance and a normalized
				// position of -1, and the debug log reports it as a fallback.
				if (!boundaryInFound)
				{
					boundaryInBopped = true;
					boundaryInFound = true;
					boundaryInDistanceNormalized = -1f;
					boundaryInDistanceEffectiveness = 0f;
					boundaryInDistance = 1f;
				}

				bool optimumInBopped = false;
				if (!optimumInFound)
				{
					optimumInBopped = true;
					optimumInFound = true;
					optimumInDistanceNormalized = -1f;
					optimumInDistanceEffectiveness = 1f;
					// Example: range 20–120 with the boundary marker at 1 m gives Clamp(20, 4,
					// 117) = 20.
					optimumInDistance = Mathf.Clamp(rangeMin, boundaryInDistance + 3f, rangeMax - 3f);
				}

				bool optimumOutBopped = false;
				if (!optimumOutFound)
				{
					optimumOutBopped = true;
					optimumOutFound = true;
					optimumOutDistanceNormalized = -1f;
					optimumOutDistanceEffectiveness = 1f;
					// Example: max range 120 with the optimum start at 20 gives Clamp(120, 23,
					// 250) = 120.
					optimumOutDistance = Mathf.Clamp(rangeMax, optimumInDistance + 3f, 250f);
				}

				bool boundaryOutBopped = false;
				if (!boundaryOutFound)
				{
					boundaryOutBopped = true;
					boundaryOutFound = true;
					boundaryOutDistanceNormalized = -1f;
					boundaryOutDistanceEffectiveness = 0f;
					// Placed 3 m past the optimum end, so the four distances stay in ascending
					// order when every fallback is used.
					boundaryOutDistance = optimumOutDistance + 3f;
				}

				// Final multiplier for UI display that accounts for normalized values being fixed between 0 and 1 => just a reciprocal of effectiveness peak

				float ratingUIMultiplier = effectivenessPeak > 0f ? 1f / effectivenessPeak : 1f;

				// Logged only with weapon debugging on. The projectile-config and subsystem
				// refresh paths pass suppressLog and stay silent.
				if (DataShortcuts.debug.debugWeapons && !suppressLog)
				{
					// Debug print with thresholds, original values and normalized effectiveness values

					sb.Clear();
					sb.Append("Effectiveness refresh on weapon: " + IDUtility.ToLog(part));
					sb.Append("\nPreset: " + part.dataKeyPartPreset.s);
					sb.Append("\nSubsystem: " + catalogWeapon.key);

					// The 0.## format has no effect on a bool, which prints as True or False.
					sb.Append(string.Format("\nCoverage use / weight: {0:0.##} / {1:0.##}", coverageUsed, coverageWeight));
					sb.Append(string.Format("\nRange stat min / max: {0:0.##} / {1:0.##}", rangeMin, rangeMax));
					sb.Append(string.Format("\nThresholds for boundary / optimum: {0:0.##} / {1:0.##}", effectivenessBandBoundary, effectivenessBandOptimum));

					sb.Append(string.Format("\n- UI multiplier: {0:0.##}", ratingUIMultiplier));
					
					sb.Append(string.Format("\n- Peak damage at: {0:0.##}m | Curve time: {1:0.##} | Value: {2:0.##}",
						falloffPeakDistance, falloffPeakNormalized, falloffPeak));

					sb.Append(string.Format("\n- Peak effectiveness at: {0:0.##}m | Curve time: {1:0.##} | Value: {2:0.##}", 
						effectivenessPeakDistance, effectivenessPeakNormalized, effectivenessPeak));
					
					sb.Append("\n- E.x (BI) ");
					sb.Append(boundaryInBopped ? "fallback" : "normal");
					sb.Append(string.Format(" at: {0:0.##}m | Curve time: {1:0.##} | Effectiveness: {2:0.##}",
						boundaryInDistance, boundaryInDistanceNormalized, boundaryInDistanceEffectiveness));

					sb.Append("\n- E.y (OI) ");
					sb.Append(optimumInBopped ? "fallback" : "normal");
					sb.Append(string.Format(" at: {0:0.##}m | Curve time: {1:0.##} | Effectiveness: {2:0.##}", 
						optimumInDistance, optimumInDistanceNormalized, optimumInDistanceEffectiveness));

					sb.Append("\n- E.z (OO) ");
					sb.Append(optimumOutBopped ? "fallback" : "normal");
					sb.Append(string.Format(" at: {0:0.##}m | Curve time: {1:0.##} | Effectiveness: {2:0.##}", 
						optimumOutDistance, optimumOutDistanceNormalized, optimumOutDistanceEffectiveness));

					sb.Append("\n- E.w (BO) ");
					sb.Append(boundaryOutBopped ? "fallback" : "normal");
					sb.Append(string.Format(" at: {0:0.##}m | Curve time: {1:0.##} | Effectiveness: {2:0.##}", 
						boundaryOutDistance, boundaryOutDistanceNormalized, boundaryOutDistanceEffectiveness));

					sb.Append(string.Format("\n- Last loop: {0}", sampleLast));

					Debug.Log(sb.ToString());
				}

				// Set effectiveness wheel attributes on all equipment; these are needed even when not using balancing tools

				var effectivenessRanges = new Vector4(boundaryInDistance, optimumInDistance, optimumOutDistance, boundaryOutDistance);
				// x is 1 when a coverage-loss distance was found, then the distance, its
				// normalized position and the damage multiplier there.
				var effectivenessCoverageInfo = new Vector4(coverageLossThresholdFound ? 1f : 0f, coverageLossThresholdDistance, coverageLossThresholdNormalized, coverageLossThresholdEffectiveness);

				// Replaces the basic range data written earlier. The UI multiplier is the
				// reciprocal of the effectiveness peak: a peak of 0.5 gives 2, and a zero peak
				// gives 1.
				part.ReplaceEffectivenessData(effectivenessPeak, effectivenessPeakDistance, effectivenessRanges, 
					ratingUIMultiplier, effectivenessCoverageInfo);
			}
		}
		
		/// <summary>
		/// Returns 1 for any invalid part, a part without a weapon or a weapon without projectile
		/// data. Otherwise it returns the falloff multiplier at the distance using the part's
		/// cached range, with coverage skipped.
		/// </summary>
		public static float GetDamageAtDistance(EquipmentEntity part, float dist)
        {
			if (part == null || part.isDestroyed || !part.isPart || !part.hasStatCache)
				return 1f;

			var weapon = part.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID) : null;

			if (weapon == null)
				return 1f;

			var projectileData = weapon.dataLinkSubsystem.data.projectileProcessed;
			
			if (projectileData == null)
				return 1f;

			var catalog = part.statCache.totals;
			float rangeMin = catalog.ContainsKey("wpn_range_min") ? catalog["wpn_range_min"] : 0f;
			float rangeMax = catalog.ContainsKey("wpn_range_max") ? catalog["wpn_range_max"] : 0f;

			return GetEffectivenessAtDistance(projectileData, dist, 0f, rangeMin, rangeMax, true, out _, out _);
		}

		/// <summary>
		/// Same falloff-only result as the part overload, for callers that already hold the
		/// projectile data and range.
		/// </summary>
		public static float GetDamageAtDistance(DataBlockSubsystemProjectile_V2 projectileData, float dist, float rangeMin, float rangeMax)
		{
			return GetEffectivenessAtDistance(projectileData, dist, 0f, rangeMin, rangeMax, true, out _, out _);
		}

		/// <summary>
		/// One-sample version of the effectiveness loop for an arbitrary distance. damageExact is
		/// the falloff product and coverageExact is the coverage factor, or 1 when coverage is not
		/// used. The return value is their product.
		/// </summary>
		public static float GetEffectivenessAtDistance(DataBlockSubsystemProjectile_V2 projectileData, float dist, float angle, float rangeMin, 
			float rangeMax, bool coverageSkipped, out float damageExact, out float coverageExact)
        {
			damageExact = 1f;
			coverageExact = 1f;

			if (projectileData == null)
				return 1f;

			var damageFalloffContainer = projectileData.falloff?.curve;
			bool damageFalloffUsed = damageFalloffContainer != null && damageFalloffContainer.curve != null;
			var damageFalloffCurve = damageFalloffUsed ? damageFalloffContainer.curve : null;
			bool damageFalloffGlobalUsed = projectileData.falloffGlobal != null;
			
			float distanceRange = rangeMax - rangeMin;

			if (UtilityMath.RoughlyEqual(distanceRange, 0f))
				distanceRange = 1f;

			var eqi = DataShortcuts.ui.efficiencyPrediction;
			// Uses the same coverage conditions as the effectiveness refresh, plus the caller's
			// skip flag and the angle passed in.
			bool coverageExactUsed = !coverageSkipped && eqi.coverageUsed && projectileData.fuseProximity == null && projectileData.guidanceData == null && angle > 1f;
			
			float coverageWeight = coverageExactUsed ? 1f : 0f;

			if (coverageExactUsed && projectileData.uiCoverageWeight != null)
			{
				coverageWeight = Mathf.Clamp01(projectileData.uiCoverageWeight.f);

				if (coverageWeight <= 0.0100f)
					coverageExactUsed = false;
			}

			// Distances outside the range clamp to the ends, so anything past max range uses the
			// curve value at 1.
			float distancePositionNormalized = Mathf.Clamp01((dist - rangeMin) / distanceRange);

			float damageMultiplier = 1f;

			if (damageFalloffUsed)
			{
				damageMultiplier *= Mathf.Clamp01(damageFalloffCurve.Evaluate(distancePositionNormalized));
			}

			if (damageFalloffGlobalUsed)
			{
				damageMultiplier *= projectileData.falloffGlobal.GetDamageMultiplier(rangeMax, dist);
			}

			damageExact = damageMultiplier;
			float efficiencyMultiplier = damageMultiplier;

			if (coverageExactUsed)
			{
				float coverageOffset = 2.5f;
				if (eqi.coverageWeightOffset)
				{
					coverageOffset += (1f - coverageWeight) * 10f;
				}

				float coverageAngle = (90f - angle * 0.5f) * Mathf.Deg2Rad;
				
				// This is an add-on for effectiveness independent from damage

				float coverageAngleApprox = dist / Mathf.Tan(coverageAngle);
				float coverageEffectiveness = 1f - Mathf.Max(0f, coverageAngleApprox - coverageOffset) / coverageAngleApprox;
				coverageEffectiveness = Mathf.Clamp01(coverageEffectiveness);
				coverageEffectiveness = DataShortcuts.sim.damageCoverageApproximation.curve.Evaluate(coverageEffectiveness);
				if (!eqi.coverageWeightOffset)
				{
					coverageEffectiveness = Mathf.Lerp(1f, coverageEffectiveness, coverageWeight);
				}

				coverageExact = coverageEffectiveness;
				efficiencyMultiplier *= coverageEffectiveness;
			}

			return efficiencyMultiplier;
		}

		/// <summary>
		/// Adds an empty cache on first use, then recomputes one stat with full-unit evaluation and
		/// no forced level. Unit totals are left untouched.
		/// </summary>
		public static void RefreshStatCacheForPart(string key, EquipmentEntity part, DataContainerUnitStat stat = null)
		{
			if (part == null)
			{
				Debug.LogError("Failed to refresh stat cache: null part entity");
				return;
			}

			if (!part.hasStatCache)
				part.AddStatCache(new Dictionary<string, float>());
			
			float value = GetFinalStatForPart(key, part, -1, stat);

			part.statCache.totals[key] = value;
		}

		/// <summary>
		/// Runs the full part refresh, with tags and effectiveness, on every part entity, including
		/// parts outside any unit. Destroyed parts are skipped inside.
		/// </summary>
		public static void RefreshStatCacheForAllParts()
		{
			Debug.Log("Refreshing all cached stats for all part entities in the game");

			var parts = Contexts.sharedInstance.equipment.GetGroup(EquipmentMatcher.Part).GetEntities();

			foreach (var part in parts)
			{
				RefreshStatCacheForPart(part);
			}
		}
		
		/// <summary>
		/// Recomputes one stat on every part without touching tags, effectiveness or unit caches.
		/// </summary>
		public static void RefreshStatCacheForAllParts(string key)
		{
			Debug.Log("Refreshing cached stat " + key + " for all part entities in the game");

			var parts = Contexts.sharedInstance.equipment.GetGroup(EquipmentMatcher.Part).GetEntities();

			foreach (var part in parts)
			{
				RefreshStatCacheForPart(key, part);
			}
		}

		/// <summary>
		/// Scratch list of unit ids, cleared per call. It is searched linearly so each unit is
		/// refreshed once.
		/// </summary>
		static List<int> unitIDs = new List<int>(30);

		/// <summary>
		/// Does nothing without a save key. Parts in units only mark their unit, and the unit
		/// refresh then rebuilds the caches of its intact socketed parts. Loose parts are refreshed
		/// one by one.
		/// </summary>
		private static void RefreshStatCacheForParts(IEnumerable<EquipmentEntity> parts)
		{
			if (!Contexts.sharedInstance.persistent.hasDataKeySave)
				return;

			unitIDs.Clear();

			foreach (var part in parts)
			{
				if (part.hasPartParentUnit)
				{
					int persistentID = part.partParentUnit.persistentID;

					if (!unitIDs.Contains(persistentID))
						unitIDs.Add(persistentID);
				}
				else
					RefreshStatCacheForPart(part);
			}

			// Refresh stat caches affected by part status changes

			foreach (var id in unitIDs)
			{
				var unit = IDUtility.GetPersistentEntity(id);
				RefreshStatCacheForUnit(unit);
			}
		}

		/// <summary>
		/// Keyed variant: caches are created first, loose parts recompute only the given stat, and
		/// marked units still get a full refresh.
		/// </summary>
		private static void RefreshStatCacheForParts(IEnumerable<EquipmentEntity> parts, string statKey)
		{
			if (!Contexts.sharedInstance.persistent.hasDataKeySave)
				return;

			unitIDs.Clear();

			foreach (var part in parts)
			{
				if (!part.hasStatCache)
					part.AddStatCache(new Dictionary<string, float>());

				if (part.hasPartParentUnit)
				{
					int persistentID = part.partParentUnit.persistentID;

					if (!unitIDs.Contains(persistentID))
						unitIDs.Add(persistentID);
				}
				else
					RefreshStatCacheForPart(statKey, part);
			}

			foreach (var id in unitIDs)
			{
				var unit = IDUtility.GetPersistentEntity(id);
				RefreshStatCacheForUnit(unit);
			}
		}
		
		/// <summary>
		/// Play mode only. Recomputes effectiveness, with logging suppressed, for the parent part
		/// of every live subsystem built from the given blueprint, and notifies the customization
		/// view. No stat cache is written here.
		/// </summary>
		public static void RefreshStatCacheForSubsystem(DataContainerSubsystem blueprintChanged)
		{
			if (!Application.isPlaying)
				return;

			var subsystems = Contexts.sharedInstance.equipment.GetGroup(EquipmentMatcher.Subsystem).GetEntities();

			foreach (var subsystem in subsystems)
			{
				if (subsystem.isDestroyed || !subsystem.hasSubsystemParentPart || !subsystem.hasDataLinkSubsystem)
					continue;

				var subsystemBlueprint = subsystem.dataLinkSubsystem.data;

				if (subsystemBlueprint == null)
					continue;

				if (subsystemBlueprint != blueprintChanged)
					continue;

				var part = IDUtility.GetEquipmentEntity(subsystem.subsystemParentPart.equipmentID);

				if (part != null)
				{
					RefreshPartEffectiveness(part, true);

					if (Application.isPlaying && CIViewBaseCustomizationInfo.ins != null)
					{
						CIViewBaseCustomizationInfo.ins.OnPartRefreshIfDisplayedLast(part.id.id);
					}
				}
			}
		}

		/// <summary>
		/// Shared builder for the effectiveness debug log and for GetStatDescriptionExpanded.
		/// </summary>
		static StringBuilder sb = new StringBuilder();

		/// <summary>
		/// Steps run in a fixed order: optional baseline rebuild, copy into totals, persistent
		/// multipliers, status offsets, combat component refresh, then a stats-refresh event. With
		/// evaluateFullBaseline false, the stored baseline is reused, so only multipliers and
		/// statuses are reapplied. refreshIntoOverride writes unit sums into the shared override
		/// cache, but part caches are still rewritten, and the combat components and event still
		/// use the unit itself.
		/// </summary>
		public static void RefreshStatCacheForUnit(PersistentEntity unitPersistent, 
			bool refreshIntoOverride = false, bool evaluateFullUnitPerPart = true, bool evaluateFullBaseline = true)
		{
			if (unitPersistent == null || unitPersistent.isDestroyed)
			{
				Debug.LogError("Failed to refresh stat cache: null or destroyed unit entity");
				return;
			}

			// Loop over stat data containers to generate stat values for all of them

			var stats = DataMultiLinker<DataContainerUnitStat>.GetDataList();
			var parts = EquipmentUtility.GetPartsInUnit(unitPersistent);
			var sockets = DataHelperUnitEquipment.GetSockets();

			// Reads statCacheUnit without a check, so the unit must already carry the component
			// even when writing into the override cache.
			var statCache = unitPersistent.statCacheUnit;
			if (refreshIntoOverride)
				statCache = unitStatCacheOverride;

			if (evaluateFullBaseline)
			{
				// Cleared first so stats from a removed or wrecked part do not linger in the sums.
				statCache.totalsBaseline.Clear();

				foreach (var socket in sockets)
				{
					var part = EquipmentUtility.GetPartInUnit(unitPersistent, socket, false, parts);

					// The previewed part is evaluated in its socket, and its own stat cache is
					// rewritten too.
					if (partOverrideUsed && partOverrideSocket == socket)
						part = partOverrideEntity;

					// Wrecked or destroyed parts add nothing to the baseline, and their caches
					// keep their old values.
					if (part != null && !part.isWrecked && !part.isDestroyed)
					{
						if (!part.hasStatCache)
							part.AddStatCache(new Dictionary<string, float>());

						var partCatalog = part.statCache.totals;
						// Cleared and rebuilt for every stat, so stats the part no longer provides
						// are stored as whatever GetFinalStatForPart now returns, usually 0.
						partCatalog.Clear();

						// Maintain stat cache for the part (with subsystem bonuses applied)

						foreach (var stat in stats)
						{
							var key = stat.key;
							// evaluateFullUnitPerPart false keeps modifiers limited to the part's
							// own subsystems.
							float value = GetFinalStatForPart(key, part, -1, stat, evaluateFullUnitPerPart);
							partCatalog[key] = value;
						}

						// Apply min-max to individual part totals and overwrite total in there

						foreach (var stat in stats)
						{
							// Clamps a stat by another stat of the same part, min first. A
							// bounding stat counts as already clamped only if it comes earlier in
							// the stat list. Example: a stat of 50 whose max stat is 40 becomes
							// 40. The clamped value is then added to the unit's baseline sum.
							var key = stat.key;
							// The min check runs first and the max check clamps its result.
							float value = partCatalog[key];

							if (!string.IsNullOrEmpty(stat.minFromStat) && partCatalog.TryGetValue(stat.minFromStat, out var min))
							{
								partCatalog[key] = value = Mathf.Max(min, value);
							}

							if (!string.IsNullOrEmpty(stat.maxFromStat) && partCatalog.TryGetValue(stat.maxFromStat, out var max))
							{
								partCatalog[key] = Mathf.Min(max, value);
							}

							float total = statCache.totalsBaseline.TryGetValue(key, out float totalCurrent) ? totalCurrent : 0f;
							total += partCatalog[key];
							
							statCache.totalsBaseline[key] = total;
						}
					}
				}

				// Apply unit limits set in the stat container to the baseline totals.
				// Stats that are sums of smaller stats can't be calculated this way and should instead be listed as derived.

				foreach (var statData in stats)
				{
					// Unit bounds apply only to non-derived sums that exist. A stat no socketed
					// part produced stays absent, so later reads return 0.
					string key = statData.key;

					if (statData.derived)
						continue;

					if (!statCache.totalsBaseline.TryGetValue(key, out float value))
						continue;

					// Handle full unit value limits as well, similar to part catalog

					if (statData.minInUnit != null)
						value = Mathf.Max(statData.minInUnit.f, value);

					if (statData.maxInUnit != null)
						value = Mathf.Min(statData.maxInUnit.f, value);

					statCache.totalsBaseline[key] = value;
				}

				// Run derived stat calculations and store in baseline; limit the same way as regular stats

				foreach (var statData in stats)
				{
					// Derived stats run after the regular sums are clamped, because they read the
					// baseline being built. A derived stat that read another derived key would see
					// it only if that key came earlier in the list.
					string key = statData.key;

					if (!statData.derived)
						continue;

					// Derived stats with no registered calculation get no baseline entry.
					if (!derivedStatCalculations.ContainsKey(key))
						continue;

					var calculation = derivedStatCalculations[key];
					float value = calculation.Invoke(unitPersistent, statCache.totalsBaseline);

					if (statData.minInUnit != null)
						value = Mathf.Max(statData.minInUnit.f, value);

					if (statData.maxInUnit != null)
						value = Mathf.Min(statData.maxInUnit.f, value);

					statCache.totalsBaseline[key] = value;
				}

				// Re-apply min-max to the entire unit totals

				foreach (var stat in stats)
				{
					// Cross-stat bounds run again on unit totals, now including derived values,
					// with the same min-then-max order.
					var key = stat.key;

					if (statCache.totalsBaseline.TryGetValue(key, out float value))
					{
						if (!string.IsNullOrEmpty(stat.minFromStat) && statCache.totalsBaseline.TryGetValue(stat.minFromStat, out var min))
						{
							statCache.totalsBaseline[key] = value = Mathf.Max(min, value);
						}

						if (!string.IsNullOrEmpty(stat.maxFromStat) && statCache.totalsBaseline.TryGetValue(stat.maxFromStat, out var max))
						{
							statCache.totalsBaseline[key] = Mathf.Min(max, value);
						}
					}
				}
			}

			// Totals are always rebuilt from the baseline, so multipliers and offsets never stack
			// across repeated refreshes.
			statCache.totals.Clear();

			foreach (var kvp in statCache.totalsBaseline)
			{
				statCache.totals.Add(kvp.Key, kvp.Value);
			}

			// Apply persistent multipliers to the final totals on individual units
			// Deliberately multiplies from the base (which is already clamped)

			if (unitPersistent.hasStatMultipliers)
			{
				// Multipliers scale the final total. Keys absent from totals are ignored. Example:
				// speed 10 × 1.2 gives 12.
				var multipliers = unitPersistent.statMultipliers.multipliers;
				if (multipliers != null && multipliers.Count > 0)
				{
					foreach (var kvp in multipliers)
					{
						string key = kvp.Key;
						float multiplier = kvp.Value;

						if (statCache.totals.TryGetValue(key, out var total))
						{
							statCache.totals[key] = total * multiplier;
						}
					}
				}
			}

			// Apply debuffs into the final stat totals

			var unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);

			// Status offsets are fractions applied after the multipliers, and several statuses
			// compound. Example: 10 with an offset of −0.25 gives 7.5, and a second −0.25 gives
			// 5.625.
			if (unitCombat != null && unitCombat.hasUnitStatusStates)
			{
				var statuses = unitCombat.unitStatusStates.s;

				if (statuses != null && statuses.Count > 0)
				{
					for (int i = 0, iCount = statuses.Count; i < iCount; i++)
					{
						var status = statuses[i];
						
						if (status.definition?.statOffsets != null)
						{
							foreach (var kvp in status.definition.statOffsets)
							{
								string key = kvp.Key;
								float offset = kvp.Value;

								if (statCache.totals.TryGetValue(key, out float valueTotal))
								{
									statCache.totals[key] = valueTotal + valueTotal * offset;
								}
							}
						}
					}
				}
			}
			
			// Refresh related combat components after the stat cache changes

			RefreshStatBasedCombatComponents(unitPersistent);

			// Raised after the combat components are updated, so listeners see consistent speed
			// and mass.
			GameEventUtility.OnEventObject(GameEventObject.UnitStatsRefresh, unitPersistent);
		}

		/// <summary>
		/// Returns early only for a null unit. A missing combat entity is passed on, and the
		/// overload then returns without changes.
		/// </summary>
		public static void RefreshStatBasedCombatComponents(PersistentEntity unitPersistent)
		{
			// Don't check for null combat entity here

			if (unitPersistent == null)
				return;
			
			var unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);

			RefreshStatBasedCombatComponents(unitPersistent, unitCombat);
		}

		/// <summary>
		/// Copies cached stats onto the combat entity. Speed comes from drv_speed or the movement
		/// override, mass from the mass total, and the weight class indices follow. Preset
		/// animation overrides are added once, only when the combat entity lacks them.
		/// </summary>
		public static void RefreshStatBasedCombatComponents(PersistentEntity unitPersistent, CombatEntity unitCombat)
        {
			// Check for a valid combat entity reference

			if (unitPersistent == null || unitCombat == null)
				return;

			// Speed - prefer speed override if present

			float speed = GetCachedStatForUnit("drv_speed", unitPersistent);

			// The persistent speed override replaces the derived speed but is still subject to the
			// wrecked lower-body rule below.
			if (unitPersistent.hasMovementSpeedOverride)
				speed = unitPersistent.movementSpeedOverride.f;

			if (unitPersistent.hasDataKeyUnitPreset && !unitCombat.hasUnitAnimationOverrides)
			{
				var unitPreset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitPersistent.dataKeyUnitPreset.s, false);

				if (unitPreset != null && unitPreset.animationOverridesProcessed != null)
				{
					var ao = unitPreset.animationOverridesProcessed;

					unitCombat.ReplaceUnitAnimationOverrides(ao.primaryRotationSpeed, ao.secondaryRotationSpeed, ao.secondaryYawLimit, ao.secondaryPitchLimit);
				}
			}

			if (string.Equals(UnitClassKeys.mech, unitPersistent.dataKeyUnitClass.s))
			{
				// Mech locomotion depends on the lower body: once it is wrecked, movement speed drops to the blueprint minimum
				
				var unitSecondarySubParts = EquipmentUtility.GetPartInUnit(unitPersistent, "secondary", false, null);
				
				if (unitSecondarySubParts != null)
				{
					// A wrecked lower body forces the blueprint minimum speed, even over a speed
					// override.
					if (unitSecondarySubParts.isWrecked)
						speed = unitPersistent.dataLinkUnitBlueprint.data.movementSpeedMin;
				}
				else
				{
					Debug.LogWarning("Unit " + IDUtility.ToLog(unitPersistent) + " has no lower body and somehow entered combat");
				}
			}

			unitCombat.ReplaceMovementSpeedCurrent(speed);

			// Mass

			float mass = GetCachedStatForUnit("mass", unitPersistent);
			unitCombat.ReplaceMass(mass);

			// In unified mode both indices come from drv_weight_class, which for mechs already
			// sums only body-socket masses. The float is rounded to an int.
			if (DataShortcuts.sim.unifiedWeightClasses)
			{
				int weightClassIndex = Mathf.RoundToInt(GetCachedStatForUnit("drv_weight_class", unitPersistent));
				unitCombat.ReplaceWeightClassIndex(weightClassIndex);
				unitCombat.ReplaceWeightClassIndexBody(weightClassIndex);
			}
			else
			{
				// Body weight class - stat evaluation method doesn't evaluate weight class per socket, so manually add it one-by-one

				float massBody = 0;

				// Otherwise the body index sums cached mass over intact parts in the body socket
				// set, and the overall index classifies total unit mass.
				var parts = EquipmentUtility.GetPartsInUnit(unitPersistent);
				var sockets = DataHelperUnitEquipment.GetSocketsBodySet();

				foreach (var socket in sockets)
				{
					var part = EquipmentUtility.GetPartInUnit(unitPersistent, socket, false, parts);

					if (part == null || part.isDestroyed || part.isWrecked)
						continue;

					float massStat = GetCachedStatForPart("mass", part);
					massBody += massStat;
				}

				var classWeight = GetWeightClass(mass);
				unitCombat.ReplaceWeightClassIndex(classWeight.index);

				var classBody = GetWeightClass(massBody);
				unitCombat.ReplaceWeightClassIndexBody(classBody.index);
			}
		}
		
		/// <summary>
		/// Floors the cached act_duration at the larger of 0.5 and the simulation minimum. Example:
		/// 0.3 with a minimum of 0.2 becomes 0.5.
		/// </summary>
		public static float GetEquipmentActionDuration(EquipmentEntity part)
		{
			float duration = GetCachedStatForPart("act_duration", part);
			float durationMin = Mathf.Max(0.5f, DataShortcuts.sim.minActionLengthEquipment);

			if (duration < durationMin)
				duration = durationMin;

			return duration;
		}
		
		/// <summary>
		/// Returns null for null data, and the plain description when there is no linked status or
		/// it cannot be found. Otherwise it appends a block tinted with the status color blended
		/// halfway to white, holding an optional sprite, the bold status name and its description.
		/// Uses the shared sb builder.
		/// </summary>
		public static string GetStatDescriptionExpanded(DataContainerUnitStat statData)
		{
			if (statData == null)
				return null;

			string statDescription = statData.textDesc;

			if (statData.statusLink != null)
			{
				var statusData = DataMultiLinker<DataContainerUnitStatus>.GetEntry(statData.statusLink.key, false);

				if (statusData != null)
				{
					sb.Clear();
					sb.Append(statData.textDesc);
					sb.Append("\n\n");

					string color = UtilityColor.ToHexRGB(Color.Lerp(statusData.color, Color.white, 0.5f));
					sb.Append("[");
					sb.Append(color);
					sb.Append("]");

					if (!string.IsNullOrEmpty(statusData.icon))
					{
						sb.Append("[sp=");
						sb.Append(statusData.icon);
						sb.Append("]\n\n");
					}

					sb.Append("[b]");
					sb.Append(statusData.textName);
					sb.Append("[/b]\n");
					sb.Append(statusData.textDesc);
					sb.Append("[-]");

					statDescription = sb.ToString();
				}
			}

			return statDescription;
		}
	}
}
