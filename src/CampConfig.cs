/*
 * Declares the menu's campfire settings as static BepInEx config entries and registers them all
 * through Bind, in one "5 - Fogueira" section of the given ConfigFile, each with a default and a
 * bilingual description. Other code reads the entries' Value directly; CameraBlur.Suppress, for
 * instance, checks SharpCamera on each call. Bind has to run before any of those reads, because
 * the fields have no initial value.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimMenu;

internal static class CampConfig
{
    /// <summary>
    /// Each field stays null until Bind assigns it, so reading Value earlier throws a
    /// NullReferenceException.
    /// </summary>
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<int> MaxSeats;
    internal static ConfigEntry<float> SeatRadius;
    internal static ConfigEntry<float> SeatArc;
    internal static ConfigEntry<float> CameraDistance;
    internal static ConfigEntry<float> CameraHeight;
    internal static ConfigEntry<float> CameraSmooth;
    internal static ConfigEntry<float> FocusDuration;
    internal static ConfigEntry<float> FocusDistance;
    internal static ConfigEntry<Color> NameColor;
    internal static ConfigEntry<Color> SelectedColor;
    internal static ConfigEntry<Color> SeatedColor;
    internal static ConfigEntry<int> NameSize;
    internal static ConfigEntry<bool> ShowRoster;
    internal static ConfigEntry<bool> SharpCamera;
    internal static ConfigEntry<string> RosterTitle;
    internal static ConfigEntry<string> RosterHint;
    internal static ConfigEntry<bool> ShowOnMainMenu;

    /// <summary>
    /// Renaming a section or key makes BepInEx bind a new entry, so a value saved under the old
    /// name is no longer read and the default applies.
    /// </summary>
    internal static void Bind(ConfigFile cfg)
    {
        Enabled = cfg.Bind("5 - Fogueira", "Enabled", true,
            "Seleção de personagem na fogueira / Campfire character selection");
        // AcceptableValueRange makes BepInEx clamp out-of-range values, so a saved 12 becomes 8
        // and a saved 0 becomes 1.
        MaxSeats = cfg.Bind("5 - Fogueira", "MaxSeats", 4, new ConfigDescription(
            "Quantos personagens (do topo da lista) sentam na fogueira / How many characters (top of the list) sit at the campfire",
            new AcceptableValueRange<int>(1, 8)));
        SeatRadius = cfg.Bind("5 - Fogueira", "SeatRadius", 2.3f,
            "Distância dos personagens até a fogueira (m) / Distance from the campfire (m)");
        // The arc is measured to each side of the centre, so the 62 default spans about 124
        // degrees in total.
        SeatArc = cfg.Bind("5 - Fogueira", "SeatArc", 62f, new ConfigDescription(
            "Abertura do arco de assentos (graus pra cada lado) / Seat arc (degrees to each side)",
            new AcceptableValueRange<float>(10f, 170f)));
        // A multiplier rather than a distance in metres, so the default 1 leaves the base distance
        // unchanged.
        CameraDistance = cfg.Bind("5 - Fogueira", "CameraDistance", 1f, new ConfigDescription(
            "Multiplicador da distância da câmera / Camera distance multiplier",
            new AcceptableValueRange<float>(0.5f, 2.5f)));
        CameraHeight = cfg.Bind("5 - Fogueira", "CameraHeight", 1.7f,
            "Altura da câmera (m) / Camera height (m)");
        CameraSmooth = cfg.Bind("5 - Fogueira", "CameraSmooth", 3.5f,
            "Suavidade da câmera (maior = mais rápido) / Camera smoothing (higher = faster)");
        FocusDuration = cfg.Bind("5 - Fogueira", "FocusDuration", 1.3f,
            "Duração da câmera indo até o personagem (s) / Camera move duration to the character (s)");
        FocusDistance = cfg.Bind("5 - Fogueira", "FocusDistance", 2.1f,
            "Distância da câmera no close (m) / Close-up camera distance (m)");
        NameColor = cfg.Bind("5 - Fogueira", "NameColor", new Color(0.88f, 0.88f, 0.88f, 0.9f),
            "Cor do nome em cima da cabeça / Name color above the head");
        SelectedColor = cfg.Bind("5 - Fogueira", "SelectedColor", new Color(1f, 0.78f, 0.35f, 1f),
            "Cor do nome selecionado / Selected name color");
        SeatedColor = cfg.Bind("5 - Fogueira", "SeatedColor", new Color(1f, 0.62f, 0.2f, 0.9f),
            "Cor do losango dos que sentam na fogueira (lista) / Diamond color of seated characters (list)");
        // Clamped to 12 through 72; the default is 30.
        NameSize = cfg.Bind("5 - Fogueira", "NameSize", 30, new ConfigDescription(
            "Tamanho do nome em cima da cabeça / Name size above the head",
            new AcceptableValueRange<int>(12, 72)));
        ShowRoster = cfg.Bind("5 - Fogueira", "ShowRoster", true,
            "Mostra a lista de personagens à direita / Show the character list on the right");
        ShowOnMainMenu = cfg.Bind("5 - Fogueira", "ShowOnMainMenu", true,
            "Personagens sentados na fogueira no menu principal / Characters sitting at the campfire on the main menu");
        // The empty-string default stands for "no override", as the description says, and it is
        // not a title to show.
        RosterTitle = cfg.Bind("5 - Fogueira", "RosterTitle", "",
            "Título da lista (vazio = usa o arquivo de tradução) / List title (empty = uses the translation file)");
        RosterHint = cfg.Bind("5 - Fogueira", "RosterHint", "",
            "Dica embaixo da lista, {0} = assentos, \\n quebra linha (vazio = usa o arquivo de tradução) / Hint below the list, {0} = seats, \\n = new line (empty = uses the translation file)");
        // Setting this to false makes CameraBlur.Suppress call Restore and return, which puts back
        // the captured profile and depth-of-field state.
        SharpCamera = cfg.Bind("5 - Fogueira", "SharpCamera", true,
            "Desliga o desfoque (Depth of Field / motion blur) na fogueira / Disables blur (Depth of Field / motion blur) at the campfire");
    }
}
