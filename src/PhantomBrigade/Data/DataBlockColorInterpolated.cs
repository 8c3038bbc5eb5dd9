/*
 * Holds a start and an end Unity color as one block.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockColorInterpolated
	{
		public Color colorFrom;

		public Color colorTo;
	}
}
