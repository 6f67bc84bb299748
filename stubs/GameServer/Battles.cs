// Stands in for the game's server: rivals, battles and replays. A battle is opened by the rival or map call,
// logged from the attacker's battle packets and closed by battle_finish, which moves the loot between the
// two players, writes the defender's inbox and keeps the log for load_battle_log.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>BattleLogEntryData.Type numbers shared with the client.</summary>
        public const int LogDispatch = 1, LogCastSpell = 2, LogStartFrame = 5, LogFinishFrame = 6;

        private Battle StartBattle(PlayerState p, string kind, PlayerState defender, JsonData objects, JsonData defenderProfile)
        {
            var b = new Battle
            {
                Id = "b" + _nextBattle++, Kind = kind, AttackerId = p.Id, DefenderId = defender == null ? null : defender.Id,
                Objects = objects, Attacker = Profile(p, false), Defender = defenderProfile
            };
            p.CurrentBattle = b;
            return b;
        }

        private Battle EnsureBattle(PlayerState p)
        {
            Battle b = p.CurrentBattle ?? StartBattle(p, "unknown", null, Obj(), Obj("id", string.Empty));
            if (!b.Started)
            {
                b.Started = true;
                b.Log.Add(Obj("type", LogStartFrame, "data", Arr(new JsonData(0))));
            }
            return b;
        }

        private JsonData RivalReply(PlayerState p, PlayerState d, string kind, string warId)
        {
            JsonData objects = ObjectsJson(d);
            JsonData defender = Profile(d, false);
            StartBattle(p, kind, d, objects, defender).WarId = warId;
            return Obj("result", "ok", "data", Obj("objects", objects, "attacker", Profile(p, false), "defender", defender));
        }

        /// <summary>The next village of another player (not shielded, not a clan mate), in turn; the search costs 30 + 15 * level coins.</summary>
        private JsonData RandomRival(PlayerState p)
        {
            int now = Now;
            List<PlayerState> candidates = Players.Values
                .Where(x => x != p && x.ShieldEnd <= now && (p.ClanId == null || x.ClanId != p.ClanId)
                    && x.Objects.Values.Any(o => Item(o.LibId).RootItem.Id == "castle_l01"))
                .OrderBy(x => x.Id.Length).ThenBy(x => x.Id, StringComparer.Ordinal).ToList();
            if (candidates.Count == 0) return Obj("result", "victim_not_found");
            PlayerState d = candidates[p.RivalCursor++ % candidates.Count];
            p.Add("coins", -(30 + 15 * p.Level));
            return RivalReply(p, d, "pvp", null);
        }

        /// <summary>In a clan war that is fighting: the first enemy war member this player has not attacked yet.</summary>
        private JsonData WarRival(PlayerState p)
        {
            WarState w = ActiveWar(p.ClanId);
            if (w == null || w.StateAt(Now) != "war") return Obj("result", "victim_not_found");
            bool sideA = w.ClanA == p.ClanId;
            if (!(sideA ? w.MembersA : w.MembersB).Contains(p.Id)) return Obj("result", "victim_not_found");
            var attacked = new HashSet<string>(w.Battles.Select(JsonMapper.ToObject).Where(x => S(x, "user_id_a") == p.Id).Select(x => S(x, "user_id_b")));
            string target = (sideA ? w.MembersB : w.MembersA).FirstOrDefault(m => !attacked.Contains(m) && Players.ContainsKey(m));
            return target == null ? Obj("result", "victim_not_found") : RivalReply(p, Players[target], "war", w.Id);
        }

        private JsonData BattleFinish(PlayerState p, JsonData packet, int optime)
        {
            Battle b = EnsureBattle(p);
            long coins = L(packet, "coins"), food = L(packet, "food"), opals = L(packet, "opals"), moraleOpp = L(packet, "morale_opp");
            int stars = I(packet, "stars"), percents = I(packet, "percents");
            p.Add("coins", coins);
            p.Add("food", food);
            p.Add("opals", opals);
            p.Add("morale", L(packet, "morale"));
            int last = b.Log.Max(e => (int)e["data"][0]);
            b.Log.Add(Obj("type", LogFinishFrame, "data", Arr(new JsonData(Math.Max(Math.Max(I(packet, "frame"), last), 1)))));
            b.Finished = true;
            p.CurrentBattle = null;
            Battles[b.Id] = b;

            PlayerState d = b.DefenderId == null ? null : Players[b.DefenderId];
            if (d != null)
            {
                d.Add("coins", -coins);
                d.Add("food", -food);
                d.Add("opals", -opals);
                d.Add("morale", moraleOpp);
                Post(d, "common", Obj("t", "attack", "type", b.Kind == "revenge" ? "revenge" : "attack", "time", optime, "uid", p.Id, "title", p.Title,
                    "battle", b.Id, "stars", stars, "percents", percents, "coins", coins, "food", food, "opals", opals, "morale", moraleOpp,
                    "revenge", b.Kind == "revenge", "war", b.WarId ?? string.Empty, "can_revenge", b.Kind == "pvp"));
                if (b.Kind == "pvp") d.RevengeList.Add(p.Id + "|" + b.Id + "|" + optime);
            }
            WarState w;
            if (b.Kind == "war" && d != null && Wars.TryGetValue(b.WarId, out w))
            {
                bool sideA = w.ClanA == p.ClanId;
                w.Battles.Add(Obj("clan_id", p.ClanId, "user_id_a", p.Id, "user_id_b", d.Id, "stars", stars, "percents", percents).ToJson());
                if (sideA)
                {
                    w.PointsA += stars;
                    w.ProgressA++;
                }
                else
                {
                    w.PointsB += stars;
                    w.ProgressB++;
                }
                foreach (string m in Clans[w.ClanA].Members.Concat(Clans[w.ClanB].Members).ToList())
                {
                    Post(Players[m], "clan", Obj("t", "clan_war_update", "type", "clan_war_update", "war", w.Id, "clan_id_a", w.ClanA, "clan_id_b", w.ClanB,
                        "user_id_a", p.Id, "user_id_b", d.Id, "title_a", p.Title, "title_b", d.Title, "battle_id", b.Id, "stars", stars, "percents", percents));
                }
            }
            if (b.Kind == "pve" && b.LocationId != null)
            {
                string cur;
                int old = p.Locations.TryGetValue(b.LocationId, out cur) ? int.Parse(cur.Split('|')[0]) : 0;
                if (stars > old || cur == null) p.Locations[b.LocationId] = Math.Max(stars, old) + "|0|0|0|0";
                if (stars > 0)
                {
                    foreach (MapLocation next in Content.Locations.Where(l => l.Parent == b.LocationId && !p.Locations.ContainsKey(l.Id)))
                    {
                        p.Locations[next.Id] = "0|0|0|0|0";
                    }
                }
            }
            return Obj();
        }

        private JsonData BattleLog(string battleId)
        {
            Battle b;
            if (!Battles.TryGetValue(battleId, out b)) throw new ArgumentException("unknown battle " + battleId);
            return Obj("result", "ok", "battle_info", Obj("objects", b.Objects, "defender", b.Defender, "attacker", b.Attacker), "battle_log", Arr(b.Log.ToArray()));
        }
    }
}
