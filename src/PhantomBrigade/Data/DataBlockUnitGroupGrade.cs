using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The units a unit group spawns at one grade.
    /// </summary>
    public class DataBlockUnitGroupGrade
    {
        public List<DataBlockScenarioUnitResolver> units;
    }
}
