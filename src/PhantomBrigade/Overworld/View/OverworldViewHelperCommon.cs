/*
 * A MonoBehaviour holding the scene references of an overworld entity view: colliders, ping and
 * resupply decals, nightfall lights, a vision range light and line, marker and selection meshes,
 * blip renderers, a fill disc and an accent light with normal and selected intensities. OnLink
 * fills derived fields from the assigned holder objects, and FillColliderList rebuilds the
 * collider list from the hierarchy. Both read children at the moment of the call, so children
 * added later are missed until the method runs again.
 */
using Knife.DeferredDecals;
using System;
using System.Collections.Generic;
using UnityEngine;
using Shapes;

namespace PhantomBrigade.Overworld.View
{
    public class OverworldViewHelperCommon : MonoBehaviour
    {
        public List<Collider> colliders;
        public GameObject pingHolder;
        public Material hologramMaterial;
        public Decal pingDecal;
        public Decal resupplyDecal;
        public GameObject nightfallHolder;

        public UL_FastLightCustom lightVisionRange;
        public Line lineVisionDirection;
        public List<Light> nightfallLights = new List<Light>();

        public Mesh markerMainMeshDefault;
        public Mesh markerMainMeshDeployed;
        public MeshFilter markerMainFilter;
        public MeshRenderer markerMainRenderer;

        public Mesh markerSelectionMesh;
        public MeshFilter markerSelectionFilter;
        public MeshRenderer markerSelectionRenderer;

        public GameObject blipHolder;
        public MeshRenderer blipGlow;
        public MeshRenderer blipFlare;
        public MeshRenderer blipFrame;
        public GameObject objectiveHolder;

        public GameObject fillHolder;
        public Disc fillDisc;

        public MeshRenderer meshPlaceholder;

        public UL_FastLight lightVisibleAccent;
        /// <summary>
        /// Default intensities: 3 when normal and 4 when selected, a one-third rise.
        /// </summary>
        public float lightVisibleAccentIntensityNormal = 3f;
        public float lightVisibleAccentIntensitySelected = 4f;

        /// <summary>
        /// Default flare scales are 25 and 50 on every axis, so the flare doubles in size between
        /// the two.
        /// </summary>
        public Vector3 blipFlareScaleFrom = Vector3.one * 25f;
        public Vector3 blipFlareScaleTo = Vector3.one * 50f;
        /// <summary>
        /// NonSerialized, so Unity never saves it and it starts at Vector3.one until OnLink records
        /// the blip holder's scale.
        /// </summary>
        [NonSerialized]
        public Vector3 blipScaleBase = Vector3.one;

        public void OnLink()
        {
            // Each step is skipped when its holder is unassigned, so a view without a ping,
            // nightfall or blip holder keeps the inspector or default values.
            if (pingHolder != null)
            {
                // Replaces any inspector-assigned decal. GetComponentInChildren checks pingHolder
                // itself before its children and skips inactive objects, so it runs before the
                // holder is hidden.
                pingDecal = pingHolder.GetComponentInChildren<Decal>();
                pingDecal.Fade = 0f;
                pingHolder.SetActive(false);
            }

            if (nightfallHolder != null)
            {
                // Passing true includes lights on inactive children, so lights switched off at
                // link time are still collected, and the new list replaces the old one.
                nightfallLights = new List<Light>(nightfallHolder.GetComponentsInChildren<Light>(true));
            }

            if (blipHolder != null)
            {
                // Records the holder's current local scale as the base, overriding the Vector3.one
                // default.
                blipScaleBase = blipHolder.transform.localScale;
            }
        }

        public void FillColliderList()
        {
            // Builds a new list instead of appending, including colliders on inactive children, so
            // calling it twice still gives one entry per collider.
            colliders = new List<Collider>(gameObject.GetComponentsInChildren<Collider>(true));
        }
    }
}
