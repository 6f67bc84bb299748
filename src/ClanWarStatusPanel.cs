using System;
using Clans;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Clan war status over the home screen: the two clans, our clan's attacks made, the time left and
/// the attack button, which works while the viewer still has his battle to fight.
/// </summary>
public class ClanWarStatusPanel : MonoBehaviour
{
    [SerializeField]
    private Text _textClans;

    [SerializeField]
    private Text _textAttacks;

    [SerializeField]
    private Text _textTimeLeft;

    [SerializeField]
    private Button _buttonAttack;

    [SerializeField]
    private Text _lbAttack;

    [SerializeField]
    private Button _buttonClose;

    private Action _onClick;

    public void OnCreate(Action onClick)
    {
        _onClick = onClick;
        _lbAttack.text = Strings.Get("ATTACK_WINDOW_CLANWAR_ATTACK_BTN");
        _buttonAttack.onClick.AddListener(HandlerAttackClick);
        _buttonClose.onClick.AddListener(HandlerCloseClick);
    }

    /// <summary>
    /// Hides the panel again when there is no war to show.
    /// </summary>
    public void OnShow()
    {
        ClanWarData war = Singleton<ClansManager>.Instance.GetCurrentClanWar();
        if (war == null)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        Clan clanA = Singleton<ClansManager>.Instance.GetClanById(war.getClanAId());
        Clan clanB = Singleton<ClansManager>.Instance.GetClanById(war.getClanBId());
        _textClans.text = Strings.Get("CLAN_WAR_UPDATED2").Replace("{1}", clanA.name).Replace("{2}", clanB.name);

        Clan own = Singleton<ClansManager>.Instance.CurrentClan;
        int progress = own != null && own.id == war.getClanBId() ? war.getClanBProgress() : war.getClanAProgress();
        _textAttacks.text = Strings.Get("CLAN_STATUS_ATTACKS") + " " + progress + "/" + war.getNumWarMembers();

        _buttonAttack.interactable = Singleton<ClansManager>.Instance.hasClanBattle();
        UpdateTimeLeft(war);
    }

    private void Update()
    {
        ClanWarData war = Singleton<ClansManager>.Instance.GetCurrentClanWar();
        if (war != null)
        {
            UpdateTimeLeft(war);
        }
    }

    /// <summary>
    /// War length minus the time since the start, never below 0; before the start, the whole length.
    /// </summary>
    private void UpdateTimeLeft(ClanWarData war)
    {
        int left = war.getTimeForWar();
        if (war.getTimeStart() > 0)
        {
            left -= Game.time.GetUnixTimeInt32() - war.getTimeStart();
        }
        _textTimeLeft.text = Game.time.getBeautifulTimeString(Math.Max(0, left));
    }

    private void HandlerAttackClick()
    {
        if (!Singleton<ClansManager>.Instance.hasClanBattle())
        {
            return;
        }
        Singleton<AudioManager>.Instance.PlayClick();
        gameObject.SetActive(false);
        _onClick();
    }

    private void HandlerCloseClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        gameObject.SetActive(false);
    }
}
