// Stand-in for Unity's UnityEngine math types (Unity can't be had here): the Random class, seeded with 1 so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        private const int Steps = 1 << 24;
        private static System.Random rng = new System.Random(1);

        public static void InitState(int seed) => rng = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return rng.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            double v = rng.Next(0, Steps + 1) / (double)Steps;
            float r = (float)(minInclusive + ((double)maxInclusive - minInclusive) * v);
            float lo = minInclusive < maxInclusive ? minInclusive : maxInclusive;
            float hi = minInclusive < maxInclusive ? maxInclusive : minInclusive;
            return r < lo ? lo : r > hi ? hi : r;
        }
    }
}
