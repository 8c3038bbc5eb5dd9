/*
 * Plain settings block grouping toggles, slice count, distance limit and two thresholds used for
 * efficiency prediction display.
 */
using UnityEngine;
using Rewired;


namespace PhantomBrigade.Data.UI
{
    public class DataBlockEfficiencyPrediction
    {
        public bool normalization;
        public bool coverageInv;
        public bool coverageWeightOffset;
        public bool decalFade;
        public int slices = 300;
        public float distanceLimit = 300f;
        public float boundaryThreshold = 0.2f;
        public float optimumThreshold = 0.8f;
        public bool coverageUsed = true;
    }
}
