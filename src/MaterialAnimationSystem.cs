/*
 * Animates two shader floats, _Destruction and _Visibility, on mesh renderers through one shared
 * MaterialPropertyBlock. AnimateDestruction and AnimateVisibility register a task per renderer in
 * one of two dictionaries keyed by instance ID. They also create a target record that holds both
 * current property values. Each frame, Update advances every task by frame time and hands its
 * blended value to a callback, which stores it on the target and reapplies both properties. Awake
 * must run first because it creates the static collections.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialAnimationSystem : MonoBehaviour
{
    public class MaterialAnimationTask
    {
        public int id;
        public float duration = 1.0f;
        public float startTime = 0.0f;

        public float from;
        public float to = 1.0f;

        /// <summary>
        /// interpolantLast is progress from 0 to 1, and valueLast is the value blended for that
        /// progress.
        /// </summary>
        public float interpolantLast = 0.0f;
        public float valueLast = 0.0f;
    }

    public class MaterialAnimationTarget
    {
        public MeshRenderer mr;

        public float propertyValue_Destruction;
        public float propertyValue_Visibility;
    }

    public static MaterialAnimationSystem ins;

    private static MaterialPropertyBlock mpb;

    private static Dictionary<int, MaterialAnimationTarget> targets;
    private static Dictionary<int, MaterialAnimationTask> tasksDestruction;
    private static List<int> tasksDestructionRemoved;
    private static Dictionary<int, MaterialAnimationTask> tasksVisibility;
    private static List<int> tasksVisibilityRemoved;

    private static int propertyID_Destruction = Shader.PropertyToID("_Destruction");
    private static int propertyID_Visibility = Shader.PropertyToID("_Visibility");

    void Awake()
    {
        ins = this; 
        
        mpb = new MaterialPropertyBlock();

        targets = new Dictionary<int, MaterialAnimationTarget>();

        tasksDestruction = new Dictionary<int, MaterialAnimationTask>();
        tasksDestructionRemoved = new List<int>();

        tasksVisibility = new Dictionary<int, MaterialAnimationTask>();
        tasksVisibilityRemoved = new List<int>();
    }

    void Update()
    {
        var dt = Time.deltaTime;

        UpdateTasks(tasksDestruction, tasksDestructionRemoved, OnUpdateDestruction, OnFinishDestruction, dt);
        UpdateTasks(tasksVisibility, tasksVisibilityRemoved, OnUpdateVisibility, OnFinishVisibility, dt);
    }

    static void StartNewTask(MeshRenderer mr, float from, float to, float duration, Dictionary<int, MaterialAnimationTask> tasks)
    {
        var id = mr.GetInstanceID();

        if (targets.ContainsKey(id) == false)
        {
            var newTarget = new MaterialAnimationTarget();
            newTarget.mr = mr;
            // A new target starts with destruction 0 and visibility 1, and both are written
            // whenever either channel animates.
            newTarget.propertyValue_Destruction = 0.0f;
            newTarget.propertyValue_Visibility = 1.0f;
            targets.Add(id, newTarget);
        }

        // Each renderer has one task per channel, so calling again restarts the existing task from
        // progress 0 with the new range.
        var task = tasks.ContainsKey(id) ? tasks[id] : new MaterialAnimationTask();
        task.id = id;
        task.from = from;
        task.to = to;
        task.interpolantLast = 0.0f;
        task.duration = duration;
        task.startTime = Contexts.sharedInstance.combat.simulationTime.f;

        tasks[id] = task;
    }

    static void UpdateTasks(Dictionary<int, MaterialAnimationTask> tasks, List<int> removals, System.Action<MaterialAnimationTask> onUpdate, System.Action<MaterialAnimationTask> onFinish, float dt)
    {
        if (removals.Count > 0)
        {
            removals.Clear();
        }

        foreach (var kv in tasks)
        {
            var key = kv.Key;

            // Tasks whose target was removed by StopAllAnimation, or whose renderer was destroyed,
            // are dropped without a callback.
            if (targets.ContainsKey(key) == false || targets[key].mr == null)
            {
                removals.Add(key);
                continue; 
            }

            var task = kv.Value;

            // With duration 2 and dt 0.5, each frame adds 0.25, so the task ends on the fourth
            // update. A duration of 0 makes the step infinite, which Clamp01 turns into 1.
            var delta1 = dt / task.duration;
            var interp = task.interpolantLast + delta1;

            task.interpolantLast = Mathf.Clamp01(interp);
            task.valueLast = Mathf.Lerp(task.from, task.to, task.interpolantLast);

            // onUpdate runs before the finish check, so the last frame applies exactly the to
            // value.
            onUpdate(task);

            if (task.interpolantLast >= 1.0f)
            {
                removals.Add(key);
                onFinish(task);
            }
        }

        // Clear all done tasks
        if (removals.Count > 0)
        {
            // Removal waits until enumeration ends because changing a Dictionary while iterating
            // it throws.
            foreach (var remove in removals)
            {
                tasks.Remove(remove);
            }
        }
    }

    static MaterialAnimationTarget GetTargetData(MaterialAnimationTask task)
    {
        return targets.ContainsKey(task.id) ? targets[task.id] : null;
    }

    public static void StopAllAnimation(MeshRenderer mr, bool clearProperties = false)
    {
        if (mr == null)
        {
            return;
        }

        var id = mr.GetInstanceID();

        if (targets.ContainsKey(id) == false)
        {
            return;
        }

        // This ends both channels, and their tasks drop on the next Update. Without
        // clearProperties, the last applied values stay on the renderer.
        targets.Remove(id);

        if (clearProperties)
        {
            mpb.Clear();
            mr.SetPropertyBlock(mpb);
        }
    }

    static void ApplyPropertiesToTarget(MaterialAnimationTarget target)
    {
        // The block is cleared before each use so one renderer's values never carry over to
        // another.
        mpb.Clear();
        mpb.SetFloat(propertyID_Destruction, target.propertyValue_Destruction);
        mpb.SetFloat(propertyID_Visibility, target.propertyValue_Visibility);

        target.mr.SetPropertyBlock(mpb);
    }

    public static void AnimateDestruction(MeshRenderer mr, float from, float to, float duration)
    {
        // Calls made before Awake, or with a null renderer, are ignored.
        if (ins != null && mr != null)
        {
            StartNewTask(mr, from, to, duration, tasksDestruction);
        }
    }

    static void OnUpdateDestruction(MaterialAnimationTask task)
    {
        var target = GetTargetData(task);
        target.propertyValue_Destruction = task.valueLast;
        ApplyPropertiesToTarget(target);
    }
    static void OnFinishDestruction(MaterialAnimationTask task)
    {

    }

    public static void AnimateVisibility(MeshRenderer mr, float from, float to, float duration)
    {
        if (ins != null && mr != null)
        {
            StartNewTask(mr, from, to, duration, tasksVisibility);
        }
    }

    static void OnUpdateVisibility(MaterialAnimationTask task)
    {
        var target = GetTargetData(task);
        target.propertyValue_Visibility = task.valueLast;
        ApplyPropertiesToTarget(target);
    }
    
    static void OnFinishVisibility(MaterialAnimationTask task)
    {

    }
}
