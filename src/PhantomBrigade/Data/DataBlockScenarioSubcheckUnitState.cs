/*
 * Optional bool subchecks on a unit's state: active, mobile, hidden, wrecked and disabled. It also
 * covers the pilot's state: missing, dead, concussed and active. Every field starts null, so only
 * the ones set in data take part in a check.
 */
using UnityEngine;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSubcheckUnitState 
    {
        public DataBlockOverworldEventSubcheckBool unitActive;
        public DataBlockOverworldEventSubcheckBool unitMobile; // can move around the battlefield
        public DataBlockOverworldEventSubcheckBool unitHidden;
        public DataBlockOverworldEventSubcheckBool unitWrecked;
        public DataBlockOverworldEventSubcheckBool unitDisabled;
        public DataBlockOverworldEventSubcheckBool pilotMissing; // missing entirely from the game state
        public DataBlockOverworldEventSubcheckBool pilotDead;
        public DataBlockOverworldEventSubcheckBool pilotConcussed;
        public DataBlockOverworldEventSubcheckBool pilotActive;
    }
}
