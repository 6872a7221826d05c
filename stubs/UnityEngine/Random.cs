// Stand-in for UnityEngine.Random: one System.Random, seeded again by InitState and by Engine.Reset (seed 0), so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Fixed seed 0, where Unity seeds unpredictably.
        /// </summary>
        static System.Random generator = new System.Random(0);

        public static void InitState(int seed) { generator = new System.Random(seed); }
        // In [0, 1], both ends included.
        public static float value { get { return (float)(generator.Next(0x1000001) / (double)0x1000000); } }
        // min included, max excluded; max when they are equal.
        public static int Range(int min, int max) { return min < max ? generator.Next(min, max) : min; }
        // min and max both included.
        public static float Range(float min, float max) { return min + (max - min) * value; }
    }
}
