// Stand-in for the input library's entry point: players exist; the keyboard and mouse are there as the library always has them, no gamepad is attached; only the keyboard's keys and the mouse's buttons are ever active.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom,
    }

    public static class ReInput
    {
        /// <summary>The library needs no device to be ready; its players are there from the start.</summary>
        public static bool isReady => true;

        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();

        /// <summary>Raised when a device connects; none ever does here.</summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> playersById = new Dictionary<int, Player>();

            public IList<Player> Players => playersById.Values.ToList();

            public Player GetPlayer(int playerId)
            {
                if (playerId < 0)
                    return null;
                if (!playersById.TryGetValue(playerId, out Player player))
                    playersById[playerId] = player = new Player(playerId);
                return player;
            }
        }

        public sealed class ControllerHelper
        {
            private readonly Keyboard keyboard = new Keyboard();
            private readonly Mouse mouse = new Mouse();

            /// <summary>The keyboard device, always there.</summary>
            public Keyboard Keyboard => keyboard;

            /// <summary>The device of that type and id: the keyboard or the mouse (id 0); no gamepad is attached.</summary>
            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                if (controllerId != 0)
                    return null;
                if (controllerType == ControllerType.Keyboard)
                    return keyboard;
                if (controllerType == ControllerType.Mouse)
                    return mouse;
                return null;
            }
        }

        public sealed class MappingHelper
        {
            /// <summary>The actions defined for the input setup; none is defined without a setup.</summary>
            public readonly List<InputAction> actions = new List<InputAction>();

            public InputAction GetAction(int actionId)
            {
                return actions.FirstOrDefault(x => x.id == actionId);
            }

            /// <summary>The map with that id among the players' maps, or null.</summary>
            public ControllerMap GetControllerMap(int mapId)
            {
                foreach (Player player in players.Players)
                {
                    ControllerMap map = player.controllers.maps.GetAllMaps().FirstOrDefault(x => x.id == mapId);
                    if (map != null)
                        return map;
                }
                return null;
            }
        }
    }

    /// <summary>An action of the input setup, which maps bind device elements to.</summary>
    public class InputAction
    {
        public readonly int id;
        public readonly string name;

        public InputAction(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public readonly string controllerName;
        public readonly int controllerId;
        public readonly ControllerType controllerType;

        public ControllerStatusChangedEventArgs(string controllerName, int controllerId, ControllerType controllerType)
        {
            this.controllerName = controllerName;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }
    }

    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }
}
