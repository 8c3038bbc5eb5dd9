// Replacement for Entitas' visual-debugging marker: a plain attribute, since nothing is drawn here.
using System;

namespace Entitas.VisualDebugging.Unity
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class DontDrawComponentAttribute : Attribute
    {
    }
}
