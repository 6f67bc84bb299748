/*
 * Drives one unit tile in the hire panel, showing the unit's avatar, title, first training price
 * and training time. It greys itself out when the unit cannot be hired and reports taps to its
 * owner through the callback given to OnCreate. A short press fires that callback once on release,
 * and holding the press fires it repeatedly until release. OnCreate must run before the pointer
 * handlers, since they invoke that callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils.GameEvents;

public class UnitHirePanelItem : MonoBehaviour
{

    [SerializeField]
    Image _image;

    [SerializeField]
    GameObject _costContainer;

    [SerializeField]
    Text _textCount;

    [SerializeField]
    Text _textCost;

    [SerializeField]
    Text _textTime;

    [SerializeField]
    Text _descriptionText;

    LibraryItem _libraryItem;

    bool _available;
    bool _canHire;
    int _amount;

    System.Action<UnitHirePanelItem> _onClickCallback;


    /// <summary>
    /// Handle of the running hold coroutine. Null means no press is being tracked, which both
    /// blocks a second start and tells OnPointerUp whether to act.
    /// </summary>
    Coroutine _pointerDownHandler;
    /// <summary>
    /// Set once the press has lasted past the initial delay, so OnPointerUp knows the repeats have
    /// already stood in for the tap.
    /// </summary>
    bool _isPointerHoldDown;

    #region Public Methods

    public int index { get; set; }

    public void OnCreate(System.Action<UnitHirePanelItem> onClickCallback)
    {
        _onClickCallback = onClickCallback;
        _canHire = false;
        _amount = 0;
        _textCost.text = "0";
        _textCount.text = "0";
        _textTime.text = "0";
        _pointerDownHandler = null;
        _isPointerHoldDown = false;
    }

    public void OnShow(bool canHire, int amount)
    {
        if (_libraryItem != null)
        {
            _canHire = canHire;
            _costContainer.SetActive(_canHire);
            // For a unit that cannot be hired, the count label stays enabled only if amount is
            // above zero.
            _textCount.enabled = _canHire || amount > 0;
            if (_textCount.enabled)
            {
                _textCount.text = amount.ToString();
            }
            _image.material = !_canHire ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null;
            // Also greys the tile's own background Image, found on this GameObject.
            GetComponent<Image>().material = !_canHire ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null;
        }
    }

    public void OnHide()
    {

    }

    public void OnPointerDown()
    {
        if (_pointerDownHandler == null) // не запускаем повторно, если уже идет процесс
        {
            _isPointerHoldDown = false;
            _pointerDownHandler = StartCoroutine(OnPointerDownInterval());
        }
    }

    /// <summary>
    /// If the press is held for about 1.25 s, the callback fires near 0.5, 0.6 … 1.2 s, eight times
    /// in all, and not again on release.
    /// </summary>
    private IEnumerator OnPointerDownInterval()
    {
        yield return new WaitForSeconds(0.5f);
        _isPointerHoldDown = true;
        while (_isPointerHoldDown)
        {
            _onClickCallback(this);
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void OnPointerUp()
    {
        if (_pointerDownHandler != null)
        {
            StopCoroutine(_pointerDownHandler);
            _pointerDownHandler = null;

            // The press was released before the 0.5 s delay ended, so no repeat ran and it counts
            // as a single click.
            if (!_isPointerHoldDown)
            {
                _onClickCallback(this);
            }

            _isPointerHoldDown = false;
        }
    }

    #endregion

    #region Public Properties

    public LibraryItem libraryItem
    {
        get
        {
            return _libraryItem;
        }
        set
        {
            _libraryItem = value;

            if (_libraryItem != null)
            {
                _textCount.text = "0";
                _image.sprite = Singleton<SerializedSpritesList>.Instance.UnitAvatarClassName(_libraryItem.id);
                // Shows only the first entry of trainingPrices, so the unit must have at least one
                // price.
                _textCost.text = _libraryItem.unit.trainingPrices[0].value.ToString();
                _textTime.text = TimeUtil.SecondsLeftToHuman4(_libraryItem.unit.trainingTime);
                _descriptionText.text = _libraryItem.title;
            }
        }
    }

    public bool Available
    {
        get
        {
            return _available;
        }
        set
        {
            _available = value;
            _image.material = !_available ? Singleton<SerializedSpritesList>.Instance.MaterialGrayscale : null;
            UpdateCountField();
        }
    }

    public int Amount
    {
        get
        {
            return _amount;
        }
        set
        {
            _amount = value < 0 ? 0 : value;
            _textCount.text = _amount.ToString();
            UpdateCountField();
        }
    }

    #endregion

    #region Private Methods

    private void UpdateCountField()
    {
        // Reads the properties rather than the fields. The count object is shown only when Amount
        // is positive and the tile is Available.
        _textCount.gameObject.SetActive(Amount > 0 && Available);
    }

    #endregion
}
