using UnityEngine;

/// <summary>
/// Tutorial arrow over a screen control. With update set it follows the control every frame (for
/// controls in scrolling lists); it hides itself when the control is gone.
/// </summary>
public class GuiHelpArrow : MonoBehaviour
{
    private RectTransform _target;
    private bool _update;

    public void Show(RectTransform target, bool update)
    {
        _target = target;
        _update = update;
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        MoveToTarget();
    }

    public void Hide()
    {
        _target = null;
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (_update)
        {
            MoveToTarget();
        }
    }

    /// <summary>
    /// Points at the centre of the target's rect, whatever its pivot.
    /// </summary>
    private void MoveToTarget()
    {
        if (_target == null)
        {
            Hide();
            return;
        }
        transform.position = _target.TransformPoint(_target.rect.center);
    }
}
