/*
 * Declares the settings for the title-screen decorations and binds them to the plugin's config
 * file in four sections: logo, Discord image, welcome panel and hiding of menu items. The entries
 * stay null until Bind runs, so Bind has to be called before MainMenuDecor starts updating.
 * MainMenuDecor reads most of them every frame, so edits apply live. The logo and hide entries are
 * read only during its short re-apply window after the menu opens.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimMenu;

// Decorações do menu principal: logo trocada + comunidade (Discord) + boas-vindas.
// Itens 6-9: customização da própria aba.
internal static class DecorConfig
{
    /// <summary>
    /// Enabled, Width and OffsetY are read only during MainMenuDecor's re-apply passes. Pulse is
    /// read every frame, but it only has an effect once the custom logo sprite is in place.
    /// </summary>
    internal static ConfigEntry<bool> LogoEnabled;
    internal static ConfigEntry<float> LogoWidth;
    internal static ConfigEntry<float> LogoOffsetY;
    internal static ConfigEntry<bool> LogoPulse;

    internal static ConfigEntry<bool> DiscordEnabled;
    /// <summary>
    /// Read at click time and trimmed; an empty or whitespace-only value means a click only plays
    /// the sound.
    /// </summary>
    internal static ConfigEntry<string> DiscordUrl;
    internal static ConfigEntry<float> DiscordWidth;
    /// <summary>
    /// X is the gap from the right edge and Y the gap from the bottom. The image is anchored at the
    /// bottom-right, so the default (40, 75) becomes anchoredPosition (-40, 75).
    /// </summary>
    internal static ConfigEntry<Vector2> DiscordMargin;
    internal static ConfigEntry<bool> DiscordPulse;

    internal static ConfigEntry<bool> WelcomeEnabled;
    internal static ConfigEntry<string> WelcomeTitle;
    internal static ConfigEntry<string> WelcomeMessage;
    /// <summary>
    /// Used unchanged as the panel's sizeDelta, so X is the width and Y the height.
    /// </summary>
    internal static ConfigEntry<Vector2> WelcomeSize;
    internal static ConfigEntry<Vector2> WelcomeMargin;

    /// <summary>
    /// These only ever deactivate objects, so switching one back off does not re-show an item that
    /// was already hidden.
    /// </summary>
    internal static ConfigEntry<bool> HideModdedWarning;
    internal static ConfigEntry<bool> HideMerchStore;
    internal static ConfigEntry<bool> HideChangelog;

    /// <summary>
    /// Section and key names identify each stored value, so renaming one makes it bind as a new
    /// entry with its default.
    /// </summary>
    internal static void Bind(ConfigFile cfg)
    {
        // "6 - Logo"
        LogoEnabled = cfg.Bind("6 - Logo", "Enabled", true, "Troca a logo por config/ValheimMenu/logo.png (sem o arquivo fica a original; desligar vale ao recarregar o menu) / Replaces the logo with config/ValheimMenu/logo.png (no file = original logo; turning off applies on menu reload)");
        LogoWidth = cfg.Bind("6 - Logo", "Width", 760f, "Largura da logo (altura proporcional) / Logo width (height keeps aspect)");
        LogoOffsetY = cfg.Bind("6 - Logo", "OffsetY", 0f, "Desloca a logo na vertical (positivo = sobe) / Vertical offset (positive = up)");
        LogoPulse = cfg.Bind("6 - Logo", "Pulse", true, "Pulso suave na logo / Gentle pulse on the logo");

        // "7 - Discord"
        DiscordEnabled = cfg.Bind("7 - Discord", "Enabled", true, "Imagem do Discord no canto inferior direito: config/ValheimMenu/discord.png (sem o arquivo não aparece) / Discord image at the bottom right: config/ValheimMenu/discord.png (hidden without the file)");
        DiscordUrl = cfg.Bind("7 - Discord", "InviteUrl", "", "Link de convite (https://discord.gg/...), vazio = sem clique / Invite link, empty = not clickable");
        DiscordWidth = cfg.Bind("7 - Discord", "Width", 300f, "Largura da imagem do Discord / Discord image width");
        DiscordMargin = cfg.Bind("7 - Discord", "Position", new Vector2(40f, 75f), "Distância da borda direita / de baixo — Distance from the right / bottom edge");
        DiscordPulse = cfg.Bind("7 - Discord", "Pulse", true, "Pulso suave na imagem do Discord / Gentle pulse on the Discord image");

        // "8 - Boas-vindas"
        WelcomeEnabled = cfg.Bind("8 - Boas-vindas", "Enabled", true, "Painel de boas-vindas à esquerda do menu principal / Welcome panel on the left of the main menu");
        WelcomeTitle = cfg.Bind("8 - Boas-vindas", "Title", "", "Título (vazio = texto padrão PT/EN) / Title (empty = default PT/EN text)");
        WelcomeMessage = cfg.Bind("8 - Boas-vindas", "Message", "", "Mensagem, use \\n pra quebrar linha (vazio = texto padrão PT/EN) / Message, use \\n for new lines (empty = default PT/EN text)");
        WelcomeSize = cfg.Bind("8 - Boas-vindas", "Size", new Vector2(360f, 420f), "Largura / altura do painel — Panel width / height");
        WelcomeMargin = cfg.Bind("8 - Boas-vindas", "Position", new Vector2(40f, 160f), "Distância da borda esquerda / de baixo — Distance from the left / bottom edge");

        // "9 - Esconder"
        HideModdedWarning = cfg.Bind("9 - Esconder", "HideModdedWarning", true, "Esconde o aviso de versão modificada / Hides the modded version warning");
        HideMerchStore = cfg.Bind("9 - Esconder", "HideMerchStore", true, "Esconde o link Merch Store / Hides the Merch Store link");
        HideChangelog = cfg.Bind("9 - Esconder", "HideChangelog", false, "Esconde o changelog / Hides the changelog");
    }
}
