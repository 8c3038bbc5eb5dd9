/*
 * Saves the object bound to each output of a PlayableDirector's asset, and later reapplies those
 * objects by position before rebinding and playing the director. SaveBindings must run before
 * ApplyBindings, which reads the saved target list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class TimelineRebinder : MonoBehaviour
{
    public PlayableDirector targetDirector;
    /// <summary>
    /// Shifts which saved target each output receives: output i gets saved entry i + offsetFix.
    /// </summary>
    public int offsetFix;

    private List<PlayableBinding> sourceBindings;
    private List<Object> bindingTargets;


    [ContextMenu("Save")]
    public void SaveBindings()
    {

        if (sourceBindings == null)
            sourceBindings = new List<PlayableBinding>();
        if(bindingTargets == null)
            bindingTargets = new List<Object>();

        sourceBindings.Clear();
        bindingTargets.Clear();

        foreach (var bind in targetDirector.playableAsset.outputs)
        {
            var boundObject =  targetDirector.GetGenericBinding(bind.sourceObject);
            sourceBindings.Add(bind);
            bindingTargets.Add(boundObject);
        }



    }

    [ContextMenu("Apply")]
    public void ApplyBindings()
    {
        //Track list can change depending on a bunch of circumstances
        sourceBindings.Clear();
        foreach (var bind in targetDirector.playableAsset.outputs)
        {
            sourceBindings.Add(bind);
        }

        //Update all the bindings to match what the originals were
        for (int i = 0; i < sourceBindings.Count; i++)
        {
            // Example: with offsetFix 1 and three saved targets, output 0 gets target 1 and output
            // 1 gets target 2. Output 2 is skipped because index 3 is out of range.
            int j = i + offsetFix;
            if(j >= 0 && j < bindingTargets.Count)
            {
                var bind = sourceBindings[i];
                Debug.Log("Setting binding number " + i + "_" +bind.streamName+ " to " + (bindingTargets[j] != null ? bindingTargets[j].name : " null"));
                targetDirector.SetGenericBinding(bind.sourceObject, bindingTargets[j]);
            }
        }

        Debug.Log("Rebinding");
        targetDirector.RebindPlayableGraphOutputs();
        targetDirector.Play();

    }



}
