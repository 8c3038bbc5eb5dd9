using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A table of equipment quality (rating) chances: each rating with its weight; a roll picks a
    /// rating with a chance proportional to its weight.
    /// </summary>
    public class DataContainerQualityTable : DataContainer
    {
        public SortedDictionary<int, float> weights = new SortedDictionary<int, float> ();
        public Color uiColor = new Color (1f, 1f, 1f, 1f);

        /// <summary>
        /// A rating picked by weight; 1 when the table has no positive weight.
        /// </summary>
        public int RollRandomQuality ()
        {
            float total = 0f;
            if (weights != null)
            {
                foreach (var kvp in weights)
                    total += Mathf.Max (0f, kvp.Value);
            }

            if (total <= 0f)
                return 1;

            float roll = Random.value * total;
            int last = 1;
            foreach (var kvp in weights)
            {
                float weight = Mathf.Max (0f, kvp.Value);
                if (weight <= 0f)
                    continue;
                last = kvp.Key;
                if (roll < weight)
                    return kvp.Key;
                roll -= weight;
            }
            return last;
        }
    }
}
