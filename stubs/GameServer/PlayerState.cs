// Stands in for the game's server: the per-player state it keeps (village, resources, army, missions,
// inbox, clan) and the clan, war and battle records shared between players.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace GameServer
{
    /// <summary>BuildingState numbers shared with the client.</summary>
    public static class BuildingState
    {
        public const int None = 0, Building = 1, Idle = 2, Upgrading = 3, Destroyed = 4, BuildingSpeedup = 5, UpgradingSpeedup = 6;
    }

    /// <summary>One placed object: "libId|x|y|state|time|remain" on the wire.</summary>
    public sealed class PlacedObject
    {
        public string LibId;
        public int X, Y, State, Time;
        /// <summary>For productions: amount produced and not yet collected at Time.</summary>
        public long Remain;

        public override string ToString()
        {
            return LibId + "|" + X + "|" + Y + "|" + State + "|" + Time + "|" + Remain;
        }
    }

    /// <summary>A barrack's hiring queue or the mage house's spell queue.</summary>
    public sealed class ProductionQueue
    {
        public int Time;
        public List<KeyValuePair<string, int>> Order = new List<KeyValuePair<string, int>>();
    }

    public sealed class PlayerState
    {
        public string Id, Auth, Title, FbUid;
        public bool IsBot;
        public int Level = 1;
        public long Xp, Real, Coins, Food, Opals, Mana, Morale;
        public SortedDictionary<int, PlacedObject> Objects = new SortedDictionary<int, PlacedObject>();
        public SortedDictionary<string, int> Units = new SortedDictionary<string, int>();
        public SortedDictionary<int, ProductionQueue> Queues = new SortedDictionary<int, ProductionQueue>();
        public SortedDictionary<string, string> UnitsLevel = new SortedDictionary<string, string>();
        public string UnitUpgrade = string.Empty, SpellUpgrade = string.Empty;
        public SortedDictionary<string, string> Missions = new SortedDictionary<string, string>();
        /// <summary>Ids of the tournaments the player takes part in.</summary>
        public HashSet<string> Tournaments = new HashSet<string>();
        public SortedDictionary<string, string> Locations = new SortedDictionary<string, string>();
        public List<JsonData> Messages = new List<JsonData>();
        public int Delivered;
        public Dictionary<string, int> Unread = new Dictionary<string, int> { { "common", 0 }, { "clan", 0 } };
        public List<string> RevengeList = new List<string>();
        public string ClanId, ClanRole;
        public int ClanJoinTime, ClanLeaveTime;
        public List<string> UnlockedIcons = new List<string>();
        public int ShieldId, ShieldEnd, LastManaSend;
        public string Tag;
        /// <summary>The battle being fought (set by the rival and map calls, closed by battle_finish).</summary>
        public Battle CurrentBattle;
        /// <summary>Turn counter: get_random_rival hands out the other villages one after another.</summary>
        public int RivalCursor;

        public long Get(string resource)
        {
            switch (resource)
            {
                case "real": return Real;
                case "coins": return Coins;
                case "food": return Food;
                case "opals": return Opals;
                case "mana": return Mana;
                case "morale": return Morale;
                case "xp": return Xp;
                case "level": return Level;
            }
            return 0;
        }

        /// <summary>Adds (or with a negative value takes) a resource; stock never goes below zero, mana stays at most 50.</summary>
        public void Add(string resource, long value)
        {
            switch (resource)
            {
                case "real": Real = Math.Max(0, Real + value); break;
                case "coins": Coins = Math.Max(0, Coins + value); break;
                case "food": Food = Math.Max(0, Food + value); break;
                case "opals": Opals = Math.Max(0, Opals + value); break;
                case "mana": Mana = Math.Min(50, Math.Max(0, Mana + value)); break;
                case "morale": Morale = Math.Max(0, Morale + value); break;
                case "xp": Xp = Math.Max(0, Xp + value); break;
            }
        }

        public void Pay(IEnumerable<Price> prices, long times = 1)
        {
            foreach (Price p in prices) Add(p.Resource, -p.Amount * times);
        }
    }

    public sealed class ClanState
    {
        public string Id, Name, Type = "open", Icon = "01010101", Description = string.Empty, Owner;
        public int MinLevel, MinMorale, Level = 1, Xp;
        public List<string> Members = new List<string>();
        public HashSet<string> Invited = new HashSet<string>();
        public List<JsonData> Chat = new List<JsonData>();
    }

    public sealed class WarState
    {
        public string Id, ClanA, ClanB;
        public List<string> MembersA = new List<string>(), MembersB = new List<string>();
        public int TimeChallenge, TimeForPreparations, TimeForWar, TimeStart;
        public bool Accepted, Rejected, StartPosted, FinishPosted;
        public int PointsA, PointsB, ProgressA, ProgressB;
        public List<string> Battles = new List<string>();

        public string StateAt(int now)
        {
            if (Rejected) return "rejected";
            if (!Accepted) return "challenge";
            if (now < TimeStart + TimeForPreparations) return "preparation";
            if (now < TimeStart + TimeForPreparations + TimeForWar) return "war";
            return "finished";
        }
    }

    /// <summary>One attack: who, on what, and the log built from the attacker's battle packets.</summary>
    public sealed class Battle
    {
        public string Id, Kind, AttackerId, DefenderId, LocationId, WarId;
        public JsonData Objects, Attacker, Defender;
        public List<JsonData> Log = new List<JsonData>();
        public bool Started, Finished;
    }

    /// <summary>Village layouts made from the library content.</summary>
    public static class Villages
    {
        /// <summary>The home every new player starts with (oids 1-9 are the open territory squares).</summary>
        private static readonly object[][] Starter =
        {
            new object[] { "castle_l01", 43, 43 }, new object[] { "worker_house_l02", 33, 33 },
            new object[] { "headquarters_l01", 38, 33 }, new object[] { "barrack_l01", 43, 33 },
            new object[] { "forge_l01", 48, 33 }, new object[] { "mage_house_l01", 53, 33 },
            new object[] { "farm_l01", 33, 38 }, new object[] { "gold_mine_l01", 33, 43 },
            new object[] { "gold_storage_l01", 33, 48 }, new object[] { "granary_l01", 38, 48 },
            new object[] { "archer_tower_l01", 50, 43 }, new object[] { "fence_l01", 56, 40 },
            new object[] { "fence_l01", 56, 41 }, new object[] { "fence_l01", 56, 42 }, new object[] { "fence_l01", 56, 43 }
        };

        private static readonly int[] Spots = { 38, 53, 43, 53, 48, 53, 38, 38, 48, 38, 53, 48 };

        public static readonly string[] Towers =
        {
            "cannon_l01", "mortar_l01", "thunder_tower_l01", "tower_of_fire_l01", "tower_of_ice_l01", "tower_of_death_l01", "archer_tower_l02"
        };

        /// <summary>Fills a player's home: territory, the starter buildings (plus extra towers), resources and army.</summary>
        public static void MakeHome(PlayerState p, int now, int extraTowers)
        {
            p.Objects.Clear();
            int oid = 1;
            for (int x = 30; x <= 50; x += 10)
            {
                for (int y = 30; y <= 50; y += 10)
                {
                    p.Objects[oid++] = new PlacedObject { LibId = "open_territory", X = x, Y = y, State = BuildingState.Idle, Time = now - 86400 };
                }
            }
            foreach (object[] o in Starter)
            {
                p.Objects[oid++] = new PlacedObject { LibId = (string)o[0], X = (int)o[1], Y = (int)o[2], State = BuildingState.Idle, Time = now - 3600 };
            }
            for (int i = 0; i < extraTowers && i < Spots.Length / 2; i++)
            {
                p.Objects[oid++] = new PlacedObject { LibId = Towers[i % Towers.Length], X = Spots[2 * i], Y = Spots[2 * i + 1], State = BuildingState.Idle, Time = now - 3600 };
            }
            p.Real = 500;
            p.Coins = 8000;
            p.Food = 8000;
            p.Opals = 0;
            p.Mana = 10;
            p.Units["elf_l01"] = 5;
            p.Units["gnome_l01"] = 5;
            p.Locations["1"] = "0|0|0|0|0";
        }

        /// <summary>A world map location's village: a castle, storages and more towers the further the location lies.</summary>
        public static JsonData Location(MapLocation loc, int now)
        {
            int index = loc == null ? 1 : loc.Index;
            var objects = new JsonData();
            objects.SetJsonType(JsonType.Object);
            int oid = 1;
            Action<string, int, int> add = (id, x, y) => objects[(oid++).ToString()] = id + "|" + x + "|" + y + "|" + BuildingState.Idle + "|" + (now - 3600) + "|0";
            add("castle_l01", 40, 40);
            add("gold_storage_l01", 34, 40);
            add("granary_l01", 46, 40);
            for (int i = 0; i < index; i++) add(i == 0 ? "archer_tower_l01" : Towers[(i - 1) % Towers.Length], 34 + 6 * (i % 3), 34 + 16 * (i / 3 % 2));
            for (int i = 0; i < 2 + index; i++) add("fence_l01", 38 + i, 46);
            return objects;
        }
    }
}
