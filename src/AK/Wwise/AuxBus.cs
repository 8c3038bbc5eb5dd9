/*
 * Serializable aux bus handle wired to its typed reference field through ObjectReference; the
 * setter's as cast stores null for other reference types.
 */
using System;

namespace AK.Wwise
{
	[Serializable]
	public class AuxBus : BaseType
	{
		public WwiseAuxBusReference WwiseObjectReference;

		public override WwiseObjectReference ObjectReference
		{
			get
			{
				return this.WwiseObjectReference;
			}
			set
			{
				this.WwiseObjectReference = (value as WwiseAuxBusReference);
			}
		}

		public override WwiseObjectType WwiseObjectType
		{
			get
			{
				return WwiseObjectType.AuxBus;
			}
		}
	}
}
