/*
 * Turns pathfinding requests into ground-hugging movement paths. Execute hands each eligible
 * request to the entity's Seeker and tags it with the entity ID. The asynchronous OnPathComplete
 * callback uses that ID to find the entity again and drops the request component. It then either
 * marks the request as failed or builds a resampled, terrain-snapped point list. From that list it
 * sets the path, its length, the speed and the first destination node.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Entitas;
using Pathfinding;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldPathRequestSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldPathRequestSystem(Contexts context) : base(context.overworld) { }

        /// <summary>
        /// Shared scratch list that holds the raw start/end fallback points, so each callback does
        /// not allocate one; it is reused across every callback.
        /// </summary>
        private static List<Vector3> tmpPoints = new List<Vector3>();

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AllOf(OverworldMatcher.PathfindingRequest,
                OverworldMatcher.PathfindingSeeker));
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasPathfindingRequest;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                // Immovable or deployed entities keep their request component untouched, so they
                // stay collected but get no path.
                if (!e.isMovable)
                    continue;
                if (e.isDeployed)
                    continue;

                var seeker = e.pathfindingSeeker.seeker;
                if (seeker == null)
                    continue;

                var request = e.pathfindingRequest;
                // The entity ID goes along as the path ID so the callback can look the entity up
                // again; it does not hold a reference to the entity.
                seeker.StartPathWithID(request.startPoint, request.endPoint, e.id.id, OnPathComplete);
            }
        }

        private void OnPathComplete(Pathfinding.Path path, int idOverworld)
        {
            var e = IDUtility.GetOverworldEntity(idOverworld);
            if (e == null)
                return;

            // If the request component is already gone when the result arrives, the result is
            // discarded; otherwise its UID is kept so a failure or success can be tied to that
            // request.
            int reqID = -1;
            if (e.hasPathfindingRequest)
            {
                reqID = e.pathfindingRequest.requestUID;
                e.RemovePathfindingRequest();
            }
            else
            {
                return;
            }

            // Both an incomplete search and an empty result report failure with the same request
            // UID.
            if (path.CompleteState != PathCompleteState.Complete || path.vectorPath.Count == 0)
            {
                e.ReplacePathRequestFailed(reqID);
                return;
            }

            var abPath = path as ABPath;
            if (abPath == null)
            {
                e.ReplacePathRequestFailed(reqID);
                return;
            }

            // The raw endpoints are the fallback when the vector path is too short to
            // post-process.
            tmpPoints.Clear();
            var points = tmpPoints;
            points.Add(abPath.startPoint);
            points.Add(abPath.endPoint);

            // Post-processed path has a non-null, non-empty vectorPath
            if (path.vectorPath.Count >= 2)
            {
                // Post-processing can change the point count, so the count is checked again before
                // the vector path replaces the endpoints.
                e.pathfindingSeeker.seeker.PostProcess(path);

                if (path.vectorPath.Count >= 2)
                    points = path.vectorPath;
            }

            // Sanity check
            if (points.Count < 2)
            {
                Debug.LogWarning($"Rejected path for overworld entity {e.ToLog()} due to point count being lower than 2");
                e.ReplacePathRequestFailed(reqID);
                return;
            }

            var pointsV2 = new List<Vector3>();
            // Despite the name, this is the distance per sample, in world units.
            int stepCountMax = 10;
            for (int i = 0, iCount = points.Count - 1; i < iCount; i++)
            {
                var from = points[i];
                var to = points[i + 1];

                // Example: a 25-unit segment gives ceil(2.5) = 3 samples, at 0, 1/3 and 2/3 of the
                // way; the segment's end point is left to the next segment's start. A zero-length
                // segment adds no samples.
                int steps = Mathf.CeilToInt(Vector3.Distance(from, to) / stepCountMax);
                for (int s = 0; s < steps; s++)
                {
                    float progress = s / (float)steps;
                    var v = Vector3.Lerp(from, to, progress);

                    RaycastHit hit;
                    // Casts down from 1000 units above for up to 2000 units against the
                    // environment mask; if nothing is hit, the unsnapped lerp point is kept.
                    Vector3 raycastOrigin = v + Vector3.up * 1000;
                    if (Physics.Raycast(raycastOrigin, -Vector3.up, out hit, 2000, LayerMasks.environmentMask))
                    {
                        pointsV2.Add(hit.point);
                    }
                    else
                    {
                        pointsV2.Add(v);
                    }
                }
            }

            // The last point is appended as is, without a terrain raycast, so the path ends
            // exactly at the requested endpoint.
            if (pointsV2.Count <= 0)
                pointsV2.Add(points[0]);
            pointsV2.Add(points[points.Count - 1]);

            float length = 0;
            List<float> segmentLengths = new List<float>(pointsV2.Count - 1);
            for (int i = 0, iCount = pointsV2.Count - 1; i < iCount; i++)
            {
                Vector3 p1 = pointsV2[i];
                Vector3 p2 = pointsV2[i + 1];
                float segmentLength = Vector3.Distance(p1, p2);
                length += segmentLength;
                segmentLengths.Add(segmentLength);
            }

            if (pointsV2.Count < 2)
            {
                e.ReplacePathRequestFailed(reqID);
                return;
            }

            e.ReplacePathLength(length);
            e.ReplaceMovementSpeedCurrent(e.movementSpeedLimit.f);
            e.ReplacePath(pointsV2, segmentLengths, length, reqID);
            // Index 0 is the start position, so movement heads for node 1 first.
            e.ReplaceDestinationPosition(pointsV2[1]);
            e.ReplaceDestinationNodeId(1);

            // When the moved entity is the player base, base abilities are flagged for a refresh
            // and the HQ helper is told that movement was used.
            if (IDUtility.playerBaseOverworld == e)
            {
                Contexts.sharedInstance.overworld.isBaseAbilitiesAvailableRefresh = true;

                HQHelperRoot.ins.OnMovementUsed(true);
            }

            WorldUIOverworld.OnPathReplaced(e);
        }
    }
}
