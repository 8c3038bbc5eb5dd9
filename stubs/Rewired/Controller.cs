// Stand-in for the input library's controller devices: a device lists its elements by id; the keyboard lists its keys and the mouse its buttons (by the engine's key codes), each read from the engine's input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerElementType
    {
        Axis,
        Button,
    }

    public enum AxisRange
    {
        Full,
        Positive,
        Negative,
    }

    public enum Pole
    {
        Positive,
        Negative,
    }

    public enum AxisType
    {
        None,
        Normal,
        Split,
    }

    /// <summary>Keys of the keyboard device, numbered as the engine's key codes.</summary>
    public enum KeyboardKeyCode
    {
        None,
    }

    /// <summary>Names one element of a device (a key, a button, a stick axis).</summary>
    public class ControllerElementIdentifier
    {
        public readonly int id;
        public readonly string name;

        public ControllerElementIdentifier(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        /// <summary>The element's name as shown for the given kind and range; elements here have one name.</summary>
        public string GetDisplayName(ControllerElementType elementType, AxisRange axisRange) => name;
    }

    public class Controller
    {
        public readonly int id;
        public readonly ControllerType type;
        public readonly List<Element> elements = new List<Element>();

        public Controller(int id, ControllerType type)
        {
            this.id = id;
            this.type = type;
        }

        public ControllerElementIdentifier GetElementIdentifierById(int elementIdentifierId)
        {
            return GetElementById(elementIdentifierId)?.elementIdentifier;
        }

        public Element GetElementById(int elementIdentifierId)
        {
            return elements.FirstOrDefault(x => x.elementIdentifier.id == elementIdentifierId);
        }

        /// <summary>Whether the key or button with that id went down this frame.</summary>
        internal bool GetButtonDownById(int elementIdentifierId) =>
            GetElementById(elementIdentifierId) != null && Input.GetKeyDown((KeyCode)elementIdentifierId);

        public class Element
        {
            public readonly ControllerElementType type;
            public readonly ControllerElementIdentifier elementIdentifier;

            public Element(ControllerElementType type, ControllerElementIdentifier elementIdentifier)
            {
                this.type = type;
                this.elementIdentifier = elementIdentifier;
            }
        }
    }

    public class Keyboard : Controller
    {
        /// <summary>One button element a key, its id the key's code.</summary>
        public Keyboard() : base(0, ControllerType.Keyboard)
        {
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                if (key != KeyCode.None && key < KeyCode.Mouse0)
                    elements.Add(new Element(ControllerElementType.Button, new ControllerElementIdentifier((int)key, key.ToString())));
            }
        }

        /// <summary>The key of the element with that id, or None if the keyboard has no such key.</summary>
        public KeyboardKeyCode GetKeyCodeById(int elementIdentifierId) =>
            GetElementById(elementIdentifierId) != null ? (KeyboardKeyCode)elementIdentifierId : KeyboardKeyCode.None;
    }

    public class Mouse : Controller
    {
        /// <summary>One button element a mouse button, its id the button's key code (Mouse0 the primary); no axis is read.</summary>
        public Mouse() : base(0, ControllerType.Mouse)
        {
            for (KeyCode button = KeyCode.Mouse0; button <= KeyCode.Mouse6; button++)
                elements.Add(new Element(ControllerElementType.Button, new ControllerElementIdentifier((int)button, button.ToString())));
        }
    }

    /// <summary>One element found pressed while polling a device.</summary>
    public struct ControllerPollingInfo
    {
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public string elementIdentifierName;
    }
}
