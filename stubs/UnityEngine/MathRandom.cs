// Stand-in for the Unity engine's maths types: Random (a seedable xorshift128 generator with a saveable state, as Unity's).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        private static State _state = Seeded(Environment.TickCount ^ (int)DateTime.Now.Ticks);

        public static State state { get => _state; set => _state = value; }

        public static void InitState(int seed) => _state = Seeded(seed);

        private static State Seeded(int seed)
        {
            var s = new State { s0 = (uint)seed };
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
            return s;
        }

        private static uint Next()
        {
            uint t = _state.s0 ^ (_state.s0 << 11);
            _state.s0 = _state.s1;
            _state.s1 = _state.s2;
            _state.s2 = _state.s3;
            _state.s3 = _state.s3 ^ (_state.s3 >> 19) ^ t ^ (t >> 8);
            return _state.s3;
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // min included, max excluded (from max excluded up to min when min > max; min when they are equal).
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = Math.Abs((long)max - min);
            long offset = Next() % span;
            return (int)(min < max ? min + offset : min - offset);
        }
    }
}
