/*
 * Links an entity to a parent by overworldID, and EntityIndex lets all children of one ID be
 * fetched together.
 */
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components
{
    [Overworld]
    public sealed class Parent : IComponent
    {
        [EntityIndex]
        public int overworldID;
    }
}
