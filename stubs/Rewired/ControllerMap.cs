// Stand-in for the input library's controller maps: a map keeps the action-to-element bindings it is given.
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    /// <summary>A binding to create in a map: which element drives which action, and how.</summary>
    public struct ElementAssignment
    {
        public int elementIdentifierId;
        public int actionId;
        public ControllerElementType elementType;
        public AxisRange axisRange;
        public Pole axisContribution;
        public bool invert;
        public KeyboardKeyCode keyboardKey;
        /// <summary>Id of the element map to replace, or -1 to add a new one.</summary>
        public int elementMapId;

        public static ElementAssignment ButtonAssignment(int elementIdentifierId, int actionId, Pole axisContribution)
        {
            return new ElementAssignment
            {
                elementIdentifierId = elementIdentifierId,
                actionId = actionId,
                elementType = ControllerElementType.Button,
                axisRange = AxisRange.Full,
                axisContribution = axisContribution,
                elementMapId = -1,
            };
        }

        public static ElementAssignment FullAxisAssignment(int elementIdentifierId, int actionId, bool invert)
        {
            return new ElementAssignment
            {
                elementIdentifierId = elementIdentifierId,
                actionId = actionId,
                elementType = ControllerElementType.Axis,
                axisRange = AxisRange.Full,
                axisContribution = Pole.Positive,
                invert = invert,
                elementMapId = -1,
            };
        }
    }

    /// <summary>One binding of a map: an element of the device driving an action.</summary>
    public class ActionElementMap
    {
        public int id { get; internal set; }
        public int actionId { get; internal set; }
        /// <summary>
        /// Nothing in this stub sets this property, so it stays empty, whereas in the library it
        /// carries the descriptive name of the bound action.
        /// </summary>
        public string actionDescriptiveName { get; internal set; } = string.Empty;
        public Pole axisContribution { get; internal set; }
        public AxisType axisType { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public bool invert { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public int elementIndex { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName { get; internal set; } = string.Empty;
        public KeyboardKeyCode keyboardKeyCode { get; internal set; }
        public ControllerMap controllerMap { get; internal set; }
        /// <summary>The frame the binding was made in: the library works out the actions' states as a frame starts, so it counts from the next.</summary>
        internal int frameMade { get; } = UnityEngine.Time.frameCount;
    }

    public class ControllerMap
    {
        private static int nextMapId;

        public readonly int id;
        public readonly ControllerType controllerType;
        public readonly int controllerId;
        public readonly int categoryId;
        public bool enabled = true;

        private readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();
        private int nextElementMapId;

        public ControllerMap(ControllerType controllerType, int controllerId, int categoryId = 0)
        {
            id = nextMapId++;
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
        }

        /// <summary>Adds the binding, or replaces the one whose id it names.</summary>
        public bool CreateElementMap(ElementAssignment assignment)
        {
            ActionElementMap map = new ActionElementMap
            {
                actionId = assignment.actionId,
                axisContribution = assignment.axisContribution,
                axisType = assignment.elementType == ControllerElementType.Axis ? AxisType.Normal : AxisType.None,
                axisRange = assignment.axisRange,
                invert = assignment.invert,
                elementType = assignment.elementType,
                elementIdentifierId = assignment.elementIdentifierId,
                elementIdentifierName = ReInput.controllers.GetController(controllerType, controllerId)?.GetElementIdentifierById(assignment.elementIdentifierId)?.name ?? assignment.elementIdentifierId.ToString(),
                keyboardKeyCode = assignment.keyboardKey,
                controllerMap = this,
            };

            int index = elementMaps.FindIndex(x => x.id == assignment.elementMapId);
            if (index >= 0)
            {
                map.id = assignment.elementMapId;
                elementMaps[index] = map;
            }
            else
            {
                map.id = nextElementMapId++;
                elementMaps.Add(map);
            }
            // This stub always reports success, even for an unknown element or action, whereas the
            // library returns false when the binding cannot be made.
            return true;
        }

        public void ClearElementMaps()
        {
            elementMaps.Clear();
        }

        public bool ContainsAction(int actionId)
        {
            return elementMaps.Any(x => x.actionId == actionId);
        }

        public ActionElementMap GetFirstElementMapWithAction(int actionId)
        {
            return elementMaps.FirstOrDefault(x => x.actionId == actionId);
        }

        /// <summary>Every binding of the map.</summary>
        internal IEnumerable<ActionElementMap> ElementMaps => elementMaps;

        public ActionElementMap GetElementMap(int elementMapId)
        {
            return elementMaps.FirstOrDefault(x => x.id == elementMapId);
        }
    }
}
