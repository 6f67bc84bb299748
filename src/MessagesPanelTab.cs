/*
 * Wires one mail window tab. OnCreate hooks the button and sets the caption from the inspector
 * type. A click plays the click sound and passes the tab to the owner, and the selected setter
 * swaps the two backgrounds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mail window tab; the type set in the inspector picks its caption and the pane it opens.
/// </summary>
public class MessagesPanelTab : MonoBehaviour
{
    [SerializeField]
    private Button _button;

    [SerializeField]
    private MessagesPanel.MessagePanelTabType _type;

    [SerializeField]
    private Text _title;

    [SerializeField]
    private GameObject _back1;

    [SerializeField]
    private GameObject _back2;

    private Action<MessagesPanelTab> _callback;
    private bool _selected;

    public void OnCreate(Action<MessagesPanelTab> callback)
    {
        _callback = callback;
        _button.onClick.AddListener(HandlerClick);

        // Types other than Replay, Clan and Gifts keep the caption set in the prefab.
        switch (_type)
        {
            case MessagesPanel.MessagePanelTabType.Replay:
                _title.text = Strings.Get("UI_MESSAGES_BATTLES");
                break;
            case MessagesPanel.MessagePanelTabType.Clan:
                _title.text = Strings.Get("UI_MESSAGES_CLANS");
                break;
            case MessagesPanel.MessagePanelTabType.Gifts:
                _title.text = Strings.Get("UI_MESSAGES_GIFTS");
                break;
        }
    }

    private void HandlerClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        // A click does not change selected here; the owner reads Type to choose the pane and sets
        // selected on the tabs itself.
        _callback.Invoke(this);
    }

    public MessagesPanel.MessagePanelTabType Type
    {
        get { return _type; }
    }

    public bool selected
    {
        get { return _selected; }
        set
        {
            _selected = value;
            // _back1 is the selected background, _back2 the idle one.
            _back1.SetActive(_selected);
            _back2.SetActive(!_selected);
        }
    }
}
