// Stands in for the game's server: the API. One in-memory state per player, created at init and changed by
// what the client writes; every method of the client's protocol answered in the shape its handler reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LitJson;

namespace GameServer
{
    public sealed class ReceivedPacket
    {
        public string Method, PlayerId;
        public JsonData Packet;

        public override string ToString()
        {
            return PlayerId + ": " + Packet.ToJson();
        }
    }

    public sealed partial class World
    {
        public const string Version = "1.0.1.1.1";
        public const int MaxClanMembers = 20;
        public const long ClanCreateCoins = 60000;
        public const string TournamentId = "t1";
        /// <summary>Shield id -> (seconds, price in real).</summary>
        public static readonly Dictionary<int, int[]> Shields = new Dictionary<int, int[]>
        {
            { 1, new[] { 86400, 100 } }, { 2, new[] { 3 * 86400, 250 } }, { 3, new[] { 7 * 86400, 500 } }
        };
        /// <summary>Store products: product id -> what it grants.</summary>
        public static readonly Dictionary<string, Price[]> Products = new Dictionary<string, Price[]>
        {
            { "real_30", new[] { P("real", 30) } }, { "real_50", new[] { P("real", 55) } }, { "real_100", new[] { P("real", 120) } },
            { "real_250", new[] { P("real", 325) } }, { "real_500", new[] { P("real", 700) } }, { "real_1000", new[] { P("real", 1500) } },
            { "offer0", new[] { P("real", 100), P("coins", 20000) } }, { "offer1", new[] { P("coins", 50000), P("food", 50000) } },
            { "offer2", new[] { P("real", 300), P("food", 30000) } }, { "offer3", new[] { P("real", 600) } },
            { "offer4", new[] { P("real", 1200), P("coins", 100000) } }
        };
        /// <summary>Coin price of the n-th opened territory square (the client's ExtensionCost table).</summary>
        private static readonly long[] TerritoryPrice =
        {
            0, 0, 0, 0, 0, 0, 0, 0, 0, 5000, 50000, 75000, 100000, 125000, 250000, 375000, 500000, 1000000, 1000000, 1000000,
            1250000, 1250000, 2500000, 3750000, 5000000, 6250000, 7500000, 7500000, 10000000, 12500000, 17500000, 25000000,
            32500000, 35000000, 40000000, 50000000, 62500000, 75000000, 75000000, 75000000, 75000000, 250000000, 375000000,
            500000000, 500000000, 500000000, 1000000000, 2000000000, 3000000000, 4000000000, 5000000000, 6000000000,
            7000000000, 8000000000, 9000000000, 10000000000, 10000000000
        };

        public readonly object Lock = new object();
        public readonly ContentStore Content;
        public readonly Dictionary<string, PlayerState> Players = new Dictionary<string, PlayerState>();
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        public readonly Dictionary<string, ClanState> Clans = new Dictionary<string, ClanState>();
        public readonly Dictionary<string, WarState> Wars = new Dictionary<string, WarState>();
        public readonly Dictionary<string, Battle> Battles = new Dictionary<string, Battle>();
        public readonly List<ReceivedPacket> Received = new List<ReceivedPacket>();
        public readonly HashSet<string> Transactions = new HashSet<string>();
        /// <summary>Unix time used for every reply; tests may replace it.</summary>
        public Func<int> Clock = () => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private readonly Random _random = new Random();
        private int _nextPlayer = 100, _nextClan = 10, _nextWar = 1, _nextBattle = 1;

        public World(ContentStore content)
        {
            Content = content;
            string[] titles = { "Stonehold", "Riverside", "Oakshade", "Ironpeak", "Misty Vale", "Sunfield" };
            string[] ids = { "1", "2", "3", "4", "5", "9" };
            for (int i = 0; i < ids.Length; i++)
            {
                var bot = new PlayerState { Id = ids[i], Auth = "bot" + ids[i], Title = titles[i], IsBot = true, Level = 3 + i, Morale = 100 + 40 * i };
                Villages.MakeHome(bot, Now, 1 + i);
                Players[bot.Id] = bot;
            }
            AddBotClan("7", "Old Guard", "open", "1", "2", "3");
            AddBotClan("8", "Night Wolves", "closed", "4", "5");
        }

