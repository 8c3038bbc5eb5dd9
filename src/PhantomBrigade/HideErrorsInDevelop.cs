/*
 * Removes itself on Start; the maximum execution order makes its Start run after other components'
 * Start.
 */
using UnityEngine;

namespace PhantomBrigade
{
	[DefaultExecutionOrder(int.MaxValue)]
	public class HideErrorsInDevelop : MonoBehaviour
	{
		void Start()
		{
			Destroy(this);
		}
	}
}
