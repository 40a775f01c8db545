/*
 * When the animator leaves this state, sends the COMMAND message up the animator's hierarchy.
 */
using UnityEngine; 

public class OnEndState : StateMachineBehaviour 
{ 
	public string COMMAND;

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SendMessageUpwards(COMMAND);
	}
} 
