/*
 * OnCreate sets up the title, label and click listener once. Each OnShow then caches the id of a
 * tournament to join and disables the button when there is none. The click joins with that cached
 * id, clears it, closes this window and opens the tournament window, which then shows the mission
 * just started.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Invitation into a running tournament the player has not joined. Participating joins it
/// (tournament_participate) and shows the tournament window.
/// </summary>
public class TournamentParticipatePanel : AbstractWindow
{
    [SerializeField]
    private WindowTitle _titlePrefab;

    [SerializeField]
    private Button _buttonParticipate;

    [SerializeField]
    private Text _lbParticipate;

    private string _tournamentId;

    public override void OnCreate()
    {
        WindowTitle title = Instantiate(_titlePrefab, transform, false);
        title.Text = Strings.Get("TOURNAMENT_PARTICIPATE_PANEL_TITLE");
        title.addCloseListener(HandlerCloseButtonClick);

        _lbParticipate.text = Strings.Get("TOURNAMENT_PARTICIPATE_PANEL_BUTTON");
        _buttonParticipate.onClick.AddListener(HandlerParticipateClick);
    }

    public override void OnShow()
    {
        _tournamentId = TournamentsManager.Instance.GetTournamentToJoin();
        _buttonParticipate.interactable = _tournamentId != null;
    }

    private void HandlerParticipateClick()
    {
        if (_tournamentId == null)
        {
            return;
        }
        Singleton<AudioManager>.Instance.PlayClick();
        TournamentsManager.Instance.Participate(_tournamentId);
        // Clearing the id makes a repeated click stop at the null check instead of calling
        // Participate again.
        _tournamentId = null;
        Singleton<WindowManager>.Instance.CloseWindow();
        Singleton<WindowManager>.Instance.OpenWindow(Singleton<PrefabsList>.Instance.TournamentPanel);
    }
}
