using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Simulation;
using Effects;
using Library;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Rules the army and battle jobs rest on: the hiring queue, damage merged per frame, the
    /// battle log numbers and the effect pool.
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

        [Fact]
        public void BattleDamageIsMergedPerTargetWithinAFrame()
        {
            Type type = typeof(BattleSimulation).GetNestedType("DamageCache", BindingFlags.NonPublic);
            object cache = Activator.CreateInstance(type, true);
            IFieldObject wall = DispatchProxy.Create<IFieldObject, Target>();
            IFieldObject tower = DispatchProxy.Create<IFieldObject, Target>();
            Action<IFieldObject, int> add = (t, d) => type.GetMethod("Add").Invoke(cache, new object[] { t, d });
            Func<IFieldObject, int> valueFor = t => (int)type.GetMethod("GetValueFor").Invoke(cache, new object[] { t });

            add(wall, 30);
            add(tower, 5);
            add(wall, 20);
            Assert.Equal(50, valueFor(wall));
            Assert.Equal(0, valueFor(DispatchProxy.Create<IFieldObject, Target>()));
            Assert.Equal(2, (int)type.GetProperty("count").GetValue(cache));

            // Targets come back newest first hit, each once with its whole total.
            var args = new object[] { 0 };
            Assert.Same(tower, type.GetMethod("Pop").Invoke(cache, args));
            Assert.Equal(5, args[0]);
            Assert.Same(wall, type.GetMethod("Pop").Invoke(cache, args));
            Assert.Equal(50, args[0]);
            Assert.Null(type.GetMethod("Pop").Invoke(cache, args));
            Assert.Equal(0, args[0]);
        }

        [Fact]
        public void BattleLogTypesUseTheServerNumbers()
        {
            Assert.Equal(BattleLogEntryData.Type.Dispatch, BattleLogEntryData.IntToType(1));
            Assert.Equal(BattleLogEntryData.Type.CastSpell, BattleLogEntryData.IntToType(2));
            Assert.Equal(BattleLogEntryData.Type.BuildingDestroyed, BattleLogEntryData.IntToType(4));
            Assert.Equal(BattleLogEntryData.Type.StartFrame, BattleLogEntryData.IntToType(5));
            Assert.Equal(BattleLogEntryData.Type.FinishFrame, BattleLogEntryData.IntToType(6));
            Assert.Equal(BattleLogEntryData.Type.DamageUnit, BattleLogEntryData.IntToType(10));
            Assert.Equal(BattleLogEntryData.Type.Unknown, BattleLogEntryData.IntToType(0));
            Assert.Equal(BattleLogEntryData.Type.Unknown, BattleLogEntryData.IntToType(11));

            // Dispatch data [frame, libId, source, cellx, celly] as the replay reads it.
            var entry = new BattleLogEntryData(BattleLogEntryData.Type.Dispatch, 12, null, 7, 40, 41);
            Assert.Equal(new[] { 12, 7, 40, 41 }, new[] { entry.frame, entry.source, entry.x, entry.y });
        }

        [Fact]
        public void FinishedEffectGoesBackToThePoolAndIsHandedOutAgain()
        {
            Runner.Reset();
            EffectFactory factory = EffectFactory.Instance;
            EffectGUIFlyingText text = factory.GetEffectGUIFlyingText();
            text.text = "+25";
            Assert.True(text.gameObject.activeSelf);

            Runner.Step(0.5f);
            Runner.Step(0.5f);
            Runner.Step(0.5f);
            Assert.True(text.gameObject.activeSelf);
            Runner.Step(0.6f);
            Assert.False(text.gameObject.activeSelf);
            Assert.Same(factory.transform, text.transform.parent);

            EffectGUIFlyingText again = factory.GetEffectGUIFlyingText();
            Assert.Same(text, again);
            Assert.True(again.gameObject.activeSelf);

            // Finishing twice returns it once: the next two requests get it and one new effect.
            again.Finish();
            again.Finish();
            EffectGUIFlyingText first = factory.GetEffectGUIFlyingText();
            EffectGUIFlyingText second = factory.GetEffectGUIFlyingText();
            Assert.Same(text, first);
            Assert.NotSame(text, second);

            // Ruin smoke has no lifetime: it stays until the battle finishes it.
            Runner.Step(5f);
            EffectRuinSmoke smoke = factory.GetEffectRuinSmoke();
            Runner.Step(10f);
            Assert.True(smoke.gameObject.activeSelf);
        }

        public class Target : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                throw new NotSupportedException(targetMethod.Name);
            }
        }
    }
}
