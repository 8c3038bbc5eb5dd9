using PhantomBrigade.Data;
using UnityEngine;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.Commanders {
    // Whenever the police encounter hostile agents, they request investigation. This will typically result in an investigation patrol being dispatched.  
    [Commander ("investigation_request")]
    public class CommanderInvestigationRequest : Commander {
        public override void RespondTo (Vector3 intelPosition, OverworldEntity intelSource, OverworldEntity intelTarget) {
            // The flag is read on every report. When it is disabled, the report is dropped and no
            // investigation is dispatched.
            if (DataLinker<DataContainerSettingsOverworld>.data.aiInvestigationEnabled) {
                PhantomBrigade.Overworld.Systems.CommanderUtil.DispatchInvestigation (intelPosition);
            }
        }
    }
}
