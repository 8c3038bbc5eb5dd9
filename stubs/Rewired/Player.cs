// Stand-in for the input library's player: holds its controller maps (the first player has a keyboard and a mouse map, empty until bindings are given); it reports no buttons and no axes.
using System.Collections.Generic;
using System.Linq;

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

        public bool GetButton(int actionId) => false;
        public bool GetButtonDown(int actionId) => false;
        public bool GetButtonUp(int actionId) => false;
        public bool GetButtonDoublePressDown(int actionId) => false;
        public bool GetAnyButton() => false;
        public float GetAxis(int actionId) => 0f;

        /// <summary>Seconds the button has been held: none is.</summary>
        public double GetButtonTimePressed(int actionId) => 0.0;

        /// <summary>Seconds the axis has been away from zero: none is.</summary>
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
                /// <summary>The elements pressed this frame on that controller: none.</summary>
                public IList<ControllerPollingInfo> PollControllerForAllElementsDown(ControllerType controllerType, int controllerId)
                {
                    return new List<ControllerPollingInfo>();
                }
            }
        }
    }
}