        public int Now
        {
            get { return Clock(); }
        }

        private void AddBotClan(string id, string name, string type, params string[] members)
        {
            var c = new ClanState { Id = id, Name = name, Type = type, Owner = members[0], Description = "A clan of " + name, Icon = "02030405" };
            Clans[id] = c;
            for (int i = 0; i < members.Length; i++)
            {
                PlayerState m = Players[members[i]];
                c.Members.Add(m.Id);
                m.ClanId = id;
                m.ClanRole = i == 0 ? "leader" : i == 1 ? "coleader" : "member";
                m.ClanJoinTime = Now - 86400;
            }
        }

        /// <summary>Sales running for every player, in the profile's "discounts" form ("id|start|finish|class_size|duration|x;...").</summary>
        public string Discounts = string.Empty;

        /// <summary>When set, a new player starts at the tutorial (no title, no location won); else past it.</summary>
        public bool NewPlayersInTutorial;

        public PlayerState NewPlayer()
        {
            var p = new PlayerState { Id = (_nextPlayer++).ToString(), Title = NewPlayersInTutorial ? "" : "Village" };
            p.Auth = "a" + Guid.NewGuid().ToString("N").Substring(0, 16);
            Villages.MakeHome(p, Now, 0);
            if (!NewPlayersInTutorial)
            {
                p.Locations["1"] = p.Locations["2"] = "3|0|0|0|0";
                p.Locations["3"] = "0|0|0|0|0";
            }
            Players[p.Id] = p;
            return p;
        }

        public PlayerState PlayerBySession(string sid)
        {
            string id;
            return sid != null && Sessions.TryGetValue(sid, out id) ? Players[id] : null;
        }

        /// <summary>Answers one packet of a client POST (callers hold Lock).</summary>
        public JsonData Handle(JsonData packet)
        {
            string method = S(packet, "method");
            PlayerState p = method == "init" ? null : PlayerBySession(S(packet, "sid"));
            // A failed sign-in leaves no session: disconnect_from_fb names the account by its local uid and auth.
            if (p == null && method == "disconnect_from_fb" && Players.TryGetValue(S(packet, "local_uid"), out p) && p.Auth != S(packet, "local_auth")) p = null;
            var rec = new ReceivedPacket { Method = method, PlayerId = p == null ? null : p.Id, Packet = packet };
            Received.Add(rec);
            if (method == "init")
            {
                JsonData reply = Init(packet);
                rec.PlayerId = Sessions[(string)reply["session"]];
                return reply;
            }
            if (p == null) return Obj("error", "session not found");
            return Dispatch(p, method, packet);
        }

