/*
 * Keeps one persistent holder for a behaviour-tree execution trace and its current node. Callers
 * reach it through a static instance that GetMake creates on demand.
 */
using PhantomBrigade.AI.BT;
using UnityEngine;

public class BTDebugVizComponent : MonoBehaviour
{
    public static BTDebugVizComponent ins { get; private set; } = null;
    
    public BTExecutionTrace LinkedTrace { get; set; } = null;
    public BTNode CurrentNode { get; set; } = null;

    private void Awake()
    {
        if (ins == null)
            ins = this;
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the static, so destroying a duplicate leaves it
        // intact.
        if (ins == this)
            ins = null;
    }

    public static BTDebugVizComponent GetMake()
    {
        if (ins != null)
            return ins;

        GameObject go = new GameObject("_BTDebugVizComponent", typeof(BTDebugVizComponent));
        DontDestroyOnLoad(go);
        ins = go.GetComponent<BTDebugVizComponent>();
        
        return ins;
    }
}
