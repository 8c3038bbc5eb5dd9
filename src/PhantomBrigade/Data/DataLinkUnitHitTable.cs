using System.Collections.Generic;
using System.ComponentModel;

using PhantomBrigade.Data;

using Sirenix.OdinInspector;

using Entitas;
using Entitas.VisualDebugging.Unity;
using UnityEngine;

#pragma warning disable 1591
namespace PhantomBrigade.Data
{
	// Dictionary of hit tables to select from at runtime
	[DontDrawComponent, Persistent]
	public sealed class DataLinkUnitHitTable : Entitas.IComponent
	{
		/// <summary>
		/// DontDrawComponent keeps this link out of the Entitas visual debugger.
		/// </summary>
		public DataContainerUnitHitTable data;
	}
}
