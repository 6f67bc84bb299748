using System;
using System.Collections.Generic;
using LitJson;
using Network.Packets;
using Utils.JSON;

/// <summary>
/// Tournaments from the load reply: each is a list of missions played in order. The current
/// mission is that of the first running tournament the player takes part in.
/// </summary>
public class TournamentsManager
{
    private class Tournament
    {
        public string id;
        public string[] missions;
        public int current;
        public int finishTime;
        public bool participating;
    }

    private static TournamentsManager _instance;

    private readonly List<Tournament> _tournaments = new List<Tournament>();

    public static TournamentsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TournamentsManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Shape: [{"id":"t1","missions":"301,302,303","current":0,"finish":1700090000,"participating":true}],
    /// current = index of the mission being played, finish = unix end time (0 = no end). reset
    /// drops the tournaments known so far.
    /// </summary>
    public void ParseTournaments(JsonData data, bool reset)
    {
        if (reset)
        {
            _tournaments.Clear();
        }
        if (data == null || !data.IsArray)
        {
            return;
        }
        for (int i = 0; i < data.Count; i++)
        {
            JsonData item = data[i];
            var tournament = new Tournament();
            tournament.id = JSONHelper.GetStringParamAuto(item, "id", string.Empty);
            tournament.missions = JSONHelper.GetStringParamAuto(item, "missions", string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            tournament.current = JSONHelper.GetIntParamAuto(item, "current", 0);
            tournament.finishTime = JSONHelper.GetIntParamAuto(item, "finish", 0);
            tournament.participating = JSONHelper.GetBoolParam(item, "participating", false);
            if (!string.IsNullOrEmpty(tournament.id))
            {
                _tournaments.Add(tournament);
            }
        }
    }

    /// <summary>
    /// Empty (never null) when the player plays no running tournament.
    /// </summary>
    public string GetCurrentMissionId()
    {
        Tournament tournament = GetPlayedTournament();
        return tournament == null ? string.Empty : tournament.missions[tournament.current];
    }

    /// <summary>
    /// Moves the played tournament on to its next mission.
    /// </summary>
    public void OnCurrentMissionComplete()
    {
        Tournament tournament = GetPlayedTournament();
        if (tournament != null)
        {
            tournament.current++;
        }
    }

    /// <summary>
    /// Id of a running tournament the player has not joined, or null.
    /// </summary>
    public string GetTournamentToJoin()
    {
        foreach (var tournament in _tournaments)
        {
            if (!tournament.participating && IsRunning(tournament))
            {
                return tournament.id;
            }
        }
        return null;
    }

    /// <summary>
    /// Joins the tournament from its first mission, which the mission controller then starts, and
    /// tells the server (tournament_participate).
    /// </summary>
    public void Participate(string tournamentId)
    {
        foreach (var tournament in _tournaments)
        {
            if (tournament.id == tournamentId && !tournament.participating)
            {
                tournament.participating = true;
                tournament.current = 0;
                Game.missions.MarkMissionModified(GetCurrentMissionId(), false);
                Game.network.SendPacket(new TournamentParticipate(tournamentId));
                return;
            }
        }
    }

    private Tournament GetPlayedTournament()
    {
        foreach (var tournament in _tournaments)
        {
            if (tournament.participating && IsRunning(tournament))
            {
                return tournament;
            }
        }
        return null;
    }

    private static bool IsRunning(Tournament tournament)
    {
        return tournament.current >= 0 && tournament.current < tournament.missions.Length &&
            (tournament.finishTime == 0 || tournament.finishTime > Singleton<TimeManager>.Instance.GetUnixTimeInt32());
    }
}
