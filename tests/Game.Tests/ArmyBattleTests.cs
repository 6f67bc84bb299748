using System.Collections.Generic;
using Library;
using UnityEngine.StandIn;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Rules the army jobs rest on: the hiring queue.
    /// </summary>
    [Collection("UnityRunner")]
    public class ArmyBattleTests
    {
        [Fact]
        public void HiringQueueTrainsInFirstAddedOrderOneUnitAtATime()
        {
            Boot.Home();
            ArmyManager army = ArmyManager.Instance;
            LibraryItem elf = LibraryContainer.instance.GetItemById("elf_l01");      // 20 s each
            LibraryItem gnome = LibraryContainer.instance.GetItemById("gnome_l01");  // 15 s each
            IArmyProductionProcess queue = army.GetHiringProcesses()[0];
            int oid = queue.oid;
            var done = new List<string>();
            army.OnProductionComplete += (o, item, count, speedup) => done.Add(item.id + (speedup ? "!" : ""));

            int start = Game.time.GetUnixTimeInt32();
            Game.time.Init(start);
            int weight = army.weight;
            Assert.True(army.HireUnit(oid, elf, 1));
            Assert.True(army.HireUnit(oid, gnome, 2));
            Assert.True(army.HireUnit(oid, elf, 1));
            // The second elf joins the first entry, so elves come first.
            Assert.Equal(2, queue.length);
            Assert.Equal(elf, queue.GetQueueItemByIndex(0).libraryItem);
            Assert.Equal(2, queue.GetQueueItemByIndex(0).count);
            Assert.Equal(70, queue.duration);
            Assert.Equal(weight + 4, army.totalWeight);
            Assert.False(army.HireUnit(oid, elf, army.freeSpace + 1));

            Game.time.Init(start + 19);
            Runner.RunFrames(2);
            Assert.Empty(done);

            // 54 s: both elves (20 + 20) are done, the first gnome is 14 s in.
            Game.time.Init(start + 54);
            Runner.RunFrames(2);
            Assert.Equal(new[] { "elf_l01", "elf_l01" }, done);
            Assert.Equal(1, queue.length);
            Assert.Equal(14, queue.GetTimeSinceStart());
            Assert.Equal(weight + 2, army.weight);

            Game.time.Init(start + 70);
            Runner.RunFrames(2);
            Assert.Equal(new[] { "elf_l01", "elf_l01", "gnome_l01", "gnome_l01" }, done);
            Assert.Equal(0, queue.length);
            Assert.Equal(weight + 4, army.weight);

            // A speedup completes the whole queue at once, flagged as sped up.
            army.HireUnit(oid, gnome, 2);
            Assert.True(army.SpeedUpHiringProcess(oid));
            Assert.Equal("gnome_l01!", done[4]);
            Assert.Equal(0, queue.length);
            Assert.False(army.SpeedUpHiringProcess(oid));
        }
    }
}
