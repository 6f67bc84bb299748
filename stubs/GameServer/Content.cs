// Stands in for the game's server: the content it serves (library, missions and map XML from Content/)
// and what it reads back from them (prices, chains, productions, mission rewards, map locations).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace GameServer
{
    public sealed class Price
    {
        public string Resource;
        public long Amount;
    }

    /// <summary>One library item as the server needs it: its chain, class and prices.</summary>
    public sealed class LibItem
    {
        public string Id, ParentId, Root, Class;
        public LibItem Parent, Child;
        public int Level = 1;
        public int SizeX, ConstructionTime, ArmySize, PerHour, Capacity;
        public string Product;
        public List<Price> Build = new List<Price>(), Train = new List<Price>(), Upgrade = new List<Price>(),
            Produce = new List<Price>(), MagicUpgrade = new List<Price>();

        public bool IsMagic { get { return Class == "magic"; } }
        public bool IsTerritory { get { return Class == "openterritory"; } }
        public LibItem RootItem { get { LibItem i = this; while (i.Parent != null) i = i.Parent; return i; } }
    }

    public sealed class MapLocation
    {
        public string Id, Parent, Title;
        public int Index;
        public List<Price> Bonus = new List<Price>();
    }

    /// <summary>The files of Content/ and what the server reads from them.</summary>
    public sealed class ContentStore
    {
        public readonly string Dir;
        public readonly Dictionary<string, LibItem> Items = new Dictionary<string, LibItem>();
        public readonly Dictionary<string, List<Price>> MissionBonus = new Dictionary<string, List<Price>>();
        /// <summary>Ids of the tournament missions (mission_type 2), in file order: the one tournament they make up.</summary>
        public readonly List<string> TournamentMissions = new List<string>();
        public readonly List<MapLocation> Locations = new List<MapLocation>();

        public ContentStore(string dir)
        {
            Dir = dir;
            XmlDocument lib = Load("library.xml");
            foreach (XmlNode n in lib.SelectSingleNode("library").ChildNodes)
            {
                if (n.NodeType != XmlNodeType.Element) continue;
                var it = new LibItem
                {
                    Id = Attr(n, "id"), ParentId = Attr(n, "parent_id"), Root = Attr(n, "most_parent_id"),
                    Class = Attr(n, "class_id").ToLowerInvariant(), Product = Attr(n, "product"),
                    PerHour = Int(n, "production_per_hour"), Capacity = Int(n, "capacity")
                };
                foreach (XmlNode c in n.ChildNodes)
                {
                    if (c.Name == "building")
                    {
                        it.SizeX = Int(c, "sizex");
                        it.ConstructionTime = Int(c, "construction_time");
                        it.ArmySize = Int(c, "army_size");
                        it.Build = Prices(c, "construction_price");
                    }
                    else if (c.Name == "unit")
                    {
                        it.Train = Prices(c, "training_price");
                        it.Upgrade = Prices(c, "upgrade_price");
                    }
                    else if (c.Name == "magic")
                    {
                        it.Produce = Prices(c, "production_price");
                        it.MagicUpgrade = Prices(c, "upgrade_price");
                    }
                }
                Items[it.Id] = it;
            }
            foreach (LibItem it in Items.Values)
            {
                LibItem p;
                if (it.ParentId.Length > 0 && Items.TryGetValue(it.ParentId, out p))
                {
                    it.Parent = p;
                    p.Child = it;
                }
            }
            foreach (LibItem it in Items.Values)
            {
                for (LibItem p = it.Parent; p != null; p = p.Parent) it.Level++;
            }

            foreach (XmlNode m in Load("missions.xml").SelectSingleNode("missions").ChildNodes)
            {
                if (m.NodeType != XmlNodeType.Element) continue;
                XmlNode bonus = m.SelectSingleNode("bonus");
                if (bonus != null) MissionBonus[Attr(m, "id")] = ReadPrices(bonus);
                if (Attr(m, "mission_type") == "2") TournamentMissions.Add(Attr(m, "id"));
            }

            int index = 0;
            foreach (XmlNode l in Load("map.xml").DocumentElement.ChildNodes)
            {
                if (l.NodeType != XmlNodeType.Element) continue;
                Locations.Add(new MapLocation
                {
                    Id = Attr(l, "id"), Parent = Attr(l, "parent"), Title = Attr(l, "title"), Index = ++index,
                    Bonus = ReadPrices(l.FirstChild)
                });
            }
        }

        public LibItem Item(string id)
        {
            LibItem it;
            return id != null && Items.TryGetValue(id, out it) ? it : null;
        }

        /// <summary>The bytes of a content file, for a request path such as /ef/content/xml/en/library_1.xml.</summary>
        public byte[] FileForPath(string path)
        {
            string name = Path.GetFileName(path);
            foreach (string kind in new[] { "library", "missions", "map" })
            {
                if (name.StartsWith(kind + "_") && name.EndsWith(".xml")) return File.ReadAllBytes(Path.Combine(Dir, kind + ".xml"));
            }
            return null;
        }

        private XmlDocument Load(string name)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(Dir, name));
            return doc;
        }

        private static string Attr(XmlNode n, string name)
        {
            XmlAttribute a = n.Attributes == null ? null : n.Attributes[name];
            return a == null ? string.Empty : a.Value;
        }

        private static int Int(XmlNode n, string name)
        {
            int v;
            return int.TryParse(Attr(n, name), out v) ? v : 0;
        }

        private static List<Price> Prices(XmlNode parent, string name)
        {
            XmlNode n = parent.SelectSingleNode(name);
            return n == null ? new List<Price>() : ReadPrices(n);
        }

        private static List<Price> ReadPrices(XmlNode n)
        {
            return n.ChildNodes.Cast<XmlNode>().Where(c => c.NodeType == XmlNodeType.Element)
                .Select(c => new Price { Resource = Attr(c, "value"), Amount = long.Parse(Attr(c, "cnt")) }).ToList();
        }
    }
}
