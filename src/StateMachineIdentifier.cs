using UnityEngine;

/// <summary>
/// Publishes which sub-state machine is active through the "CurrentStateMachine" animator integer,
/// reset to 0 on exit.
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
        // Exiting resets to 0 even if another machine has already set its own identifier.
        animator.SetInteger("CurrentStateMachine", 0);
    }
}
