/*
 * Serializable plain class, not an Entitas component, pairing an enabled switch, false by default,
 * with five DataBlockAudioEvent fields for hover, click, locked, and long-click cases.
 */
using System;

namespace PhantomBrigade.Game
{
	[System.Serializable]
	public class DataBlockAudioEventsInButton
	{
		public bool enabled = false;
		public DataBlockAudioEvent onHoverStart;
		public DataBlockAudioEvent onHoverEnd;
		public DataBlockAudioEvent onClick;
		public DataBlockAudioEvent onClickLocked;
		public DataBlockAudioEvent onClickLong;
	}
}
