// Stands in for UnityEngine.Random: a seeded xorshift128 generator whose whole state is a plain, saveable struct.
// Same seed (InitState) gives the same sequence. Before any InitState the generator starts from seed 0,
// so runs are reproducible unless the game or the start program seeds it.
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal uint s0, s1, s2, s3;
        }

        static State s_state = Seed(0);
        public static void InitState(int seed) { s_state = Seed(seed); }
        public static State state { get => s_state; set => s_state = value; }

        // Spreads the seed over the four words with splitmix32 steps; xorshift128 needs a non-zero state.
        static State Seed(int seed)
        {
            uint z = unchecked((uint)seed);
            State s;
            s.s0 = Mix(ref z); s.s1 = Mix(ref z); s.s2 = Mix(ref z); s.s3 = Mix(ref z);
            if ((s.s0 | s.s1 | s.s2 | s.s3) == 0) s.s3 = 1;
            return s;
        }
        static uint Mix(ref uint z)
        {
            unchecked
            {
                z += 0x9E3779B9u;
                uint x = z;
                x = (x ^ (x >> 16)) * 0x85EBCA6Bu;
                x = (x ^ (x >> 13)) * 0xC2B2AE35u;
                return x ^ (x >> 16);
            }
        }
        static uint NextUInt()
        {
            uint t = s_state.s0 ^ (s_state.s0 << 11);
            s_state.s0 = s_state.s1; s_state.s1 = s_state.s2; s_state.s2 = s_state.s3;
            s_state.s3 = s_state.s3 ^ (s_state.s3 >> 19) ^ t ^ (t >> 8);
            return s_state.s3;
        }

        // Uniform in [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;
        // Float range: both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        // Int range: max excluded; with max < min the result lies in (max, min]; equal bounds give min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
        }

        public static Vector2 insideUnitCircle
        {
            get { float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
        }
    }
}
