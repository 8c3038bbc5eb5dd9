/*
 * Holds a float with a flag marking whether it is given in normalized form.
 */
namespace PhantomBrigade.Data
{
	public class DataBlockFloatNormalizable
	{
		public bool normalized;

		public float f;
	}
}
