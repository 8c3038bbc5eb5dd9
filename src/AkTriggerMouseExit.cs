/*
 * When the mouse exits, invokes the base trigger delegate with null.
 */
using UnityEngine;

public class AkTriggerMouseExit : AkTriggerBase
{
	private void OnMouseExit()
	{
		if (this.triggerDelegate != null)
		{
			this.triggerDelegate(null);
		}
	}
}
