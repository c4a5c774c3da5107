/*
 * Declares the unified menu style settings and binds them under the "10 - Visual" section of the
 * plugin's config file. The entries stay null until Bind is called.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimMenu;

// Item 10: estilo unificado do menu.
internal static class SkinConfig
{
    internal static ConfigEntry<bool> Enabled;
    /// <summary>
    /// Colors are RGBA in 0..1, so alpha sets how see-through they are. PanelColor's default alpha
    /// of 0.82 matches the literal background of the welcome panel in MainMenuDecor, which doesn't
    /// read this entry.
    /// </summary>
    internal static ConfigEntry<Color> PanelColor;
    internal static ConfigEntry<Color> TitleColor;
    internal static ConfigEntry<Color> TextColor;
    /// <summary>
    /// Button defaults are mostly transparent fills: white at 0.07 alpha normally, and warm gold at
    /// 0.22 on hover.
    /// </summary>
    internal static ConfigEntry<Color> ButtonColor;
    internal static ConfigEntry<Color> ButtonHoverColor;
    internal static ConfigEntry<bool> Separators;
    internal static ConfigEntry<bool> HoverEffects;
    internal static ConfigEntry<bool> NamePlate;
    /// <summary>
    /// Off by default; it only logs the menu structure, for debugging.
    /// </summary>
    internal static ConfigEntry<bool> DumpUi;

    /// <summary>
    /// Has to run before any of these entries is read, since each one stays null until bound here.
    /// </summary>
    internal static void Bind(ConfigFile cfg)
    {
        Enabled = cfg.Bind("10 - Visual", "Enabled", true, "Estilo escuro arredondado em todo o menu (painéis, botões, textos) / Dark rounded style across the whole menu (panels, buttons, texts)");
        PanelColor = cfg.Bind("10 - Visual", "PanelColor", new Color(0.01f, 0.01f, 0.01f, 0.82f), "Cor dos painéis / Panel color");
        TitleColor = cfg.Bind("10 - Visual", "TitleColor", new Color(0.95f, 0.8f, 0.4f, 1f), "Cor dos títulos e do texto com o mouse em cima / Title and hovered text color");
        TextColor = cfg.Bind("10 - Visual", "TextColor", new Color(0.85f, 0.82f, 0.75f, 1f), "Cor dos textos / Text color");
        ButtonColor = cfg.Bind("10 - Visual", "ButtonColor", new Color(1f, 1f, 1f, 0.07f), "Fundo dos botões / Button background");
        ButtonHoverColor = cfg.Bind("10 - Visual", "ButtonHoverColor", new Color(1f, 0.78f, 0.35f, 0.22f), "Fundo dos botões com o mouse em cima / Button background on hover");
        Separators = cfg.Bind("10 - Visual", "Separators", true, "Risco com losango embaixo dos títulos e do nome do personagem / Ornament line under titles and the character name");
        HoverEffects = cfg.Bind("10 - Visual", "HoverEffects", true, "Efeito ao passar o mouse e ao clicar nos botões / Hover and click effect on buttons");
        NamePlate = cfg.Bind("10 - Visual", "NamePlate", true, "Fundo escuro atrás do nome do personagem, emendado na barra de baixo / Dark backdrop behind the character name, joined to the bottom bar");
        DumpUi = cfg.Bind("10 - Visual", "DumpUi", false, "Debug: loga a estrutura da interface do menu / Debug: logs the menu UI structure");
    }
}
