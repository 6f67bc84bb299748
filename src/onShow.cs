/*
 * Writes the layer index and the state info to the Unity console whenever the animator enters this
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

public class onShow : StateMachineBehaviour {

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Debug.Log("QQQQQQQQQQQQQQQQQQQQQQQQQQQQQQQQQQQQQQ "+layerIndex);
		Debug.Log(stateInfo);
	}
}
