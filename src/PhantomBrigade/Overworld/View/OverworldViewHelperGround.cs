using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Overworld.View
{
    /// <summary>
    /// Keeps parts of an overworld view on the ground under them: each target is moved down (or
    /// up) to where a ray cast from above hits the ground layers, plus its offset.
    /// </summary>
    public class OverworldViewHelperGround : MonoBehaviour
    {
        public List<Transform> targets = new List<Transform>();
        public LayerMask groundMask = ~0;
        public float castHeight = 500f;
        public float offset;

        public void GroundAll()
        {
            if (targets == null)
                return;

            foreach (var target in targets)
            {
                if (target == null)
                    continue;

                var position = target.position;
                var origin = new Vector3(position.x, position.y + castHeight, position.z);
                if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, castHeight * 2f, groundMask))
                    target.position = new Vector3(position.x, hit.point.y + offset, position.z);
            }
        }
    }
}
