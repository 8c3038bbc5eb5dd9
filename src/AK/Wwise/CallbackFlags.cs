/*
 * Serializable holder for one unsigned integer of callback flag bits.
 */
using System;

namespace AK.Wwise
{
	[Serializable]
	public class CallbackFlags
	{
		public uint value;
	}
}
