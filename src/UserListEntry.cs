using Clans;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One clan member row: title, level, rating and role, with a mark when picked for a clan war. A
/// click goes to the clan window, which opens the member menu or toggles the pick.
/// </summary>
public class UserListEntry : MonoBehaviour
{
    [SerializeField]
    private Button _button;

    [SerializeField]
    private Text _title;

    [SerializeField]
    private Text _level;

    [SerializeField]
    private Text _morale;

    [SerializeField]
    private Text _role;

    [SerializeField]
    private GameObject _selectedMark;

    private ClanMember _member;
    private bool _selected;

    /// <summary>
    /// Rows are reused from a cache, so the click listener is added only once per row.
    /// </summary>
    public void OnCreate(ClanMember member, bool selected)
    {
        _member = member;
        _title.text = member.title;
        _level.text = member.level.ToString();
        _morale.text = member.morale.ToString();
        _role.text = member.role == ClanRole.Leader ? Strings.Get("CLAN_INFO_ROLE_OWNER")
            : member.role == ClanRole.Coleader ? Strings.Get("CLAN_INFO_ROLE_COLEADER") : string.Empty;
        SetSelectedForClanWar(selected);

        _button.onClick.RemoveListener(HandlerClick);
        _button.onClick.AddListener(HandlerClick);
    }

    public void SetSelectedForClanWar(bool selected)
    {
        _selected = selected;
        _selectedMark.SetActive(selected);
    }

    public ClanMember ClanMember
    {
        get { return _member; }
    }

    /// <summary>
    /// Asks for the opposite of the current pick; the challenge pane sets the mark back on every
    /// row from its own list.
    /// </summary>
    private void HandlerClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        GameGUI.instance.ClansPanel.onClanMemberSelected(_member, !_selected);
    }
}
