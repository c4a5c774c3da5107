/*
 * Supplies UI strings. Each uses its configured value when that is not blank, and otherwise a
 * Portuguese or English default chosen from the game's selected language, which is read through
 * reflection and cached. Pick does that choice for every string, and RosterHint and WelcomeMessage
 * also turn a literal backslash-n into a line break.
 */
using HarmonyLib;

using System;
using System.Reflection;

namespace ValheimMenu
{
    internal static class Texts
    {
        /// <summary>
        /// Stays null until a non-empty language name has been read.
        /// </summary>
        private static bool? _pt;

        internal static bool Portuguese
        {
            get
            {
                if (!_pt.HasValue)
                {
                    string language = null;
                    try
                    {
                        // Looks up the Localization type by name, takes its instance from an
                        // "instance" property or an "m_instance" field, and calls
                        // GetSelectedLanguage on it. Any exception is swallowed.
                        var locType = AccessTools.TypeByName("Localization");
                        var instance = locType == null ? null
                            : AccessTools.Property(locType, "instance")?.GetValue(null)
                              ?? AccessTools.Field(locType, "m_instance")?.GetValue(null);
                        MethodInfo get = locType == null ? null : AccessTools.Method(locType, "GetSelectedLanguage");
                        if (instance != null && get != null) language = get.Invoke(instance, null) as string;
                    }
                    catch { }
                    // An empty result is not cached, so later accesses try again and return
                    // English defaults meanwhile.
                    if (string.IsNullOrEmpty(language)) return false;
                    // Any language name starting with "Portuguese", ignoring case, selects
                    // Portuguese.
                    _pt = language.StartsWith("Portuguese", StringComparison.OrdinalIgnoreCase);
                }
                return _pt.Value;
            }
        }

        internal static string Pick(string configured, string pt, string en)
        {
            // A whitespace-only configured value counts as unset.
            return string.IsNullOrWhiteSpace(configured) ? (Portuguese ? pt : en) : configured;
        }

        internal static string RosterTitle
        {
            get { return Pick(CampConfig.RosterTitle.Value, "LISTA DE PERSONAGENS", "CHARACTERS"); }
        }

        internal static string RosterHint(int seats)
        {
            string raw = Pick(CampConfig.RosterHint.Value,
                "Arraste um nome para reordenar\n<color=#FFB35A>◆</color> os {0} primeiros sentam na fogueira",
                "Drag a name to reorder\n<color=#FFB35A>◆</color> the first {0} sit at the campfire");
            // Config values hold a literal backslash-n, which is turned into a real line break
            // here.
            raw = raw.Replace(@"\n", "\n");
            // {0} becomes the seat count; a format string with bad braces is returned without
            // substitution.
            try { return string.Format(raw, seats); } catch (FormatException) { return raw; }
        }

        internal static string WelcomeTitle
        {
            get { return Pick(DecorConfig.WelcomeTitle.Value, "Bem-vindo, viking!", "Welcome, viking!"); }
        }

        internal static string WelcomeMessage
        {
            get
            {
                return Pick(DecorConfig.WelcomeMessage.Value,
                    "Escolha seu personagem na fogueira e prepare-se para a jornada.\n\n" +
                    "Edite este texto em BepInEx/config/ValheimMenu/ValheimMenu.cfg.",
                    "Pick your character at the campfire and get ready for the journey.\n\n" +
                    "Edit this text in BepInEx/config/ValheimMenu/ValheimMenu.cfg.").Replace(@"\n", "\n");
            }
        }
    }
}
