/*
 * Controls the clan window: a set of tabs and panes whose visibility follows the player's clan
 * state, held in the ClansManager singleton. OnCreate wires each tab's click to HandlerTabClick,
 * initializes the panes, adds the title and calls UpdatePanel. After that, callbacks from panes
 * and the clan manager switch panes and show or hide tabs. ShowPane is the one place that changes
 * the visible pane, and it records the pane it replaced so the sign chooser can return there.
 */
using Clans;
using UnityEngine;

public class ClanPanel : AbstractWindow {
	[SerializeField]
	private ClanPanelTab[] tabs;
	
	[SerializeField]
	private ClanPanelPane[] panes;

	/// <summary>
	/// ShowPane sets these when it finds a matching pane, so _previousPane holds whatever was shown
	/// just before the current pane.
	/// </summary>
	private ClanPanelPane.ClanPaneType _currentPane, _previousPane;

    private string _clanIcon = null;

    [SerializeField]
    private ClanWarPane _clanWarPane;

    [SerializeField]
    private MyClanPane _myClanPane;

    [SerializeField]
    private ClanCreatePane _clanCreatePane;

    [SerializeField]
    private WindowTitle _titlePrefab;

    [SerializeField]
    private ChallengePane _challengePane;

    [SerializeField]
    private ClanChooseSignPane _clanChoosePane;

    public override void OnCreate()
    {
        // The window starts with no chosen sign, so the create pane gets one only after the
        // chooser sets it.
        _clanIcon = null;
        // Initialize tabs
        foreach (ClanPanelTab tab in tabs)
        {
            tab.OnCreate(HandlerTabClick);
        }

        // Initialize panes
        foreach (ClanPanelPane pane in panes)
        {
            pane.initialize(this);
        }

        {
            var title = Instantiate(_titlePrefab);
            title.gameObject.transform.SetParent(transform, false);
            title.Text = Strings.Get("UI_CLAN_PANEL_TITLE");
            title.addCloseListener(HandlerCloseButtonClick);
        }

        UpdatePanel();
    }

    public void UpdatePanel()
    {
        // Clan members see My Clan and Chat and lose Create; players without a clan see Find and
        // Create. Members and War start hidden in both cases, and Challenge shows only while a
        // challenge is active.
        if (Singleton<ClansManager>.Instance.CurrentClan != null)
        {
            ShowPane(ClanPanelPane.ClanPaneType.MyClan);
            SelectTab(ClanPanelTab.TabTypes.MyClan);
            ShowHideTab(ClanPanelTab.TabTypes.MyClan, true);
            ShowHideTab(ClanPanelTab.TabTypes.Create, false);
            ShowHideTab(ClanPanelTab.TabTypes.Chat, true);
        }
        else
        {
            ShowPane(ClanPanelPane.ClanPaneType.Find);
            SelectTab(ClanPanelTab.TabTypes.Find);
            ShowHideTab(ClanPanelTab.TabTypes.MyClan, false);
            ShowHideTab(ClanPanelTab.TabTypes.Chat, false);
            ShowHideTab(ClanPanelTab.TabTypes.Create, true);
        }
        ShowHideTab(ClanPanelTab.TabTypes.Members, false);
        ShowHideTab(ClanPanelTab.TabTypes.War, false);
        ShowHideTab(ClanPanelTab.TabTypes.Challenge, Singleton<ClansManager>.Instance.hasActiveChallenge());
    }

    public void ShowWar()
    {
        if (Singleton<ClansManager>.Instance.GetCurrentClanWar() != null)
        {
            ShowHideTab(ClanPanelTab.TabTypes.War, true);
            SelectTab(ClanPanelTab.TabTypes.War);
            ShowPane(ClanPanelPane.ClanPaneType.War);
        }
    }

    private void ShowHideTab(ClanPanelTab.TabTypes tabType, bool show)
    {
        foreach (ClanPanelTab tab in tabs)
        {
            if (tab.TabType == tabType)
            {
                tab.gameObject.SetActive(show);
            }
        }
    }

    public override void OnClose() {
		base.OnClose();
        GameGUI.instance.OnClanPanelClose();
	}
	
