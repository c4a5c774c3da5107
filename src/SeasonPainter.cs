/*
 * Produces seasonal replacements for material textures. Get checks for a user PNG first, then the
 * in-memory cache, then a PNG cache on disk whose file name carries a hash of the current
 * settings. Failing those, it reads the original texture back from the GPU, recolors its pixels
 * for the season and surface kind, and can save the result to disk. Summer yields null, meaning no
 * replacement. Generated and custom textures share one dictionary that only ReleaseAll empties and
 * destroys, along with the procedural snow tile that SnowTile builds once and reuses.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;

namespace ValheimMenu
{
    internal static class SeasonPainter
    {
        /// <summary>
        /// Part of the SettingsHash basis, so changing it renames every disk-cache file and leaves
        /// old PNGs unmatched.
        /// </summary>
        private const int AlgorithmVersion = 1;
        /// <summary>
        /// Keys are "textureName@Season@Kind" for generated textures and "custom:material@season"
        /// for user files. Entries live until ReleaseAll destroys them.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> _generated = new Dictionary<string, Texture2D>();
        private static Texture2D _snowTile;
        /// <summary>
        /// Stays null until the first LoadCustom call. It maps a PNG file name without extension,
        /// compared case-insensitively, to its full path, and nothing in this class resets it.
        /// </summary>
        private static Dictionary<string, string> _customFiles;

        private static string RootFolder { get { return Path.Combine(Paths.ConfigPath, "ValheimMenu"); } }
        private static string CacheFolder { get { return Path.Combine(RootFolder, "cache"); } }
        private static string CustomFolder { get { return Path.Combine(RootFolder, "Custom"); } }

        /// <summary>
        /// Splits the configured list on commas, trims each entry and drops empty ones, so "a, ,b"
        /// gives {a, b}. Names compare case-sensitively and duplicates collapse.
        /// </summary>
        internal static System.Collections.Generic.HashSet<string> MaterialSet()
        {
            var set = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
            foreach (var part in Plugin.Materials.Value.Split(','))
            {
                var name = part.Trim();
                if (name.Length > 0) set.Add(name);
            }
            return set;
        }

        /// <summary>
        /// Uses the same comma-separated format that MaterialSet parses; the spaces after the
        /// commas are trimmed there.
        /// </summary>
        internal const string DefaultMaterials =
            "menu_fir, Pine_tree, Pine_tree_small, Pine_tree_small_dead, PineTree_01, " +
            "beech_leaf, beech_leaf_small, beech_bark, beech_particle, " +
            "birch_leaf, birch_leaf_aut, birch_particle, " +
            "oak_leaf, oak_particle, branch_particle, branch_dead_particle, " +
            "swamptree1_branch, Shoot_Leaf_mat, shoot_leaf_particle, yggdrasil_branch_leafs, " +
            "grasscross_forest, grasscross_heath, grasscross_heath_flower, grasscross_meadows, " +
            "grasscross_meadows_short, grasscross_mistlands_short, clutter_shrub, clutter_waterlilies, " +
            "mistlands_rockplants, ormbunke, ormbunke_yellow, vass, " +
            "Bush01, Bush01_blueberry, Bush01_raspberry, Bush02_en, Vines_Mat, cloudberry, " +
            "shrub, shrub2_leafparticle, shrub_heath";

        // ---------- cache / reset ----------

        internal static void InvalidateAndRefresh()
        {
            // Empties the memory cache before the refresh, so later Get calls rebuild textures
            // from the disk cache or regenerate them with the current settings.
            ReleaseAll();
            SeasonManager.Refresh();
        }

        internal static void ReleaseAll()
        {
            // Custom textures are stored in the same dictionary, so they are destroyed here too.
            foreach (var tex in _generated.Values)
                if (tex != null) Object.Destroy(tex);
            _generated.Clear();
            if (_snowTile != null) Object.Destroy(_snowTile);
            _snowTile = null;
        }

        // ---------- lookup ----------

        internal static Texture2D Get(string materialName, Texture original, MenuSeason season)
        {
            // Summer is never replaced, and custom summer files are never looked up.
            if (season == MenuSeason.Summer) return null;

            // A custom file wins even when the original texture is null or tiny.
            var custom = LoadCustom(materialName, season);
            if (custom != null) return custom;

            // Textures smaller than 4 pixels on either side get no generated variant.
            if (original == null || original.width < 4 || original.height < 4) return null;

            var kind = Classify(materialName);
            // The kind is part of the key because materials of different kinds can share one
            // texture. The settings are not part of the key, so a settings change needs ReleaseAll
            // to take effect in memory.
            var cacheKey = original.name + "@" + season + "@" + kind;
            Texture2D cached;
            if (_generated.TryGetValue(cacheKey, out cached) && cached != null) return cached;

            // Besides the sanitized texture name and season, the file name carries SettingsHash. A
            // change to coverage, snow color, fall intensity or max size therefore looks for a
            // different file and ignores older ones.
            var diskPath = Path.Combine(CacheFolder,
                Sanitize(original.name) + "_" + season + "_" + SettingsHash(kind) + ".png");

            Texture2D tex = null;
            if (Plugin.CacheToDisk.Value && File.Exists(diskPath))
                tex = LoadPng(diskPath, original.name + "_" + season);

            if (tex == null)
            {
                tex = Generate(original, kind, season);
                if (tex == null) return null;
                // A failed write is only logged; the freshly generated texture is still cached in
                // memory and returned.
                if (Plugin.CacheToDisk.Value)
                {
                    try
                    {
                        Directory.CreateDirectory(CacheFolder);
                        File.WriteAllBytes(diskPath, tex.EncodeToPNG());
                    }
                    catch (System.Exception ex)
                    {
                        Plugin.Log.LogWarning("Não salvou cache " + diskPath + ": " + ex.Message);
                    }
                }
            }

            _generated[cacheKey] = tex;
            return tex;
        }

        // ---------- snow tile (alpha cards) ----------

        internal static Texture2D SnowTile()
        {
            // Built once from the snow color in effect at that moment, so a later color change
            // only shows after ReleaseAll.
            if (_snowTile != null) return _snowTile;

            const int S = 256;
            var px = new Color32[S * S];
            var snow = Plugin.SnowColor.Value;
            for (int y = 0; y < S; y++)
            {
                for (int x = 0; x < S; x++)
                {
                    // u and v run from 0 to 255/256, the domain TileableFbm wraps on.
                    float u = x / (float)S;
                    float v = y / (float)S;
                    // Broad variation uses about 6 cells across with 4 octaves; the sparkle layer
                    // uses frequency 48 with a single octave.
                    float large = TileableFbm(u, v, 6f, 4);
                    float fine = TileableFbm(u, v, 48f, 1);
                    // Shade runs from 0.8 to 1.0 with the broad noise, plus 0.05 where the fine
                    // noise exceeds 0.78. For example, large 0.5 and fine 0.9 give 0.9 + 0.05 =
                    // 0.95.
                    float shade = Mathf.Lerp(0.8f, 1.0f, large) + (fine > 0.78f ? 0.05f : 0f);
                    var c = snow * shade;
                    // Darker broad areas get up to 0.04 extra blue, capped at 1. The alpha, which
                    // was scaled along with the color, is then forced back to opaque.
                    c.b = Mathf.Min(1f, c.b + (1f - large) * 0.04f);
                    c.a = 1f;
                    px[y * S + x] = c;
                }
            }

            // Repeat wrap lets the tile cover surfaces seamlessly. The mip chain is generated by
            // Apply below.
            _snowTile = new Texture2D(S, S, TextureFormat.RGBA32, true) { name = "valheimmenu_snow_tile" };
            _snowTile.wrapMode = TextureWrapMode.Repeat;
            _snowTile.filterMode = FilterMode.Trilinear;
            _snowTile.anisoLevel = 4;
            _snowTile.SetPixels32(px);
            _snowTile.Apply(true, false);
            Object.DontDestroyOnLoad(_snowTile);
            return _snowTile;
        }

        // ---------- generation ----------

        private static Texture2D Generate(Texture original, SurfaceKind kind, MenuSeason season)
        {
            int w, h;
            Color32[] px;
            try
            {
                // Any readback failure is logged and yields null, and Get passes that null on.
                px = ReadBack(original, Plugin.MaxTextureSize.Value, out w, out h);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Falha lendo " + original.name + ": " + ex.Message);
                return null;
            }

            // Takes the low 16 bits of the name hash, times 0.0137, which gives an offset from 0
            // to about 898. This shifts the noise so different textures get different snow and
            // color patterns.
            float seed = (original.name.GetHashCode() & 0xFFFF) * 0.0137f;

            switch (season)
            {
                case MenuSeason.Winter: PaintWinter(px, w, h, kind, seed); break;
                case MenuSeason.Fall: PaintFall(px, w, h, kind, seed); break;
                // Spring uses neither the surface kind nor the seed.
                case MenuSeason.Spring: PaintSpring(px); break;
            }

            // The name has the lowercase season appended, e.g. "beech_leaf_winter".
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true) { name = original.name + "_" + season.ToString().ToLowerInvariant() };
            tex.SetPixels32(px);
            // Apply(true, false) builds mipmaps and keeps the pixels CPU-readable, which
            // EncodeToPNG in Get relies on.
            tex.Apply(true, false);
            Object.DontDestroyOnLoad(tex);
            return tex;
        }

        private static void PaintWinter(Color32[] px, int w, int h, SurfaceKind kind, float seed)
        {
            float coverage = Plugin.SnowCoverage.Value;
            var snow = Plugin.SnowColor.Value;

            float noiseBase; float freq;
            // A higher noiseBase means more snow: particles get the most and bark the least. A
            // higher freq gives smaller snow patches.
            switch (kind)
            {
                case SurfaceKind.Particle: noiseBase = 0.55f; freq = 3f; break;
                case SurfaceKind.Grass: noiseBase = 0.2f; freq = 5f; break;
                case SurfaceKind.Bark: noiseBase = -0.2f; freq = 9f; break;
                default: noiseBase = 0.05f; freq = 7f; break;
            }

            for (int y = 0; y < h; y++)
            {
                float v = y / (float)h;
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    var src = px[i];
                    // Fully transparent texels are left alone so alpha-cut cards keep their shape.
                    if (src.a == 0) continue;

                    float r = src.r / 255f, g = src.g / 255f, b = src.b / 255f;
                    float lum = r * 0.299f + g * 0.587f + b * 0.114f;
                    // Measures how far green exceeds the larger of red and blue, times 4. For
                    // example, r 0.3, g 0.5, b 0.2 gives (0.5 - 0.3) * 4 = 0.8.
                    float greenness = Mathf.Clamp01((g - Mathf.Max(r, b)) * 4f);

                    float cap = Fbm(x / (float)w * freq + seed, v * freq + seed * 0.7f, 3);
                    // Coverage 0.5 is neutral, and each extra 0.1 of coverage adds 0.16. Example
                    // for foliage with cap 0.5, lum 0.4 and greenness 0.8: 0.5 + 0 + 0.05 + 0.1 +
                    // 0.12 - 0.5 = 0.27.
                    float nMask = cap + (coverage - 0.5f) * 1.6f + noiseBase + lum * 0.25f + greenness * 0.15f - 0.5f;
                    // Continuing the example, 0.27 * 2.2 = 0.594, and smoothstep gives about 0.64
                    // of full snow.
                    nMask = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(nMask * 2.2f));

                    // Nada derruba o volume: primeiro achata o contraste e só depois pinta a
                    // neve. Isso mantém a mesma sombra/relevo da folha de verão.
                    float dull = lum;
                    // Moves each channel 60% toward luminance, then darkens it, with blue kept
                    // highest and lifted by 0.03. For example, r 0.3 with lum 0.4 becomes 0.36 *
                    // 0.78 ≈ 0.28.
                    float rr = Mathf.Lerp(r, dull, 0.6f) * 0.78f;
                    float gg = Mathf.Lerp(g, dull, 0.6f) * 0.8f;
                    float bb = Mathf.Lerp(b, dull, 0.6f) * 0.88f + 0.03f;
                    float sLum = 0.78f + 0.22f * lum; // sombra na neve acompanha a da folha
                    // A mask of 0 keeps the dulled leaf color and 1 gives fully shaded snow.
                    r = Mathf.Lerp(rr, snow.r * sLum, nMask);
                    g = Mathf.Lerp(gg, snow.g * sLum, nMask);
                    b = Mathf.Lerp(bb, snow.b * sLum, nMask);
                    // The source alpha is copied unchanged.
                    px[i] = new Color32(ToByte(r), ToByte(g), ToByte(b), src.a);
                }
            }
        }

        private static void PaintFall(Color32[] px, int w, int h, SurfaceKind kind, float seed)
        {
            if (kind == SurfaceKind.Bark) return; // casca não muda no outono

            float strength = Plugin.FallIntensity.Value;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    var src = px[i];
                    if (src.a == 0) continue;

                    float hue, sat, val;
                    Color.RGBToHSV(new Color(src.r / 255f, src.g / 255f, src.b / 255f), out hue, out sat, out val);

                    // só mexe no que é verde (de folha) e com saturação; areia/terra/rocha seguem
                    float greenness = Mathf.Clamp01(1f - Mathf.Abs(hue - 0.28f) / 0.16f) * Mathf.Clamp01(sat * 3f);
                    // The greenness above peaks at hue 0.28, reaches 0 at 0.12 and 0.44, and
                    // counts fully only at saturation 1/3 or more. For example, hue 0.20 with
                    // saturation 0.20 gives 0.5 * 0.6 = 0.30.
                    if (greenness <= 0.001f) continue;

                    float noise = Fbm(x / (float)w * 4f + seed, y / (float)h * 4f - seed, 2);
                    // Noise picks a target hue per texel, from red (0.015) to orange-yellow
                    // (0.12).
                    float targetHue = Mathf.Lerp(0.015f, 0.12f, noise);

                    // Mathf.Lerp clamps t, so an intensity above 1 acts as 1. With t = 0.3, hue
                    // moves 30% toward the target, saturation is multiplied by 1.075 and value by
                    // 0.976.
                    float t = greenness * strength;
                    float nh = Mathf.Lerp(hue, targetHue, t);
                    float ns = Mathf.Clamp01(sat * Mathf.Lerp(1f, 1.25f, t));
                    float nv = val * Mathf.Lerp(1f, 0.92f, t);

                    var c = Color.HSVToRGB(nh, ns, nv);
                    px[i] = new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), src.a);
                }
            }
        }

        private static void PaintSpring(Color32[] px)
        {
            // Primavera: folhas vestem um verde primaveril.
            for (int i = 0; i < px.Length; i++)
            {
                var src = px[i];
                if (src.a == 0) continue;

                float hue, sat, val;
                Color.RGBToHSV(new Color(src.r / 255f, src.g / 255f, src.b / 255f), out hue, out sat, out val);
                // Unlike fall, saturation does not scale this weight, so greyish greens are
                // shifted too.
                float greenness = Mathf.Clamp01(1f - Mathf.Abs(hue - 0.28f) / 0.16f);
                if (greenness <= 0.001f) continue;

                // At greenness 1, saturation is multiplied by 1.2, value by 1.08, and hue moves
                // 25% toward 0.27.
                sat = Mathf.Clamp01(sat * (1f + 0.2f * greenness));
                val = Mathf.Clamp01(val * (1f + 0.08f * greenness));
                hue = Mathf.Lerp(hue, 0.27f, 0.25f * greenness);
                var c = Color.HSVToRGB(hue, sat, val);
                px[i] = new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), src.a);
            }
        }

        // ---------- helpers ----------

        internal static SurfaceKind Classify(string name)
        {
            // Order matters. "branch_dead_particle" matches "particle" first and is Particle,
            // "Pine_tree_small_dead" is Bark, "grasscross_forest" is Grass, and any other name is
            // Foliage.
            string n = name.ToLowerInvariant();
            if (n.Contains("particle")) return SurfaceKind.Particle;
            if (n.Contains("bark") || n.Contains("dead")) return SurfaceKind.Bark;
            if (n.StartsWith("grass") || n.StartsWith("clutter") || n.StartsWith("ormbunke")
                || n == "vass" || n.Contains("rockplants")) return SurfaceKind.Grass;
            return SurfaceKind.Foliage;
        }

        // lê a textura da GPU via Graphics.Blit (vale pra qualquer Texture, não só Texture2D)
        private static Color32[] ReadBack(Texture src, int maxSize, out int w, out int h)
        {
            w = src.width; h = src.height;
            // Downscales so the longer side is at most maxSize, keeping the aspect ratio, and
            // never upscales. For example, 2048x1024 with max 512 gives scale 0.25 and a 512x256
            // readback; either side is at least 4.
            float scale = Mathf.Min(1f, maxSize / (float)Mathf.Max(w, h));
            w = Mathf.Max(4, Mathf.RoundToInt(w * scale));
            h = Mathf.Max(4, Mathf.RoundToInt(h * scale));

            var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            // The previously active render target is restored after the read, and the temporary
            // target is returned to the pool.
            var prev = RenderTexture.active;
            Graphics.Blit(src, rt);
            RenderTexture.active = rt;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            tex.Apply(false, false);
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);

            var px = tex.GetPixels32();
            // The staging texture is only needed to copy pixels out, so it is destroyed right
            // away.
            Object.Destroy(tex);
            return px;
        }

        private static Texture2D LoadCustom(string materialName, MenuSeason season)
        {
            if (_customFiles == null)
            {
                _customFiles = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
                Directory.CreateDirectory(CustomFolder);
                foreach (var file in Directory.GetFiles(CustomFolder, "*.png", SearchOption.AllDirectories))
                    _customFiles[Path.GetFileNameWithoutExtension(file)] = file;
            }

            string key = materialName + "@" + season.ToString().ToLowerInvariant();
            string path;
            if (!_customFiles.TryGetValue(key, out path)) return null;

            // The "custom:" prefix keeps user textures from colliding with generated keys in the
            // shared dictionary.
            string cacheKey = "custom:" + key;
            Texture2D tex;
            if (_generated.TryGetValue(cacheKey, out tex) && tex != null) return tex;
            tex = LoadPng(path, key);
            if (tex != null) _generated[cacheKey] = tex;
            return tex;
        }

        private static Texture2D LoadPng(string path, string name)
        {
            try
            {
                // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's
                // dimensions. On a decode failure the texture is destroyed and null is returned.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = name };
                if (!ImageConversion.LoadImage(tex, File.ReadAllBytes(path)))
                {
                    Object.Destroy(tex);
                    return null;
                }
                Object.DontDestroyOnLoad(tex);
                return tex;
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Falha lendo " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Joins the algorithm version, kind, coverage, snow RGB, fall intensity and max size, with
        /// floats at two decimals. It hashes them with the 17/31 polynomial, letting overflow wrap,
        /// masks the result to non-negative and writes it as 8 hex digits. Fall intensity is
        /// included even for winter files, so changing it also renames them.
        /// </summary>
        private static string SettingsHash(SurfaceKind kind)
        {
            var snow = Plugin.SnowColor.Value;
            string basis = AlgorithmVersion + "|" + kind + "|" + Plugin.SnowCoverage.Value.ToString("F2") +
                "|" + snow.r.ToString("F2") + "," + snow.g.ToString("F2") + "," + snow.b.ToString("F2") +
                "|" + Plugin.FallIntensity.Value.ToString("F2") + "|" + Plugin.MaxTextureSize.Value;
            unchecked
            {
                int hash = 17;
                foreach (char c in basis) hash = hash * 31 + c;
                return (hash & 0x7FFFFFFF).ToString("x8");
            }
        }

        private static string Sanitize(string s)
        {
            // Each character that cannot appear in a file name becomes an underscore.
            foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }

        /// <summary>
        /// Rounds to 0–255 and clamps, so 1.02 gives 260, which becomes 255.
        /// </summary>
        private static byte ToByte(float f) { return (byte)Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255); }

        /// <summary>
        /// Each octave halves the amplitude and multiplies the frequency by 2.03. The sum is
        /// divided by the total amplitude, making the result a weighted average of the samples;
        /// with 3 octaves the divisor is 0.875.
        /// </summary>
        private static float Fbm(float x, float y, int octaves)
        {
            float sum = 0f, amp = 0.5f, norm = 0f;
            for (int i = 0; i < octaves; i++)
            {
                sum += Mathf.PerlinNoise(x, y) * amp;
                norm += amp;
                x *= 2.03f; y *= 2.03f; amp *= 0.5f;
            }
            return sum / norm;
        }

        // fbm que ladrilha em [0,1)x[0,1) pra textura não ter emenda
        private static float TileableFbm(float u, float v, float freq, int octaves)
        {
            // Samples one period apart in u and v are blended by u and v. At u = 1, (u - 1) * freq
            // equals 0, the same coordinate that sample a uses at u = 0, so the edges meet.
            float a = Fbm(u * freq, v * freq, octaves);
            float b = Fbm((u - 1f) * freq, v * freq, octaves);
            float c = Fbm(u * freq, (v - 1f) * freq, octaves);
            float d = Fbm((u - 1f) * freq, (v - 1f) * freq, octaves);
            float ab = Mathf.Lerp(a, b, u);
            float cd = Mathf.Lerp(c, d, u);
            return Mathf.Lerp(ab, cd, v);
        }
    }
}
