/*
 * Serializable switch handle whose SetValue sets this switch, within its switch group, on the
 * given game object in the sound engine; ids come from the base group type, and nothing is sent
 * when IsValid() is false.
 */
using UnityEngine;
using System;

namespace AK.Wwise
{
	[Serializable]
	public class Switch : BaseGroupType
	{
		public WwiseSwitchReference WwiseObjectReference;

		public override WwiseObjectReference ObjectReference
		{
			get
			{
				return this.WwiseObjectReference;
			}
			set
			{
				this.WwiseObjectReference = (value as WwiseSwitchReference);
			}
		}

		public override WwiseObjectType WwiseObjectType
		{
			get
			{
				return WwiseObjectType.Switch;
			}
		}

		public override WwiseObjectType WwiseObjectGroupType
		{
			get
			{
				return WwiseObjectType.SwitchGroup;
			}
		}

		public void SetValue(UnityEngine.GameObject gameObject)
		{
			if (!IsValid())
			{
				return;
			}

			var result = AkSoundEngine.SetSwitch(GroupId, Id, gameObject);
			Verify(result);
		}
	}
}
