using Client.Utils;

namespace Client.Game
{
    /// <summary>
    /// The xoroshiro128+ generator: the same seed gives the same numbers on every client. The
    /// static methods run on a caller's RNGState; an instance keeps its own state, seeded from
    /// the match id so that all peers of a match share it.
    /// </summary>
    public class RandomXoroshiro
    {
        private RNGState state;
        private ulong seed;

        public RandomXoroshiro()
        {
            SetSeed(0UL);
        }

        /// <summary>
        /// Seeds the state from one number through splitmix64, so that nearby seeds give unrelated
        /// sequences and the state is never all zero.
        /// </summary>
        public static void Seed(ref RNGState state, ulong seed)
        {
            ulong x = seed;
            state.s0 = SplitMix(ref x);
            state.s1 = SplitMix(ref x);
        }

        public static ulong Next(ref RNGState state)
        {
            ulong s0 = state.s0;
            ulong s1 = state.s1;
            ulong result = s0 + s1;
            s1 ^= s0;
            state.s0 = RotateLeft(s0, 55) ^ s1 ^ (s1 << 14);
            state.s1 = RotateLeft(s1, 36);
            return result;
        }

        /// <summary>
        /// A number from 0 to max - 1 (0 when max is not positive).
        /// </summary>
        public static int NextInt(ref RNGState state, int max)
        {
            if (max <= 0)
            {
                return 0;
            }

            return (int)(Next(ref state) % (ulong)max);
        }

        /// <summary>
        /// A number from 0 (inclusive) to 1 (exclusive), from the top 24 bits.
        /// </summary>
        public static float NextFloat(ref RNGState state)
        {
            return (Next(ref state) >> 40) / (float)(1 << 24);
        }

        public void SetSeed(ulong value)
        {
            seed = value;
            Seed(ref state, value);
        }

        public void SetSeed(string value)
        {
            SetSeed(StableHash.Of(value));
        }

        public ulong GetSeed()
        {
            return seed;
        }

        /// <summary>
        /// A number from min to max - 1 (min when the range is empty).
        /// </summary>
        public int NextInt(int min, int max)
        {
            return max <= min ? min : min + NextInt(ref state, max - min);
        }

        public float NextFloat()
        {
            return NextFloat(ref state);
        }

        private static ulong SplitMix(ref ulong x)
        {
            x += 0x9E3779B97F4A7C15UL;
            ulong z = x;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        private static ulong RotateLeft(ulong x, int k)
        {
            return (x << k) | (x >> (64 - k));
        }
    }
}
