/*
 * Abstract commanders whose subclasses react to intel through RespondTo, plus an attribute holding
 * the string each subclass is tagged with, such as movement_complete.
 */
using System;
using UnityEngine;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.Commanders {
    public abstract class Commander {
        public abstract void RespondTo (Vector3 intelPosition, OverworldEntity intelSource, OverworldEntity intelTarget);
    }
    
    public class CommanderAttribute : Attribute {
        public string message;
        
        public CommanderAttribute (string message) {
            this.message = message;
        }
    }
}
