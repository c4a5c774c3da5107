using BepInEx.Configuration;
using UnityEngine;

namespace ValheimMenu;

/// <summary>
/// Settings for the campfire selection; all entries share the "5 - Fogueira" section and are null
/// until Bind runs.
/// </summary>
internal static class CampConfig
{
    // 5 - Fogueira de acampamento / Campfire character selection
    internal static ConfigEntry<bool> Enabled;              // Ativa a cena de fogueira na seleção de personagem / Enable the campfire character-select scene
    /// <summary>
    /// Clamped to 1..8; seats are taken from the top of the character list.
    /// </summary>
    internal static ConfigEntry<int> MaxSeats;              // Quantos personagens (do topo da lista) sentam na fogueira / How many characters (top of the list) sit around the campfire
    internal static ConfigEntry<float> SeatRadius;          // Distância dos personagens até a fogueira (m) / Distance from the campfire to each character (m)
    /// <summary>
    /// Degrees to each side of the camera view, clamped to 10..170, so the full spread is twice the
    /// value: the default 62 gives 124 degrees.
    /// </summary>
    internal static ConfigEntry<float> SeatArc;             // Abertura do arco de assentos para cada lado do olhar da câmera (graus) / Seat arc each side of the camera view (degrees)
    /// <summary>
    /// Multiplies the base camera distance; clamped to 0.5..2.5.
    /// </summary>
    internal static ConfigEntry<float> CameraDistance;      // Multiplicador da distância da câmera / Camera distance multiplier
    internal static ConfigEntry<float> CameraHeight;        // Altura da câmera (m) / Camera height (m)
    /// <summary>
    /// Higher values converge faster, the opposite of what the word smoothing suggests.
    /// </summary>
    internal static ConfigEntry<float> CameraSmooth;        // Suavidade da câmera (maior = mais rápido) / Camera smoothing (higher = faster)
    internal static ConfigEntry<float> FocusDuration;       // Duração do movimento da câmera indo até o personagem em foco (s) / Camera move duration to the focused character (s)
    internal static ConfigEntry<float> FocusDistance;       // Distância da câmera em close no personagem (m) / Camera close-up distance on the character (m)
    internal static ConfigEntry<Color> NameColor;           // Cor do nome em cima da cabeça / Name color above the head
    internal static ConfigEntry<Color> SelectedColor;       // Cor do nome do personagem selecionado (seguindo o que marcar na lista) / Selected character's name color
    internal static ConfigEntry<Color> SeatedColor;         // Cor do losango antes do nome na lista, de quem está sentando na fogueira / Diamond color before the name in the list, for characters seated at the campfire
    internal static ConfigEntry<int> NameSize;              // Tamanho do nome em cima da cabeça / Name size above the head
    internal static ConfigEntry<bool> ShowRoster;           // Mostra a lista de personagens à direita / Show the character list on the right
    internal static ConfigEntry<bool> SharpCamera;          // Desliga o desfoque (Depth of Field / motion blur) da cena de fogueira / Disable blur (Depth of Field / motion blur) during the campfire scene
    /// <summary>
    /// Empty string means the title is chosen automatically in Portuguese or English.
    /// </summary>
    internal static ConfigEntry<string> RosterTitle;           // Título em cima da lista de personagens (vazio = automático PT/EN) / Title above the roster (empty = automatic PT/EN)
    /// <summary>
    /// {0} is replaced with the seat count and a literal \n becomes a line break; empty means
    /// automatic text.
    /// </summary>
    internal static ConfigEntry<string> RosterHint;            // Texto da dica embaixo da lista, {0} vira o número de assentos, \n quebra linha (vazio = automático PT/EN) / Hint below the roster, {0} = seat count, \n = line break (empty = automatic PT/EN)
    internal static ConfigEntry<bool> ShowOnMainMenu;          // Personagens sentados na fogueira aparecem no menu principal também / Campfire characters also sit at the main menu

