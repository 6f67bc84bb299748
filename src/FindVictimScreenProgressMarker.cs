using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     маркер полоски морали
/// </summary>
public class FindVictimScreenProgressMarker : MonoBehaviour
{
    #region Inspector variables

    /// <summary>
    ///     визуальный маркер
    /// </summary>
    [SerializeField]
    private Text _textReal;

    /// <summary>
    ///     состояние морали
    /// </summary>
    [SerializeField]
    private Text _textMorale;

    /// <summary>
    ///     иконка тона текста
    /// </summary>
    [SerializeField]
    private Image _imageReal;

    #endregion

    #region Methods

    /// <summary>
    ///     Обновить данные
    /// </summary>
    /// <param name="real"></param>
    /// <param name="morale"></param>
    /// <param name="showMarkerImage"></param>
    public void Refresh(int real, int morale, bool showMarkerImage)
    {
        // The gauge marker shows both numbers; FindVictimScreen passes pairs such as 10 and 100.
        _textReal.text = real.ToString();
        _textMorale.text = morale.ToString();
        // Only the image is toggled; both texts are always written.
        _imageReal.enabled = showMarkerImage;
    }

    #endregion
}
