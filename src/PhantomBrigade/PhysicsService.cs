/*
 * Wraps Unity physics queries for gameplay and cursor picking. Each query first calls
 * Physics.SyncTransforms so transform changes made this frame are seen by the physics scene. The
 * overlap and cast helpers map hit colliders to a component type through
 * GetComponentInChildOrParent and pack the matches into caller-owned arrays, returning the count.
 * The screen-point checks cast from the game camera through the mouse position, or through the
 * screen center when a gamepad is in use, and bail out when that point lies outside the window.
 */
using PhantomBrigade.Linking;
using UnityEngine;

namespace PhantomBrigade
{
    public static class PhysicsService
    {
        /// <summary>
        /// Shared hit buffer for BoxCastNonAlloc, which caps a box cast at 10 hits.
        /// </summary>
        private static RaycastHit[] boxCastHits = new RaycastHit[10];
        private static int screenWidthLast = -1;
        private static int screenHeightLast = -1;
        
        /// <summary>
        /// Screen-center point used as the cursor under gamepad input, recomputed when the screen
        /// size differs from the stored values.
        /// </summary>
        private static Vector3 gamepadSensorPos = Vector2.zero;
        
        /// <summary>
        /// convenience method for checking and returning the results
        /// </summary>
        public static T CheckOverlap<T>(
            LayerMask checkMask,
            Vector3 position,
            Vector3 size,
            Collider[] hitColliders
        )
        where T : Component
        {
            // `size` is a full box size, halved here into the half extents the overlap query
            // expects, with no rotation. The first collider's own component is tried first.
            // Otherwise every hit, including the first, is searched through children and parents
            // until a match is found. It returns default when nothing matches.
            Physics.SyncTransforms();
            int length = Physics.OverlapBoxNonAlloc(position, size * .5f, hitColliders, Quaternion.identity, checkMask);
            if (length == 0) return default(T);

            var component = hitColliders[0].GetComponent<T>();
            if (component == null)
            {
                for (int i = 0; i < length; i++)
                {
                    component = hitColliders[i].transform.GetComponentInChildOrParent<T>();
                    if (component != null) break;
                }
            }
            return component;
        }

        public static int CheckOverlapSphereNonAlloc<T>(
            LayerMask checkMask,
            Vector3 position,
            float radius,
            Collider[] colliders,
            T[] results)
        where T : Component
        {
            Physics.SyncTransforms();
            int length = Physics.OverlapSphereNonAlloc(position, radius, colliders, checkMask);
            if (length == 0) return 0;

            // Hits without the component are skipped, so results is packed from index 0 and the
            // returned count can be lower than the number of colliders hit. results needs room for
            // as many entries as colliders can hold.
            int index = 0;
            for (int i = 0; i < length; i++)
            {
                T component = colliders[i].transform.GetComponentInChildOrParent<T>();
                if (component != null)
                {
                    results[index] = component;
                    index++;
                }
            }

            return index;
        }
        
        public static int CheckOverlapSphereNonAlloc(
            LayerMask checkMask,
            Vector3 position,
            float radius,
            Collider[] colliders)
        {
            // Returns the raw collider count. Only the first `count` entries of colliders belong
            // to this query.
            Physics.SyncTransforms();
            int length = Physics.OverlapSphereNonAlloc(position, radius, colliders, checkMask);

            return length;
        }
        
        public static int BoxCastNonAlloc<T>(
            LayerMask checkMask,
            Vector3 position,
            Vector3 direction,
            Vector3 halfExtents,
            Quaternion orientation,
            float distance,
            T[] results
        )
        where T : Component
        {
            Physics.SyncTransforms();
            // Hits are written into the shared 10-slot buffer, not a caller array, so only the
            // returned count of entries in results is valid.
            int length = Physics.BoxCastNonAlloc(position, halfExtents, direction, boxCastHits, orientation, distance, checkMask);
            if (length == 0) return 0;

            int index = 0;
            for (int i = 0; i < length; i++)
            {
                T component = boxCastHits[i].transform.GetComponentInChildOrParent<T>();
                if (component != null)
                {
                    results[index] = component;
                    index++;
                }
            }

            return index;
        }
        
