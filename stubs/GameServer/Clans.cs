// Stands in for the game's server: clans (create, search, join, invite, kick, roles), clan wars
// (challenge, accept, reject, details) and the clan chat history.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace GameServer
{
    public sealed partial class World
    {
        private JsonData ClanDispatch(PlayerState p, string method, JsonData packet, int now)
        {
            ClanState mine = p.ClanId == null ? null : Clans[p.ClanId];
            bool chief = mine != null && (p.ClanRole == "leader" || p.ClanRole == "coleader");
            ClanState c;
            PlayerState m;
            WarState w;
            Players.TryGetValue(S(packet, "member"), out m);
            Clans.TryGetValue(S(packet, "clan"), out c);
            Wars.TryGetValue(S(packet, "war"), out w);
            switch (method)
            {
                case "clan_create":
                {
                    string name = S(packet, "name").Trim();
                    if (mine != null) return Result("already_in_clan");
                    if (name.Length == 0) return Result("bad_name");
                    if (Clans.Values.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))) return Result("name_taken");
                    if (p.Coins < ClanCreateCoins) return Result("not_enough_coins");
                    p.Add("coins", -ClanCreateCoins);
                    c = new ClanState { Id = (_nextClan++).ToString(), Owner = p.Id };
                    Apply(c, packet);
                    Clans[c.Id] = c;
                    Join(p, c, "leader", now);
                    return Obj("result", "ok", "clan_id", c.Id);
                }
                case "clan_update":
                    if (mine == null || mine.Owner != p.Id) return Result("not_allowed");
                    Apply(mine, packet);
                    return Result("ok");
                case "clan_search":
                {
                    string name = S(packet, "name").Trim();
                    IEnumerable<ClanState> found = Clans.Values.Where(x => name.Length > 0
                        ? x.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                        : x != mine && x.Type != "closed" && x.Members.Count < MaxClanMembers);
                    return Obj("data", Arr(found.OrderBy(x => x.Id.Length).ThenBy(x => x.Id).Take(50).Select(ClanJson).ToArray()));
                }
                case "clan_details":
                    return c == null ? Result("not_found") : Obj("data", ClanJson(c));
                case "clan_join":
                    if (mine != null) return Result("already_in_clan");
                    if (c == null) return Result("not_found");
                    if (c.Members.Count >= MaxClanMembers) return Result("full");
                    if (c.Type == "closed" && !c.Invited.Contains(p.Id)) return Result("closed");
                    if (p.Level < c.MinLevel || p.Morale < c.MinMorale) return Result("requirements");
                    c.Invited.Remove(p.Id);
                    foreach (string id in c.Members) Post(Players[id], "clan", ClanMessage("clan_new_member", c, p));
                    Join(p, c, "member", now);
                    return Result("ok");
                case "clan_join_request":
                    if (c == null) return Result("not_found");
                    foreach (PlayerState chiefOf in Chiefs(c)) Post(chiefOf, "clan", ClanMessage("clan_join_request", c, p));
                    return Result("ok");
                case "clan_invite":
                    if (!chief) return Result("not_allowed");
                    if (m == null) return Result("not_found");
                    if (m.ClanId != null) return Result("already_in_clan");
                    mine.Invited.Add(m.Id);
                    Post(m, "clan", ClanMessage("clan_invite", mine, p));
                    return Result("ok");
                case "clan_kick":
                    if (!chief || m == null || m.ClanId != mine.Id || m.Id == mine.Owner || (m.ClanRole == "coleader" && p.Id != mine.Owner)) return Result("not_allowed");
                    Leave(m, mine, now);
                    Post(m, "clan", ClanMessage("clan_member_kick", mine, m));
                    return Result("ok");
                case "clan_member_set_role":
                {
                    string role = S(packet, "role");
                    if (mine == null || mine.Owner != p.Id || m == null || m == p || m.ClanId != mine.Id) return Result("not_allowed");
                    if (role != "leader" && role != "coleader" && role != "member") return Result("bad_role");
                    if (role == "leader")
                    {
                        mine.Owner = m.Id;
                        p.ClanRole = "coleader";
                    }
                    m.ClanRole = role;
                    Post(m, "clan", ClanMessage("clan_member_set_role", mine, m, "role", role));
                    return Result("ok");
                }
                case "clan_unlock_icon":
                    if (!p.UnlockedIcons.Contains(S(packet, "icon"))) p.UnlockedIcons.Add(S(packet, "icon"));
                    return Obj();
                case "clan_leave":
                    if (mine == null) return Result("not_in_clan");
                    Leave(p, mine, now);
                    foreach (string id in mine.Members) Post(Players[id], "clan", ClanMessage("clan_member_leave", mine, p));
                    return Result("ok");
                case "clan_disband":
                    if (mine == null || mine.Owner != p.Id) return Result("not_allowed");
                    foreach (string id in mine.Members.ToList()) Leave(Players[id], mine, now);
                    Clans.Remove(mine.Id);
                    return Result("ok");
                case "clan_challenge":
                {
                    if (!chief) return Result("not_allowed");
                    if (c == null || c == mine) return Result("not_found");
                    if (ActiveWar(mine.Id) != null || ActiveWar(c.Id) != null) return Result("already_at_war");
                    w = new WarState
                    {
                        Id = "w" + _nextWar++, ClanA = mine.Id, ClanB = c.Id, TimeChallenge = now,
                        TimeForPreparations = I(packet, "time_for_preparations") * 3600, TimeForWar = I(packet, "time_for_war") * 3600,
                        MembersA = S(packet, "members").Split('|').Where(mine.Members.Contains).ToList()
                    };
                    Wars[w.Id] = w;
                    foreach (PlayerState chiefOf in Chiefs(c))
                    {
                        Post(chiefOf, "clan", ClanMessage("clan_war_challenge", mine, p, "war", w.Id, "time_for_preparations", w.TimeForPreparations,
                            "time_for_war", w.TimeForWar, "num_members", w.MembersA.Count));
                    }
                    return Obj("result", "ok", "clan_war", w.Id, "clan_war_details", WarJson(w));
                }
                case "clan_challenge_accept":
                case "clan_challenge_reject":
                    if (w == null || !chief || w.ClanB != mine.Id || w.StateAt(now) != "challenge") return Result("not_allowed");
                    if (method == "clan_challenge_reject")
                    {
                        w.Rejected = true;
                        foreach (string id in Clans[w.ClanA].Members) Post(Players[id], "clan", ClanMessage("clan_war_challenge_rejected", mine, p, "war", w.Id));
                        return Result("ok");
                    }
                    w.MembersB = S(packet, "members").Split('|').Where(mine.Members.Contains).ToList();
                    w.Accepted = true;
                    w.TimeStart = now;
                    foreach (string id in Clans[w.ClanA].Members.Concat(mine.Members))
                    {
                        Post(Players[id], "clan", ClanMessage("clan_war_challenge_accepted", mine, p, "war", w.Id, "time_for_preparations", w.TimeForPreparations));
                    }
                    return Result("ok");
                case "clan_war_details":
                    return w == null ? Result("not_found") : Obj("data", WarJson(w));
            }
            return null;
        }

        /// <summary>Tells every member of both clans (about the other clan) when a war's fighting starts and when it ends.</summary>
        private void AnnounceWars(int now)
        {
            foreach (WarState w in Wars.Values.Where(x => x.Accepted && Clans.ContainsKey(x.ClanA) && Clans.ContainsKey(x.ClanB)))
            {
                string state = w.StateAt(now), type = !w.StartPosted && state != "preparation" ? "clan_war_start" : !w.FinishPosted && state == "finished" ? "clan_war_finish" : null;
                if (type == null) continue;
                w.StartPosted = true;
                w.FinishPosted = state == "finished";
                foreach (ClanState c in new[] { Clans[w.ClanA], Clans[w.ClanB] })
                {
                    ClanState other = Clans[c.Id == w.ClanA ? w.ClanB : w.ClanA];
                    foreach (string id in c.Members) Post(Players[id], "clan", ClanMessage(type, other, Players[other.Owner], "war", w.Id, "time_for_war", w.TimeForWar));
                }
            }
        }

        private static JsonData Result(string result)
        {
            return Obj("result", result);
        }

        private IEnumerable<PlayerState> Chiefs(ClanState c)
        {
            return c.Members.Select(id => Players[id]).Where(x => x.ClanRole == "leader" || x.ClanRole == "coleader").ToList();
        }

        private static void Apply(ClanState c, JsonData packet)
        {
            c.Name = S(packet, "name").Trim();
            c.Type = S(packet, "type") == "closed" ? "closed" : "open";
            if (S(packet, "icon").Length > 0) c.Icon = S(packet, "icon");
            c.Description = S(packet, "description");
            c.MinLevel = I(packet, "min_level");
            c.MinMorale = I(packet, "min_morale");
        }

        private static void Join(PlayerState p, ClanState c, string role, int now)
        {
            c.Members.Add(p.Id);
            p.ClanId = c.Id;
            p.ClanRole = role;
            p.ClanJoinTime = now;
        }

        /// <summary>Takes a player out of a clan; a leaving owner hands the clan to a co-leader (or the first member); an empty clan goes.</summary>
        private void Leave(PlayerState p, ClanState c, int now)
        {
            c.Members.Remove(p.Id);
            c.Invited.Remove(p.Id);
            p.ClanId = null;
            p.ClanRole = null;
            p.ClanLeaveTime = now;
            if (c.Owner != p.Id) return;
            PlayerState heir = c.Members.Select(id => Players[id]).OrderBy(x => x.ClanRole == "coleader" ? 0 : 1).FirstOrDefault();
            if (heir == null)
            {
                Clans.Remove(c.Id);
                return;
            }
            c.Owner = heir.Id;
            heir.ClanRole = "leader";
        }

        private int ClanMorale(ClanState c)
        {
            return (int)c.Members.Sum(id => Players[id].Morale);
        }

        public WarState ActiveWar(string clanId)
        {
            if (clanId == null) return null;
            int now = Now;
            return Wars.Values.LastOrDefault(w => (w.ClanA == clanId || w.ClanB == clanId) && w.StateAt(now) != "rejected" && w.StateAt(now) != "finished");
        }

        private JsonData MemberJson(string id)
        {
            PlayerState m = Players[id];
            return Obj("id", m.Id, "title", m.Title, "level", m.Level, "morale", (int)m.Morale, "clan_role", m.ClanRole ?? "member");
        }

        public JsonData ClanJson(ClanState c)
        {
            WarState w = ActiveWar(c.Id);
            return Obj("id", c.Id, "name", c.Name, "icon", c.Icon, "description", c.Description, "owner", c.Owner, "type", c.Type,
                "members_count", c.Members.Count, "max_members", MaxClanMembers, "level", c.Level, "morale", ClanMorale(c), "xp", c.Xp,
                "min_level", c.MinLevel, "min_morale", c.MinMorale, "members_total_level", c.Members.Sum(id => Players[id].Level),
                "members_total_morale", ClanMorale(c), "locked", w != null && w.Accepted, "members", Arr(c.Members.Select(MemberJson).ToArray()));
        }

        /// <summary>ClanWarData as the client parses it (protocol.md 4.8).</summary>
        public JsonData WarJson(WarState w)
        {
            int now = Now;
            return Obj("id", w.Id, "state", w.StateAt(now), "clan_a", w.ClanA, "clan_b", w.ClanB, "points_a", w.PointsA, "points_b", w.PointsB,
                "progress_a", w.ProgressA, "progress_b", w.ProgressB, "morale_change_a", 0, "morale_change_b", 0, "num_members", w.MembersA.Count,
                "time_challenge", w.TimeChallenge, "time_for_preparations", w.TimeForPreparations, "time_for_war", w.TimeForWar,
                "time_start", w.TimeStart, "time_response", now,
                "members_a", Arr(w.MembersA.Where(Players.ContainsKey).Select(MemberJson).ToArray()),
                "members_b", Arr(w.MembersB.Where(Players.ContainsKey).Select(MemberJson).ToArray()),
                "battles", Arr(w.Battles.Select(b => new JsonData(b)).ToArray()));
        }

        private JsonData ClanMessage(string type, ClanState c, PlayerState who, params object[] extra)
        {
            JsonData msg = Obj("t", type, "type", type, "clan_id", c.Id, "clan_name", c.Name, "clan_icon", c.Icon, "clan_level", c.Level,
                "uid", who.Id, "title", who.Title);
            for (int i = 0; i + 1 < extra.Length; i += 2) msg[(string)extra[i]] = new JsonData(extra[i + 1]);
            return msg;
        }

        /// <summary>Stores a chat line in the clan's history and returns it in the shape ClanChatMessage reads.</summary>
        public JsonData ChatLine(ClanState c, PlayerState from, string network, string text, string type)
        {
            JsonData line = Obj("text", text, "network", network, "userId", from.Id, "clanId", c.Id, "title", from.Title, "type", type);
            c.Chat.Add(line);
            if (c.Chat.Count > 100) c.Chat.RemoveAt(0);
            return line;
        }
    }
}
