/*
 * Fills one row of the clan messages list from an AbstractClanMessage and reports clicks on its
 * open button back to whoever created the row. OnCreate must run first. It stores the callback and
 * the message, formats the time as a local date and time on two lines, and picks the text through
 * GetText. The owner reads Message from the row passed to the callback to learn which message to
 * act on.
 */
using UnityEngine;
using UnityEngine.UI;
using Data.Messages;

/// <summary>
/// One clan event entry (invitation, war challenge, war news, kick, role change) with an open
/// button shown only when the message can be acted on.
/// </summary>
public class MessagesPanelClanEventItem : MonoBehaviour
{
    [SerializeField]
    Text _dateTime;

    [SerializeField]
    Text _clanName;

    [SerializeField]
    Text _messageText;

    [SerializeField]
    Button _btnOpen;

    AbstractClanMessage _message;

    /// <summary>
    /// Set by OnCreate and invoked with this row, so the owner can read Message from it.
    /// </summary>
    System.Action<MessagesPanelClanEventItem> _callback;

    public void OnCreate(AbstractClanMessage msg, System.Action<MessagesPanelClanEventItem> callback)
    {
        _callback = callback;
        _btnOpen.onClick.AddListener(handlerClick);
        _message = msg;

        // time counts seconds since the Unix epoch in UTC. The seconds are added to the UTC epoch
        // before converting, so the row shows the player's own clock; for example, time 3600
        // becomes 01:00 UTC on 1 Jan 1970, shifted into the local zone.
        System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dt = dt.AddSeconds(_message.time);
        dt = dt.ToLocalTime();
        _dateTime.text = dt.ToShortDateString() + "\n" + dt.ToShortTimeString();

        _clanName.text = _message.clan_name;
        _messageText.text = GetText(_message);
        // For messages whose canOpen is false the open button is hidden, so only those rows can
        // fire the callback.
        _btnOpen.gameObject.SetActive(_message.canOpen());
    }

    void handlerClick()
    {
        _callback.Invoke(this);
    }

    public AbstractClanMessage Message
    {
        get { return _message; }
    }

    /// <summary>
    /// {1} is the clan's name; {2} the war or preparation length in whole hours.
    /// </summary>
    static string GetText(AbstractClanMessage msg)
    {
        string text;
        // Each message type maps to a string key. Typed messages add their extra fields, and when
        // the cast fails the hour count falls back to 0 or the extra lines are left out.
        switch (msg.type)
        {
            case MessageType.CLAN_INVITE: text = Strings.Get("CLAN_INVITE_NOTIFICATION"); break;
            case MessageType.CLAN_KICK: text = Strings.Get("CLAN_KICK_NOTIFICATION"); break;
            case MessageType.CLAN_MEMBER_SET_ROLE:
                ClanSetRoleMessage roleMsg = msg as ClanSetRoleMessage;
                // Only the role string "coleader" picks the co-leader text. Any other role, or a
                // message that is not a ClanSetRoleMessage, shows the member text.
                text = Strings.Get(roleMsg != null && roleMsg.role == "coleader" ? "CLAN_SET_ROLE_COLEADER" : "CLAN_SET_ROLE_MEMBER");
                break;
            case MessageType.CLAN_WAR_CHALLENGE: text = Strings.Get("CLAN_WAR_CHALLENGE"); break;
            case MessageType.CLAN_WAR_CHALLENGE_A: text = Strings.Get("CLAN_CHALLENGE_A_NOTIFICATION"); break;
            case MessageType.CLAN_WAR_CHALLENGE_B: text = Strings.Get("CLAN_CHALLENGE_B_NOTIFICATION"); break;
            case MessageType.CLAN_WAR_CHALLENGE_ACCEPTED: text = Strings.Get("CLAN_WAR_ACCEPTED"); break;
            case MessageType.CLAN_WAR_CHALLENGE_ACCEPTED_AB:
                ClanWarAcceptedMessage accepted = msg as ClanWarAcceptedMessage;
                // Integer division drops partial hours, so 7200 seconds shows 2 and 5400 shows 1.
                text = Strings.Get("CLAN_CHALLENGE_ACCEPTED_AB_NOTIFICATION")
                    .Replace("{2}", (accepted != null ? accepted.time_for_preparations / 3600 : 0).ToString());
                break;
            case MessageType.CLAN_WAR_CHALLENGE_REJECTED: text = Strings.Get("CLAN_CHALLENGE_REJECTED_NOTIFICATION"); break;
            case MessageType.CLAN_WAR_CHALLENGE_REJECTED_A: text = Strings.Get("CLAN_CHALLENGE_REJECTED_A_NOTIFICATION"); break;
            case MessageType.CLAN_WAR_CHALLENGE_REJECTED_B: text = Strings.Get("CLAN_CHALLENGE_REJECTED_B_NOTIFICATION"); break;
            case MessageType.CLAN_WAR_STARTED:
                ClanWarStartMessage started = msg as ClanWarStartMessage;
                text = Strings.Get("CLAN_WAR_STARTED")
                    .Replace("{2}", (started != null ? started.time_for_war / 3600 : 0).ToString());
                break;
            case MessageType.CLAN_WAR_FINISHED: text = Strings.Get("CLAN_WAR_FINISHED"); break;
            case MessageType.CLAN_WAR_TIMEOUT: text = Strings.Get("CLAN_WAR_TIMEOUT"); break;
            case MessageType.CLAN_WAR_UPDATED:
                ClanWarUpdatedMessage updated = msg as ClanWarUpdatedMessage;
                text = Strings.Get("CLAN_WAR_UPDATED1");
                if (updated != null)
                {
                    // UPDATED2 and UPDATED3 fill their own placeholders before the parts are
                    // joined. That leaves only placeholders from the first line for the clan name
                    // replacement at the end.
                    text += "\n" + Strings.Get("CLAN_WAR_UPDATED2").Replace("{1}", updated.title_a).Replace("{2}", updated.title_b)
                        + " " + Strings.Get("CLAN_WAR_UPDATED3").Replace("{1}", updated.stars.ToString());
                }
                break;
            // An unknown type gives an empty text instead of failing.
            default: text = string.Empty; break;
        }
        // {1} is filled last for every type, after any type-specific {2}.
        return text.Replace("{1}", msg.clan_name);
    }
}
