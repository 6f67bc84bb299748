using Assets.Scripts.Utils;
using Assets.Scripts.Utils.GameEvents;
using LitJson;
using UnityEngine;
using UnityEngine.StandIn;
using Utils.GameEvents;
using Utils.JSON;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Rules of the core helpers that jobs rest on: JSON field reading, game events, the game clock.
    /// </summary>
    [Collection("UnityRunner")]
    public class CoreTests
    {
        private static readonly JsonData Data = JsonMapper.ToObject(
            "{\"s\":\"abc\",\"n\":\"12\",\"i\":7,\"l\":5000000000,\"d\":2.9,\"b\":true,\"z\":null,\"o\":{},\"a\":[1,\"4\",\"x\"]}");

        [Fact]
        public void JsonPlainGettersTakeOnlyTheirTypeElseTheDefault()
        {
            Assert.Equal("abc", JSONHelper.GetStringParam(Data, "s"));
            Assert.Equal("", JSONHelper.GetStringParam(Data, "missing"));
            Assert.Equal("", JSONHelper.GetStringParam(Data, "i"));
            Assert.Null(JSONHelper.GetStringParam(Data, "z", null));

            Assert.Equal(7, JSONHelper.GetIntParam(Data, "i"));
            Assert.Equal(0, JSONHelper.GetIntParam(Data, "n"));
            Assert.Equal(-1, JSONHelper.GetIntParam(Data, "missing", -1));

            Assert.True(JSONHelper.GetBoolParam(Data, "b"));
            Assert.False(JSONHelper.GetBoolParam(Data, "i"));
            Assert.False(JSONHelper.GetBoolParam(Data, "missing"));
        }

        [Fact]
        public void JsonAutoGettersConvertWhateverTypeCame()
        {
            Assert.Equal(12, JSONHelper.GetIntParamAuto(Data, "n"));
            Assert.Equal(7, JSONHelper.GetIntParamAuto(Data, "i"));
            Assert.Equal(2, JSONHelper.GetIntParamAuto(Data, "d"));
            Assert.Equal(1, JSONHelper.GetIntParamAuto(Data, "b"));
            Assert.Equal(int.MinValue, JSONHelper.GetIntParamAuto(Data, "s", int.MinValue));
            Assert.Equal(int.MinValue, JSONHelper.GetIntParamAuto(Data, "missing", int.MinValue));

            Assert.Equal(5000000000L, JSONHelper.GetLongParamAuto(Data, "l", 0));
            Assert.Equal(12L, JSONHelper.GetLongParamAuto(Data, "n", 0));

            Assert.Equal("7", JSONHelper.GetStringParamAuto(Data, "i"));
            Assert.Equal("2.9", JSONHelper.GetStringParamAuto(Data, "d"));
            Assert.Equal("true", JSONHelper.GetStringParamAuto(Data, "b"));
            Assert.Equal("", JSONHelper.GetStringParamAuto(Data, "o"));
            Assert.Equal("none", JSONHelper.GetStringParamAuto(Data, "z", "none"));

            Assert.Equal(1, JSONHelper.GetIntParamAuto(Data["a"], 0, -1));
            Assert.Equal(4, JSONHelper.GetIntParamAuto(Data["a"], 1, -1));
            Assert.Equal(-1, JSONHelper.GetIntParamAuto(Data["a"], 2, -1));
            Assert.Equal(-1, JSONHelper.GetIntParamAuto(Data["a"], 3, -1));
        }

        [Fact]
        public void EventsReachSubscribersUntilUnsubscribedOrTheListenerIsDestroyed()
        {
            Runner.Reset();
            var gameEvent = new GameEvent<GameEventArgs<string, long>>();
            var listener = new GameObject("listener").AddComponent<CommandMonoBehaviour>();
            var other = new GameObject("other").AddComponent<CommandMonoBehaviour>();
            string received = null;
            int calls = 0;
            listener.Subscribe<GameEventArgs<string, long>>(gameEvent, args => { received = args.Value1 + args.Value2; calls++; });
            listener.Subscribe<GameEventArgs<string, long>>(gameEvent, args => calls++);
            other.Subscribe<GameEventArgs<string, long>>(gameEvent, args => calls += 10);

            gameEvent.Push(new GameEventArgs<string, long>("coins", 5));
            Assert.Equal("coins5", received);
            Assert.Equal(12, calls);

            listener.UnSubscribe<GameEventArgs<string, long>>(gameEvent);
            gameEvent.Push(new GameEventArgs<string, long>("food", 1));
            Assert.Equal("coins5", received);
            Assert.Equal(22, calls);

            Object.Destroy(other.gameObject);
            Runner.Step();
            gameEvent.Push(new GameEventArgs<string, long>("food", 1));
            Assert.Equal(22, calls);
        }

        [Fact]
        public void HandlerMayUnsubscribeWhilePushRuns()
        {
            Runner.Reset();
            var gameEvent = new GameEvent<GameEventArgs>();
            var listener = new GameObject("listener").AddComponent<CommandMonoBehaviour>();
            int calls = 0;
            listener.Subscribe<GameEventArgs>(gameEvent, args =>
            {
                calls++;
                listener.UnSubscribe<GameEventArgs>(gameEvent);
            });
            listener.Subscribe<GameEventArgs>(gameEvent, args => calls++);

            gameEvent.Push(GameEventArgs.Empty);
            gameEvent.Push(GameEventArgs.Empty);
            Assert.Equal(2, calls);
        }

        [Fact]
        public void ClockFollowsServerTimeAndFormatsTimeLeft()
        {
            Runner.Reset();
            var time = new GameObject("Game").AddComponent<TimeManager>();
            Assert.Same(time, Singleton<TimeManager>.Instance);

            time.Init(1700000000);
            Assert.Equal(1700000000, time.GetUnixTimeInt32());
            for (int i = 0; i < 90; i++)
            {
                Runner.Step(1f);
            }
            Assert.Equal(1700000090L, time.GetUnixTime());

            Assert.Equal("00:00:00", time.getBeautifulTimeString(-5));
            Assert.Equal("00:01:05", time.getBeautifulTimeString(65));
            Assert.Equal("26:00:01", time.getBeautifulTimeString(93601));
        }

        [Fact]
        public void SeededRandomAndSignatureAreReproducible()
        {
            var first = CustomRandom.CreateRandomStoneFall(10, 20, 300);
            var second = CustomRandom.CreateRandomStoneFall(10, 20, 300);
            for (int i = 0; i < 5; i++)
            {
                double value = first.NextDouble();
                Assert.InRange(value, 0.0, 0.9999999999);
                Assert.Equal(value, second.NextDouble());
            }
            Assert.NotEqual(CustomRandom.CreateRandomStoneFall(10, 20, 301).NextDouble(),
                CustomRandom.CreateRandomStoneFall(10, 20, 300).NextDouble());

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Util.ComputeHash("abc"));
        }
    }
}
