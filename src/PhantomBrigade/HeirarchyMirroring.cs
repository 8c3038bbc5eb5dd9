/*
 * Copies world rotations and positions from each descendant of the source root onto transforms
 * with matching names inside the target tree. The rotations and positions flags pick which
 * properties are copied. Mirror is the entry point and does nothing unless both roots are
 * assigned.
 */
using UnityEngine;

namespace PhantomBrigade
{
    public class HeirarchyMirroring : MonoBehaviour
    {
        public Transform source;
        public Transform target;
        public bool rotations = true;
        public bool positions = true;

        public void Mirror()
        {
            if (source != null && target != null)
            {
                RecursiveSearchHeirarchy(source, target);
            }
        }

        /// <summary>
        /// Walks depth first through every descendant of source, not the root itself, and matches
        /// each one against the whole target tree starting from its root.
        /// </summary>
        private void RecursiveSearchHeirarchy(Transform source, Transform target)
        {
            for (int i = 0; i < source.childCount; i++)
            {
                Transform trans_child_source = source.GetChild(i);
                RecursiveFindandMatch(trans_child_source, target);
                RecursiveSearchHeirarchy(trans_child_source, target);
            }
        }

        /// <summary>
        /// First compares the plain names; otherwise it scans target's children by
        /// UtilityTransform.GetNameWithParent and recurses into each child that does not match.
        /// </summary>
        private void RecursiveFindandMatch(Transform source, Transform target)
        {
            string nameSource = source.name;
            string name2Target = target.name;

            if (nameSource == name2Target)
            {
                // Rotation is copied before position, and both are world-space values.
                if (rotations)
                    target.rotation = source.rotation;

                if (positions)
                    target.position = source.position;
            }
            else
            {
                for (int i = 0; i < target.childCount; i++)
                {
                    Transform t2 = target.GetChild(i);
                    string name2 = UtilityTransform.GetNameWithParent(t2);

                    if (nameSource == name2)
                    {
                        if (rotations)
                            t2.rotation = source.rotation;

                        if (positions)
                            t2.position = source.position;

                        // This return ends only the current level, so the caller keeps scanning
                        // siblings and one source transform can be copied onto several targets.
                        return;
                    }

                    // Inside the recursive call t2's plain name is compared first, so deeper
                    // children match by name alone.
                    RecursiveFindandMatch(source, t2);
                }
            }
        }
    }
}
