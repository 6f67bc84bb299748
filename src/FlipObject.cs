#region

using UnityEngine;

#endregion

/// <summary>
///     переворачиваемый объект
/// </summary>
public class FlipObject : MonoBehaviour
{
    #region Inspector variables

    /// <summary>
    ///     продолжительность
    /// </summary>
    [SerializeField]
    private float _duration;

    /// <summary>
    ///     объект анимации
    /// </summary>
    [SerializeField]
    private Animator _animator;

    #endregion

    #region Fields

    /// <summary>
    ///     лицевую сторона
    /// </summary>
    private bool _isFront;

    #endregion

    #region Properties

    /// <summary>
    ///     лицевая сторона?
    /// </summary>
    public bool isFront
    {
        get { return _isFront; }
    }

    #endregion

    #region Methods

    /// <summary>
    ///     При создании
    /// </summary>
    private void Awake()
    {
        _isFront = true;
    }

    /// <summary>
    ///     При середине анимации
    /// </summary>
    public virtual void OnAnimationMiddle()
    {
        // Called by the animation at the midpoint of a flip, so the side changes while the card is
        // edge-on.
        _isFront = !_isFront;
        OnFlip();
        // On returning to the front, any pending automatic flip is cancelled. On showing the back,
        // one flip back is scheduled after _duration, unless one is already queued.
        if (_isFront) CancelInvoke();
        else if (!IsInvoking()) Invoke("Flip", _duration);
    }

    /// <summary>
    ///     При нажатии кнопки
    /// </summary>
    public virtual void OnButtonClick()
    {
        // Clicks are not blocked during an animation; a new trigger is set each time.
        Flip();
    }

    /// <summary>
    ///     Перевернуть
    /// </summary>
    private void Flip()
    {
        // With no animator, Flip does nothing and the side never changes.
        if (_animator != null)
        {
            _animator.SetTrigger("flip");
        }
    }

    /// <summary>
    ///     При перевороте
    /// </summary>
    protected virtual void OnFlip()
    {
    }

    #endregion
}
