/*
 * Resets Animator parameters to their controller defaults whenever the owning state is entered. An
 * empty parameterNames list resets every parameter; otherwise only the listed names are reset.
 * Triggers go through SetBool with their default bool value.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateMachineParameterReset : StateMachineBehaviour
{
	[Tooltip("A set of specific parameters to reset")]
	public List<string> parameterNames;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);

		for (int i = 0; i < animator.parameters.Length; i++) {
			var parameter = animator.parameters[i];
			if (parameterNames.Count > 0 && !parameterNames.Contains(parameter.name)) {
				continue;
			}
			switch (parameter.type) {
			case AnimatorControllerParameterType.Bool:
			case AnimatorControllerParameterType.Trigger:
				animator.SetBool(parameter.name, parameter.defaultBool);
				break;
			case AnimatorControllerParameterType.Float:
				animator.SetFloat(parameter.name, parameter.defaultFloat);
				break;
			case AnimatorControllerParameterType.Int:
				animator.SetInteger(parameter.name, parameter.defaultInt);
				break;
			}
		}
	}
}
