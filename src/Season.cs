/*
 * Defines the three season selection modes and the four menu seasons that the texture painter
 * recolors for.
 */
using BepInEx.Configuration;


using UnityEngine;

namespace ValheimMenu
{
    public enum SeasonMode
    {
        Off,
        Fixed,
        RealDate,
    }

    public enum MenuSeason
    {
        Spring,
        Summer,
        Fall,
        Winter,
    }
}
