// Stand-in for the input library's player: holds its controller maps (the first player has a keyboard and a mouse map, empty until bindings are given); an action's buttons and axis follow the keys and mouse buttons bound to it in its enabled keyboard and mouse maps.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        public readonly int id;
        public readonly ControllerHelper controllers = new ControllerHelper();

        public Player(int id)
        {
            this.id = id;
            // The keyboard and the mouse are assigned to the first player, each with one map of the default category.
            if (id == 0)
            {
                controllers.maps.AddMap(new ControllerMap(ControllerType.Keyboard, 0));
                controllers.maps.AddMap(new ControllerMap(ControllerType.Mouse, 0));
            }
        }

        public bool GetButton(int actionId) => KeysOf(actionId).Any(x => Input.GetKey((KeyCode)x.elementIdentifierId));
        public bool GetButtonDown(int actionId) => KeysOf(actionId).Any(x => Input.GetKeyDown((KeyCode)x.elementIdentifierId));
        public bool GetButtonUp(int actionId) => KeysOf(actionId).Any(x => Input.GetKeyUp((KeyCode)x.elementIdentifierId));
        public bool GetButtonDoublePressDown(int actionId) => false;
        public bool GetAnyButton() => KeyBindings().Any(x => Input.GetKey((KeyCode)x.elementIdentifierId));

        /// <summary>The held keys and buttons bound to the action, each pushing it toward its pole.</summary>
        public float GetAxis(int actionId) =>
            Mathf.Clamp(KeysOf(actionId).Where(x => Input.GetKey((KeyCode)x.elementIdentifierId)).Sum(x => x.axisContribution == Pole.Negative ? -1f : 1f), -1f, 1f);

        /// <summary>The bindings of the action in the enabled keyboard and mouse maps.</summary>
        private IEnumerable<ActionElementMap> KeysOf(int actionId) => KeyBindings().Where(x => x.actionId == actionId);

        private IEnumerable<ActionElementMap> KeyBindings() =>
            controllers.maps.GetAllMaps().Where(map => map.enabled && (map.controllerType == ControllerType.Keyboard || map.controllerType == ControllerType.Mouse)).SelectMany(map => map.ElementMaps).Where(x => x.frameMade < Time.frameCount);

        /// <summary>Seconds the button has been held: a key or button is down for its first frame only, so none.</summary>
        public double GetButtonTimePressed(int actionId) => 0.0;

        /// <summary>Seconds the axis has been away from zero: a key is down for its first frame only, so none.</summary>
        public float GetAxisRawTimeActive(int actionId) => 0f;

        public sealed class ControllerHelper
        {
            public readonly MapHelper maps = new MapHelper();
            public readonly PollingHelper polling = new PollingHelper();

            /// <summary>The controller used last; with no devices, none.</summary>
            public Controller GetLastActiveController() => null;

            public sealed class MapHelper
            {
                private readonly List<ControllerMap> mapList = new List<ControllerMap>();

                public IEnumerable<ControllerMap> GetAllMaps() => mapList;

                public void AddMap(ControllerMap map)
                {
                    if (map != null && !mapList.Contains(map))
                        mapList.Add(map);
                }

                public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId)
                {
                    return mapList.Where(x => x.controllerType == controllerType && x.controllerId == controllerId).ToList();
                }

                public void SetMapsEnabled(bool state, int categoryId)
                {
                    foreach (ControllerMap map in mapList)
                    {
                        if (map.categoryId == categoryId)
                            map.enabled = state;
                    }
                }
            }

            public sealed class PollingHelper
            {
                /// <summary>The elements pressed this frame on that controller: the keys or mouse buttons that went down.</summary>
                public IList<ControllerPollingInfo> PollControllerForAllElementsDown(ControllerType controllerType, int controllerId)
                {
                    var results = new List<ControllerPollingInfo>();
                    if (ReInput.controllers.GetController(controllerType, controllerId) is Controller controller)
                    {
                        foreach (Controller.Element element in controller.elements)
                        {
                            if (controller.GetButtonDownById(element.elementIdentifier.id))
                                results.Add(new ControllerPollingInfo { elementType = element.type, elementIdentifierId = element.elementIdentifier.id, elementIdentifierName = element.elementIdentifier.name });
                        }
                    }
                    return results;
                }
            }
        }
    }
}
