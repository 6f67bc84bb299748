/*
 * Shows one clan membership mail row: local date and time, the member name, and text chosen by
 * message kind. Join requests get a green background and an invite button. Its click goes back to
 * the panel through the callback passed to OnCreate.
 */
using UnityEngine;
using UnityEngine.UI;
using Data.Messages;

public class MessagesPanelClanMembershipItem : MonoBehaviour
{
    [SerializeField]
    Text _dateTime;

    [SerializeField]
    Button _btnInvite;

    [SerializeField]
    Text _messageText;

    [SerializeField]
    Text _nameText;

    [SerializeField]
    GameObject _background;

    AbstractClanMemberMessage _message;

    System.Action<MessagesPanelClanMembershipItem> _callback;

    public void OnCreate(AbstractClanMemberMessage msg, System.Action<MessagesPanelClanMembershipItem> callback)
    {
        _callback = callback;
        // The listener is added on each OnCreate call. The panel instantiates a fresh row for each
        // message.
        _btnInvite.onClick.AddListener(handlerClick);
        _message = msg;

        // The message time is seconds since the Unix epoch in UTC. It is converted to local time
        // and shown as date, then time, on two lines.
        System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dt = dt.AddSeconds(_message.time);
        dt = dt.ToLocalTime();
        _dateTime.text = dt.ToShortDateString() + "\n" + dt.ToShortTimeString();


        string text = string.Empty;
        // A leave message gets a red background and no button. A join request gets green with the
        // invite button. A new member message keeps the prefab background and has no button. Any
        // other type leaves the text empty and the button as the prefab set it.
        if (_message is ClanMemberLeaveMessage)
        {
            setBackground("red");
            text = Strings.instance.Get("MESSAGE_CLAN_LEAVE_MEMBER");
            _btnInvite.gameObject.SetActive(false);
        }
        else if (_message is ClanNewMemberMessage)
        {
            switch (_message.type)
            {
                case "clan_join_request":
                    setBackground("green");
                    text = Strings.instance.Get("MESSAGE_CLAN_JOIN_REQUEST");
                    _btnInvite.gameObject.SetActive(true);
                    break;
                case "clan_new_member":
                    text = Strings.instance.Get("MESSAGE_CLAN_NEW_MEMBER");
                    _btnInvite.gameObject.SetActive(false);
                    break;
            }
        }

        _messageText.text = text;
        
        // The title is shown as the member's name.
        _nameText.text = _message.title;
    }

    void handlerClick()
    {
        _callback.Invoke(this);
    }

    public AbstractClanMemberMessage Message
    {
        get { return _message; }
    }

    /// <summary>
    /// Only "green" and "red" change the sprite. Any other value leaves the background as it is.
    /// </summary>
    private void setBackground(string type)
    {
        if (type == "green")
        {
            _background.GetComponent<Image>().sprite = Singleton<SerializedSpritesList>.Instance.mail_bg_win;
        }
        else if (type == "red")
        {
            _background.GetComponent<Image>().sprite = Singleton<SerializedSpritesList>.Instance.mail_bg_lose;
        }
    }
}
