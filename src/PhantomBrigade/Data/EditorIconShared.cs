/*
 * Holds icon-name constants and an editor-only, single-use attribute that attaches an icon name to
 * any member, defaulting to "Transparent" when no name is given.
 */
using System;

using UnityEngine;

using PhantomBrigade.Data;
using Sirenix.OdinInspector;

#pragma warning disable 162

namespace PhantomBrigade.Data
{
    public class EditorIconShared
    {
        public const string Plus = "Plus";
        public const string Minus = "Minus";
        public const string X = "X";
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public class ButtonIconAttribute : Attribute
    {
        public readonly string Icon;
        public ButtonIconAttribute(string icon = "Transparent")
        {
            Icon = icon;
        }
    }
}
