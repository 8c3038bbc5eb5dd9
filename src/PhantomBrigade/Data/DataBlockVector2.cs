/*
 * Wraps a single Unity Vector2 in an object, so a reference can be null.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockVector2
	{
		public Vector2 v;
	}
}
