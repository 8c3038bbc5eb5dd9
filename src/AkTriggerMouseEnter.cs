/*
 * When the mouse enters, invokes the base trigger delegate with null.
 */
using UnityEngine;

public class AkTriggerMouseEnter : AkTriggerBase
{
	private void OnMouseEnter()
	{
		if (this.triggerDelegate != null)
		{
			this.triggerDelegate(null);
		}
	}
}
