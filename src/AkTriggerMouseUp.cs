/*
 * On mouse release, invokes the base trigger delegate with a null argument.
 */
using UnityEngine;

public class AkTriggerMouseUp : AkTriggerBase
{
	private void OnMouseUp()
	{
		if (this.triggerDelegate != null)
		{
			this.triggerDelegate(null);
		}
	}
}
