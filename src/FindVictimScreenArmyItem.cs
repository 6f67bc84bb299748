using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     элемент списка, отображающий персонажа в армии игрока
///     в окне поиска соперника
/// </summary>
public class FindVictimScreenArmyItem : MonoBehaviour
{
    #region Inspector variables

    /// <summary>
    ///     аватара
    /// </summary>
    [SerializeField]
    private Image _imageAvatar;

    /// <summary>
    ///     порядковый номер
    /// </summary>
    [SerializeField]
    private Text _textIndex;

    /// <summary>
    ///     кол-во юнитов этого типа в армии
    /// </summary>
    [SerializeField]
    private Text _textAmount;

    #endregion

    #region Methods

    /// <summary>
    ///     Обновить данные
    /// </summary>
    public void Refresh(LibraryItem libraryItem, int index, int amount)
    {
        // A null item clears the avatar; FindVictimScreen passes null to blank a row before
        // caching it.
        _imageAvatar.sprite = libraryItem != null
            ? Singleton<SerializedSpritesList>.Instance.GetUnitOrSpellAvatar(libraryItem.id)
            : null;
        _textIndex.text = index.ToString();
        _textAmount.text = amount.ToString();
    }

    #endregion
}
