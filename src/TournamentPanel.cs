using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tournament window: the tournament mission the player plays now, empty when he plays none.
/// </summary>
public class TournamentPanel : AbstractWindow
{
    [SerializeField]
    private WindowTitle _titlePrefab;

    [SerializeField]
    private Text _lbTournament;

    [SerializeField]
    private Text _textMissionTitle;

    [SerializeField]
    private Text _textMissionDescription;

    public override void OnCreate()
    {
        WindowTitle title = Instantiate(_titlePrefab, transform, false);
        title.Text = Strings.Get("TOURNAMENT_PANEL_TITLE");
        title.addCloseListener(HandlerCloseButtonClick);

        _lbTournament.text = Strings.Get("TOURNAMENT_LABEL");
    }

    /// <summary>
    /// The mission starts a frame after joining, so the panel follows the missions' state changes.
    /// </summary>
    public override void OnShow()
    {
        Game.missions.HandlerMissionStateChanged -= HandlerMissionStateChanged;
        Game.missions.HandlerMissionStateChanged += HandlerMissionStateChanged;
        HandlerMissionStateChanged(null);
    }

    public override void OnClose()
    {
        Game.missions.HandlerMissionStateChanged -= HandlerMissionStateChanged;
        base.OnClose();
    }

    private void HandlerMissionStateChanged(Mission changed)
    {
        string missionId = TournamentsManager.Instance.GetCurrentMissionId();
        Mission mission = Game.missions.tournamentMissions.Find(m => m.id == missionId);
        _textMissionTitle.text = mission != null ? mission.title : string.Empty;
        _textMissionDescription.text = mission != null ? mission.description : string.Empty;
    }
}