    /// <summary>
    /// Must run before any code reads these entries; unlike the ranged entries, the plain float
    /// settings have no value range enforced.
    /// </summary>
    internal static void Bind(ConfigFile cfg)
    {
        Enabled = cfg.Bind("5 - Fogueira", "Enabled", true, "Seleção de personagem na fogueira / Campfire character selection");
        // BepInEx clamps values outside the acceptable range read from the config file.
        MaxSeats = cfg.Bind("5 - Fogueira", "MaxSeats", 4,
            new ConfigDescription("Quantos personagens (do topo da lista) sentam na fogueira / How many characters (top of the list) sit at the campfire",
                new AcceptableValueRange<int>(1, 8)));
        SeatRadius = cfg.Bind("5 - Fogueira", "SeatRadius", 2.3f, "Distância dos personagens até a fogueira (m) / Distance from the campfire (m)");
        SeatArc = cfg.Bind("5 - Fogueira", "SeatArc", 62f, new ConfigDescription(
            "Abertura do arco de assentos (graus pra cada lado) / Seat arc (degrees to each side)",
            new AcceptableValueRange<float>(10f, 170f)));
        CameraDistance = cfg.Bind("5 - Fogueira", "CameraDistance", 1.0f,
            new ConfigDescription("Multiplicador da distância da câmera / Camera distance multiplier",
                new AcceptableValueRange<float>(0.5f, 2.5f)));
        CameraHeight = cfg.Bind("5 - Fogueira", "CameraHeight", 1.7f, "Altura da câmera (m) / Camera height (m)");
        CameraSmooth = cfg.Bind("5 - Fogueira", "CameraSmooth", 3.5f, "Suavidade da câmera (maior = mais rápido) / Camera smoothing (higher = faster)");
        FocusDuration = cfg.Bind("5 - Fogueira", "FocusDuration", 1.3f, "Duração da câmera indo até o personagem (s) / Camera move duration to the character (s)");
        FocusDistance = cfg.Bind("5 - Fogueira", "FocusDistance", 2.1f, "Distância da câmera no close (m) / Close-up camera distance (m)");
        NameColor = cfg.Bind("5 - Fogueira", "NameColor",
            new Color(0.88f, 0.88f, 0.88f, 0.9f), "Cor do nome em cima da cabeça / Name color above the head");
        SelectedColor = cfg.Bind("5 - Fogueira", "SelectedColor",
            new Color(1f, 0.78f, 0.35f, 1f), "Cor do nome selecionado / Selected name color");
        SeatedColor = cfg.Bind("5 - Fogueira", "SeatedColor",
            new Color(1f, 0.62f, 0.2f, 0.9f), "Cor do losango dos que sentam na fogueira (lista) / Diamond color of seated characters (list)");
        // Clamped to 12..72.
        NameSize = cfg.Bind("5 - Fogueira", "NameSize", 30,
            new ConfigDescription("Tamanho do nome em cima da cabeça / Name size above the head",
                new AcceptableValueRange<int>(12, 72)));
        ShowRoster = cfg.Bind("5 - Fogueira", "ShowRoster", true, "Mostra a lista de personagens à direita / Show the character list on the right");
        ShowOnMainMenu = cfg.Bind("5 - Fogueira", "ShowOnMainMenu", true, "Personagens sentados na fogueira no menu principal / Characters sitting at the campfire on the main menu");
        RosterTitle = cfg.Bind("5 - Fogueira", "RosterTitle", "", "Título da lista (vazio = automático PT/EN) / List title (empty = automatic PT/EN)");
        RosterHint = cfg.Bind("5 - Fogueira", "RosterHint", "",
            "Dica embaixo da lista, {0} = assentos, \\n quebra linha (vazio = automático) / Hint below the list, {0} = seats, \\n = new line (empty = automatic)");
        // Read on every Suppress call, so changing it takes effect without restarting.
        SharpCamera = cfg.Bind("5 - Fogueira", "SharpCamera", true, "Desliga o desfoque (Depth of Field / motion blur) na fogueira / Disables blur (Depth of Field / motion blur) at the campfire");
    }
}
