/*
 * Serializable acoustic texture handle whose base ObjectReference property reads and writes the
 * typed reference field, reporting the AcousticTexture object type.
 */
using System;

namespace AK.Wwise
{
	[Serializable]
	public class AcousticTexture : BaseType
	{
		public WwiseAcousticTextureReference WwiseObjectReference;

		public override WwiseObjectReference ObjectReference
		{
			get
			{
				return this.WwiseObjectReference;
			}
			set
			{
				this.WwiseObjectReference = (value as WwiseAcousticTextureReference);
			}
		}

		public override WwiseObjectType WwiseObjectType
		{
			get
			{
				return WwiseObjectType.AcousticTexture;
			}
		}
	}
}
