/*
 * Groups a comment, a list of IPartGenCheck checks and one IPartGenStep. None of these fields has
 * an initializer.
 */
using System.Collections.Generic;
using PhantomBrigade.Functions.Equipment;

namespace PhantomBrigade.Data {
	public class DataBlockPartGenerationStep {
		public DataBlockComment comment;

		public List<IPartGenCheck> checks;
            
		public IPartGenStep step;
	}
}
