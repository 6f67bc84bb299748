/*
 * Deactivates the animator's whole GameObject as soon as the animator enters the state carrying
 * this behaviour.
 */
using UnityEngine;

namespace Animations
{
    public class AnimatorObjectDisabler : StateMachineBehaviour
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.gameObject.SetActive(false);
        }
    }

}