        public JsonData Dispatch(PlayerState p, string method, JsonData packet)
        {
            int now = Now;
            int optime = packet.Keys.Contains("optime") ? I(packet, "optime") : now;
            switch (method)
            {
                case "load": return Load(p);
                case "friends_get_info": return FriendsInfo(S(packet, "uids"));
                case "get_new_messages": return NewMessages(p);
                case "mark_message_group_readed":
                {
                    string g = S(packet, "group");
                    int unread;
                    p.Unread.TryGetValue(g, out unread);
                    p.Unread[g] = Math.Max(0, unread - I(packet, "count"));
                    return Obj();
                }
                case "set_tag": p.Tag = S(packet, "value"); return Obj();
                case "set_title": return SetTitle(p, S(packet, "title"));
                case "mission_start":
                    if (!IsComplete(p, S(packet, "mid"))) p.Missions[S(packet, "mid")] = "active|" + optime + "|0|";
                    return Obj();
                case "mission_progress":
                {
                    string mid = S(packet, "mid");
                    if (!IsComplete(p, mid))
                    {
                        string cur;
                        string[] f = (p.Missions.TryGetValue(mid, out cur) ? cur : "active|" + optime + "|0|").Split('|');
                        p.Missions[mid] = "active|" + f[1] + "|" + f[2] + "|" + S(packet, "mprogress");
                    }
                    return Obj();
                }
                case "mission_complete":
                {
                    string mid = S(packet, "mid");
                    List<Price> bonus;
                    if (!IsComplete(p, mid) && Content.MissionBonus.TryGetValue(mid, out bonus))
                    {
                        foreach (Price b in bonus) p.Add(b.Resource, b.Amount);
                    }
                    p.Missions[mid] = "complete";
                    return Obj();
                }
                case "buy_extension":
                {
                    int n = p.Objects.Values.Count(o => Item(o.LibId).IsTerritory) + 1;
                    p.Add("coins", n <= TerritoryPrice.Length ? -TerritoryPrice[n - 1] : 0);
                    p.Objects[I(packet, "oid")] = new PlacedObject { LibId = "open_territory", X = I(packet, "x"), Y = I(packet, "y"), State = BuildingState.Idle, Time = optime };
                    return Obj();
                }
                case "build":
                {
                    LibItem it = Need(S(packet, "libid"));
                    p.Pay(it.Build);
                    p.Objects[I(packet, "oid")] = new PlacedObject { LibId = it.Id, X = I(packet, "x"), Y = I(packet, "y"), State = I(packet, "state"), Time = optime };
                    return Obj();
                }
                case "upgrade":
                {
                    PlacedObject o = Placed(p, I(packet, "oid"));
                    List<Price> build = Need(S(packet, "libid")).Build;
                    // As the client charges: the workers' sale it names takes its size off a single price.
                    int sale = build.Count == 1 ? Sale(optime, d => d[0] == S(packet, "discount") && d[3].StartsWith("worker")) : 0;
                    p.Pay(build.Select(b => P(b.Resource, b.Amount - sale)));
                    o.Remain = Produced(o, optime);
                    o.State = I(packet, "state");
                    o.Time = optime;
                    return Obj();
                }
                case "build_finish":
                {
                    PlacedObject o = Placed(p, I(packet, "oid"));
                    LibItem it = Need(S(packet, "libid"));
                    o.LibId = it.Id;
                    o.State = I(packet, "state");
                    o.Time = optime;
                    if (it.Class != "fence" && it.Build.Count > 0) p.Add("xp", (long)Math.Round(it.Build[0].Amount * 0.01 / 1.5, MidpointRounding.AwayFromZero));
                    return Obj();
                }
                case "collect":
                {
                    PlacedObject o = Placed(p, I(packet, "oid"));
                    LibItem it = Item(o.LibId);
                    long collected = L(packet, "collected");
                    if (!string.IsNullOrEmpty(it.Product)) p.Add(it.Product, collected);
                    o.Remain = Math.Max(0, Produced(o, optime) - collected);
                    o.Time = optime;
                    return Obj();
                }
                case "move":
                {
                    PlacedObject o = Placed(p, I(packet, "oid"));
                    o.X = I(packet, "x");
                    o.Y = I(packet, "y");
                    return Obj();
                }
                case "hire_unit":
                case "spell_create":
                {
                    LibItem it = Need(S(packet, "libid"));
                    int count = Math.Max(1, I(packet, "count"));
                    if (it.IsMagic) p.Pay(it.Produce.Take(1), count);
                    else p.Pay(it.Train, count);
                    Enqueue(p, I(packet, method == "hire_unit" ? "barrack" : "mage_house"), it.Id, count, optime);
                    return Obj();
                }
                case "hire_complete":
                case "spell_create_complete":
                    Dequeue(p, I(packet, method == "hire_complete" ? "barrack" : "mage_house"), S(packet, "libid"), optime);
                    return Obj();
                case "speedup_units":
                {
                    p.Add("real", -L(packet, "real"));
                    ProductionQueue q;
                    int oid = I(packet, "barrack");
                    if (p.Queues.TryGetValue(oid, out q))
                    {
                        foreach (var e in q.Order) AddUnits(p, e.Key, e.Value);
                        p.Queues.Remove(oid);
                    }
                    return Obj();
                }
                case "upgrade_unit":
                    p.Pay(Need(S(packet, "libid")).Upgrade.Take(1));
                    p.UnitUpgrade = S(packet, "libid") + "|" + optime;
                    return Obj();
                case "spell_upgrade":
                    p.Pay(Need(S(packet, "libid")).MagicUpgrade.Take(1));
                    p.SpellUpgrade = S(packet, "libid") + "|" + optime;
                    return Obj();
                case "upgrade_unit_complete":
                case "spell_upgrade_complete":
                {
                    LibItem it = Need(S(packet, "libid"));
                    p.UnitsLevel[it.RootItem.Id] = it.Id;
                    if (method == "upgrade_unit_complete") p.UnitUpgrade = string.Empty;
                    else p.SpellUpgrade = string.Empty;
                    return Obj();
                }
                case "upgrade_unit_speedup":
                    p.Add("real", -L(packet, "real"));
                    if (p.UnitUpgrade.Split('|').Length == 2) p.UnitUpgrade += "|1";
                    return Obj();
                case "spell_upgrade_speedup":
                    p.Add("real", -L(packet, "real"));
                    if (p.SpellUpgrade.Split('|').Length == 2) p.SpellUpgrade += "|1";
                    return Obj();
                case "speedup_build":
                {
                    PlacedObject o = Placed(p, I(packet, "oid"));
                    p.Add("real", -L(packet, "real"));
                    if (o.State == BuildingState.Building) o.State = BuildingState.BuildingSpeedup;
                    else if (o.State == BuildingState.Upgrading) o.State = BuildingState.UpgradingSpeedup;
                    o.Time = optime;
                    return Obj();
                }
                case "buy_shield":
                {
                    int[] shield;
                    if (!Shields.TryGetValue(I(packet, "shield"), out shield)) throw new ArgumentException("unknown shield " + S(packet, "shield"));
                    p.Add("real", -shield[1]);
                    p.ShieldId = I(packet, "shield");
                    p.ShieldEnd = optime + shield[0];
                    return Obj();
                }
                case "buy_resources":
                    p.Add("real", -L(packet, "price"));
                    p.Add(S(packet, "libid"), L(packet, "cnt"));
                    return Obj();
                case "level_up":
                    p.Level = Math.Max(p.Level, I(packet, "newlevel"));
                    return Obj();
                case "battle_start":
                    EnsureBattle(p).Started = true;
                    return Obj();
                case "dispatch_unit":
                case "cast_spell":
                {
                    Battle b = EnsureBattle(p);
                    b.Log.Add(Obj("type", method == "dispatch_unit" ? 1 : 2, "data",
                        Arr(new JsonData(I(packet, "frame")), new JsonData(S(packet, "libid")), new JsonData(I(packet, "source")), new JsonData(I(packet, "cellx")), new JsonData(I(packet, "celly")))));
                    Consume(p, S(packet, "libid"));
                    return Obj();
                }
                case "battle_finish": return BattleFinish(p, packet, optime);
                case "get_random_rival": return RandomRival(p);
                case "clan_war_get_rival": return WarRival(p);
                case "revenge":
                {
                    string victim = S(packet, "victim");
                    string entry = p.RevengeList.FirstOrDefault(r => r.Split('|')[0] == victim);
                    PlayerState d;
                    if (entry == null || !Players.TryGetValue(victim, out d)) return Obj("result", "victim_not_found");
                    p.RevengeList.Remove(entry);
                    return RivalReply(p, d, "revenge", null);
                }
                case "get_map_location":
                {
                    string locid = S(packet, "locid");
                    MapLocation loc = Content.Locations.FirstOrDefault(l => l.Id == locid);
                    JsonData objects = Villages.Location(loc, now);
                    var defender = Obj("id", "loc" + locid, "title", loc == null ? locid : loc.Title, "level", loc == null ? 1 : loc.Index);
                    foreach (string r in new[] { "coins", "food", "opals" })
                    {
                        defender[r] = loc == null ? 0L : loc.Bonus.Where(b => b.Resource == r).Sum(b => b.Amount);
                    }
                    StartBattle(p, "pve", null, objects, defender).LocationId = locid;
                    return Obj("result", "ok", "data", Obj("objects", objects));
                }
                case "load_battle_log": return BattleLog(S(packet, "battleid"));
                case "get_friend_profile":
                {
                    PlayerState d;
                    if (!Players.TryGetValue(S(packet, "member"), out d)) return Obj("result", "not_found");
                    return Obj("result", "ok", "objects", ObjectsJson(d));
                }
                case "take_mana_gift":
                {
                    JsonData gift = p.Messages.FirstOrDefault(m => S(m, "t") == "mana_gift" && S(m, "uid") == S(packet, "uid") && S(m, "time") == S(packet, "time"));
                    if (gift != null)
                    {
                        p.Messages.Remove(gift);
                        p.Delivered = Math.Max(0, p.Delivered - 1);
                        p.Add("mana", 1);
                    }
                    return Obj();
                }
                case "friends_send_mana":
                    foreach (string uid in S(packet, "uids").Split(','))
                    {
                        PlayerState f;
                        if (uid != p.Id && Players.TryGetValue(uid, out f)) Post(f, "common", Obj("t", "mana_gift", "type", "mana_gift", "uid", p.Id, "title", p.Title));
                    }
                    p.LastManaSend = now;
                    return Obj();
                case "get_ratings":
                {
                    List<PlayerState> all = Players.Values.OrderByDescending(x => x.Morale).ThenByDescending(x => x.Level).ThenBy(x => x.Id).ToList();
                    int n = Math.Max(1, I(packet, "items_per_page"));
                    var rows = all.Skip(I(packet, "page") * n).Take(n).Select(x => Obj("uid", x.Id, "title", x.Title, "score", x.Morale, "level", x.Level));
                    return Obj("data", Arr(rows.ToArray()), "rank", all.IndexOf(p) + 1, "score", (int)p.Morale);
                }
                case "get_clans_rating":
                {
                    List<ClanState> all = Clans.Values.OrderByDescending(c => ClanMorale(c)).ThenBy(c => c.Id).ToList();
                    int n = Math.Max(1, I(packet, "items_per_page"));
                    var rows = all.Skip(I(packet, "page") * n).Take(n).Select(c => Obj("id", c.Id, "name", c.Name, "score", ClanMorale(c), "level", c.Level,
                        "members_total_morale", ClanMorale(c), "members_total_level", c.Members.Sum(m => Players[m].Level),
                        "members_count", c.Members.Count, "max_members", MaxClanMembers));
                    ClanState mine = p.ClanId == null ? null : Clans[p.ClanId];
                    return Obj("data", Arr(rows.ToArray()), "rank", mine == null ? 101 : all.IndexOf(mine) + 1, "score", mine == null ? 0 : ClanMorale(mine));
                }
                case "process_purchase": return ProcessPurchase(p, S(packet, "receipt"), Sale(now, d => d[3] == "real_" + S(packet, "discount")));
                case "connect_to_fb":
                {
                    string uid = S(packet, "uid");
                    PlayerState other = Players.Values.FirstOrDefault(x => x.FbUid == uid && x != p);
                    if (other != null && I(packet, "confirm") == 0) return Obj("result", "ERR101");
                    if (other != null && I(packet, "confirm") == 2) return Obj("result", "ok");
                    if (other != null) other.FbUid = null;
                    p.FbUid = uid;
                    return Obj("result", "ok");
                }
                case "disconnect_from_fb":
                    if (p.FbUid == S(packet, "uid")) p.FbUid = null;
                    return Obj("result", "ok");
                case "tournament_participate":
                    if (S(packet, "id") != TournamentId || Content.TournamentMissions.Count == 0) return Obj("result", "no_tournament");
                    p.Tournaments.Add(TournamentId);
                    return Obj("result", "ok");
            }
            JsonData clanReply = ClanDispatch(p, method, packet, now);
            if (clanReply != null) return clanReply;
            throw new ArgumentException("unknown method " + method);
        }

