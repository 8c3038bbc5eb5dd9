using System.Collections.Generic;
using PhantomBrigade.Functions;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A unit blueprint (mech, tank, turret...): its class, its part sockets, movement and dash
    /// limits, the AI it runs, its sounds, and what happens when it is destroyed.
    /// </summary>
    public class DataContainerUnitBlueprint : DataContainerWithText
    {
        public string classTag;

        [DataEditor.SpriteName (true, 32f)]
        public string classIcon;
        public string assetPreview;

        public Dictionary<string, DataBlockUnitBlueprintSocket> sockets;

        /// <summary>
        /// Sockets that need another socket filled, by socket key.
        /// </summary>
        public SortedDictionary<string, string> dependencies;

        public float movementSpeedBase;
        public float movementSpeedMin;
        public float movementSpeedMax;
        public float dashDistanceBase;
        public float dashDistanceMin;
        public float dashDistanceMax;
        public float secondaryRotationSpeedK = 1f;
        public float secondaryRotationSpeedLimit;
        public bool crashSpin;

        public string aiBehavior;
        public float aiCollisionRadius = 1f;
        public float aiCollisionHeight = 1f;

        public string audioEventOnMovementStart;
        public string audioEventOnMovementStop;
        public string audioSyncOnMovementTilt;
        public string audioSyncOnMovementElevation;

        public int salvageBudgetBonus;
        public DataBlockUnitDestructionFragments destructionFragments;
        public List<ICombatFunctionTargeted> destructionFunctions;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        /// <summary>
        /// The interface block of a socket; null for a socket the blueprint doesn't have.
        /// </summary>
        public DataBlockUnitSocketUI GetPartSocketInfo (string socket)
        {
            if (sockets == null || string.IsNullOrEmpty (socket) || !sockets.TryGetValue (socket, out var block) || block == null)
                return null;
            return block.ui;
        }

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);
            if (sockets == null)
                return;

            foreach (var kvp in sockets)
            {
                if (kvp.Value == null)
                    continue;
                kvp.Value.socket = kvp.Key;
                kvp.Value.parent = this;
            }
        }

        /// <summary>
        /// A socket reads its own text only when it overrides the text of its part socket.
        /// </summary>
        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("unit_blueprints", key + "__header", false);
            textDesc = DataManagerText.GetText ("unit_blueprints", key + "__text", false);

            if (sockets == null)
                return;

            foreach (var kvp in sockets)
            {
                var ui = kvp.Value?.ui;
                if (ui == null)
                    continue;

                if (ui.textOverride)
                {
                    ui.textName = DataManagerText.GetText ("unit_blueprints", key + "__" + kvp.Key + "__header", false);
                    ui.textDesc = DataManagerText.GetText ("unit_blueprints", key + "__" + kvp.Key + "__text", false);
                }
                else
                {
                    ui.textName = DataManagerText.GetText ("equipment_sockets", kvp.Key + "__header", false);
                    ui.textDesc = DataManagerText.GetText ("equipment_sockets", kvp.Key + "__text", false);
                }
            }
        }
    }
}
