/*
 * Wraps one float that the Unity inspector limits to the range 0 to 1.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockFloat01
	{
		[Range(0f, 1f)]
		public float f;
	}
}