        private JsonData Init(JsonData packet)
        {
            string uid = S(packet, "uid");
            PlayerState p;
            if (S(packet, "fb_token").Length > 0)
            {
                p = Players.Values.FirstOrDefault(x => x.FbUid == uid);
                if (p == null)
                {
                    p = NewPlayer();
                    p.FbUid = uid;
                }
            }
            else if (!(uid.Length > 0 && Players.TryGetValue(uid, out p) && p.Auth == S(packet, "auth")))
            {
                p = NewPlayer();
            }
            string session = "S" + _random.Next(0x100000, 0xFFFFFF).ToString("x") + "-" + p.Id;
            Sessions[session] = p.Id;
            JsonData socials = Arr();
            if (p.FbUid != null) socials.Add("fb:" + p.FbUid);
            return Obj("session", session, "version", Version, "server_time", Now, "uid", p.Id, "auth", p.Auth, "connected_socials", socials);
        }

        private JsonData Load(PlayerState p)
        {
            var units = Obj();
            foreach (var u in p.Units.Where(u => u.Value > 0)) units[u.Key] = u.Value;
            var queue = Obj();
            foreach (var q in p.Queues)
            {
                queue[q.Key + ":time"] = q.Value.Time.ToString();
                queue[q.Key + ":order"] = string.Join(",", q.Value.Order.Select(e => e.Key));
                foreach (var e in q.Value.Order) queue[q.Key + ":" + e.Key] = e.Value.ToString();
            }
            var reply = Obj("profile", Profile(p, true), "objects", ObjectsJson(p), "units", units, "units_queue", queue,
                "units_level", Dict(p.UnitsLevel), "locations", Dict(p.Locations), "missions", Dict(p.Missions),
                "revenge_list", Arr(p.RevengeList.Select(r => new JsonData(r)).ToArray()),
                "messages", Arr(p.Messages.ToArray()), "message_counters", Counters(p), "can_send_free_mana", Now - p.LastManaSend >= 86400);
            // One personal offer a day, chosen by the player's level (offer0..offer4).
            reply["available_offers"] = Obj("offer" + Math.Min(4, Math.Max(0, p.Level - 1)), Obj("started", Now - Now % 86400, "duration", 86400));
            if (Content.TournamentMissions.Count > 0)
            {
                // The one tournament of the missions content, never ending; the current mission is its first one not completed.
                int current = Content.TournamentMissions.TakeWhile(m => IsComplete(p, m)).Count();
                reply["tournaments"] = Arr(Obj("id", TournamentId, "missions", string.Join(",", Content.TournamentMissions), "current", current,
                    "finish", 0, "participating", p.Tournaments.Contains(TournamentId)));
            }
            p.Delivered = p.Messages.Count;
            WarState w = ActiveWar(p.ClanId);
            if (w != null)
            {
                reply["clan_war"] = w.Id;
                reply["clan_war_details"] = WarJson(w);
            }
            return reply;
        }

