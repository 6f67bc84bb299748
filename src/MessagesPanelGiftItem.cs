/*
 * Shows one mana gift mail row: local date and time, a message naming the sender, and a take
 * button shown while the gift can still be taken. A click goes to the panel's callback, which
 * calls removeButton and credits the mana.
 */
using UnityEngine;
using UnityEngine.UI;
using Data.Messages;

public class MessagesPanelGiftItem : MonoBehaviour
{
    [SerializeField]
    Text _dateTime;

    [SerializeField]
    Button _btnTake;

    [SerializeField]
    Text _messageText;

    [SerializeField]
    Text _buttonText;

    [SerializeField]
    GameObject _background;

    ManaGiftMessage _message;

    System.Action<MessagesPanelGiftItem> _callback;

    public void OnCreate(ManaGiftMessage msg, System.Action<MessagesPanelGiftItem> callback)
    {
        _callback = callback;
        _btnTake.onClick.AddListener(handlerClick);
        _message = msg;

        // The time is seconds since the Unix epoch in UTC, shown in local time on two lines.
        System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dt = dt.AddSeconds(_message.time);
        dt = dt.ToLocalTime();
        _dateTime.text = dt.ToShortDateString() + "\n" + dt.ToShortTimeString();

        _btnTake.gameObject.SetActive(_message.canTake);
        // The "{1}" placeholder in the localized text is replaced by the quoted title.
        _messageText.text = Strings.instance.Get("SEND_MANA_MAIL_MESSAGE").Replace("{1}", "\"" + _message.title + "\"");
        _buttonText.text = Strings.instance.Get("SEND_MANA_BUTTON_TAKE");
    }

    void handlerClick()
    {
        // The callback runs first. The purchase sound plays whether or not the panel accepts the
        // gift.
        _callback.Invoke(this);
        Singleton<AudioManager>.Instance.PlayBuyResources();
    }

    public ManaGiftMessage Message
    {
        get { return _message; }
    }

    public void removeButton()
    {
        // Clears canTake on this message object, so it is marked as taken and the row's take
        // button is hidden.
        _message.canTake = false;
        _btnTake.gameObject.SetActive(false);
    }
}
