/*
 * One row of the attack window. OnAdd sets the description and button text and attaches a listener
 * that passes this item back to the owner's callback, so a single handler can tell the rows apart
 * by reference. EnableButton toggles interactivity and applies a grayscale material when disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AttackPanelItem : MonoBehaviour
{
    [SerializeField]
    private Button _button;
    [SerializeField]
    private Text _buttonText;
    [SerializeField]
    private Text _textDesc;

    // private
    private Action<AttackPanelItem> _onClickButton;

    public void OnAdd(string desc,
        string buttonText,
        Action<AttackPanelItem> onClickButton)
    {
        _onClickButton = onClickButton;
        _buttonText.text = buttonText;
        _textDesc.text = desc;

        // AttackPanel.OnCreate calls OnAdd once per item, so each button gets one listener.
        _button.onClick.AddListener(HandlerClickButton);
    }

    public void EnableButton(bool enable)
    {
        if (!enable)
        {
            _button.image.material = Singleton<SerializedSpritesList>.Instance.MaterialGrayscale;
            _buttonText.color = Color.gray;
        }
        else
        {
            // Clearing the material returns the image to its default rendering.
            _button.image.material = null;
        }
        _button.interactable = enable;
    }

    public void ShowHelpArrow()
    {
        GameGUI.instance.ShowHelpArrowOn(_button.transform as RectTransform, false);
    }

    private void HandlerClickButton()
    {
        _onClickButton(this);
    }
}
