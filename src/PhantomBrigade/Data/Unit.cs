/*
 * Defines persistent Entitas components that tag a unit with its class and blueprint keys and link
 * it to its blueprint data.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Entitas.VisualDebugging.Unity;
using PhantomBrigade.Functions;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [PersistentAttribute]
    public sealed class DataKeyUnitClass : IComponent
    {
        /// <summary>
        /// EntityIndex generates a lookup of entities by this string, and several entities may
        /// share one key.
        /// </summary>
        [EntityIndex]
        public string s;
    }

    [PersistentAttribute]
    public sealed class DataKeyUnitBlueprint : IComponent
    {
        [EntityIndex]
        public string s;
    }

    [PersistentAttribute]
    [DontDrawComponent]
    public sealed class DataLinkUnitBlueprint : IComponent
    {
        public DataContainerUnitBlueprint data;
    }
}
