/*
 * Tests that drive UI views directly: each resets the shared runner, adds the view to a new
 * GameObject, calls OnCreate, then reaches private fields by name through Field to set input and
 * press buttons.
 */
using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static GameTests.Play;

namespace GameTests
{
    /// <summary>
    /// Rules the views carry themselves: the rename box refuses an empty name, and the world map lets
    /// only open locations start a battle.
    /// </summary>
    [Collection("UnityRunner")]
    public class WindowsTests
    {
        [Fact]
        public void RenameBoxRefusesABlankName()
        {
            Runner.Reset();
            var box = new GameObject("rename").AddComponent<VillageRenameBox>();
            box.OnCreate();

            // Whitespace-only input, so the box must treat a name that is only spaces as blank,
            // not just the empty string.
            Field<InputField>(box, "_inputName").text = "   ";
            Field<Button>(box, "_buttonOk").onClick.Invoke();

            Assert.Equal(Strings.Get("VILLAGE_TITLE_ERROR_2"), Field<Text>(box, "_textError").text);
        }

        [Fact]
        public void WorldMapPushesOnlyOpenLocations()
        {
            Runner.Reset();
            GUIEventAggregator.Init();
            WorldMap.instance.Reset();
            WorldMap.instance.AddItem(new WorldMapItem("1", "", 10, 20, "Camp", null));
            // Fort passes "1" as its second argument and Camp passes ""; the test expects only
            // Camp's button to be clickable.
            WorldMap.instance.AddItem(new WorldMapItem("2", "1", 30, 40, "Fort", null));
            var pushed = new List<WorldMapItem>();
            System.Action<GameEventArgs<WorldMapItem>> handler = args => pushed.Add(args.Value);
            GUIEventAggregator.ClickWorldMapItem.Subscribe(handler);
            try
            {
                var panel = new GameObject("map").AddComponent<WorldMapPanel>();
                panel.OnCreate();
                panel.Initialize(null, false);
                var buttons = Field<Dictionary<string, Button>>(panel, "_locationButtons");

                Assert.Equal(2, buttons.Count);
                Assert.False(buttons["2"].interactable);
                // Invoking onClick directly, so the final assert shows that the disabled
                // location's click still pushes nothing.
                buttons["2"].onClick.Invoke();
                buttons["1"].onClick.Invoke();

                Assert.Equal(new[] { "1" }, pushed.ConvertAll(item => item.id));
            }
            finally
            {
                // Undo the static subscription and map contents even when an assert throws, so
                // other tests start clean.
                GUIEventAggregator.ClickWorldMapItem.UnSubscribe(handler);
                WorldMap.instance.Reset();
            }
        }
    }
}
