/*
 * Keeps a user-chosen display order for player profiles, saved as one key per line in a text file
 * under the BepInEx config folder. Key names a profile by its private filename field, read through
 * Harmony, and falls back to the display name. Ordered puts profiles whose key is in the saved
 * list first, in saved order, then adds the rest in their incoming order. That result is cached
 * per source list instance, count and version. Save replaces the in-memory keys, bumps the version
 * and writes the file, while Invalidate only bumps the version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;

namespace ValheimMenu
{
    // Ordem da lista de votos (não mexe na ordem de seleção dos perfis).
    internal static class RosterOrder
    {
        /// <summary>
        /// Null when the field lookup throws, in which case Key uses GetName for every profile.
        /// </summary>
        static readonly AccessTools.FieldRef<PlayerProfile, string> FilenameRef = SafeFilename();
        static List<string> _keys; // nomes de arquivo na ordem salva; null = não carregado
        static int _version; // muda quando a ordem salva muda (invalida cache)
        /// <summary>
        /// Starting at -1 means the first Ordered call can never hit the cache.
        /// </summary>
        static int _cacheCount = -1, _cacheVersion = -1;
        static List<PlayerProfile> _cacheSource, _cacheResult = new List<PlayerProfile>();

        static string FilePath
        {
            get { return Path.Combine(BepInEx.Paths.ConfigPath, "ValheimMenu", "roster_order.txt"); }
        }

        static AccessTools.FieldRef<PlayerProfile, string> SafeFilename()
        {
            try { return AccessTools.FieldRefAccess<PlayerProfile, string>("m_filename"); }
            catch { return null; }
        }

        internal static string Key(PlayerProfile p)
        {
            string f = null;
            try { if (FilenameRef != null) f = FilenameRef(p); } catch { }
            // An empty filename counts as missing, so the profile name becomes the key.
            return !String.IsNullOrEmpty(f) ? f : p.GetName();
        }

        static List<string> Keys()
        {
            // The file is read only once; after that only Save replaces the list.
            if (_keys != null) return _keys;
            _keys = new List<string>();
            try
            {
                // Lines are trimmed and blank ones are dropped; a read failure leaves the list
                // empty, so profiles keep their incoming order.
                if (File.Exists(FilePath))
                    _keys.AddRange(File.ReadAllLines(FilePath).Select(l => l.Trim())
                                       .Where(l => l.Length > 0));
            }
            catch (Exception e) { Plugin.Log.LogWarning("[Lista] não leu ordem: " + e.Message); }
            return _keys;
        }

        internal static List<PlayerProfile> Ordered(List<PlayerProfile> profiles)
        {
            if (profiles == null) return new List<PlayerProfile>();
            // A reorder in place that keeps the same count returns the stale result unless
            // Invalidate is called first.
            if (ReferenceEquals(profiles, _cacheSource) && profiles.Count == _cacheCount
                && _cacheVersion == _version)
                return _cacheResult;
            var result = new List<PlayerProfile>();
            var byKey = new Dictionary<string, PlayerProfile>();
            // If two profiles share a key, the later one wins.
            foreach (var p in profiles) byKey[Key(p)] = p;
            foreach (var k in Keys())
            {
                PlayerProfile p;
                // With saved keys [b, a] and profiles [a, b, c], this gives [b, a], and c is added
                // next: [b, a, c].
                if (byKey.TryGetValue(k, out p) && !result.Contains(p)) result.Add(p);
            }
            foreach (var p in profiles) if (!result.Contains(p)) result.Add(p); // novos no fim
            _cacheSource = profiles;
            _cacheCount = profiles.Count;
            _cacheVersion = _version;
            _cacheResult = result;
            return result;
        }

        internal static void Invalidate()
        {
            _version++;
        }

        internal static void Save(IEnumerable<PlayerProfile> ordered)
        {
            // Memory is updated before the write, so the new order holds for the session even if
            // writing fails.
            _keys = ordered.Select(Key).ToList();
            _version++;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, _keys);
            }
            catch (Exception e) { Plugin.Log.LogWarning("[Lista] não salvou ordem: " + e.Message); }
        }
    }
}
