/*
 * Writes a fixed bool value to a named animator parameter when a state is entered, exited or both.
 * The parameter is looked up through AnimatorParameterWrapper, and only the Bool type causes a
 * write; the other types do nothing. On enter a missing parameter is logged whatever the type,
 * while on exit it is skipped without a message.
 */
using UnityEngine;

public class stateToAnimatorRelay : StateMachineBehaviour
{
    public enum VariableType
    {
        Bool = 0,
        Int = 1,
        Float = 2,
        Trigger = 3
    }

    AnimatorParameterWrapper paramWrapper = new AnimatorParameterWrapper();

    public string AnimParamName;

    public VariableType ParamType;

    /// <summary>
    /// Each callback does nothing unless its own flag is on; both flags can be set together.
    /// </summary>
    public bool onEnter = false;
    public bool onExit  = false;

    public bool boolValue = false;


    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (onEnter)
        {
            bool exists;
            int paramHash;
            
            // The out hash is used only when the lookup reports that the parameter exists.
            exists = paramWrapper.TryGetAnimatorParam(animator, AnimParamName, out paramHash);

            if (ParamType == VariableType.Bool)
            {
                if (exists)
                    animator.SetBool(paramHash, boolValue);

            }
            if(!exists)
            {
            Debug.Log("\nAlex param " + AnimParamName + " doesnt exist check state behaviour  stateToAnimatorRelay on: " + stateInfo + " to investigate");
            }
        }
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (onExit)
        {
            bool exists;
            int paramHash;
            
            exists = paramWrapper.TryGetAnimatorParam(animator, AnimParamName, out paramHash);

            if (ParamType == VariableType.Bool)
            {
                if (exists)
                    animator.SetBool(paramHash, boolValue);

            }


        }
    }
}
