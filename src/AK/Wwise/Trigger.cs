/*
 * Serializable trigger handle whose Post sends this trigger to the sound engine for the given game
 * object, returning early when IsValid() is false and handing the engine result to Verify.
 */
using UnityEngine;
using System;

namespace AK.Wwise
{
	[Serializable]
	public class Trigger : BaseType
	{
		public WwiseTriggerReference WwiseObjectReference;

		public override WwiseObjectReference ObjectReference
		{
			get
			{
				return this.WwiseObjectReference;
			}
			set
			{
				this.WwiseObjectReference = (value as WwiseTriggerReference);
			}
		}

		public override WwiseObjectType WwiseObjectType
		{
			get
			{
				return WwiseObjectType.Trigger;
			}
		}

		public void Post(UnityEngine.GameObject gameObject)
		{
			if (!IsValid())
			{
				return;
			}

			var result = AkSoundEngine.PostTrigger(Id, gameObject);
			Verify(result);
		}
	}
}