	public override void OnShow()
	{
        //check if load details

        ClanWarData data = Singleton<ClansManager>.Instance.GetCurrentClanWar();
        if (data != null)
        {
            Clan enemyClan = Singleton<ClansManager>.Instance.GetClanById(data.getClanAId());
            // An active challenge takes over the window and returns early, so the wait state below
            // is not set in that case.
            if (Singleton<ClansManager>.Instance.hasActiveChallenge())
            {
                ShowChallenge(enemyClan);
                return;
            }
            else
            {
                // War data outside preparation or war leaves the war pane and tab as they were.
                if (data.isStatePreparation() || data.isStateWar())
                {
                    _clanWarPane.UpdateWarData(data);
                    ShowHideTab(ClanPanelTab.TabTypes.War, true);
                }
            }
        }

        //if we want change state "wait users details", try do this before user see panel
        if (data != null && !data.EnemyDetailsLoaded) {
            // The wait indicator stays on until OnEnemyClanDetailsLoaded clears it.
            GameGUI.instance.isPleaseWaitShown = true;
        }
    }

    public void WarDataUpdated(ClanWarData data)
    {
        _clanWarPane.UpdateWarData(data);

    }

    /// <summary>
    /// Reverses the membership tabs after leaving: My Clan and Chat hidden, Find and Create shown.
    /// </summary>
    public void OnLeaveSuccess()
    {
        ShowHideTab(ClanPanelTab.TabTypes.MyClan, false);
        ShowHideTab(ClanPanelTab.TabTypes.Chat, false);
        ShowHideTab(ClanPanelTab.TabTypes.Create, true);
        ShowPane(ClanPanelPane.ClanPaneType.Find);
        ShowHideTab(ClanPanelTab.TabTypes.Find, true);
        SelectTab(ClanPanelTab.TabTypes.Find);
    }

    public void OnJoinSuccess()
    {
        ShowHideTab(ClanPanelTab.TabTypes.MyClan, true);
        ShowHideTab(ClanPanelTab.TabTypes.Chat, true);
        ShowHideTab(ClanPanelTab.TabTypes.Create, false);
        _myClanPane.UpdateData(Singleton<ClansManager>.Instance.CurrentClan);
    }

    public void OnUpdateSuccess()
    {
        // Reuses the join tab layout, then also brings up My Clan, which ShowPane refreshes with
        // the current clan.
        OnJoinSuccess();
        ShowPane(ClanPanelPane.ClanPaneType.MyClan);
    }

    private void HandlerTabClick(ClanPanelTab tab)
    {
        print(tab.TabType);
        switch (tab.TabType)
        {
            case ClanPanelTab.TabTypes.Find:
                ShowPane(ClanPanelPane.ClanPaneType.Find);
                break;
            case ClanPanelTab.TabTypes.Create:
                ShowPane(ClanPanelPane.ClanPaneType.Create);
                break;
            case ClanPanelTab.TabTypes.Members:
                ShowPane(ClanPanelPane.ClanPaneType.Members);
                break;
            case ClanPanelTab.TabTypes.MyClan:
                ShowPane(ClanPanelPane.ClanPaneType.MyClan);
                break;
            case ClanPanelTab.TabTypes.War:
                ShowPane(ClanPanelPane.ClanPaneType.War);
                break;
            case ClanPanelTab.TabTypes.Challenge:
                ShowPane(ClanPanelPane.ClanPaneType.Challenge);
                break;
            case ClanPanelTab.TabTypes.Chat:
                ShowPane(ClanPanelPane.ClanPaneType.Chat);
                break;
        }

        // The Members tab is shown only by onClanFindSelected; clicking any other tab hides it
        // again.
        if (tab.TabType != ClanPanelTab.TabTypes.Members)
        {
            ShowHideTab(ClanPanelTab.TabTypes.Members, false);
        }

        SelectTab(tab.TabType);
    }

	private void SelectTab(ClanPanelTab.TabTypes tab) {
		foreach(ClanPanelTab tabObj in tabs) {
			tabObj.selected = tabObj.TabType == tab;
		}
	}

