/*
 * Attaches equipment recoil data to an Entitas entity as a sealed component in the Equipment
 * context, excluded from the visual debugger's component drawing.
 */
using System;
using YamlDotNet.Serialization;
using YamlDotNet.Core;
using YamlDotNet.Serialization.ObjectFactories;
using YamlDotNet.Serialization.NamingConventions;

using UnityEngine;
using Sirenix.OdinInspector;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Entitas.VisualDebugging.Unity;
using Random = UnityEngine.Random;

namespace PhantomBrigade.Data
{
    [Equipment, DontDrawComponent]
    public sealed class DataLinkEquipmentRecoil : IComponent
    {
        public DataContainerEquipmentRecoil data;
    }
}
