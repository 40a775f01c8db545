/*
 * When its animator state exits, plays the AudioSource on the animator's object if that object has
 * one.
 */
using UnityEngine;

public class FishEffect : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);
		var source = animator.GetComponent<AudioSource>();
		if (source != null)
		{
			source.Play();
		}
	}
}
