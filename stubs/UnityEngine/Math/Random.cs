// Stand-in for Unity's Random (System.Random underneath, not the engine).
namespace UnityEngine
{
    public sealed class Random
    {
        static readonly System.Random Rng = new System.Random();

        Random()
        {
        }

        public static float value => (float)Rng.NextDouble();
    }
}
