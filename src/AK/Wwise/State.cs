/*
 * Serializable state handle whose SetValue sets this state within its state group in the sound
 * engine, using the group and state ids from the base group type; no game object is passed, and
 * nothing is sent when IsValid() is false.
 */
using UnityEngine;
using System;

namespace AK.Wwise
{
	[Serializable]
	public class State : BaseGroupType
	{
		public WwiseStateReference WwiseObjectReference;

		public override WwiseObjectReference ObjectReference
		{
			get
			{
				return this.WwiseObjectReference;
			}
			set
			{
				this.WwiseObjectReference = (value as WwiseStateReference);
			}
		}

		public override WwiseObjectType WwiseObjectType
		{
			get
			{
				return WwiseObjectType.State;
			}
		}

		public override WwiseObjectType WwiseObjectGroupType
		{
			get
			{
				return WwiseObjectType.StateGroup;
			}
		}

		public void SetValue()
		{
			if (!IsValid())
			{
				return;
			}

			var result = AkSoundEngine.SetState(GroupId, Id);
			Verify(result);
		}
	}
}
