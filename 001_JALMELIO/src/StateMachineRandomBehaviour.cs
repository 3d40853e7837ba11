/*
 * On state entry, sets each listed float parameter to its curve evaluated at a uniform random
 * value in [0,1]. The default linear curve passes that value through unchanged, so 0.37 gives
 * 0.37.
 */
using UnityEngine;
using System;

public class StateMachineRandomBehaviour : StateMachineBehaviour
{
	[Serializable]
	public class RandomRange
	{
		public string parameterName;
		public AnimationCurve valueCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	}

	public RandomRange[] randomParameters;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		for (int i = 0; i < randomParameters.Length; i++) {
			animator.SetFloat(randomParameters[i].parameterName, randomParameters[i].valueCurve.Evaluate(UnityEngine.Random.value));
		}
	}
}
