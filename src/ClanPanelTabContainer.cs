/*
 * Fills the seven clan panel tab labels with localized strings once, in Awake; this class does not
 * refresh them later.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClanPanelTabContainer : MonoBehaviour
{
    [SerializeField] private Text _lbFind;
    [SerializeField] private Text _lbCreate;
    [SerializeField] private Text _lbMyClan;
    [SerializeField] private Text _lbMembers;
    [SerializeField] private Text _lbChallenge;
    [SerializeField] private Text _lbWar;
    [SerializeField] private Text _lbChat;

    private void Awake()
    {
        _lbFind.text = Strings.Get("UI_CLAN_FIND");
        _lbCreate.text = Strings.Get("UI_CLAN_CREATE");
        _lbMyClan.text = Strings.Get("UI_CLAN_MY");
        _lbMembers.text = Strings.Get("UI_CLAN_MEMBERS");
        _lbChallenge.text = Strings.Get("UI_CLAN_CHALLENGE");
        _lbWar.text = Strings.Get("UI_CLAN_WAR");
        // The chat tab uses a UI_CHAT key instead of the UI_CLAN prefix the other tabs share.
        _lbChat.text = Strings.Get("UI_CHAT_TAB");
    }
}
