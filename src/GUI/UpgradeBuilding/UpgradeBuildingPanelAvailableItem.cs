/*
 * Fills one entry of the available-buildings list with a building image and a "+N" limit label,
 * then shrinks the image to fit its rect.
 */
using UnityEngine;
using UnityEngine.UI;


namespace GUI.UpgradeBuilding
{

    public class UpgradeBuildingPanelAvailableItem : MonoBehaviour
    {

        [SerializeField]
        private ImageOfFieldObject _image;
        [SerializeField]
        private Text _text;



        public void Refresh(LibraryItem libraryItem, int limitMod)
        {

            _image.libraryItem = libraryItem;
            _text.text = '+' + limitMod.ToString();
            // Zero or negative values, such as the -1 the panel passes, hide the label.
            _text.gameObject.SetActive(limitMod > 0);

            Rect rect = (_image.transform as RectTransform).rect;
            // Scale never exceeds 1; e.g. a 100x80 rect with a max size of 200x100 gives min(0.5,
            // 0.8) = 0.5.
            float ratio = Mathf.Min(1f, Mathf.Min(rect.width / _image.getMaxWidth(), rect.height / _image.getMaxHeight()));
            _image.transform.localScale = new Vector3(ratio, ratio, 0f);



        }


    }
}
