/*
 * Entitas component on the persistent context that stores a unit group key as a string.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;
// ReSharper disable All

namespace PhantomBrigade.Data
{
	[Persistent]
	public sealed class DataKeyUnitGroup : IComponent { public string s; }
}
