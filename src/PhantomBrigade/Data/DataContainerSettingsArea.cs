using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Settings of combat areas: navigation costs and the area tools.
    /// </summary>
    public class DataContainerSettingsArea : DataContainerUnique
    {
        public int horizontalCost;
        public int diagonalCost;
        public int jumpUpCost;
        public int jumpDownCost;
        public int jumpOverDropCost;
        public int jumpOverClimbCost;
    }
}
