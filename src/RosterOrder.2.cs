/*
 * Keeps a per-device custom order for character profiles and saves it as one key per line in a
 * text file. A profile's key is its file name, read by reflection, or its name if that fails.
 * Ordered lists profiles found in the saved keys first, in saved order, then the rest in their
 * given order. It caches the result until the list instance, its count or the version changes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;

namespace ValheimMenu
{
    // Ordem personalizada das fichas (arrastar na lista). Salva em BepInEx/config/ValheimMenu/roster_order.txt
    // (cosmético, por dispositivo). Chave = o nome do .fch (ignora renomeação). Reordenar só muda a ordem da lista.
    internal static class RosterOrder
    {
        /// <summary>
        /// Null when the field lookup fails, so Key falls back to the profile name.
        /// </summary>
        static readonly AccessTools.FieldRef<PlayerProfile, string> FilenameRef = SafeFilename();

        static AccessTools.FieldRef<PlayerProfile, string> SafeFilename()
        { try { return AccessTools.FieldRefAccess<PlayerProfile, string>("m_filename"); } catch { return null; } }

        static string FilePath => Path.Combine(Paths.ConfigPath, "ValheimMenu", "roster_order.txt");
        static List<string> _keys;
        static int _version;
        /// <summary>
        /// The cache is checked by list reference and count, so an in-place edit that keeps the
        /// count needs Invalidate to take effect.
        /// </summary>
        static List<PlayerProfile> _cacheSource; static int _cacheCount = -1, _cacheVersion = -1; static List<PlayerProfile> _cacheResult = new List<PlayerProfile>();

        internal static string Key(PlayerProfile p)
        {
            string fn = null; try { fn = FilenameRef?.Invoke(p); } catch { }
            return string.IsNullOrEmpty(fn) ? p.GetName() : fn;
        }
        static List<string> Keys()
        {
            // Loaded once; if the read fails, the list stays empty and Ordered keeps the input
            // order.
            if (_keys != null) return _keys;
            _keys = new List<string>();
            try { if (File.Exists(FilePath)) _keys.AddRange(File.ReadAllLines(FilePath).Select(l => l.Trim()).Where(l => l.Length > 0)); }
            catch (System.Exception e) { Plugin.Log.LogWarning("[Lista] não leu ordem: " + e.Message); }
            return _keys;
        }

        internal static List<PlayerProfile> Ordered(List<PlayerProfile> profiles)
        {
            if (profiles == null) return new List<PlayerProfile>();
            if (ReferenceEquals(profiles, _cacheSource) && profiles.Count == _cacheCount && _cacheVersion == _version)
                return _cacheResult;
            var result = new List<PlayerProfile>();
            var bykey = new Dictionary<string, PlayerProfile>();
            // Profiles sharing a key: the last one wins here, and the others are appended by the
            // final loop.
            foreach (var p in profiles) bykey[Key(p)] = p;
            foreach (var k in Keys())
                if (bykey.TryGetValue(k, out var p) && !result.Contains(p)) result.Add(p);
            foreach (var p in profiles) if (!result.Contains(p)) result.Add(p);
            _cacheSource = profiles; _cacheCount = profiles.Count; _cacheVersion = _version; _cacheResult = result;
            return result;
        }

        internal static void Invalidate() => _version++;

        internal static void Save(IEnumerable<PlayerProfile> ordered)
        {
            _keys = ordered.Select(Key).ToList();
            // The cached order is rebuilt even if writing the file fails.
            _version++;
            try { Directory.CreateDirectory(Path.GetDirectoryName(FilePath)); File.WriteAllLines(FilePath, _keys); }
            catch (System.Exception e) { Plugin.Log.LogWarning("[Lista] não salvou ordem: " + e.Message); }
        }
    }
}
