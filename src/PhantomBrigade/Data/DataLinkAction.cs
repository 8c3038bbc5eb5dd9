/*
 * Declares the Action-context component that attaches an action's data container to an entity.
 */
using System;

using UnityEngine;

using YamlDotNet.Serialization;
using Entitas;
using Entitas.VisualDebugging.Unity;

namespace PhantomBrigade.Data
{
    [Action, DontDrawComponent] public sealed class DataLinkAction : IComponent { public DataContainerAction data; }

}
