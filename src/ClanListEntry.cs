/*
 * One row of the clan list, showing a clan's sign, name, level, BR, member count and member
 * totals. A click on the row reports the stored clan to the clan panel. ClanFindPane fills these
 * rows through OnCreate and reuses them through its cache.
 */
using UnityEngine;
using UnityEngine.UI;
using Clans;

public class ClanListEntry : MonoBehaviour
{
    [SerializeField]
    private ClanSign _clanSignPrefab;
    [SerializeField]
    private GameObject _clanSignCont;
    [SerializeField]
    private GameObject _padlock;
    [SerializeField]
    private GameObject _busy;
    [SerializeField]
    private Text _clanName;
    [SerializeField]
    private Text _clanLevel;
    [SerializeField]
    private Text _membersCnt;

    [SerializeField]
    private Text _clanBR;
    [SerializeField]
    private Text _membersBR;
    [SerializeField]
    private Text _membersLVL;

    private Clan _clan;
    private ClanPanel _clanPanel;

    private void Awake()
    {
        
    }

    /// <summary>
    /// Each call creates another sign instance, so a reused row gets one more sign every time.
    /// The click listener is registered only once.
    /// </summary>
    public void OnCreate(Clan clan,ClanPanel clanPanel) 
    {
        _clan = clan;
        _clanPanel = clanPanel;
        var sign = Instantiate(_clanSignPrefab);
        sign.transform.localPosition = new Vector3(0, 0);
        sign.transform.SetParent(_clanSignCont.transform, false);
        sign.DrawSign(clan.icon);
        _clanName.text = clan.name;
        _clanLevel.text = clan.level.ToString();

        _clanBR.text = clan.morale.ToString();
        // Shows members over capacity, for example "12/30".
        _membersCnt.text = clan.membersCount.ToString()+"/"+clan.membersMax.ToString();
        _membersBR.text = clan.members_total_morale.ToString();
        _membersLVL.text = clan.members_total_level.ToString();

        // Requires a Button on the same GameObject as this component.
        var button = GetComponent<Button>();
        button.onClick.RemoveListener(handlerClick);
        button.onClick.AddListener(handlerClick);
    }

    /// <summary>
    /// Uses the clan and panel from the most recent OnCreate call.
    /// </summary>
    private void handlerClick()
    {
        _clanPanel.onClanFindSelected(_clan);
    }
}