    public void OnCreateClanSignClicked()
    {
        ShowPane(ClanPanelPane.ClanPaneType.ChooseSign);
        if (_clanIcon != null)
        {
            _clanChoosePane.Config = _clanIcon;
        }
    }

    public void OnClanSignChoosed(string icon)
    {
        // A sign that is already unlocked or costs 0 is taken at once; others must first be paid
        // for with a "real" price. Example: opened from the Create pane, OnCreateClanSignClicked
        // leaves previous Create and current ChooseSign, so ShowPane(_previousPane) returns to
        // Create.
        if (Singleton<ClansManager>.Instance.IsIconUnlocked(icon) || ClanSign.GetPrice(icon) == 0)
        {
            _clanIcon = icon;
            ShowPane(_previousPane);
        }
        else
        {
            // If the withdrawal fails, nothing changes and the chooser stays open. On success, the
            // unlock is sent to the server and recorded locally without waiting for a reply.
            if (Singleton<Game>.Instance.WithdrawPrice(new Price("real", ClanSign.GetPrice(icon)), false, true))
            {
                GameNetworkPacket packet = new GameNetworkPacket("clan_unlock_icon");
                packet.AddField("icon", icon);
                Singleton<GameNetwork>.Instance.SendPacket(packet, null);

                Singleton<ClansManager>.Instance.AddIconToUnlockedList(icon);

                _clanIcon = icon;
                ShowPane(_previousPane);
            }
        }
    }

    public void onClanSignCancel()
    {
        ShowPane(_previousPane);
    }

    public void OnChangeClanClicked()
    {
        ShowPane(ClanPanelPane.ClanPaneType.Create);
        _clanCreatePane.UpdateData(Singleton<ClansManager>.Instance.CurrentClan);
        _clanCreatePane.Mode = ClanPanelPane.ClanPaneType.Change;
        // Seeding _clanIcon from the current clan lets a later OnCreateClanSignClicked hand the
        // existing icon to the chooser.
        _clanIcon = Singleton<ClansManager>.Instance.CurrentClan.icon;
    }

    public void onClanFindSelected(Clan clan)
    {
        // Details arrive later through handlerClanDetails, which fills My Clan and turns off the
        // wait indicator set below.
        Singleton<ClansManager>.Instance.getClanDetails(clan.id, handlerClanDetails);
        ShowPane(ClanPanelPane.ClanPaneType.MyClan);

        ShowHideTab(ClanPanelTab.TabTypes.Members, true);
        SelectTab(ClanPanelTab.TabTypes.Members);

        // This runs after ShowPane, which had just filled the pane with the player's own clan.
        _myClanPane.ShowDefaults();

        GameGUI.instance.isPleaseWaitShown = true;
    }

    private void handlerClanDetails(Clan clan)
    {
        _myClanPane.UpdateData(clan);
        GameGUI.instance.isPleaseWaitShown = false;
    }

    private void ShowPane(ClanPanelPane.ClanPaneType type) {
		foreach(ClanPanelPane panel in panes) {
			// Every pane is visited: the match is shown and gets OnShow, and all others are
			// hidden. A matching MyClan pane is refreshed with the player's current clan each time
			// it is shown.
			if (panel.PaneType == type)
			{
				panel.Visible = true;
				panel.OnShow();

                _previousPane = _currentPane;
				_currentPane = type;

                if (panel.PaneType == ClanPanelPane.ClanPaneType.MyClan)
                {
                    _myClanPane.UpdateData(Singleton<ClansManager>.Instance.CurrentClan);
                }
            }
			else 
			{
				panel.Visible = false;
            }
            // initialize runs for every pane on every call; ClanChatPane guards against repeats
            // with Initialized.
            panel.initialize(this);
        }
	}

