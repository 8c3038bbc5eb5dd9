/*
 * Serializable game parameter handle that sets or reads its value in the sound engine, either on
 * one game object or globally; each call returns early when IsValid() is false and passes the
 * engine result to Verify.
 */
using UnityEngine;

namespace AK.Wwise
{
	[System.Serializable]
	public class RTPC : BaseType
	{
		public WwiseRtpcReference WwiseObjectReference;

		public override WwiseObjectReference ObjectReference
		{
			get
			{
				return this.WwiseObjectReference;
			}
			set
			{
				this.WwiseObjectReference = (value as WwiseRtpcReference);
			}
		}

		public override WwiseObjectType WwiseObjectType
		{
			get
			{
				return WwiseObjectType.GameParameter;
			}
		}

		public void SetValue(UnityEngine.GameObject gameObject, float value)
		{
			if (!IsValid())
			{
				return;
			}

			var result = AkSoundEngine.SetRTPCValue(Id, value, gameObject);
			Verify(result);
		}

		public float GetValue(UnityEngine.GameObject gameObject)
		{
			// Returned as 0 when the handle is invalid.
			float value = 0f;
			if (IsValid())
			{
				// A null or destroyed game object selects the global scope, which is how
				// GetGlobalValue's null argument reads the global value.
				int valueType = gameObject ? (int)AkQueryRTPCValue.RTPCValue_GameObject : (int)AkQueryRTPCValue.RTPCValue_Global;
				var result = AkSoundEngine.GetRTPCValue(Id, gameObject, AkSoundEngine.AK_INVALID_PLAYING_ID, out value, ref valueType);
				Verify(result);
			}
			return value;
		}

		public void SetGlobalValue(float value)
		{
			if (!IsValid())
			{
				return;
			}

			var result = AkSoundEngine.SetRTPCValue(Id, value);
			Verify(result);
		}

		public float GetGlobalValue()
		{
			return GetValue(null);
		}
	}
}