        private JsonData NewMessages(PlayerState p)
        {
            AnnounceWars(Now);
            JsonData reply = Obj("messages", Arr(p.Messages.Skip(p.Delivered).ToArray()), "message_counters", Counters(p));
            p.Delivered = p.Messages.Count;
            return reply;
        }

        private JsonData FriendsInfo(string uids)
        {
            var data = Obj();
            foreach (string uid in uids.Split(','))
            {
                PlayerState f;
                if (!Players.TryGetValue(uid, out f)) continue;
                JsonData info = Obj("title", f.Title, "level", f.Level.ToString());
                if (f.ClanId != null)
                {
                    ClanState c = Clans[f.ClanId];
                    info["clan_name"] = c.Name;
                    info["clan_icon"] = c.Icon;
                    info["clan_id"] = c.Id;
                }
                data[uid] = info;
            }
            return Obj("data", data);
        }

        private JsonData SetTitle(PlayerState p, string title)
        {
            int error = title.Length > 32 ? 1 : title.Length < 5 ? 2 : !Regex.IsMatch(title, "^[A-Za-z0-9 ]+$") ? 3 : title.Contains("  ") ? 4
                : Players.Values.Any(x => x != p && x.Title == title) ? 5 : 0;
            if (error != 0) return Obj("error_code", error);
            p.Title = title;
            return Obj();
        }

