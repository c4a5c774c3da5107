// Stand-in for the game's Heightmap: biomes, their ground colours, and a ground that colours itself on load.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    public enum Biome
    {
        Meadows,
        Swamp,
        Mountain,
        BlackForest,
        Plains,
        Mistlands,
    }

    internal Biome m_biome = Biome.Meadows;
    internal Color32 m_color;

    // The ground takes its biome's colour when the scene wakes it.
    void Awake()
    {
        m_color = GetBiomeColor(m_biome);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Color32 GetBiomeColor(Heightmap.Biome biome)
    {
        switch (biome)
        {
            case Biome.Meadows: return new Color32(92, 140, 52, 255);
            case Biome.Swamp: return new Color32(84, 78, 44, 255);
            case Biome.Mountain: return new Color32(224, 230, 238, 255);
            case Biome.BlackForest: return new Color32(46, 70, 36, 255);
            case Biome.Plains: return new Color32(170, 160, 78, 255);
            default: return new Color32(70, 90, 80, 255);
        }
    }

    internal override string Describe() => m_biome + " ground " + m_color;
}
