// Stand-in for the engine: Random, over one shared System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // 0 to 1, both included.
        public static float value => rng.Next(0, 16777217) / 16777216f;

        // max excluded; min when max <= min.
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;

        // max included.
        public static float Range(float min, float max) => min + (max - min) * value;

        public static float RandomRange(float min, float max) => Range(min, max);
    }
}
