// Stand-in for the game's Heightmap: biomes and their ground colours.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Color32 GetBiomeColor(Heightmap.Biome biome)
    {
        return biome == Biome.Mountain ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
    }
}
