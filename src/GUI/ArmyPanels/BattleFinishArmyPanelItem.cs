/*
 * Single unit tile whose setters update the view. Setting LibraryItem looks up the unit or spell
 * avatar by id, and setting Count writes the number as text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GUI.ArmyPanels
{
    public class BattleFinishArmyPanelItem : MonoBehaviour
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Text _textCount;

        // private
        private LibraryItem _libraryItem;
        private int _count;

        public LibraryItem LibraryItem
        {
            get { return _libraryItem; }
            set
            {
                _libraryItem = value;
                // A null item, or an id with no avatar, disables the image instead of leaving the
                // previous sprite visible.
                Sprite avatar = null;
                if (_libraryItem != null)
                {
                    avatar = Singleton<SerializedSpritesList>.Instance.GetUnitOrSpellAvatar(_libraryItem.id);
                }
                if (avatar != null)
                {
                    _image.enabled = true;
                    _image.sprite = avatar;
                }
                else
                {
                    _image.enabled = false;
                }
            }
        }
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                _textCount.text = _count.ToString();
            }
        }
    }
}
