using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Utilitiy to make it easy to pose a hydraulic piston between 2 points
/// </summary>
public class PosePistonHelper : MonoBehaviour {
    /// <summary>
    /// Data for a single piston helper
    /// </summary>
    [Serializable]
    public class PosePiston {
        /// <summary>
        /// The helper at the start of the piston
        /// </summary>
        public Transform   root;
        /// <summary>
        /// The actual rod that will need to stretch between the points
        /// </summary>
        public Transform   rod;
        /// <summary>
        /// The helper at the target of the piston, the end point
        /// </summary>
        public Transform   target;

        /// <summary>
        /// Runtime-only flags, reset when Unity deserializes, so each piston re-caches which
        /// transforms are present.
        /// </summary>
        [NonSerialized]    public bool initialized;
        [NonSerialized]    public bool rootUsed;
        [NonSerialized]    public bool rodUsed;
        [NonSerialized]    public bool targetUsed;

        public bool        rootLooksAtTarget = true;
        public bool        targetLooksAtRoot = true;
    }

    /// <summary>
    /// All the pistons we have to update
    /// </summary>
    public List<PosePiston> pistons = new List<PosePiston>();

    void Update() {
        for ( int i = 0; i < pistons.Count; i++ ) {
            // quicker to store it as a local variable... as we use it multiple times!
            var piston = pistons[i];

            // make sure we are initialized? :)
            if ( piston.initialized == false ) {
                piston.initialized = true;
                // Null checks are cached once, so assigning root, rod or target after the first
                // Update has no effect until initialized is cleared.
                piston.rootUsed    = piston.root   != null;
                piston.rodUsed     = piston.rod    != null;
                piston.targetUsed  = piston.target != null;
            }

            // both points must be valid to position the rod
            if ( piston.rootUsed && piston.targetUsed ) {
                // make the root head towards the target
                if ( piston.rootLooksAtTarget ) {
                    // LookAt points local forward (Z) at the target, which is the axis the rod is
                    // stretched along.
                    piston.root.LookAt( piston.target );
                }

                // make the target also look back at us!
                if ( piston.targetLooksAtRoot ) {
                    piston.target.LookAt( piston.root );
                }

                // update the Z scale of the rod
                if ( piston.rodUsed ) {
                    float distanceBetweenPoints = Vector3.Distance( piston.root.position, piston.target.position );
                    // Scale Z equals the world distance, so the rod mesh must be one unit long
                    // along local Z; a 3 unit gap gives scale (1, 1, 3).
                    piston.rod.localScale       = new Vector3( 1, 1, distanceBetweenPoints ); // x and y must be 1
                }
            }
        }
    }

    [ContextMenu( "Show everything" )]    public void SetObjectVisible() { SetObjectVisibility( true  ); }
    [ContextMenu( "Hide everything" )]    public void SetObjectHidden()  { SetObjectVisibility( false ); }
    public void SetObjectVisibility( bool active ) {
        for ( int i = 0; i < pistons.Count; i++ ) {
            // quicker to store it as a local variable... as we use it multiple times!
            var piston = pistons[i];

            // if everything is set up, tell it!
            if ( piston.root != null && piston.target != null ) {
                // Toggles the parents, not the helpers, so each root and target must have a parent
                // or this throws.
                piston.root  .parent.gameObject.SetActive( active );
                piston.target.parent.gameObject.SetActive( active );
            }
        }
    }
}
