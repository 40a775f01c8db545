/*
 * The first time its state is entered, restarts that state on layer 0 at a random normalized time
 * from 0 to 1, so copies don't play in step. Later entries play from the start as usual.
 */
using UnityEngine;

public class RandomPlay : StateMachineBehaviour {
	
	private bool trigger;
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!trigger)
		{
			float random = UnityEngine.Random.Range(0.0f, stateInfo.length) / stateInfo.length;
			animator.Play(stateInfo.fullPathHash, 0, random);
			// The flag belongs to this behaviour instance, so the random start happens once per
			// instance.
			trigger = true;
		}
		base.OnStateEnter(animator, stateInfo, layerIndex);
	}
}
