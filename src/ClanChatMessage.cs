/*
 * Fills one chat row from a JSON message object: it copies each known key that is present into a
 * field, then writes the sender title and body text and picks their colors. The sender name turns
 * yellow when the clan's owner id equals the message's userId, and green otherwise. Info messages
 * get a gray body; all others get a black one.
 */
using Utils.JSON;
using Clans;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class ClanChatMessage : MonoBehaviour
{
    private static Color MESSAGE_COLOR = Color.black;
    private static Color INFO_COLOR = Color.gray;
    private static Color CLAN_LEADER_COLOR = Color.yellow;
    private static Color CLAN_MEMBER_COLOR = Color.green;

    private enum ChatMessageType
    {
        Info,
        Message
    }

    [SerializeField]
    private Text userName;
    [SerializeField]
    private Text messageBody;

    private string _text;
    private string _network;
    private string _userId;
    private string _clanId;
    private string _title;
    private ChatMessageType _type;

    public void ParseMessageData(JsonData dataObject)
    {
        // A key absent from the object leaves its field untouched, so a freshly created row keeps
        // null for it and skips the matching label update.
        var fieldKeys = dataObject.Keys;

        if (fieldKeys.Contains("text"))
        {
            _text = JSONHelper.GetStringParam(dataObject, "text");
        }

        if (fieldKeys.Contains("network"))
        {
            _network = JSONHelper.GetStringParam(dataObject, "network");
        }

        if (fieldKeys.Contains("userId"))
        {
            _userId = JSONHelper.GetStringParam(dataObject, "userId");
        }

        if (fieldKeys.Contains("clanId"))
        {
            _clanId = JSONHelper.GetStringParam(dataObject, "clanId");
        }

        if (fieldKeys.Contains("title"))
        {
            _title = JSONHelper.GetStringParam(dataObject, "title");
        }

        if (fieldKeys.Contains("type"))
        {
            // Any type other than "info" counts as a normal message. With no type key, _type keeps
            // its default, Info, the first enum member, so the body turns gray.
            _type = JSONHelper.GetStringParam(dataObject, "type").Equals("info") ? ChatMessageType.Info : ChatMessageType.Message;
        }

        if (_title != null)
        {
            this.userName.text = _title + ":";
        }

        if (_text != null)
        {
            this.messageBody.text = _text;
        }

        if (_clanId != null && _userId != null && Singleton<ClansManager>.Instance.GetClanById(_clanId).owner.Equals(_userId))
        {
            this.userName.color = CLAN_LEADER_COLOR;
        }
        else
        {
            this.userName.color = CLAN_MEMBER_COLOR;
        }

        if (_type == ChatMessageType.Info)
        {
            this.messageBody.color = INFO_COLOR;
        }
        else
        {
            this.messageBody.color = MESSAGE_COLOR;
        }
    }
}
