using UnityEngine;

/// <summary>
/// "Tap and hold" hint shown over a control in the tutorial; GameGUI places it before Show.
/// </summary>
public class TapAndHold : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    public void Show()
    {
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        _animator.SetBool("Visible", true);
    }

    /// <summary>
    /// Animated, the hint plays its hide animation, which ends in OnHideComplete; otherwise it goes
    /// at once.
    /// </summary>
    public void Hide(bool animated)
    {
        if (animated)
        {
            _animator.SetBool("Visible", false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void OnHideComplete()
    {
        gameObject.SetActive(false);
    }
}
