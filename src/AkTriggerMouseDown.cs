/*
 * On mouse press, invokes the base trigger delegate with a null argument.
 */
using UnityEngine;

public class AkTriggerMouseDown : AkTriggerBase
{
	private void OnMouseDown()
	{
		if (this.triggerDelegate != null)
		{
			this.triggerDelegate(null);
		}
	}
}
