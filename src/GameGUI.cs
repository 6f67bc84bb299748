/*
 * Builds and owns the game's UI under one canvas, and serves as a static access point for opening
 * windows and overlays. Init runs first: it sets the static instance, creates the windows
 * container, message box and popup message, and hands the container to WindowManager, which every
 * OpenWindow call here relies on. Initialize then creates the gameplay HUD, the field GUI and the
 * bottom context menu, and most gameplay members below dereference the gameplay container it
 * stores. Most panels open through WindowManager with a prefab from PrefabsList. A few overlays
 * are created lazily on first use and kept for reuse: help arrow, tap-and-hold, account
 * confirmation, mission complete, clan war status, user popup menu and please-wait. Sibling order
 * under the canvas decides drawing order, because later siblings draw on top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameGUI : MonoBehaviour {
    /// <summary>
    /// Every object this class instantiates is parented here, so sibling indexes below are
    /// positions among this canvas's children.
    /// </summary>
    [SerializeField] private Canvas _canvas;
    [HeaderAttribute("Prefabs")]
    [SerializeField] GUI.WindowsContainer _windowsContainerPrefab;
    [SerializeField] PopupMessage _popupMessagePrefab;
    /// <summary>
    /// Created in Init; its Container and Cache transforms are what WindowManager places windows
    /// into.
    /// </summary>
    GUI.WindowsContainer _windowsContainer;
    CameraController _cameraController;
    FieldGUIContainer2 _fieldGUIContainer2;
    GUI.BottomContextMenu.BottomContextMenu _bottomContextMenu;
    GameObject _gameplayGUIObject;
    GameplayGUIContainer _gameplayGUIContainer;
    MissionCompleteContainer _missionCompleteContainer;
    ClanPanel _clanPanel;
    /// <summary>
    /// Static so the static PopupMessage property can return it without an instance; each Init call
    /// replaces it.
    /// </summary>
    static PopupMessage _popupMessage;
    MessageBox _messageBox;
    GUI.ConfirmAccountConnection _confirmAccountConnection;
    ClanWarResultPanel _clanWarResultPanel;
    ClanWarStatusPanel _clanWarStatusPanel;
    UserPopupMenu _userPopupMenu;
    Loader.DevelopmentStartScreen _startGameScreen;
    SettingsPanel _settingsPanel;
    PleaseWait _pleaseWait;
    GuiHelpArrow _helpArrow;
    TapAndHold _tapAndHold;

    /// <summary>
    /// Null until Init runs; both instance and Instance return this same field.
    /// </summary>
    static GameGUI _instance;

    public static GameGUI instance {
        get{ return _instance;}
    }

    public static GameGUI Instance {
        get{ return _instance;}
    }

    /// <summary>
    /// Each call instantiates a new windows container, message box and popup message and overwrites
    /// the stored references.
    /// </summary>
    public void Init() {
        _instance = this;
        _windowsContainer = Instantiate<GUI.WindowsContainer>(_windowsContainerPrefab, _canvas.transform, false);
        _messageBox = Instantiate<MessageBox>(Singleton<PrefabsList>.Instance.MessageBox, _canvas.transform, false);
        // The message box stays inactive until one of the message methods below is used.
        _messageBox.gameObject.SetActive(false);
        _popupMessage = Instantiate<PopupMessage>(_popupMessagePrefab, _canvas.transform, false);
        // After this call, OpenWindow can place windows; calling any Show...Panel method before
        // Init leaves WindowManager without a container.
        Singleton<WindowManager>.Instance.Initialize(_windowsContainer.Container, _windowsContainer.Cache);
    }

    /// <summary>
    /// Stacking result: the gameplay container is made first sibling, then the field GUI is made
    /// first sibling, pushing the gameplay container to index 1. The bottom context menu then goes
    /// to index 2. So the field GUI draws behind the HUD, and both draw behind the menu and the
    /// objects created in Init.
    /// </summary>
    public void Initialize(CameraController cameraController) {
        _cameraController = cameraController;
        _gameplayGUIObject = Instantiate(Singleton<PrefabsList>.Instance.gameplayGUIContainer) as GameObject;
        // This SetParent keeps world position, so local scale is reset to one and offsetMax is
        // zeroed so the top-right edge sits on its anchors.
        RectTransform _gameplayGUITransform = _gameplayGUIObject.transform as RectTransform;
        _gameplayGUITransform.SetParent(_canvas.transform);
        _gameplayGUITransform.SetAsFirstSibling();
        _gameplayGUITransform.localScale = Vector2.one;
        _gameplayGUITransform.offsetMax = Vector2.zero;
        _gameplayGUIContainer = _gameplayGUIObject.GetComponent<GameplayGUIContainer>();
        _gameplayGUIContainer.OnCreate();
        var _fieldGUIObject = Instantiate(Singleton<PrefabsList>.Instance.fieldGUIContainer) as GameObject;
        _fieldGUIObject.transform.SetParent(_canvas.transform, false);
        _fieldGUIObject.transform.SetAsFirstSibling();
        _fieldGUIContainer2 = _fieldGUIObject.GetComponent<FieldGUIContainer2>();
        _fieldGUIContainer2.OnCreate(_cameraController);
        GameObject _bottomContextMenuObject = Instantiate(Singleton<PrefabsList>.Instance.bottomContextMenu) as GameObject;
        _bottomContextMenuObject.transform.SetParent(_canvas.transform, false);
        _bottomContextMenuObject.transform.SetSiblingIndex(2);
        _bottomContextMenu = _bottomContextMenuObject.GetComponent<GUI.BottomContextMenu.BottomContextMenu>();
        _bottomContextMenu.OnCreate();
        // The bottom menu is built and initialised now but starts hidden.
        _bottomContextMenuObject.SetActive(false);
        // Forgets any earlier arrow, so the next ShowHelpArrowOn instantiates a fresh one.
        _helpArrow = null;
    }

    /// <summary>
    /// Both discount ribbons start hidden; RefreshDiscountRibbons is what can turn them on later.
    /// </summary>
    public void OnGameStart() {
        _gameplayGUIContainer.Home.DiscountRibbonRealVisible = false;
        _gameplayGUIContainer.Home.DiscountRibbonWorkersVisible = false;
    }

    /// <summary>
    /// Creates the arrow on first use; the update flag is passed straight to Show.
    /// </summary>
    public void ShowHelpArrowOn(RectTransform target, bool update = false) {
        if (_helpArrow == null) {
            _helpArrow = Instantiate(Singleton<PrefabsList>.Instance.helpArrowGUI);
            _helpArrow.transform.SetParent(_canvas.transform, false);
        }
        _helpArrow.Show(target, update);
    }

    public void HideHelpArrow() {
        if (_helpArrow != null) _helpArrow.Hide();
    }

    public void ShowTapAndHold(RectTransform target) {
        if (_tapAndHold == null) {
            _tapAndHold = Instantiate(Singleton<PrefabsList>.Instance.TapAndHold);
            _tapAndHold.transform.SetParent(_canvas.transform, false);
        }
        // Positioning is deferred to a coroutine instead of being done here.
        StartCoroutine(TransformTapAndHold(target));
    }

    public void HideTapAndHold() {
        _tapAndHold.Hide(false);
    }

    /// <summary>
    /// Waits until the end of the frame so the target's rect reflects this frame's layout. It then
    /// moves the target's local position by its rect centre and converts that into world space.
    /// Example: localPosition (100, 50) with rect centre (0, -20) gives (100, 30) in the parent's
    /// space, and that point becomes the overlay's world position.
    /// </summary>
    IEnumerator TransformTapAndHold(RectTransform target) {
        yield return new WaitForEndOfFrame();
        Vector3 localPositionTapHold = target.localPosition;
        localPositionTapHold.x += target.rect.center.x;
        localPositionTapHold.y += target.rect.center.y;
        _tapAndHold.transform.position = target.parent.TransformPoint(localPositionTapHold);
        _tapAndHold.transform.gameObject.SetActive(true);
        _tapAndHold.Show();
    }

    /// <summary>
    /// For each price, shortfall is the held amount minus the price, and only negative results
    /// become offers. Example: a price of 500 with 320 held gives -180, so an offer for 180 of that
    /// item is added. Its real-currency cost comes from the opal, mana or generic resource pricing,
    /// chosen by productId. The popup opens even when nothing is short, in which case it gets an
    /// empty list.
    /// </summary>
    public void ShowNeedResourcePopup(Price[] prices, System.Action callback) {
        List<ExtraResourcesQuickOffer> mItems = new List<ExtraResourcesQuickOffer>();
        foreach (var price in prices) {
            long currentPrice = price.value;
            long itemsOverflowed = Game.inventory.GetItemById(price.productId).value - currentPrice;
            if (itemsOverflowed < 0) {
                long mPriceInReal = 0;
                if (price.productId == "opals") {
                    mPriceInReal = GlobalParams.getOpalsPriceInReal(System.Math.Abs(itemsOverflowed));
                } else if (price.productId == "mana") {
                    mPriceInReal = GlobalParams.getManaPriceInReal(System.Math.Abs(itemsOverflowed));
                } else {
                    mPriceInReal = GlobalParams.getResourcePriceInReal(System.Math.Abs(itemsOverflowed));
                }
                mItems.Add(new ExtraResourcesQuickOffer(price.productId, System.Math.Abs(itemsOverflowed), mPriceInReal));
            }
        }
        // The callback is not handed to the popup; it is pushed onto the shared ActionStack before
        // the window opens.
        if (callback != null) {
            ActionStack.Instance.Push(callback);
        }
        Singleton<WindowManager>.Instance.OpenWindow<NeedResourcesPopup>(Singleton<PrefabsList>.Instance.NeedResourcesPopup).Initialize(mItems);
    }

    public void CriticalErrorMessage(string message) {
        _messageBox.ShowError(message);
    }

    public void MessageBox(string message, System.Action callback = null) {
        _messageBox.ShowMessage(message, callback);
    }

    public void MessagePromt(string message, System.Action okAction, System.Action cancelAction = null) {
        _messageBox.ShowPromt(message, okAction, cancelAction);
    }

    /// <summary>
    /// Created inactive on first use. It is moved to the last sibling on every call so it draws
    /// above everything created before it.
    /// </summary>
    public void ConfirmAccountConnection(string message, System.Action currentAction, System.Action socialAction, System.Action cancelAction) {
        if (_confirmAccountConnection == null) {
            _confirmAccountConnection = Instantiate(Singleton<PrefabsList>.Instance.ConfirmAccountConnection, _canvas.transform, false);
            _confirmAccountConnection.gameObject.SetActive(false);
        }
        _confirmAccountConnection.transform.SetAsLastSibling();
        _confirmAccountConnection.ShowMessage(message, currentAction, socialAction, cancelAction);
    }

    public void VillageRenameBox() {
        Singleton<WindowManager>.Instance.OpenWindow<VillageRenameBox>(Singleton<PrefabsList>.Instance.VillageRenameBox);
    }

    public void OnVillageRenamed() {
        _gameplayGUIContainer.SetVillageName(Player.instance.villageTitle);
    }

    /// <summary>
    /// Reuses an existing screen by reactivating it. The start delegate is replaced on every call,
    /// so only the latest one is kept.
    /// </summary>
    public void ShowStartGameScreen(System.Action<string> startGameDelegate) {
        if (_startGameScreen == null) {
            _startGameScreen = Instantiate<Loader.DevelopmentStartScreen>(Singleton<PrefabsList>.Instance.StartGameScreen, _canvas.transform, false);
        } else {
            _startGameScreen.gameObject.SetActive(true);
        }
        _startGameScreen.transform.SetAsLastSibling();
        _startGameScreen.GameStart = startGameDelegate;
    }

    /// <summary>
    /// With destroy false the screen is only deactivated and kept for the next ShowStartGameScreen;
    /// with true it is destroyed and forgotten.
    /// </summary>
    public void HideStartGameScreen(bool destroy) {
        if (_startGameScreen != null) {
            _startGameScreen.gameObject.SetActive(false);
            if (destroy) {
                Destroy(_startGameScreen.gameObject);
                _startGameScreen = null;
            }
        }
    }

    /// <summary>
    /// Requires Initialize to have run, since the gameplay container is dereferenced directly.
    /// </summary>
    public GameplayGUIHome AddHomeGameplayGui() {
        return _gameplayGUIContainer.AddGUIHome();
    }

    /// <summary>
    /// Returns null when Initialize has not created the gameplay container; the visit variant below
    /// does the same.
    /// </summary>
    public GameplayGUIAttack ShowAttackGameplayGui() {
        if (_gameplayGUIContainer == null) return null;
        return _gameplayGUIContainer.ShowGUIAttack();
    }

    public GameplayGUIVisit ShowVisitGameplayGui() {
        if (_gameplayGUIContainer == null) return null;
        return _gameplayGUIContainer.ShowGUIVisit();
    }

    public void HideGameplayGUI() {
        if (_gameplayGUIContainer != null) _gameplayGUIContainer.Hide();
    }

    /// <summary>
    /// A null mission list is passed through to the panel unchanged.
    /// </summary>
    public void ShowMissionsPanel(List<string> tutorialMissionIds = null) {
        Singleton<WindowManager>.Instance.OpenWindow<GUI.Missions.MissionsPanel>(Singleton<PrefabsList>.Instance.missionsPanel).Initialize(tutorialMissionIds);
    }

    /// <summary>
    /// The container becomes the last sibling only when it is first created. Objects that are moved
    /// to the end later, such as please-wait, can draw above it.
    /// </summary>
    public void ShowMissionComplete(Mission mission) {
        if (_missionCompleteContainer == null) {
            _missionCompleteContainer = Instantiate(Singleton<PrefabsList>.Instance.missionCompleteContainer, _canvas.transform, false) as MissionCompleteContainer;
            _missionCompleteContainer.transform.SetAsLastSibling();
        }
        _missionCompleteContainer.Show(mission);
    }
    
    public void HideMissionComplete() {
        if (_missionCompleteContainer != null) _missionCompleteContainer.HideForce();
    }

    public void ShowStorePanel(StoreScreenTab.Type tab) {
        Singleton<WindowManager>.Instance.OpenWindow<StorePanelScript>(Singleton<PrefabsList>.Instance.storePanel).Initialize(tab);
    }

    public void ShowStorePanelOnTutorialItem(LibraryItem targetItem, bool obligatory = false) {
        Singleton<WindowManager>.Instance.OpenWindow<StorePanelScript>(Singleton<PrefabsList>.Instance.storePanel).Initialize(targetItem, obligatory);
    }

    public void ShowBuyRealPanel() {
        Singleton<WindowManager>.Instance.OpenWindow<BuyRealPanel>(Singleton<PrefabsList>.Instance.buyRealPanel);
    }
		
    public void ShowPersonalOffer(string offerId) {
        Singleton<WindowManager>.Instance.OpenWindow<GUI.Billing.OfferPanel>(Singleton<PrefabsList>.Instance.OfferPanel).ShowOffer(offerId);
    }

    /// <summary>
    /// Static, because it touches only singletons and needs no GameGUI instance.
    /// </summary>
    public static void ShowDiscountPanel(Discounts.Discount discount) {
        Singleton<WindowManager>.Instance.OpenWindow<GUI.Billing.DiscountPanel>(Singleton<PrefabsList>.Instance.DiscountPanel).ShowDiscount(discount);
    }

    public void ShowBuyTerritoryPanel(long price, int x, int y) {
        Singleton<WindowManager>.Instance.OpenWindow<BuyTerritoryPanel>(Singleton<PrefabsList>.Instance.buyTerritoryPanel).Initialize(price, x, y);
    }

    public void ShowCreateSpellsPanel(IArmyManager armyManager, int mageLevelHouse) {
        Singleton<WindowManager>.Instance.OpenWindow<CreateSpellsPanel>(Singleton<PrefabsList>.Instance.createSpellsPanel).Initialize(armyManager, mageLevelHouse);
    }

    public void ShowHireUnitsPanel(int oid, LibraryItem barrackLibItem, IArmyManager armyManager, StorePermits.PermitsChecker permitsChecker, MissionRequirementHireUnitById missionReq = null, bool obligatory = false) {
        Singleton<WindowManager>.Instance.OpenWindow<GUI.UnitHirePanel.UnitHirePanel>(Singleton<PrefabsList>.Instance.hireUnitsPanel).Initialize(oid, barrackLibItem, armyManager, permitsChecker, missionReq, obligatory);
    }

    public void ShowHeadquartersPanel(IArmyManager army) {
        Singleton<WindowManager>.Instance.OpenWindow<HeadquartersPanel>(Singleton<PrefabsList>.Instance.headquartersPanel).Initialize(army);
    }

    public void ShowMessagesPanel() {
        Singleton<WindowManager>.Instance.OpenWindow<AbstractWindow>(Singleton<PrefabsList>.Instance.messagesPanel);
    }

    public void ShowRatingPanel() {
        Singleton<WindowManager>.Instance.OpenWindow<AbstractWindow>(Singleton<PrefabsList>.Instance.ratingPanel);
    }

    /// <summary>
    /// The returned panel is kept so the ClansPanel property, and through it the kick action in
    /// PopupHandler, can reach it.
    /// </summary>
    public void ShowClansPanel() {
        _clanPanel = Singleton<WindowManager>.Instance.OpenWindow<ClanPanel>(Singleton<PrefabsList>.Instance.clanPanel);
    }

    public void ShowAttackPanel(MissionRequirement targetMissionReq = null) {
        Singleton<WindowManager>.Instance.OpenWindow<AttackPanel>(Singleton<PrefabsList>.Instance.attackPanel).Initialize(targetMissionReq);
    }

    /// <summary>
    /// Music stops immediately, before the result window opens.
    /// </summary>
    public void ShowFinishBattlePanel(FinishBattlePanel.TypeOfPanel type, string attacker, string defender, long defenderLevel, long attackerLevel, int damagePercents, int stars, IBattleArmyItemsHolder army, long morale, long coins, long food, long opals, bool replay) {
        Singleton<AudioManager>.Instance.StopMusicImmediately();

        Singleton<WindowManager>.Instance.OpenWindow<FinishBattlePanelsContainer>(Singleton<PrefabsList>.Instance.finishBattlePanelsContainer).Initialize(type, defender, attacker, defenderLevel, attackerLevel, damagePercents, stars, army, morale, coins, food, opals, replay);
    }

    public void ShowUpgradeBuildingPanel(BaseBuilding building) {
        Singleton<WindowManager>.Instance.OpenWindow<UpgradeBuildingPanel>(Singleton<PrefabsList>.Instance.upgradeBuildingPanel).Initialize(building);
    }

    public void ShowUpgradeUnitScreen(StorePermits.PermitsChecker permits, IArmyManager army, LibraryItem target = null) {
        Singleton<WindowManager>.Instance.OpenWindow<UpgradeUnitScreen>(Singleton<PrefabsList>.Instance.upgradeUnitScreen).Initialize(army, target);
    }

    public void ShowFindVictimScreen(long coinsCost, long morale, IBattleArmyItemsHolder army) {
        Singleton<WindowManager>.Instance.OpenWindow<FindVictimScreen>(Singleton<PrefabsList>.Instance.findVictimScreen).Initialize(coinsCost, morale, army);
    }

    public void ShowWorldMapPanel(WorldMapItem targetLocation = null, bool obligatory = false) {
        Singleton<WindowManager>.Instance.OpenWindow<WorldMapPanel>(Singleton<PrefabsList>.Instance.worldMapPanel).Initialize(targetLocation, obligatory);
    }

    public void ShowClanWarResultPanel(Data.Messages.ClanWarFinishedMessage msg, Clans.ClanWarData finishedWar) {
        Singleton<WindowManager>.Instance.OpenWindow<ClanWarResultPanel>(Singleton<PrefabsList>.Instance.ClanWarResult).Initialize(msg, finishedWar);
    }

    /// <summary>
    /// The onClick handler is bound only when the panel is first created; on later calls the
    /// argument is ignored and only OnShow runs.
    /// </summary>
    public void ShowClanWarStatusPanel(System.Action onClick) {
        if (_clanWarStatusPanel == null) {
            _clanWarStatusPanel = Instantiate<ClanWarStatusPanel>(Singleton<PrefabsList>.Instance.ClanWarStatusPanel);
            _clanWarStatusPanel.transform.SetParent(_canvas.transform, false);
            _clanWarStatusPanel.gameObject.SetActive(false);
            _clanWarStatusPanel.OnCreate(onClick);
            _clanWarStatusPanel.transform.SetSiblingIndex(2);
        }
        _clanWarStatusPanel.OnShow();
    }

    /// <summary>
    /// Cancels the pending timed hide before hiding, so the menu is closed together with the clan
    /// panel.
    /// </summary>
    public void OnClanPanelClose() {
        if (_userPopupMenu != null && _userPopupMenu.gameObject.activeSelf) {
            CancelInvoke("HideUserPopupMenu");
            HideUserPopupMenu();
        }
    }

    /// <summary>
    /// Created once, with its clicks routed to PopupHandler and 999 as its sibling index so it sits
    /// after the canvas children existing then. Each show sets the member id, shows the menu for
    /// that role and restarts a 3-second auto-hide.
    /// </summary>
    public void ShowUserPopupMenu(Clans.ClanMember cm, bool ownerMode) {
        if (_userPopupMenu == null) {
            _userPopupMenu = Instantiate<UserPopupMenu>(Singleton<PrefabsList>.Instance.UserPopupMenu);
            _userPopupMenu.OnCreate();
            _userPopupMenu.OnClick += (string s, string uid) => { PopupHandler(s,uid); };
            _userPopupMenu.transform.SetParent(_canvas.transform, false);
            _userPopupMenu.transform.SetSiblingIndex(999);
        }
        _userPopupMenu.UID = cm.id;
        _userPopupMenu.gameObject.SetActive(true);
        _userPopupMenu.OnShow(cm.role, ownerMode);
        // Cancelling first makes repeated shows restart the 3-second window, rather than an
        // earlier timer closing the newly shown menu early.
        CancelInvoke("HideUserPopupMenu");
        Invoke("HideUserPopupMenu", 3.0f);
    }

    public void ShowSettings()
    {
        Singleton<WindowManager>.Instance.OpenWindow<SettingsPanel>(Singleton<PrefabsList>.Instance.settingsPanel);
    }

    public void HideUserPopupMenu() {
        _userPopupMenu.gameObject.SetActive(false);
    }

    /// <summary>
    /// Dispatches on the action string from the popup menu, and unmatched strings do nothing.
    /// "facebook" only prints. "kick" goes through ClansPanel, which is the panel stored by the
    /// last ShowClansPanel call.
    /// </summary>
    void PopupHandler(string s,string UID) {
        switch (s)
        {
            case "facebook":
                print("facebook " + UID);
                break;
            case "village":
                Singleton<Clans.ClansManager>.Instance.VisitOtherPlayer(UID);
                break;
            case "kick":
                print("kick " + UID);
                ClansPanel.KickMember(UID);
                break;
            case "role":
                Singleton<Clans.ClansManager>.Instance.ChangeMemberRole(UID);
                break;
        }
    }

    public FieldGUIContainer2 fieldGUIContainer2 {
        get { return _fieldGUIContainer2; }
    }

    public GUI.BottomContextMenu.BottomContextMenu bottomContextMenu {
        get { return _bottomContextMenu; }
    }

    public ClanPanel ClansPanel {
        get { return _clanPanel; }
    }

    public static PopupMessage PopupMessage {
        get { return _popupMessage; }
    }

    /// <summary>
    /// The getter is false while the overlay has never been created. Setting either value creates
    /// it lazily. Setting true also moves it to the last sibling so it covers everything, while
    /// false only deactivates it.
    /// </summary>
    public bool isPleaseWaitShown {
        get { return _pleaseWait != null && _pleaseWait.gameObject.activeSelf; }
        set {
            if (_pleaseWait == null) {
                _pleaseWait = Instantiate<PleaseWait>(Singleton<PrefabsList>.Instance.pleaseWait);
                _pleaseWait.transform.SetParent(_canvas.transform, false);
                _pleaseWait.transform.SetSiblingIndex(2);
            }
            _pleaseWait.gameObject.SetActive(value);
            if (value) {
                _pleaseWait.gameObject.transform.SetAsLastSibling();
            }
        }
    }

    public void OnDiscountStarted(Discounts.Discount discount) {
        RefreshDiscountRibbons();
    }

    public void OnDiscountFinished(Discounts.Discount discount) {
        RefreshDiscountRibbons();
    }

    /// <summary>
    /// The workers ribbon checks "worker2" first and falls back to "worker3". Each ribbon shows
    /// only if a matching active discount exists and passes CanUseDiscount. Example: with no
    /// "worker2" discount but a usable "worker3" one, the workers ribbon is visible. With no active
    /// discounts at all, both ribbons are hidden.
    /// </summary>
    void RefreshDiscountRibbons() {
        if (Singleton<Discounts.DiscountsController>.Instance.HasActiveDiscounts) {
            Discounts.DiscountsController discCtrl = Singleton<Discounts.DiscountsController>.Instance;
            Discounts.Discount disc = discCtrl.GetActiveDiscountByClass("worker2");
            if (disc == null) disc = discCtrl.GetActiveDiscountByClass("worker3");
            _gameplayGUIContainer.Home.DiscountRibbonWorkersVisible = disc != null && discCtrl.CanUseDiscount(disc);
            disc = discCtrl.GetActiveDiscountByClass("real");
            _gameplayGUIContainer.Home.DiscountRibbonRealVisible = disc != null && discCtrl.CanUseDiscount(disc);
        } else {
            _gameplayGUIContainer.Home.DiscountRibbonRealVisible = false;
            _gameplayGUIContainer.Home.DiscountRibbonWorkersVisible = false;
        }
    }
}
