/*
 * Coordinates several legs so that only one steps at a time. Evaluate looks for a leg already
 * mid-step or, failing that, the one furthest from its rest position, and lets only that leg
 * update while the others are evaluated with updates disallowed. Gizmo drawing and reset are
 * forwarded to every leg.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class AnimationIKTestGroup : MonoBehaviour
{
    public bool update = false;
    public ItemVisualLegStepConfig step = new ItemVisualLegStepConfig();
    public List<ItemVisualLeg> legs = new List<ItemVisualLeg>();

    void Update()
    {
        if(update)
        {
            Evaluate();
        }
    }

    public void OnDrawGizmosSelected()
    {
        foreach(ItemVisualLeg leg in legs)
        {
            leg.OnDrawGizmos(step,default(Vector3));
        }
    }

    void ResetToRest()
    {
        foreach(ItemVisualLeg leg in legs)
        {
            leg.ResetToRest();
        }
    }

    public void Evaluate()
    {
        if(!update)
        {
            return;
        }
        int stepCurrentLeg = -1;
        int stepNextLeg = -1;
        float distanceFurthest = 0;
        float timeCurrent = Application.isPlaying ? Time.time : Time.realtimeSinceStartup;
        for(int i = 0,iC = legs.Count; i < iC; i++)
        {
            ItemVisualLeg leg = legs[i];
            if(leg.stepInProgress)
            {
                stepCurrentLeg = i;
            }
            // The comparison is strict and starts from 0, so a leg at zero distance is never
            // chosen, and ties go to the lower index.
            if(distanceFurthest < leg.distanceToRestSqr)
            {
                distanceFurthest = leg.distanceToRestSqr;
                stepNextLeg = i;
            }
        }
        if(stepCurrentLeg == -1 && stepNextLeg != -1)
        {
            stepCurrentLeg = stepNextLeg;
        }
        for(int i = 0,iC = legs.Count; i < iC; i++)
        {
            ItemVisualLeg leg = legs[i];
            // If no leg was chosen, every leg may update. Once an allowed leg starts a step in
            // this pass, later legs in the same pass are blocked.
            bool allowUpdate = stepCurrentLeg == -1 || stepCurrentLeg == i;
            leg.Evaluate(allowUpdate,timeCurrent,step,default(Vector3));
            if(allowUpdate && leg.stepInProgress)
            {
                stepCurrentLeg = i;
            }
        }
    }
}
