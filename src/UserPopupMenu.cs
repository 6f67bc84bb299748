using System;
using Clans;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Actions on a clan member: facebook, visit the village and, for the clan owner, kick and
/// promote/demote. A click reports the action name and the member's UID, then hides the menu.
/// </summary>
public class UserPopupMenu : MonoBehaviour
{
    [SerializeField]
    private Button _btnFacebook;

    [SerializeField]
    private Button _btnVillage;

    [SerializeField]
    private Button _btnKick;

    [SerializeField]
    private Button _btnRole;

    [SerializeField]
    private Text _lbRole;

    public event Action<string, string> OnClick;

    public string UID { get; set; }

    public void OnCreate()
    {
        _btnFacebook.onClick.AddListener(() => HandlerClick("facebook"));
        _btnVillage.onClick.AddListener(() => HandlerClick("village"));
        _btnKick.onClick.AddListener(() => HandlerClick("kick"));
        _btnRole.onClick.AddListener(() => HandlerClick("role"));
    }

    /// <summary>
    /// The owner's actions are offered only in owner mode and never on the leader; a co-leader can
    /// be demoted, anyone else promoted.
    /// </summary>
    public void OnShow(ClanRole role, bool ownerMode)
    {
        bool manage = ownerMode && role != ClanRole.Leader;
        _btnKick.gameObject.SetActive(manage);
        _btnRole.gameObject.SetActive(manage);
        _lbRole.text = Strings.Get(role == ClanRole.Coleader ? "CLAN_WINDOW_BTN_DOWNGRADE" : "CLAN_WINDOW_BTN_UPGRADE");
    }

    private void HandlerClick(string action)
    {
        Singleton<AudioManager>.Instance.PlayClick();
        gameObject.SetActive(false);
        if (OnClick != null)
        {
            OnClick(action, UID);
        }
    }
}
