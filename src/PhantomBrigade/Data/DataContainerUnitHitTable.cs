/*
 * OnAfterDeserialization does all the work in one pass after loading: it fills each direction's
 * proportions and, in the same loop, sums the raw scaling per socket. It then turns those sums
 * into the table-wide proportions. GetProportions serves both steps.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Which sockets of a unit take a hit from each direction. Each direction's scaling is turned
    /// into proportions that sum to 1; socketProportions spreads damage over every direction at
    /// once, for dispersed splash damage.
    /// </summary>
    public class DataContainerUnitHitTable : DataContainer
    {
        public Dictionary<string, DirectionToSocket> directions = new Dictionary<string, DirectionToSocket> ();

        [YamlIgnore]
        public Dictionary<string, float> socketProportions;

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);

            // The table-wide shares come from raw integer scaling, not from the per-direction
            // shares, so directions with larger numbers weigh more. For example, front {arm:1,
            // torso:1} and back {torso:3} give totals arm 1 and torso 4, so arm gets 0.2 and torso
            // 0.8.
            var scalingTotal = new Dictionary<string, int> ();
            if (directions != null)
            {
                foreach (var kvp in directions)
                {
                    var direction = kvp.Value;
                    if (direction == null)
                        continue;

                    // This is set before the null check, so a direction with no scaling still gets
                    // an empty dictionary.
                    direction.socketProportions = GetProportions (direction.socketScaling);
                    if (direction.socketScaling == null)
                        continue;

                    foreach (var kvpSocket in direction.socketScaling)
                    {
                        // A socket not seen yet reads as 0. Negative values are summed too, and
                        // GetProportions drops totals that end up zero or negative.
                        scalingTotal.TryGetValue (kvpSocket.Key, out int sum);
                        scalingTotal[kvpSocket.Key] = sum + kvpSocket.Value;
                    }
                }
            }

            socketProportions = GetProportions (scalingTotal);
        }

        private static Dictionary<string, float> GetProportions (IDictionary<string, int> scaling)
        {
            var proportions = new Dictionary<string, float> ();
            if (scaling == null)
                return proportions;

            int sum = 0;
            foreach (var kvp in scaling)
                sum += kvp.Value > 0 ? kvp.Value : 0;

            // If no entry is positive, the result is empty, which avoids dividing by zero.
            if (sum <= 0)
                return proportions;

            foreach (var kvp in scaling)
            {
                // For example, {a:1, b:3, c:-2} sums to 4 and gives a 0.25 and b 0.75, with c left
                // out.
                if (kvp.Value > 0)
                    proportions[kvp.Key] = (float)kvp.Value / sum;
            }
            return proportions;
        }
    }
}
