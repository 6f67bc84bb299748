/*
 * Searches clans by name and lists the results, loading a recommended list the first time the pane
 * is shown. Both the recommended load and every search deliver to handlerClansListReceived. That
 * handler returns all rows to a cache and then fills one row per returned clan, so the latest
 * response replaces the list.
 */
using UnityEngine;
using UnityEngine.UI;
using Clans;
using System.Collections.Generic;

public class ClanFindPane : ClanPanelPane 
{
    [SerializeField]
    private Transform _clansCont;
    [SerializeField]
    private InputField _searchString;
    [SerializeField]
    private ClanListEntry _clanListEntryPrefab;
    [SerializeField]
    private Button _buttonFind;

    private bool _recommendedLoaded = false;

    [SerializeField]
    private Text _lbFind;
    [SerializeField]
    private Text _lbButtonFind;
    [SerializeField]
    private Text _inputPlaceholder;

    [SerializeField] private RectTransform _cache;

    private Utils.Cache<ClanListEntry> _listCache; 

    /// <summary>
    /// The Initialized guard means the listener and the cache are created only once.
    /// </summary>
    public override void initialize(ClanPanel cp)
    {
        if (Initialized)
        {
            return;
        }
        base.initialize(cp);
        _buttonFind.onClick.AddListener(handlerClickFind);
        _listCache = new Utils.Cache<ClanListEntry>(_clanListEntryPrefab, _cache);
    }
    public override void OnShow()
    {
        if (!_recommendedLoaded)
        {
            ClansManager.Instance.loadRecommendedClans(handlerClansListReceived);
            // The flag is set when the request is sent, not when the response arrives.
            _recommendedLoaded = true;
        }
		_lbFind.text = Strings.Get("UI_CLANS_FINDACLAN");
		_lbButtonFind.text = Strings.Get("UI_CLAN_FIND");
        _inputPlaceholder.text = Strings.Get("UI_CLANS_FIND_PLACEHOLDER");
    }

    private void handlerClickFind()
    {
        GameGUI.instance.isPleaseWaitShown = true;
        // The text is read as the argument before the field is cleared.
        ClansManager.Instance.searchClansByName(_searchString.text, handlerClansListReceived);
        _searchString.text = string.Empty;

    }

    private void handlerClansListReceived(List<Clan> clans)
    {
        GameGUI.instance.isPleaseWaitShown = false;
        // Rows go back to the cache first so that reused rows are not shown twice.
        _listCache.ReturnToCacheAll();
        foreach(Clan clan in clans)
        {
            var clanEntry = _listCache.GetFromCache();
            clanEntry.OnCreate(clan,_clanPanel);
			clanEntry.transform.SetParent(_clansCont.transform, false);
        }
    }
}
