/*
 * Empty AI-context flag component: being present is all it records.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;
using Priority_Queue;
using UnityEngine;

namespace PhantomBrigade.AI.Components
{
    [AI]
    public sealed class ActiveAgent : IComponent
    {
    }
}
