/*
 * Drives each army job through the game's own UI: a tap on a building, a click on a bottom menu
 * action, then the handlers of the window that opens. The helpers below share that path: Open
 * finds and taps the building, and HireElves, StartUpgrade and OpenFireball work the window it
 * returns. After each action a test reads back the named message from Sent, checks the resource on
 * both sides with Both, and steps game time to reach completion. Every test starts from
 * Boot.Home().
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Simulation;
using GUI.UnitHirePanel;
using Library;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Utils;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    /// <summary>
    /// The army jobs from the start: the player taps a building, picks its bottom menu action, works
    /// the window it opens, and the village and the server stand-in follow.
    /// </summary>
    [Collection("UnityRunner")]
    public class ArmyJobsTests
    {
        // Taps the building on the field and clicks the bottom menu button of the action.
        private static T Open<T>(HomeSimulation home, string libId, FieldGUIPopupButtonData.ACTION_TYPE action) where T : AbstractWindow
        {
            // First throws if the field has no building with that library id. The tap lands on the
            // footprint's centre: for example, a 3 by 3 building at (10, 4) is tapped at (11.5,
            // 5.5).
            BaseBuilding building = home.field.buildings.First(b => b.libraryItem.id == libId);
            Tap(building.positionIso.x + building.libraryItem.building.sizeX / 2f, building.positionIso.y + building.libraryItem.building.sizeY / 2f);
            Click(action);
            // Frames run before ActiveWindow is read, so the window returned is the one opened
            // after the click; the cast throws if a window of another type is active.
            Runner.RunFrames(2);
            return (T)WindowManager.Instance.ActiveWindow;
        }

        // A resource as the client and the server stand-in hold it.
        private static long[] Both(string id)
        {
            return new[] { Game.inventory.GetItemById(id).value, Boot.Player.Get(id) };
        }

        private static string Actual(HomeSimulation home, string id)
        {
            // Maps a level-1 id to the level the army now holds; for example, elf_l01 reads
            // elf_l02 once the forge upgrade is done.
            return home.army.GetActualLibraryItem(LibraryContainer.instance.GetItemById(id)).id;
        }

        private static UnitHirePanel HireElves(HomeSimulation home, int count)
        {
            UnitHirePanel panel = Open<UnitHirePanel>(home, "barrack_l01", FieldGUIPopupButtonData.ACTION_TYPE.HIRE_UNITS);
            // The item list is private to the panel and is read through Field; First throws if the
            // barrack offers no elf_l01.
            UnitHirePanelItem elf = Field<List<UnitHirePanelItem>>(panel, "_unitsList").First(i => i.libraryItem.id == "elf_l01");
            for (int i = 0; i < count; i++)
            {
                // Each press and release pair adds one elf: A1 with a count of 1 raises
                // totalWeight by 1.
                elf.OnPointerDown();
                elf.OnPointerUp();
            }
            return panel;
        }

        private static UpgradeUnitScreen StartUpgrade(HomeSimulation home, string unit)
        {
            UpgradeUnitScreen screen = Open<UpgradeUnitScreen>(home, "forge_l01", FieldGUIPopupButtonData.ACTION_TYPE.UPGRADE_UNITS);
            // The unit is picked in the list before Start is pressed, and two frames then run.
            Field<List<UpgradeUnitScreenItem>>(screen, "_unitsList").First(i => i.libraryItem.id == unit).HandlerClick();
            screen.HandlerClickButtonStart();
            Runner.RunFrames(2);
            return screen;
        }

        private static CreateSpellsPanel OpenFireball(HomeSimulation home)
        {
            CreateSpellsPanel panel = Open<CreateSpellsPanel>(home, "mage_house_l01", FieldGUIPopupButtonData.ACTION_TYPE.RESEARCH_SPELLS);
            // The fireball is picked before the panel is returned, so callers go straight to
            // create, upgrade or speedup.
            Field<List<CreateSpellsPanelItem>>(panel, "_spellsList").First(i => i.libraryItem.id == "fireball_l01").HandlerButtonClick();
            return panel;
        }

        [Fact]
        public void A1_HireUnitsAtTheBarrack()
        {
            HomeSimulation home = Boot.Home();
            int weight = home.army.totalWeight;

            HireElves(home, 1);
            Assert.Equal(weight + 1, home.army.totalWeight);
            Assert.Equal("elf_l01", (string)Sent("hire_unit")["libid"]);
            // One elf costs 25 food, taken from 8000 on both sides.
            Assert.Equal(new long[] { 8000 - 25, 8000 - 25 }, Both("food"));

            // Twenty seconds on the elf is trained, and the server counts it.
            Runner.Step(21f);
            // 6 is the 5 elves the boot village starts with (see A8) plus the one just trained.
            Sent("hire_complete");
            Assert.Equal(6, Boot.Player.Units["elf_l01"]);
        }

        [Fact]
        public void A2_SpeedUpHiringWithRubies()
        {
            HomeSimulation home = Boot.Home();

            HireElves(home, 2).HandlerSpeedupHireClick();
            // The price is not fixed here, so the rubies paid are read from the message's real
            // field and used in the balance check: for example, a price of 40 leaves 460 on both
            // sides.
            long paid = long.Parse(Sent("speedup_units")["real"].ToString());

            // A speedup closes the hire window.
            Assert.Null(WindowManager.Instance.ActiveWindow);
            Assert.True(paid > 0);
            Assert.Equal(new[] { 500 - paid, 500 - paid }, Both("real"));
            // The 5 starting elves plus the 2 sped up.
            Assert.Equal(7, Boot.Player.Units["elf_l01"]);
        }

        [Fact]
        public void A3_UpgradeAUnitTypeAtTheForge()
        {
            HomeSimulation home = Boot.Home();

            UpgradeUnitScreen screen = StartUpgrade(home, "elf_l01");
            Assert.True(Field<Text>(screen, "_descriptionText").gameObject.activeSelf);
            Assert.Equal("elf_l02", (string)Sent("upgrade_unit")["libid"]);
            // The elf upgrade costs 2000 coins.
            Assert.Equal(new long[] { 8000 - 2000, 8000 - 2000 }, Both("coins"));

            // Ten minutes on the elves are at level 2, here and on the server.
            Runner.Step(601f);
            Sent("upgrade_unit_complete");
            Assert.Equal("elf_l02", Actual(home, "elf_l01"));
            Assert.Equal("elf_l02", Boot.Player.UnitsLevel["elf_l01"]);
        }

        [Fact]
        public void A4_SpeedUpAUnitUpgrade()
        {
            HomeSimulation home = Boot.Home();

            // Level 2 is the hobbit's last: the forge then shows the maximum level and no Start button, and opens again.
            UpgradeUnitScreen screen = StartUpgrade(home, "hobbit_l01");
            // Finish pays rubies instead of waiting the ten minutes.
            screen.HandlerClickButtonFinish();
            long paid = long.Parse(Sent("upgrade_unit_speedup")["real"].ToString());

            Assert.True(paid > 0);
            Assert.Equal(new[] { 500 - paid, 500 - paid }, Both("real"));
            Assert.Equal("hobbit_l02", Actual(home, "hobbit_l01"));
            // A sped-up upgrade still sends the same completion message as a timed one.
            Assert.Equal("hobbit_l02", (string)Sent("upgrade_unit_complete")["libid"]);
            Assert.Equal(Strings.Get("UI_UNITS_MAXIMUM_LEVEL_REACHED"), Field<Text>(screen, "_textTimer2").text);
            Assert.False(Field<ButtonWithPrice>(screen, "_startButton").gameObject.activeSelf);
            WindowManager.Instance.CloseWindow();
            screen = Open<UpgradeUnitScreen>(home, "forge_l01", FieldGUIPopupButtonData.ACTION_TYPE.UPGRADE_UNITS);
            // The reopened forge shows the hobbit at level 2, so the upgrade holds outside the
            // screen that made it.
            Assert.Equal("2", Field<Text>(Field<List<UpgradeUnitScreenItem>>(screen, "_unitsList").First(i => i.libraryItem.id == "hobbit_l01"), "_textLevel").text);
        }

        [Fact]
        public void A5_ResearchASpell()
        {
            HomeSimulation home = Boot.Home();

            OpenFireball(home).HandlerCreateSpell();
            Assert.Equal("fireball_l01", (string)Sent("spell_create")["libid"]);
            // Researching a fireball costs 1 of the 10 mana.
            Assert.Equal(new long[] { 10 - 1, 10 - 1 }, Both("mana"));

            // Ten minutes on the fireball is ready.
            Runner.Step(601f);
            Sent("spell_create_complete");
            Assert.Equal(1, home.army.GetAmountOfSpell(LibraryContainer.instance.GetItemById("fireball_l01")));
        }

        [Fact]
        public void A5_ResearchGoesOnAfterAReload()
        {
            // The original clock is saved here and put back in finally, so later tests keep it
            // even if an assert fails.
            int now = Boot.Server.World.Now;
            System.Func<int> clock = Boot.Server.World.Clock;
            // With the server's clock on frame time, the 300 and 301 second steps count on both
            // sides.
            lock (Boot.Server.Lock) Boot.Server.World.Clock = () => now + (int)Time.time; // the server's clock keeps up with the frames' game time
            try
            {
                HomeSimulation home = Boot.Home();
                OpenFireball(home).HandlerCreateSpell();
                Sent("spell_create");

                // Half way through the game reloads; the research goes on from where it was.
                Runner.Step(300f);
                // Reload returns a new home; the assertion below reads from it.
                home = Reload();
                Runner.Step(301f);
                Sent("spell_create_complete", 5f);
                Assert.Equal(1, home.army.GetAmountOfSpell(LibraryContainer.instance.GetItemById("fireball_l01")));
            }
            finally
            {
                lock (Boot.Server.Lock) Boot.Server.World.Clock = clock;
            }
        }

        [Fact]
        public void A6_UpgradeASpell()
        {
            HomeSimulation home = Boot.Home();

            OpenFireball(home).HandlerUpgradeSpell();
            Assert.Equal("fireball_l02", (string)Sent("spell_upgrade")["libid"]);
            // The fireball upgrade costs 5000 of the 8000 coins.
            Assert.Equal(new long[] { 8000 - 5000, 8000 - 5000 }, Both("coins"));

            // Half an hour on the fireball is at level 2, here and on the server.
            Runner.Step(1801f);
            Sent("spell_upgrade_complete");
            Assert.Equal("fireball_l02", Actual(home, "fireball_l01"));
            Assert.Equal("fireball_l02", Boot.Player.UnitsLevel["fireball_l01"]);
        }

        [Fact]
        public void A7_SpeedUpASpellUpgrade()
        {
            HomeSimulation home = Boot.Home();

            CreateSpellsPanel panel = OpenFireball(home);
            panel.HandlerUpgradeSpell();
            Runner.RunFrames(2);
            // Ten minutes on, the time left shown has gone down with it.
            Runner.Step(600f);
            Runner.RunFrames(2);
            // The panel's timer text must match the process's timeLeft as formatted by
            // SecondsLeftToHuman4 after 600 seconds.
            Assert.Equal(TimeUtil.SecondsLeftToHuman4(home.army.upgradingSpellProcess.timeLeft), Field<Text>(panel, "_textTimerValue").text);
            panel.HandlerUpgradeSpellSpeedup();
            long paid = long.Parse(Sent("spell_upgrade_speedup")["real"].ToString());

            Assert.True(paid > 0);
            Assert.Equal(new[] { 500 - paid, 500 - paid }, Both("real"));
            Assert.Equal("fireball_l02", (string)Sent("spell_upgrade_complete")["libid"]);
            Assert.Equal("fireball_l02", Boot.Player.UnitsLevel["fireball_l01"]);
        }

        [Fact]
        public void A8_ViewTheArmyAtTheHeadquarters()
        {
            HomeSimulation home = Boot.Home();

            HeadquartersPanel panel = Open<HeadquartersPanel>(home, "headquarters_l01", FieldGUIPopupButtonData.ACTION_TYPE.VIEW_ARMY);

            // The capacity text is totalWeight and capacity joined by a slash, for example "5/20".
            Assert.Equal(home.army.totalWeight + "/" + home.army.capacity, Field<Text>(panel, "_textCapacity").text);
            HeadquartersPanelItem elves = Field<Stack<HeadquartersPanelItem>>(panel, "_itemsActive").First(i => i.LibraryItem.id == "elf_l01");
            // The boot village starts with 5 elves, the number that A1 and A2 count from.
            Assert.Equal(5, elves.Count);
        }
    }
}
