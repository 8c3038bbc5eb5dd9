/*
 * Runs queued callback tasks from a single scene component. AddTask files each task under Update,
 * FixedUpdate or LateUpdate by its timing. The matching Unity loop then calls Evaluate on every
 * pending task and drops those whose IsComplete check passes. A task without a verification
 * delegate therefore runs once. All lists are emptied when the active scene changes.
 */
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TaskSystem : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; AddTask needs it to be set before any call.
    /// </summary>
    private static TaskSystem instance;

    private List<Tasks> lateTasks;
    private List<Tasks> fixedTasks;
    private List<Tasks> updateTasks;



    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            SceneManager.activeSceneChanged += ActiveSceneChanged;
        }
        else
        {
            Debug.LogWarning("Only one task system may exist");
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
        }
    }
    
    /// <summary>
    /// Any scene switch clears every list, so tasks do not carry over between scenes.
    /// </summary>
    private void ActiveSceneChanged(Scene scene1, Scene scene2)
    {
        ClearAll();
    }

    private void EvaluateTaskList(List<Tasks> pendingTasks)
    {
        if (pendingTasks == null || pendingTasks.Count == 0)
            return;

        // Walks backwards so that removing an entry does not shift the indexes still to be
        // visited.
        for (int i = pendingTasks.Count-1; i >=0; i--)
        {
            pendingTasks[i].Evaluate();
            if(pendingTasks[i].IsComplete())
            {
                pendingTasks.Remove(pendingTasks[i]);
            }
        }
    }

    private void LateUpdate()
    {
        EvaluateTaskList(lateTasks);
    }

    private void FixedUpdate()
    {
        EvaluateTaskList(fixedTasks);
    }

    private void Update()
    {
        EvaluateTaskList(updateTasks);
    }

    public static void AddTask(Tasks task)
    {
        if (task != null)
        {
            switch (task.timing)
            {
                case TaskTiming.FixedUpdate:
                    // Lists are created on first use, which is why the evaluation step accepts
                    // null.
                    if (instance.fixedTasks == null)
                        instance.fixedTasks = new List<Tasks>();
                    instance.fixedTasks.Add(task);
                    break;
                case TaskTiming.LateUpdate:

                    if (instance.lateTasks == null)
                        instance.lateTasks = new List<Tasks>();
                    instance.lateTasks.Add(task);
                    break;
                case TaskTiming.Update:

                    if (instance.updateTasks == null)
                        instance.updateTasks = new List<Tasks>();
                    instance.updateTasks.Add(task);
                    break;
                // Any other timing value is dropped silently.
                default:

                    break;
            }
        }
        else
        {
            Debug.LogWarning("Tried to add invalid task to the Task System");
        }
    }

    public static void ClearAll()
    {
        if (instance == null)
            return;

        if (instance.lateTasks != null)
            instance.lateTasks.Clear();
        if (instance.fixedTasks != null)
            instance.fixedTasks.Clear();
        if (instance.updateTasks != null)
            instance.updateTasks.Clear();
    }


}




/// <summary>
/// Wraps an evaluate delegate with an optional verification and an optional completion callback.
/// The verification result decides when the task counts as complete.
/// </summary>
public class Tasks
{
    TaskVerification verification;
    TaskEvaluate evaluate;
    TaskComplete onComplete;
    bool complete;
    public TaskTiming timing;

    public Tasks(TaskEvaluate evaluate, TaskTiming timing, TaskVerification verification=null, TaskComplete onComplete = null)
    {
        this.evaluate = evaluate;
        this.timing = timing;
        this.verification = verification;
        this.onComplete = onComplete;
    }

    /// <summary>
    /// Completion is cached, so onComplete fires only on the call that first finds the task
    /// complete.
    /// </summary>
    public bool IsComplete()
    {

        if (complete) //Remember if we completed previously
            return true;

        if (verification == null) //Mark complete if we don't have a verification step, so that the onComplete is still called
            complete = true;
        else
            complete = verification();

        if(complete && onComplete != null)
            onComplete();
        
        return complete;
    } 

    public void Evaluate()
    {
        evaluate();
    }

    
}
