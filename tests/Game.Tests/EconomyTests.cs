using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Assets.Scripts.Utils.GameEvents;
using Inventory;
using Library;
using Loader.Processes;
using Shields;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Economy rules jobs rest on: library chains from XML, prices against the inventory, levels
    /// from experience, shield expiry and production collecting.
    /// </summary>
    [Collection("UnityRunner")]
    public class EconomyTests
    {
        // Level 2 of the castle comes before its root, which the loader relinks above it.
        private const string LibraryXml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><library>" +
            "<item id=\"castle_l02\" parent_id=\"castle_l01\" most_parent_id=\"castle_l01\" class_id=\"Building\">" +
            "<building sizex=\"4\" sizey=\"4\" hp=\"200\"><construction_price><price value=\"coins\" cnt=\"5000\"/>" +
            "<price value=\"food\" cnt=\"x\"/><price value=\"opals\" cnt=\"7\"/></construction_price></building></item>" +
            "<item id=\"castle_l01\" most_parent_id=\"castle_l01\" class_id=\"Building\" title=\"Castle\">" +
            "<building sizex=\"4\" sizey=\"4\" hp=\"100\"><construction_price><price value=\"coins\" cnt=\"0\"/></construction_price></building></item>" +
            "<item id=\"castle_l03\" parent_id=\"castle_l02\" most_parent_id=\"castle_l01\" class_id=\"Building\">" +
            "<building sizex=\"4\" sizey=\"4\" hp=\"300\"/></item>" +
            "<item id=\"elf_l01\" most_parent_id=\"elf_l01\" class_id=\"Unit\" title=\"Elf\"><unit hp=\"50\">" +
            "<training_price><price value=\"food\" cnt=\"25\"/></training_price></unit></item>" +
            "<item id=\"elf_l02\" parent_id=\"elf_l01\" most_parent_id=\"elf_l01\" class_id=\"Unit\"><unit hp=\"60\">" +
            "<training_price><price value=\"food\" cnt=\"30\"/></training_price></unit></item>" +
            "<item id=\"fireball_l01\" most_parent_id=\"fireball_l01\" class_id=\"Magic\"><magic damage=\"100\"/></item>" +
            "<item id=\"worker\" class_id=\"Unit\"><unit hp=\"10\"/></item>" +
            "</library>";

        [Fact]
        public void LibraryLoadsChainsAndPricesFromXml()
        {
            Runner.Reset();
            LibraryContainer library = LoadLibrary(LibraryXml);

            LibraryItem l01 = library.GetItemById("castle_l01");
            LibraryItem l02 = library.GetItemById("castle_l02");
            LibraryItem l03 = library.GetItemById("castle_l03");
            Assert.Equal(7, library.NumOfItems);
            Assert.Same(l01, l02.parent);
            Assert.Same(l03, l02.child);
            Assert.Same(l02, l03.parent);
            Assert.Same(l01, l03.mostParent);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { l01.level, l02.level, l03.level });
            Assert.Equal("Castle", l03.title);
            Assert.Null(library.GetItemById("missing"));
            Assert.Null(library.GetItemById(null));

            // The bad "food" price is skipped; an absent price list is empty.
            Price[] prices = l02.building.constructionPrices;
            Assert.Equal(2, prices.Length);
            Assert.Equal("coins", prices[0].productId);
            Assert.Equal(5000, prices[0].value);
            Assert.Equal("opals", prices[1].productId);
            Assert.Empty(l03.building.constructionPrices);

            // Only chain roots of trainable units and spells are listed; the worker is no army unit.
            Assert.Same(library.GetItemById("elf_l01"), library.GetBaseItem(library.GetItemById("elf_l02")));
            Assert.Equal(1, library.NumOfMostParentUnits);
            Assert.Equal("elf_l01", library.GetMostParentUnitItemByIndex(0).id);
            Assert.Equal("elf_l01", library.GetUnits()[0].id);
            Assert.Equal(1, library.NumOfMostParentSpells);
            Assert.True(library.IsSpell(library.GetItemById("fireball_l01")));
            Assert.False(library.IsArmyUnit(library.GetItemById("worker")));
            Assert.False(library.IsArmyUnit(library.GetBaseItem(library.GetItemById("nothing"))));

            var building = new object();
            library.RegisterLinkedObject("castle_l02", building);
            library.RegisterLinkedObject("castle_l02", building);
            library.RegisterLinkedObject("castle_l02", new object());
            Assert.Equal(2, library.GetNumOfLinkedObjects("castle_l02"));
            library.UnregisterLinkedObject("castle_l02", building);
            Assert.Equal(1, library.GetNumOfLinkedObjects("castle_l02"));

            library.Init();
            Assert.Equal(0, library.NumOfItems);
            Assert.Equal(0, library.GetNumOfLinkedObjects("castle_l02"));
        }

        [Fact]
        public void PricesAreWithdrawnOnlyWhenAllAreAffordable()
        {
            Runner.Reset();
            GameEventAggregator.Init();
            var inventory = new InventoryContainer();
            inventory.GetItemById("coins").value = 100;
            inventory.GetItemById("food").value = 50;
            var game = new GameObject("Game").AddComponent<global::Game>();
            typeof(global::Game).GetField("_inventory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, inventory);

            var changes = new List<string>();
            Action<GameEventArgs<string, long>> handler = args => changes.Add(args.Value1 + "=" + args.Value2);
            GameEventAggregator.OnInventoryItemAmountChanged.Subscribe(handler);
            try
            {
                var tooMuch = new[] { new Price("coins", 60), new Price("food", 51) };
                Assert.False(game.WithdrawPrices(tooMuch, false, false));
                Assert.True(game.WithdrawPrices(new[] { new Price("coins", 60) }, true, false));
                Assert.Empty(changes);

                Assert.True(game.WithdrawPrices(new[] { new Price("coins", 60), new Price("food", 50) }, false, false));
                Assert.Equal(40, inventory.GetItemById("coins").value);
                Assert.Equal(0, inventory.GetItemById("food").value);
                Assert.Equal(new[] { "coins=40", "food=0" }, changes);
                Assert.False(game.WithdrawPrice(new Price("coins", 41), false, false));
            }
            finally
            {
                GameEventAggregator.OnInventoryItemAmountChanged.UnSubscribe(handler);
            }

            // Free space is what is left under the limit, never negative.
            InventoryItem coins = inventory.GetItemById("coins");
            coins.limit = 100;
            Assert.Equal(60, coins.GetFreeSpace());
            coins.value = 150;
            Assert.Equal(0, coins.GetFreeSpace());
            Assert.Null(inventory.GetItemById("gems"));

            var controller = new InventoryController(inventory);
            Assert.True(controller.IsValidInventoryItem("real"));
            Assert.False(controller.IsValidInventoryItem("shield_1"));
            Assert.False(controller.IsValidInventoryItem(null));
            controller.AddResource("real", 500);
            Assert.Equal(500, inventory.GetItemById("real").value);
        }

        [Fact]
        public void ExperiencePastAThresholdRaisesTheLevelOnce()
        {
            Runner.Reset();
            GameEventAggregator.Init();
            var inventory = new InventoryContainer();
            Player player = Player.instance;
            player.level = 1;
            player.experience = 0;

            var levels = new List<long>();
            Action<GameEventArgs<long>> handler = args => levels.Add(args.Value);
            GameEventAggregator.OnPlayerLevelChanged.Subscribe(handler);
            try
            {
                player.experience = 9;
                Assert.Empty(levels);
                // 45 xp passes the thresholds of levels 2 and 3 (10 and 40) at once.
                player.experience = 45;
                Assert.Equal(new long[] { 3 }, levels);
                Assert.Equal(3, player.level);
                Assert.Equal(3, inventory.GetItemById("level").value);
                Assert.Equal(45, inventory.GetItemById("xp").value);
                player.experience = 50;
                Assert.Single(levels);
            }
            finally
            {
                GameEventAggregator.OnPlayerLevelChanged.UnSubscribe(handler);
            }
            inventory.GetItemById("morale").value = 12;
            Assert.Equal(12, player.morale);
        }

        [Fact]
        public void ShieldEndsOnceItsTimeRunsOut()
        {
            Runner.Reset();
            const long now = 1700000000;
            TimeManager time = Singleton<TimeManager>.Instance;
            time.Init(now);
            ShieldController shields = ShieldController.Instance;
            shields.Initialize(time);
            int started = 0, over = 0;
            shields.OnShieldStart += () => started++;
            shields.OnShieldIsOver += () => over++;

            Assert.True(shields.IsValidShieldId("shield_1"));
            Assert.False(shields.IsValidShieldId("shield_0"));
            Assert.False(shields.IsValidShieldId("coins"));
            Assert.False(shields.IsValidShieldId(null));

            shields.ShieldData = new ShieldData(Shield.GetShieldById(0), 0);
            Assert.False(shields.IsShieldActive);
            shields.AddShield("shield_1");
            Assert.True(shields.IsShieldActive);
            Assert.Equal(1, started);
            int finish = shields.ShieldData.finishTime;
            Assert.InRange(finish, now + 86400, now + 86402);

            // Time left carries over to a second shield bought while the first runs.
            shields.AddShield(Shield.GetShieldById(1));
            Assert.InRange(shields.ShieldData.finishTime, finish + 86400 - 1, finish + 86400 + 1);

            Runner.RunFrames(2);
            Assert.Equal(0, over);
            time.Init(now + 3 * 86400);
            Runner.RunFrames(2);
            Assert.False(shields.IsShieldActive);
            Assert.Equal(1, over);
        }

        [Fact]
        public void ProductionCollectsWhatFitsAndKeepsTheRest()
        {
            Runner.Reset();
            const int start = 1700000000;
            var doc = new XmlDocument();
            doc.LoadXml("<item id=\"farm_l01\" class_id=\"Production\" product=\"food\" production_per_hour=\"200\" capacity=\"300\"/>");
            var farm = new LibraryItem(new InitializeLibraryProcess.ProtoLibraryItem(doc.DocumentElement));
            TimeManager time = Singleton<TimeManager>.Instance;
            time.Init(start + 1800);
            ProductionManager production = new GameObject("home").AddComponent<ProductionManager>();
            production.OnCreate(time);
            var full = new List<int>();
            production.HandlerBuildingProductionIsFull += oid => full.Add(oid);
            production.OnSimulationStart();

            production.AddProcess(7, 20);
            production.StartProcess(7, farm, start);
            Assert.Equal(120, production.CalcAmountOfProductByOid(7, start + 1800));
            Assert.Equal(300, production.CalcAmountOfProductByOid(7, start + 36000));
            Assert.True(production.CheckAnimation(7));

            Assert.Equal(50, production.CollectProductByOid(7, start + 1800, 50));
            Assert.Equal(70, production.CalcAmountOfProductByOid(7, start + 1800));
            Runner.RunFrames(1);
            Assert.Empty(full);

            time.Init(start + 1800 + 36000);
            Runner.RunFrames(2);
            Assert.Equal(new[] { 7 }, full);
            Assert.False(production.CheckAnimation(7));
            Assert.Equal(0, production.CalcAmountOfProductByOid(8, start));
        }

        // Runs the real loader against a loopback HTTP server that answers every path with xml.
        private static LibraryContainer LoadLibrary(string xml)
        {
            var listener = new HttpListener();
            int port = 0;
            for (int attempt = 0; attempt < 20 && !listener.IsListening; attempt++)
            {
                port = new System.Random().Next(20000, 60000);
                listener.Prefixes.Clear();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException)
                {
                    listener = new HttpListener();
                }
            }
            var serving = new Thread(() =>
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(xml);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (HttpListenerException)
                {
                }
            });
            serving.Start();
            string oldHost = Environment.GetEnvironmentVariable("UNITY_WWW_HOST");
            Environment.SetEnvironmentVariable("UNITY_WWW_HOST", "http://127.0.0.1:" + port);
            try
            {
                var process = new InitializeLibraryProcess(1, "en");
                process.Start();
                DateTime deadline = DateTime.UtcNow.AddSeconds(10);
                while (!process.isDone && DateTime.UtcNow < deadline)
                {
                    process.Update();
                    Thread.Sleep(5);
                }
                Assert.True(process.isDone);
                return process.library;
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_WWW_HOST", oldHost);
                listener.Close();
                serving.Join(1000);
            }
        }
    }
}
