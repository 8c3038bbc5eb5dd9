/*
 * Plain data holder with three integer fields, one per input device kind, each starting at zero.
 */
using UnityEngine;
using UnityEngine.Scripting;
using System.Xml.Serialization;
using Sirenix.OdinInspector;
using Rewired;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.Data
{
    public class InputMap
    {
        public int keyboard = 0;
        public int mouse = 0;
        public int gamepad = 0;
    }
}
