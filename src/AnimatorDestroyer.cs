/*
 * Counts time spent in an animator state and, once it reaches _destroyAfter seconds, either
 * destroys the Animator component or just disables it, depending on _destroy.
 */
using UnityEngine;

public class AnimatorDestroyer : StateMachineBehaviour
{
    [SerializeField]
    private bool _destroy;

    private float _timeSinceEnter;

    [SerializeField]
    private float _destroyAfter = 5.0f;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        _timeSinceEnter = 0.0f;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);
        // Uses frame deltaTime, so with the default 5 seconds at 60 frames per second the
        // threshold is hit after about 300 updates.
        _timeSinceEnter += Time.deltaTime;
        if (_timeSinceEnter >= _destroyAfter)
        {
            DestroyAnimator(animator);
        }
    }

    private void DestroyAnimator(Animator animator)
    {
        _timeSinceEnter = 0.0f;
        if (_destroy)
        {
            Destroy(animator);
        }
        else
        {
            animator.enabled = false;
        }
    }
}
