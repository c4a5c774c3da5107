/*
 * Paints the configured menu materials for the current season and, in winter, swaps rock moss for
 * a snow tile. For every changed property it keeps the first original texture so Restore can put
 * it back. Apply and Restore work as a pair through two backup maps: Apply fills them, while
 * Restore writes them back and clears them. Refresh runs both in turn, so a config change repaints
 * from the originals, but only while the menu patches have InMenu set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace ValheimMenu
{
    // -------------------------------------------------------------------------
    // Aplica/restaura no menu. Materiais com ID negativo (instancias)
    // nao sao mexidos.
    // -------------------------------------------------------------------------
    static class SeasonManager
    {
        /// <summary>
        /// For each material, this holds the original texture of every property changed through
        /// SetTexture, keyed by property name.
        /// </summary>
        static readonly Dictionary<Material, Dictionary<string, Texture>> _texBackup =
            new Dictionary<Material, Dictionary<string, Texture>>();
        /// <summary>
        /// This holds the original mainTexture of each painted material, kept apart from the
        /// named-property map.
        /// </summary>
        static readonly Dictionary<Material, Texture> _mainBackup = new Dictionary<Material, Texture>();
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        static readonly int MossTexId = Shader.PropertyToID("_MossTex");
        static readonly int TerrainColorTexId = Shader.PropertyToID("_TerrainColorTex");
        // texturas de musgo que nao sao trocadas por neve
        static readonly HashSet<string> SkipMoss = new HashSet<string> { "Ash_d", "pillar_snow_d2" };

        internal static bool InMenu;

        // reaplica quando a config muda (so no menu)
        internal static void Refresh()
        {
            if (!InMenu) return;
            Restore();
            Apply();
        }

        internal static void Apply()
        {
            if (!Plugin.Enabled) return;
            MenuSeason season = Plugin.CurrentSeason;
            HashSet<string> names = SeasonPainter.MaterialSet();
            bool dump = Plugin.DumpMaterials.Value;
            bool doRocks = season == MenuSeason.Winter && Plugin.SnowOnRocks.Value;
            Stopwatch sw = Stopwatch.StartNew();

            int painted = 0, rocks = 0;
            foreach (Material mat in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (mat == null || mat.GetInstanceID() < 0) continue; // instancia: nao mexe
                // Any "(Instance)" suffix and surrounding spaces are stripped before matching
                // against the configured names.
                string baseName = mat.name.Replace("(Instance)", "").Trim();

                if (dump && mat.HasProperty(MainTexId) && mat.mainTexture != null)
                    Plugin.Log.LogInfo("[Dump] " + baseName + " | tex=" + mat.mainTexture.name
                        + " | shader=" + (mat.shader != null ? mat.shader.name : ""));

                if (names.Contains(baseName) && mat.HasProperty(MainTexId))
                {
                    Texture src;
                    // If Apply runs again before Restore, the backed-up original is used as the
                    // paint source. The season is therefore painted from the unpainted texture and
                    // never on top of an earlier result.
                    Texture orig = _mainBackup.TryGetValue(mat, out src) ? src : mat.mainTexture;
                    Texture2D tex = SeasonPainter.Get(baseName, orig, season);
                    if (tex != null)
                    {
                        // The backup is written only after a texture was produced, and only once,
                        // so the first original survives repeated calls.
                        if (!_mainBackup.ContainsKey(mat)) _mainBackup[mat] = orig;
                        // The painted texture takes the original's wrap, filter, aniso and mip
                        // bias so it samples the same way.
                        CopySampler(orig, tex);
                        mat.mainTexture = tex;
                        painted++;
                        // grama: a _TerrainColorTex sobrepoe a textura e tampa a mudanca de cor,
                        // entao desliga na variante pintada (o backup restaura depois)
                        if (SeasonPainter.Classify(baseName) == SurfaceKind.Grass && mat.HasProperty(TerrainColorTexId))
                        {
                            Backup(mat, "_TerrainColorTex");
                            mat.SetTexture(TerrainColorTexId, null);
                        }
                        if (dump) Plugin.Log.LogInfo("[Pintado] " + baseName + " -> " + tex.name);
                    }
                }

                // This runs for any material with a moss slot, whether or not it is in the
                // painting list.
                if (doRocks && mat.HasProperty(MossTexId))
                {
                    Texture m = mat.GetTexture(MossTexId);
                    if (m != null && !SkipMoss.Contains(m.name))
                    {
                        Backup(mat, "_MossTex");
                        mat.SetTexture(MossTexId, SeasonPainter.SnowTile());
                        rocks++;
                    }
                }
            }

            Plugin.Log.LogInfo("Menu em " + season + ": " + painted + " material(is) pintado(s), "
                + rocks + " pedra(s) com neve (" + sw.ElapsedMilliseconds + "ms).");
        }

        /// <summary>
        /// Main textures are written back first, then the named properties, skipping destroyed
        /// materials. Both maps are then cleared so the next Apply takes fresh originals.
        /// </summary>
        internal static void Restore()
        {
            foreach (KeyValuePair<Material, Texture> kv in _mainBackup)
                if (kv.Key != null) kv.Key.mainTexture = kv.Value;
            foreach (KeyValuePair<Material, Dictionary<string, Texture>> kv in _texBackup)
            {
                if (kv.Key == null) continue;
                foreach (KeyValuePair<string, Texture> p in kv.Value) kv.Key.SetTexture(p.Key, p.Value);
            }
            _mainBackup.Clear();
            _texBackup.Clear();
        }

        static void Backup(Material mat, string prop)
        {
            Dictionary<string, Texture> d;
            if (!_texBackup.TryGetValue(mat, out d))
                _texBackup[mat] = d = new Dictionary<string, Texture>();
            // Only the first value per property is kept, so a later call cannot overwrite the
            // original with a painted texture.
            if (!d.ContainsKey(prop)) d[prop] = mat.GetTexture(prop);
        }

        static void CopySampler(Texture from, Texture2D to)
        {
            // A null source, such as a material with no main texture, leaves the painted texture's
            // sampler settings as they are.
            if (from == null || to == null) return;
            to.wrapMode = from.wrapMode;
            to.filterMode = from.filterMode;
            to.anisoLevel = from.anisoLevel;
            to.mipMapBias = from.mipMapBias;
        }
    }
}