        private static bool IsComplete(PlayerState p, string mid)
        {
            string s;
            return p.Missions.TryGetValue(mid, out s) && s == "complete";
        }

        /// <summary>Amount a production holds at time t: what it had plus what it made since, up to its capacity.</summary>
        public long Produced(PlacedObject o, int t)
        {
            LibItem it = Item(o.LibId);
            if (it.Class != "production" || o.State != BuildingState.Idle) return o.Remain;
            return Math.Min(it.Capacity, o.Remain + (long)it.PerHour * Math.Max(0, t - o.Time) / 3600);
        }

        private void Enqueue(PlayerState p, int oid, string libId, int count, int time)
        {
            ProductionQueue q;
            if (!p.Queues.TryGetValue(oid, out q)) p.Queues[oid] = q = new ProductionQueue { Time = time };
            if (q.Order.Count == 0) q.Time = time;
            int last = q.Order.Count - 1;
            if (last >= 0 && q.Order[last].Key == libId) q.Order[last] = new KeyValuePair<string, int>(libId, q.Order[last].Value + count);
            else q.Order.Add(new KeyValuePair<string, int>(libId, count));
        }

        private void Dequeue(PlayerState p, int oid, string libId, int time)
        {
            ProductionQueue q;
            if (!p.Queues.TryGetValue(oid, out q)) return;
            int i = q.Order.FindIndex(e => e.Key == libId);
            if (i < 0) return;
            AddUnits(p, libId, 1);
            if (q.Order[i].Value > 1) q.Order[i] = new KeyValuePair<string, int>(libId, q.Order[i].Value - 1);
            else q.Order.RemoveAt(i);
            q.Time = time;
            if (q.Order.Count == 0) p.Queues.Remove(oid);
        }