    public void onClanMemberSelected(ClanMember clanMember, bool selected)
    {
        // Member taps are routed by the current pane. The challenge pane receives them directly.
        // My Clan opens a popup for anyone but the viewer, only in the owner or member modes, with
        // the owner flag set for MyClanOwner.
        if (_currentPane == ClanPanelPane.ClanPaneType.Challenge)
        {
            _challengePane.onClanMemberSelected(clanMember, selected);
        }
        else if (_currentPane == ClanPanelPane.ClanPaneType.MyClan)
        {
            if (Singleton<Social.SocialManager>.Instance.viewerId != clanMember.id)
            {
                if (_myClanPane.Mode == MyClanPane.ClanPaneConfigMode.MyClanOwner || _myClanPane.Mode == MyClanPane.ClanPaneConfigMode.MyClanMember)
                {
                    GameGUI.instance.ShowUserPopupMenu(clanMember, _myClanPane.Mode == MyClanPane.ClanPaneConfigMode.MyClanOwner);
                }
            }
        }
    }

    public void ShowChallenge(Clan clan)
    {
        ShowPane(ClanPanelPane.ClanPaneType.Challenge);
        ShowHideTab(ClanPanelTab.TabTypes.Challenge, true);
        SelectTab(ClanPanelTab.TabTypes.Challenge);

        _challengePane.OnCreate(Singleton<ClansManager>.Instance.CurrentClan);

        if (Singleton<ClansManager>.Instance.hasActiveChallenge())
        {
            ClanWarData data = Singleton<ClansManager>.Instance.GetCurrentClanWar();
            // The opponent shown is clan A of the current war data; the timings, member count and
            // war id come from the same data.
            _challengePane.showChallenge(Singleton<ClansManager>.Instance.GetClanById(data.getClanAId()), data.getTimeForPreparation(), data.getTimeForWar(), data.getNumWarMembers(), Singleton<ClansManager>.Instance.GetCurrentClanWarId(), data.getTimeChallenge());
        }
    }

    public void OnClanPreChallenge(Clan clan)
    {
        ShowPane(ClanPanelPane.ClanPaneType.Challenge);
        _challengePane.OnCreate(Singleton<ClansManager>.Instance.CurrentClan);
        _challengePane.showOurChallenge(clan);
    }

    public void OnWarChallengeSent()
    {
        ShowPane(ClanPanelPane.ClanPaneType.MyClan);
        ShowHideTab(ClanPanelTab.TabTypes.MyClan, true);
        ShowHideTab(ClanPanelTab.TabTypes.Members, false);
        SelectTab(ClanPanelTab.TabTypes.MyClan);
        _myClanPane.UpdateData(Singleton<ClansManager>.Instance.CurrentClan);
    }

    public void UpdateClanData(Clan clan)
    {
        // With no clan of our own, nothing is refreshed. An update for our clan goes to My Clan;
        // any other clan only triggers a war pane refresh during war or preparation.
        if (Singleton<ClansManager>.Instance.CurrentClan == null)
        {
            return;
        }

        if (clan.id == Singleton<ClansManager>.Instance.CurrentClan.id)
        {
            _myClanPane.UpdateData(clan);
        }
        else
        {
            //update clan war data, for check actual data
            if(Singleton<ClansManager>.Instance.atWarOrPreparations())
            {
                _clanWarPane.UpdateWarData(Singleton<ClansManager>.Instance.GetCurrentClanWar());
            }
        }
    }

    //clan war detail was load
    public void OnEnemyClanDetailsLoaded(Clan enemyClan)
    {
        ClanWarData data = Singleton<ClansManager>.Instance.GetCurrentClanWar();
        GameGUI.instance.isPleaseWaitShown = false;

        // The war tab and pane open only once the war has been accepted; the wait indicator is
        // cleared either way.
        if (data != null && data.isWarAccepted())
        {
            _clanWarPane.UpdateWarData(Singleton<ClansManager>.Instance.GetCurrentClanWar());
            ShowHideTab(ClanPanelTab.TabTypes.War, true);
            SelectTab(ClanPanelTab.TabTypes.War);
            ShowPane(ClanPanelPane.ClanPaneType.War);
        }
    }

    public void KickMember(string UID)
    {
        Singleton<ClansManager>.Instance.KickClanMember(UID);
    }

    /// <summary>
    /// Null until a sign is chosen or OnChangeClanClicked copies the current clan's icon.
    /// </summary>
    public string ClanIcon
    {
        get
        {
            return _clanIcon;
        }
    }
}
