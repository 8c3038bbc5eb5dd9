/*
 * Enumerates general game events and object events. General events cover campaign start and exit,
 * overworld, base and combat context switches, the end of an overworld war, retreat or resupply,
 * overworld clock ticks and the combat outcome. Object events cover view entry and exit, unit stat
 * refreshes, base part installs, added pilots and finished builds.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat;
using Newtonsoft.Json;

namespace PhantomBrigade
{
    #region GameEvents

    public enum GameEventGeneral
	{
		CampaignStart, CampaignExit,

		OverworldContextEnabled, OverworldContextDisabled,
		OverworldWarStart,
		OverworldWarEnd,
		OverworldRetreatEnd,
		OverworldResupplyEnd,
		OverworldTimeMinute, OverworldTimeHour, OverworldTimeDay,

		BaseContextEnabled, BaseContextDisabled,

		CombatContextEnabled, CombatContextDisabled,
		CombatOutcome,
	}

	public enum GameEventObject
	{
        ViewEntry, ViewExit,

		UnitStatsRefresh,
		BasePartInstalled,
		PilotAdded,
		UnitBuilt, PartBuilt, SubsystemBuilt,

		WorkshopBuildComplete,
	}
	#endregion
}