        private static void AddUnits(PlayerState p, string libId, int count)
        {
            int have;
            p.Units.TryGetValue(libId, out have);
            p.Units[libId] = have + count;
        }

        /// <summary>A unit dispatched or a spell cast in battle is used up (the exact id, or another level of it).</summary>
        private void Consume(PlayerState p, string libId)
        {
            LibItem it = Item(libId);
            string key = p.Units.ContainsKey(libId) && p.Units[libId] > 0 ? libId
                : p.Units.Keys.FirstOrDefault(u => p.Units[u] > 0 && it != null && Item(u) != null && Item(u).RootItem == it.RootItem);
            if (key != null) p.Units[key]--;
        }

        /// <summary>The rubies sale adds its size in percent of the product's base amount (the number in its id).</summary>
        private JsonData ProcessPurchase(PlayerState p, string receipt, int sale)
        {
            JsonData r;
            try
            {
                r = JsonMapper.ToObject(receipt);
            }
            catch (Exception)
            {
                return Obj("result", "invalid_receipt");
            }
            string transaction = r.IsObject ? S(r, "TransactionID") : string.Empty;
            if (transaction.Length == 0 || S(r, "Store").Length == 0) return Obj("result", "invalid_receipt");
            if (Transactions.Contains(transaction)) return Obj("result", "duplicate_transaction");
            string product = Products.Keys.Where(id => Regex.IsMatch(receipt, "\\b" + id + "\\b")).OrderByDescending(id => id.Length).FirstOrDefault();
            if (product == null) return Obj("result", "unknown_product");
            Transactions.Add(transaction);
            long bonus = product.StartsWith("real_") ? long.Parse(product.Substring(5)) * sale / 100 : 0;
            var granted = new List<JsonData>();
            foreach (Price g in Products[product])
            {
                p.Add(g.Resource, g.Amount + bonus);
                granted.Add(Obj("resource", g.Resource, "value", g.Amount + bonus));
            }
            return Obj("result", "ok", "products", Arr(granted.ToArray()));
        }

        /// <summary>Size of the sale of Discounts ("id|start|finish|class_size|...") that runs at the time and matches; 0 if none.</summary>
        private int Sale(int time, Func<string[], bool> match)
        {
            string[] d = Discounts.Split(';').Select(x => x.Split('|')).FirstOrDefault(f => f.Length > 3 && int.Parse(f[1]) <= time && time <= int.Parse(f[2]) && match(f));
            return d == null ? 0 : int.Parse(d[3].Split('_')[1]);
        }

        // ---- shapes ----

