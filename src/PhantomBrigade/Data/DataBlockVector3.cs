/*
 * Wraps a single Unity Vector3 in an object, so a reference can be null.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockVector3
	{
		public Vector3 v;
	}
}
