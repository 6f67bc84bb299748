/*
 * Checks four economy rules through the game's own objects: paying a list of prices from the
 * inventory, the ruby cost of a resource amount, the level that experience reaches, and a
 * production building's accrual, cap and collection. Each test prepares the shared singletons it
 * needs itself, by booting the home, resetting the runner, initialising the event aggregator or
 * the time manager. Any handler a test subscribes is removed in a finally block, so later tests in
 * the same collection get no stray entries in their lists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Utils.GameEvents;
using Inventory;
using Loader.Processes;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Economy rules jobs rest on: prices against the inventory, levels from experience and
    /// production collecting.
    /// </summary>
    [Collection("UnityRunner")]
    public class EconomyTests
    {
        [Fact]
        public void PricesAreWithdrawnOnlyWhenAllAreAffordable()
        {
            // Boot.Home gives a loaded game, whose inventory is then set to known amounts: 100
            // coins and 50 food.
            Boot.Home();
            Game game = Game.instance;
            InventoryContainer inventory = Game.inventory;
            inventory.GetItemById("coins").value = 100;
            inventory.GetItemById("food").value = 50;

            var changes = new List<string>();
            // Records each change as "id=value", so the asserts check both which items changed and
            // in what order.
            Action<GameEventArgs<string, long>> handler = args => changes.Add(args.Value1 + "=" + args.Value2);
            GameEventAggregator.OnInventoryItemAmountChanged.Subscribe(handler);
            try
            {
                // The coins fit (60 of 100) but the food does not (51 of 50), and the whole list
                // is expected to fail.
                var tooMuch = new[] { new Price("coins", 60), new Price("food", 51) };
                Assert.False(game.WithdrawPrices(tooMuch, false, false));
                // With the second argument true the affordable price is reported payable, yet no
                // change event fires, and the 40 coins left after the next withdrawal (100 - 60)
                // show nothing was taken here.
                Assert.True(game.WithdrawPrices(new[] { new Price("coins", 60) }, true, false));
                Assert.Empty(changes);

                // Both prices fit exactly: coins 100 - 60 = 40 and food 50 - 50 = 0, and the
                // events come in the order of the price list.
                Assert.True(game.WithdrawPrices(new[] { new Price("coins", 60), new Price("food", 50) }, false, false));
                Assert.Equal(40, inventory.GetItemById("coins").value);
                Assert.Equal(0, inventory.GetItemById("food").value);
                Assert.Equal(new[] { "coins=40", "food=0" }, changes);
                // 41 is more than the 40 coins left, so the single-price form refuses too.
                Assert.False(game.WithdrawPrice(new Price("coins", 41), false, false));
            }
            finally
            {
                // Unsubscribing in finally keeps this lambda off the shared event even when an
                // assert throws.
                GameEventAggregator.OnInventoryItemAmountChanged.UnSubscribe(handler);
            }
        }

        [Fact]
        public void ResourcePricesInRubiesDoNotDropAtTheBandEdges()
        {
            // Pins the ruby cost of 150000 and of 1500000 resources, two amounts the test name
            // places at band edges.
            Assert.Equal(62, GlobalParams.getResourcePriceInReal(150000));
            Assert.Equal(242, GlobalParams.getResourcePriceInReal(1500000));
        }

        [Fact]
        public void ExperiencePastAThresholdRaisesTheLevelOnce()
        {
            // Starts from a reset runner and a freshly initialised event aggregator before
            // subscribing.
            Runner.Reset();
            GameEventAggregator.Init();
            // The asserts on this new container's "level" and "xp" items show that it reflects the
            // player's values.
            var inventory = new InventoryContainer();
            Player player = Player.instance;
            player.level = 1;
            player.experience = 0;

            var levels = new List<long>();
            Action<GameEventArgs<long>> handler = args => levels.Add(args.Value);
            GameEventAggregator.OnPlayerLevelChanged.Subscribe(handler);
            try
            {
                // 9 stays below the level 2 threshold of 10, so no event fires.
                player.experience = 9;
                Assert.Empty(levels);
                // 45 xp passes the thresholds of levels 2 and 3 (10 and 40) at once.
                player.experience = 45;
                // A single event carries the final level 3; level 2 is not reported on the way.
                Assert.Equal(new long[] { 3 }, levels);
                Assert.Equal(3, player.level);
                Assert.Equal(3, inventory.GetItemById("level").value);
                Assert.Equal(45, inventory.GetItemById("xp").value);
                // 50 raises no further event, so it stays short of the next threshold.
                player.experience = 50;
                Assert.Single(levels);
            }
            finally
            {
                GameEventAggregator.OnPlayerLevelChanged.UnSubscribe(handler);
            }
        }

        [Fact]
        public void ProductionCollectsWhatFitsAndKeepsTheRest()
        {
            Runner.Reset();
            // Fixed base time in seconds; every later time is an offset from it.
            const int start = 1700000000;
            var doc = new XmlDocument();
            doc.LoadXml("<item id=\"farm_l01\" class_id=\"Production\" product=\"food\" production_per_hour=\"200\" capacity=\"300\"/>");
            var farm = new LibraryItem(new InitializeLibraryProcess.ProtoLibraryItem(doc.DocumentElement));
            TimeManager time = Singleton<TimeManager>.Instance;
            // The clock starts half an hour (1800 s) after the process start.
            time.Init(start + 1800);
            ProductionManager production = new GameObject("home").AddComponent<ProductionManager>();
            production.OnCreate(time);
            var full = new List<int>();
            // Collects the oids the manager reports as full.
            production.HandlerBuildingProductionIsFull += oid => full.Add(oid);
            production.OnSimulationStart();

            production.AddProcess(7, 20);
            production.StartProcess(7, farm, start);
            // The expected 120 equals the 20 passed to AddProcess plus 1800 s at 200 per hour
            // (100).
            Assert.Equal(120, production.CalcAmountOfProductByOid(7, start + 1800));
            // Ten hours (36000 s) at 200 per hour would give 2000, so the capacity of 300 caps it.
            Assert.Equal(300, production.CalcAmountOfProductByOid(7, start + 36000));
            Assert.True(production.CheckAnimation(7));

            // Collecting 50 of the 120 returns 50 and leaves 70.
            Assert.Equal(50, production.CollectProductByOid(7, start + 1800, 50));
            Assert.Equal(70, production.CalcAmountOfProductByOid(7, start + 1800));
            Runner.RunFrames(1);
            // One frame with 70 of 300 stored reports nothing full.
            Assert.Empty(full);

            // Moving the clock ten hours on fills the farm, and two frames later oid 7 is reported
            // once.
            time.Init(start + 1800 + 36000);
            Runner.RunFrames(2);
            Assert.Equal(new[] { 7 }, full);
            Assert.False(production.CheckAnimation(7));
            // An oid with no process yields 0.
            Assert.Equal(0, production.CalcAmountOfProductByOid(8, start));
        }
    }
}