        public JsonData Profile(PlayerState p, bool own)
        {
            int now = Now;
            int army = p.Objects.Values.Where(o => o.State != BuildingState.Building && o.State != BuildingState.BuildingSpeedup).Sum(o => Item(o.LibId).ArmySize);
            JsonData j = Obj("id", p.Id, "real", p.Real, "coins", p.Coins, "food", p.Food, "opals", p.Opals, "mana", p.Mana, "morale", p.Morale,
                "xp", p.Xp, "level", p.Level, "title", p.Title, "army_size", army,
                "shield", p.ShieldEnd > now ? (p.ShieldEnd - now) + "|" + p.ShieldId : string.Empty,
                "unit_upgrade", p.UnitUpgrade, "spell_upgrade", p.SpellUpgrade);
            if (!own) return j;
            j["discounts"] = Discounts;
            if (p.ClanId == null)
            {
                j["clan_id"] = false;
            }
            else
            {
                ClanState c = Clans[p.ClanId];
                j["clan_id"] = c.Id;
                j["clan_name"] = c.Name;
                j["clan_icon"] = c.Icon;
                j["clan_role"] = p.ClanRole;
            }
            j["clan_join_time"] = p.ClanJoinTime;
            j["clan_leave_time"] = p.ClanLeaveTime;
            if (p.UnlockedIcons.Count > 0) j["clan_unlocked_icons"] = string.Join(",", p.UnlockedIcons);
            return j;
        }

        public JsonData ObjectsJson(PlayerState p)
        {
            var j = Obj();
            foreach (var o in p.Objects) j[o.Key.ToString()] = o.Value.ToString();
            return j;
        }

        private static JsonData Counters(PlayerState p)
        {
            var j = Obj();
            foreach (var u in p.Unread) j[u.Key] = u.Value;
            return j;
        }

        /// <summary>Adds a message to a player's inbox ("t" is the type key the client reads).</summary>
        public void Post(PlayerState to, string group, JsonData message)
        {
            message["group"] = group;
            if (!message.Keys.Contains("time")) message["time"] = Now;
            to.Messages.Add(message);
            int unread;
            to.Unread.TryGetValue(group, out unread);
            to.Unread[group] = unread + 1;
        }

        // ---- helpers ----

        public LibItem Item(string id)
        {
            LibItem it = Content.Item(id);
            return it ?? new LibItem { Id = id, Class = "unknown" };
        }

        private LibItem Need(string id)
        {
            LibItem it = Content.Item(id);
            if (it == null) throw new ArgumentException("unknown library id " + id);
            return it;
        }

        private static PlacedObject Placed(PlayerState p, int oid)
        {
            PlacedObject o;
            if (!p.Objects.TryGetValue(oid, out o)) throw new ArgumentException("unknown object " + oid);
            return o;
        }

        private static Price P(string resource, long amount)
        {
            return new Price { Resource = resource, Amount = amount };
        }

        public static string S(JsonData j, string key)
        {
            if (j == null || !j.IsObject || !j.Keys.Contains(key) || j[key] == null) return string.Empty;
            return j[key].IsString ? (string)j[key] : j[key].ToJson();
        }

        public static int I(JsonData j, string key)
        {
            long v;
            return long.TryParse(S(j, key), out v) ? (int)v : 0;
        }

        public static long L(JsonData j, string key)
        {
            long v;
            return long.TryParse(S(j, key), out v) ? v : 0;
        }

        public static JsonData Obj(params object[] kv)
        {
            var o = new JsonData();
            o.SetJsonType(JsonType.Object);
            for (int i = 0; i + 1 < kv.Length; i += 2)
            {
                object v = kv[i + 1];
                o[(string)kv[i]] = v == null ? null : v as JsonData ?? new JsonData(v);
            }
            return o;
        }

        public static JsonData Arr(params JsonData[] items)
        {
            var a = new JsonData();
            a.SetJsonType(JsonType.Array);
            foreach (JsonData i in items) a.Add(i);
            return a;
        }

        private static JsonData Dict(IDictionary<string, string> d)
        {
            var j = Obj();
            foreach (var e in d) j[e.Key] = e.Value;
            return j;
        }
    }
}