        /// <summary>
        /// convenience method for checking and returning the results
        /// </summary>
        public static int CheckOverlapBoxNonAlloc<T>(
            LayerMask checkMask,
            Vector3 position,
            Vector3 halfExtents,
            Quaternion orientation,
            Collider[] colliders,
            T[] results)
        where T : Component
        {
            Physics.SyncTransforms();
            int length = Physics.OverlapBoxNonAlloc(position, halfExtents, colliders, orientation, checkMask);
            if (length == 0) return 0;

            int index = 0;
            for (int i = 0; i < length; i++)
            {
                T component = colliders[i].transform.GetComponentInChildOrParent<T>();
                if (component != null)
                {
                    results[index] = component;
                    index++;
                }
            }

            return index;
        }
        
        /// <summary>
        /// Same as the generic box overlap without component filtering. It returns the raw collider
        /// count.
        /// </summary>
        public static int CheckOverlapBoxNonAlloc(
            LayerMask checkMask,
            Vector3 position,
            Vector3 halfExtents,
            Quaternion orientation,
            Collider[] colliders)
        {
            Physics.SyncTransforms();
            int length = Physics.OverlapBoxNonAlloc(position, halfExtents, colliders, orientation, checkMask);

            return length;
        }

        /// <summary>
        /// The sphere radius is half of size.x, and the cast distance is unlimited. Without
        /// differentFaction, the first hit returned wins even if it lacks T, which gives null. With
        /// it, hits that are not valid targets for the selected unit are skipped.
        /// </summary>
        public static T CheckScreenPointOverlap<T>(
            LayerMask checkMask,
            Vector3 size,
            bool differentFaction = false
        ) where T : class
        {
            if (screenHeightLast != Screen.height || screenWidthLast != Screen.width)
            {
                gamepadSensorPos = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }

            Vector3 tempVector3 = InputHelper.gamepad ? gamepadSensorPos : UnityEngine.Input.mousePosition;
            Physics.SyncTransforms();
            
            // if the mouse is outside the game window 
            
            if (tempVector3.x < 0f || tempVector3.x >= Screen.width || tempVector3.y < 0f || tempVector3.y >= Screen.height)
            {
                return default(T);
            }

            Ray checkRay = GameCameraSystem.GetCamera().ScreenPointToRay(tempVector3);
            RaycastHit[] castHits = Physics.SphereCastAll(checkRay, size.x * 0.5f, Mathf.Infinity, checkMask);
            foreach(RaycastHit castHit in castHits)
            {
                if (differentFaction)
                {
                    CombatEntity entity = castHit.transform.GetComponentInChildOrParent<ICombatEntityLink>()?.GetLinkedCombatEntity();
                    bool validTarget = CombatUIUtility.IsUnitValidTarget(IDUtility.GetSelectedCombatEntity(), entity);
                    if (validTarget)
                    {
                        return castHit.transform.GetComponentInChildOrParent<T>();
                    }
                }
                else
                {
                    return castHit.transform.GetComponentInChildOrParent<T>();
                }
            }
            
            return default(T);
        }

        /// <summary>
        /// Compares squared distances to avoid a square root. Example: range 5 gives 25, and a hit
        /// 3 by 4 units away has a squared distance of 25, so it counts as in range. It returns
        /// false when the cursor is off-screen or the ray hits nothing.
        /// </summary>
        public static bool IsScreenPointInRange(LayerMask checkMask, Vector3 pointCompared, float range)
        {
            Vector3 point;
            float rangeSqr = range * range;
            
            if (screenHeightLast != Screen.height || screenWidthLast != Screen.width)
            {
                gamepadSensorPos = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }

            Vector3 tempVector3 = InputHelper.gamepad ? gamepadSensorPos : UnityEngine.Input.mousePosition;
            
            if (tempVector3.x < 0f || tempVector3.x >= Screen.width || tempVector3.y < 0f || tempVector3.y >= Screen.height)
            {
                return false;
            }

            Ray checkRay = GameCameraSystem.GetCamera().ScreenPointToRay(tempVector3);
            if (Physics.Raycast(checkRay, out RaycastHit castHit, Mathf.Infinity, checkMask))
            {
                point = castHit.point;
                // Marks the hit point with a 10-unit red line in the editor's debug view.
                Debug.DrawLine(point, point + Vector3.up * 10f, Color.red);
                float distSqr = Vector3.SqrMagnitude(point - pointCompared);
                return distSqr <= rangeSqr;
            }
            
            return false;
        }
    }
}
