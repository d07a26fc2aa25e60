using UnityEngine;

/// <summary>
/// Publishes which sub-state machine is active through the "CurrentStateMachine" animator integer,
/// reset to 0 on exit unless another machine has already published its own.
/// </summary>
public class StateMachineIdentifier : StateMachineBehaviour
{
    public int stateIdentifier;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger("CurrentStateMachine", stateIdentifier);        
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // A machine entered before this one's exit keeps its identifier.
        if (animator.GetInteger("CurrentStateMachine") == stateIdentifier)
        {
            animator.SetInteger("CurrentStateMachine", 0);
        }
    }
}
