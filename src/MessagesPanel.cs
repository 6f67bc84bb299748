/*
 * Each time the window is shown, its item views are rebuilt. OnShow destroys the old items and
 * merges the common and clan message groups. It then sends each message, by its type, to the
 * replay, clan or gift pane, wiring a click callback into each item. Selecting a tab shows the
 * matching pane and marks that tab's message group as read. Item callbacks push replay or revenge
 * events, send clan invites, or credit mana and tell the server.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Data.Messages;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine.Events;
using Network.Packets;

/// <summary>
/// Mail window with replay, clan and gift tabs, rebuilt from the message groups each time it is
/// shown.
/// </summary>
public class MessagesPanel : AbstractWindow
{
    /// <summary>
    /// Matched against each pane's type, and each tab's Type, to decide which pane is visible.
    /// </summary>
    public enum MessagePanelTabType
    {
        Replay,
        Clan,
        Gifts,
    }

    [SerializeField]
    MessagesPanelTab[] _tabs;

    [SerializeField]
    MessagesPanelPane[] _panes;

    [SerializeField]
    MessagesPanelPane _replayPane;

    [SerializeField]
    MessagesPanelPane _clanPane;

    [SerializeField]
    MessagesPanelPane _giftsPane;

    [SerializeField]
    GameObject _itemPrefab;

    [SerializeField]
    GameObject _clanMsgItemPrefab;

    [SerializeField]
    GameObject _clanEventMsgItemPrefab;

    [SerializeField]
    GameObject _clanMembershipItemPrefab;

    [SerializeField]
    GameObject _giftMsgItemPrefab;

    [SerializeField]
    WindowTitle _windowTitlePrefab;

    [SerializeField]
    Text _noMessages;

    List<MessagesPanelReplayItem> _battleItems;

    List<MessagesPanelClanEventItem> _clanEventItems;

    WindowTitle _title;
    public override void OnCreate()
    {
        _title = GameObject.Instantiate(_windowTitlePrefab);
        _title.transform.SetParent(transform, false);
        _title.Text = Strings.Get("MESSAGES_WND_TITLE");
        _title.addCloseListener(HandlerCloseButtonClick);

        foreach (var tab in _tabs)
        {
            // Each tab reports clicks to handlerTabClick, which selects it and opens its pane.
            tab.GetComponent<MessagesPanelTab>().OnCreate(handlerTabClick);
        }
    }

    public override void OnShow()
    {
        foreach (var pane in new[] { _replayPane, _clanPane, _giftsPane })
        {
            // Destroy takes effect at the end of the frame. DetachChildren removes the old items
            // right away, so they are not mixed with the new ones.
            foreach (Transform child in pane._content)
            {
                Destroy(child.gameObject);
            }
            pane._content.DetachChildren();
        }

        GameObject itemGameObj = null;
        MessagesPanelReplayItem item = null;
        MessagesPanelClanEventItem itemClan = null;
        MessagesPanelClanMembershipItem itemClanMembership = null;
        MessagesPanelGiftItem itemGift = null;

        _battleItems = new List<MessagesPanelReplayItem>();
        _clanEventItems = new List<MessagesPanelClanEventItem>();

        // Common messages come first and clan messages after. The loop below walks from the end,
        // so clan messages are listed before common ones, each group in reverse stored order.
        List<AbstractMessage> msgCommon = new List<AbstractMessage>(Singleton<MessageManager>.Instance.GetMessageGroup("common").messages);
        msgCommon.AddRange(Singleton<MessageManager>.Instance.GetMessageGroup("clan").messages);
        AbstractMessage [] messages = msgCommon.ToArray();
        
        for (int i = messages.Length - 1; i >= 0  ; i--)
        {
            // The first matching branch wins. Both attack kinds share the replay prefab and pane.
            // Messages of any other type get no item.
            if (messages[i] is AttackMessage)
            {
                itemGameObj = GameObject.Instantiate(_itemPrefab);
                itemGameObj.transform.SetParent(_replayPane._content.transform, false);

                item = itemGameObj.GetComponent<MessagesPanelReplayItem>();
                item.OnAdd(messages[i] as AttackMessage, 
                           CallbackOnClickBattleReplayItem, 
                           CallbackOnClickRevengeItem);
                _battleItems.Add(item);
            }
            else if (messages[i] is ClanWarAttackMessage)
            {
                itemGameObj = GameObject.Instantiate(_itemPrefab);
                itemGameObj.transform.SetParent(_replayPane._content.transform, false);

                item = itemGameObj.GetComponent<MessagesPanelReplayItem>();
                item.OnAdd(messages[i] as ClanWarAttackMessage, 
                           CallbackOnClickBattleReplayItem,
                           CallbackOnClickRevengeItem);
                _battleItems.Add(item);
            }
            else if (messages[i] is AbstractClanMessage)
            {
                itemGameObj = GameObject.Instantiate(_clanEventMsgItemPrefab);
                itemGameObj.transform.SetParent(_clanPane._content.transform, false);

                itemClan = itemGameObj.GetComponent<MessagesPanelClanEventItem>();
                itemClan.OnCreate(messages[i] as AbstractClanMessage, CallbackOnClickClanEventItem);
                _clanEventItems.Add(itemClan);
            }
            else if (messages [i] is AbstractClanMemberMessage)
            {
                itemGameObj = GameObject.Instantiate(_clanMembershipItemPrefab);
                itemGameObj.transform.SetParent(_clanPane._content.transform, false);

                itemClanMembership = itemGameObj.GetComponent<MessagesPanelClanMembershipItem>();
                // Membership and gift items are not kept in lists. Only replay and clan event
                // items are.
                itemClanMembership.OnCreate(messages [i] as AbstractClanMemberMessage, CallbackOnClickClanMembershipItem);    
            }
            else if (messages[i] is ManaGiftMessage)
            {
                itemGameObj = GameObject.Instantiate(_giftMsgItemPrefab);
                itemGameObj.transform.SetParent(_giftsPane._content.transform, false);

                itemGift = itemGameObj.GetComponent<MessagesPanelGiftItem>();
                itemGift.OnCreate(messages [i] as ManaGiftMessage, CallbackOnClickGiftItem);
            }
        }

        // The first tab is selected on every show, which also marks its group as read.
        handlerTabClick(_tabs[0]);

        // The label depends on the total merged count, not on the open tab. Messages of unhandled
        // types also count and can hide it.
        _noMessages.gameObject.SetActive(messages.Length == 0);
    }

    void handlerTabClick(MessagesPanelTab obj)
    {
        foreach(var tabObj in _tabs)
        {
            tabObj.selected = tabObj == obj;
        }

        OpenPane(obj.Type);
    }

    private void OpenPane(MessagePanelTabType type)
    {
        foreach (var pane in _panes)
        {
            pane.gameObject.SetActive(pane.type == type);
        }

        // Replay and gift messages both come from the common group. The clan tab marks the clan
        // group.
        if (type == MessagePanelTabType.Replay || type == MessagePanelTabType.Gifts)
        {
            Singleton<MessageManager>.Instance.MarkMessageGroupReaded("common");
        }
        else if(type == MessagePanelTabType.Clan)
        {
            Singleton<MessageManager>.Instance.MarkMessageGroupReaded("clan");
        }
    }

    private void CallbackOnClickBattleReplayItem(MessagesPanelReplayItem item) 
    {
		Singleton<AudioManager>.Instance.PlayClick();
		// The click sound plays, then the replay is requested through an event that carries the
		// item's message.
		GUIEventAggregator.OnClickMessageReplayButton.Push(new GameEventArgs<AbstractMessage>(item.Data));
    }

    private void CallbackOnClickRevengeItem(MessagesPanelReplayItem item) 
    {
		Singleton<AudioManager>.Instance.PlayClick();
		GUIEventAggregator.OnClickMessageRevengeButton.Push(new GameEventArgs<AbstractMessage>(item.Data));
    }

    void CallbackOnClickClanEventItem(MessagesPanelClanEventItem item)
    {
        item.Message.onOpen();
    }

    void CallbackOnClickClanMembershipItem(MessagesPanelClanMembershipItem item) 
    {
        Singleton<AudioManager>.Instance.PlayClick();
        // Sends an invite for the message's uid, with ClansManager handling the reply. A
        // please-wait overlay is shown and the window closed until that reply arrives.
        Game.network.SendPacket(new ClanInvite(item.Message.uid), Singleton<Clans.ClansManager>.Instance.handlerInviteClanResult);
        GameGUI.instance.isPleaseWaitShown = true;
        Singleton<WindowManager>.Instance.CloseWindow();
    }

    void CallbackOnClickGiftItem(MessagesPanelGiftItem item)
    {
        Singleton<AudioManager>.Instance.PlayClick();
        // The button is removed, and the message marked as taken, before the limit check. So a
        // gift refused below cannot be retried from this row.
        item.removeButton();

        var manaItem = Game.inventory.GetItemById("mana");
        // Example with limit 10: at value 9 the new value 10 is within the limit and is accepted.
        // At value 10 the new value 11 is over it, and a popup is shown instead.
        long value = manaItem.value + 1;
        if (value <= manaItem.limit)
        {
            // Mana is credited locally before the packet is sent, and the packet has no reply
            // handler.
            manaItem.value += 1;
            Game.network.SendPacket(new TakeManaGift(item.Message.uid, item.Message.time), null);
            Game.missions.OnManaReceived();
        }
        else
        {
            GameGUI.PopupMessage.AddMessage("Невозможно принять подарок, т.к. количество ресурса достигло максимума");
        }
    }
}
