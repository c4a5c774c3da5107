/*
 * Decorates the game's main menu (FejdStartup) with a user-supplied logo PNG, a clickable Discord
 * image in the bottom-right corner and a welcome panel in the bottom-left, and can hide selected
 * stock menu objects. DecorConfig holds the settings. Update in MainMenuDecor does nothing until
 * Init has supplied the menu. After that, Update builds its own overlay canvas the first time it
 * runs. It repeats the logo swap and hiding passes every 0.25 s for 3 s after Init, and every
 * frame it fades the overlay toward the visibility that MenuVisibility.Alpha reports for the stock
 * menu. Welcome text comes from Texts and is rewritten only when its version or the two text
 * settings change. Textures loaded from the config folder belong to the component and are
 * destroyed with it.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValheimMenu
{
    /// <summary>
    /// Settings read by MainMenuDecor. The fields stay null until Bind runs, so Bind must come
    /// before any Update reads a .Value.
    /// </summary>
    internal static class DecorConfig
    {
        internal static ConfigEntry<bool> LogoEnabled;
        internal static ConfigEntry<float> LogoWidth;
        /// <summary>
        /// Added to the logo's anchored position as captured on the first successful apply, so
        /// repeated passes never stack the offset.
        /// </summary>
        internal static ConfigEntry<float> LogoOffsetY;
        internal static ConfigEntry<bool> LogoPulse;

        internal static ConfigEntry<bool> DiscordEnabled;
        internal static ConfigEntry<string> DiscordUrl;
        internal static ConfigEntry<float> DiscordWidth;
        /// <summary>
        /// X is measured leftward from the right screen edge (ApplyLayout negates it) and Y upward
        /// from the bottom, both in reference pixels.
        /// </summary>
        internal static ConfigEntry<Vector2> DiscordMargin;
        internal static ConfigEntry<bool> DiscordPulse;

        internal static ConfigEntry<bool> WelcomeEnabled;
        internal static ConfigEntry<string> WelcomeTitle;
        internal static ConfigEntry<string> WelcomeMessage;
        /// <summary>
        /// Used directly as sizeDelta. Because the panel's anchors coincide, this is its exact
        /// width and height in 1920x1080 reference units.
        /// </summary>
        internal static ConfigEntry<Vector2> WelcomeSize;
        internal static ConfigEntry<Vector2> WelcomeMargin;

        /// <summary>
        /// These flags are only checked by HideClutter during the first 3 s after Init. Turning one
        /// off never reactivates objects that were already hidden.
        /// </summary>
        internal static ConfigEntry<bool> HideModdedWarning;
        internal static ConfigEntry<bool> HideMerchStore;
        internal static ConfigEntry<bool> HideChangelog;

        internal static void Bind(ConfigFile cfg)
        {
            LogoEnabled = cfg.Bind("6 - Logo", "Enabled", true, "Troca a logo por config/ValheimMenu/logo.png (sem o arquivo fica a original; desligar vale ao recarregar o menu) / Replaces the logo with config/ValheimMenu/logo.png (no file = original logo; turning off applies on menu reload)");
            LogoWidth = cfg.Bind("6 - Logo", "Width", 760f, "Largura da logo (altura proporcional) / Logo width (height keeps aspect)");
            LogoOffsetY = cfg.Bind("6 - Logo", "OffsetY", 0f, "Desloca a logo na vertical (positivo = sobe) / Vertical offset (positive = up)");
            LogoPulse = cfg.Bind("6 - Logo", "Pulse", true, "Pulso suave na logo / Gentle pulse on the logo");

            DiscordEnabled = cfg.Bind("7 - Discord", "Enabled", true, "Imagem do Discord no canto inferior direito: config/ValheimMenu/discord.png (sem o arquivo não aparece) / Discord image at the bottom right: config/ValheimMenu/discord.png (hidden without the file)");
            DiscordUrl = cfg.Bind("7 - Discord", "InviteUrl", "", "Link de convite (https://discord.gg/...), vazio = sem clique / Invite link, empty = not clickable");
            DiscordWidth = cfg.Bind("7 - Discord", "Width", 300f, "Largura da imagem do Discord / Discord image width");
            DiscordMargin = cfg.Bind("7 - Discord", "Position", new Vector2(40f, 75f), "Distância da borda direita / de baixo — Distance from the right / bottom edge");
            DiscordPulse = cfg.Bind("7 - Discord", "Pulse", true, "Pulso suave na imagem do Discord / Gentle pulse on the Discord image");

            WelcomeEnabled = cfg.Bind("8 - Boas-vindas", "Enabled", true, "Painel de boas-vindas à esquerda do menu principal / Welcome panel on the left of the main menu");
            WelcomeTitle = cfg.Bind("8 - Boas-vindas", "Title", "", "Título (vazio = usa o arquivo de tradução) / Title (empty = uses the translation file)");
            WelcomeMessage = cfg.Bind("8 - Boas-vindas", "Message", "", "Mensagem, use \\n pra quebrar linha (vazio = usa o arquivo de tradução) / Message, use \\n for new lines (empty = uses the translation file)");
            WelcomeSize = cfg.Bind("8 - Boas-vindas", "Size", new Vector2(360f, 420f), "Largura / altura do painel — Panel width / height");
            WelcomeMargin = cfg.Bind("8 - Boas-vindas", "Position", new Vector2(40f, 160f), "Distância da borda esquerda / de baixo — Distance from the left / bottom edge");

            HideModdedWarning = cfg.Bind("9 - Esconder", "HideModdedWarning", true, "Esconde o aviso de versão modificada / Hides the modded version warning");
            HideMerchStore = cfg.Bind("9 - Esconder", "HideMerchStore", true, "Esconde o link Merch Store / Hides the Merch Store link");
            HideChangelog = cfg.Bind("9 - Esconder", "HideChangelog", false, "Esconde o changelog / Hides the changelog");
        }
    }

    /// <summary>
    /// Measures how visible the stock main menu currently is, so the overlay can fade in and out
    /// with it.
    /// </summary>
    internal static class MenuVisibility
    {
        /// <summary>
        /// Shared buffer for GetComponentsInParent, reused on every call to avoid a new list each
        /// frame.
        /// </summary>
        private static readonly System.Collections.Generic.List<CanvasGroup> CgBuf = new System.Collections.Generic.List<CanvasGroup>();
        /// <summary>
        /// Looked up by reflection. If it is null, the null-conditional in Alpha falls back to
        /// m_mainMenu.
        /// </summary>
        private static readonly System.Reflection.FieldInfo MenuListField = AccessTools.Field(typeof(FejdStartup), "m_menuList");
        /// <summary>
        /// CinematicsManager is resolved by name. CinematicPlaying checks both reflected members
        /// for null before using them.
        /// </summary>
        private static readonly System.Reflection.MethodInfo CinePlaying = AccessTools.Method(AccessTools.TypeByName("CinematicsManager"), "IsPlaying");
        private static readonly System.Reflection.FieldInfo CineInstance = AccessTools.Field(AccessTools.TypeByName("CinematicsManager"), "s_instance");

        /// <summary>
        /// Returns true only when IsPlaying is static, the static instance field holds a live Unity
        /// object, and the call itself returns true. Any exception from reflection counts as not
        /// playing.
        /// </summary>
        internal static bool CinematicPlaying()
        {
            try
            {
                // Casting to UnityEngine.Object makes != use Unity's equality, so a destroyed
                // instance counts as null.
                if (CinePlaying != null && CinePlaying.IsStatic && CineInstance != null &&
                    CineInstance.GetValue(null) as UnityEngine.Object != null && (bool)CinePlaying.Invoke(null, null))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns 0 when the menu is inactive or a cinematic plays. Otherwise it multiplies the
        /// alpha of each enabled CanvasGroup from the menu list object upward. Example: enabled
        /// groups of 0.5 and 0.8 give 0.4.
        /// </summary>
        internal static float Alpha(FejdStartup menu)
        {
            if (menu == null || menu.m_mainMenu == null || !menu.m_mainMenu.activeInHierarchy) return 0f;
            if (CinematicPlaying()) return 0f;

            GameObject start = menu.m_mainMenu;
            try
            {
                object val = MenuListField?.GetValue(menu);
                // The field may hold a GameObject or a Component. The explicit c != null uses
                // Unity's check so a destroyed component is skipped.
                if (val is GameObject go) start = go;
                else if (val is Component c && c != null) start = c.gameObject;
            }
            catch { }
            if (start == null || !start.activeInHierarchy) return 0f;

            float alpha = 1f;
            // The list overload clears CgBuf first. Passing true also collects disabled groups,
            // which the loop then skips by their enabled flag.
            start.GetComponentsInParent(true, CgBuf);
            for (int i = 0; i < CgBuf.Count; i++)
            {
                CanvasGroup g = CgBuf[i];
                if (!g.enabled) continue;
                alpha *= g.alpha;
                // Mirrors how Unity combines groups: a group that ignores its parents is the last
                // one whose alpha counts.
                if (g.ignoreParentGroups) break;
            }
            return Mathf.Clamp01(alpha);
        }
    }

    /// Decorações do menu principal: logo temática, Discord e painel de boas-vindas ao lado das
    /// opções, tudo erguido acima do background.
    internal sealed class MainMenuDecor : MonoBehaviour
    {
        private FejdStartup _menu;
        private RectTransform _logoRect;
        private Vector2 _logoBasePos;
        private Sprite _logoSprite;
        private Sprite _discordSprite;
        /// <summary>
        /// Set after one failed load so logo.png isn't re-read on every pass. It is only cleared by
        /// creating a new component.
        /// </summary>
        private bool _logoMissing;
        private bool _hasDiscordImage;
        /// <summary>
        /// Height divided by width of discord.png. It stays 0 when no image loaded, which leaves
        /// the Discord rect size untouched in ApplyLayout.
        /// </summary>
        private float _discordAspect;
        /// <summary>
        /// Unscaled-time deadline, 3 s after Init, for repeating the logo and hiding passes. With
        /// the 0.25 s step that gives about 12 passes.
        /// </summary>
        private float _applyUntil;
        private float _nextApply;

        internal void Init(FejdStartup menu)
        {
            _menu = menu;
            _applyUntil = Time.unscaledTime + 3f;
        }

        /// <summary>
        /// Destroying the root removes all of the overlay's child UI. Textures from LoadImage are
        /// destroyed separately, together with their sprites.
        /// </summary>
        private void OnDestroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root);
            // o Destroy não limpa textura/sprite da memória
            if (_logoSprite != null)
            {
                if (_logoSprite.texture != null) UnityEngine.Object.Destroy(_logoSprite.texture);
                UnityEngine.Object.Destroy(_logoSprite);
            }
            if (_discordSprite != null)
            {
                if (_discordSprite.texture != null) UnityEngine.Object.Destroy(_discordSprite.texture);
                UnityEngine.Object.Destroy(_discordSprite);
            }
        }

        /// <summary>
        /// Build has to run before the fade and layout steps, because _group, _discord and _welcome
        /// are only assigned there.
        /// </summary>
        private void Update()
        {
            if (_menu == null) return;
            // Within the window, the stock objects are searched again on each pass rather than
            // only once.
            if (Time.unscaledTime < _applyUntil && Time.unscaledTime >= _nextApply)
            {
                _nextApply = Time.unscaledTime + 0.25f;
                if (DecorConfig.LogoEnabled.Value) ApplyLogo();
                HideClutter();
            }

            if (_root == null) Build();

            float targetAlpha = MenuVisibility.Alpha(_menu);
            bool visible = targetAlpha > 0.5f;
            // Fades at 4 units per second, so a full 0 to 1 change takes 0.25 s. blocksRaycasts
            // follows the target rather than the faded value, so clicks stop as soon as the menu
            // drops below half visibility.
            _alpha = Mathf.MoveTowards(_alpha, targetAlpha, Time.unscaledDeltaTime * 4f);
            _group.alpha = _alpha;
            _group.blocksRaycasts = visible;

            // Without a loaded discord.png the image stays inactive even when the setting is on.
            _discord.gameObject.SetActive(DecorConfig.DiscordEnabled.Value && _hasDiscordImage);
            _welcome.gameObject.SetActive(DecorConfig.WelcomeEnabled.Value);
            ApplyLayout();

            int ver = Texts.Version;
            // The cached config strings start as null while the settings are never null, so the
            // first frame always writes the text. After that, TMP text is only reassigned when
            // something changed.
            if (ver != _lastTextVersion || DecorConfig.WelcomeTitle.Value != _lastTitleCfg || DecorConfig.WelcomeMessage.Value != _lastMessageCfg)
            {
                _lastTextVersion = ver;
                _lastTitleCfg = DecorConfig.WelcomeTitle.Value;
                _lastMessageCfg = DecorConfig.WelcomeMessage.Value;
                if (_title != null) _title.text = Texts.WelcomeTitle;
                if (_message != null) _message.text = Texts.WelcomeMessage;
            }

            _pulseT += Time.unscaledDeltaTime;
            // The logo is only scaled once the custom sprite is in place and the stock logo rect
            // has been found. The sine is mapped from -1..1 to 0..1, giving a 0.97 to 1.03 scale
            // with a period of about 5.2 s.
            if (_logoRect != null && _logoSprite != null)
            {
                _logoRect.localScale = Vector3.one * (DecorConfig.LogoPulse.Value
                    ? Mathf.Lerp(0.97f, 1.03f, (Mathf.Sin(_pulseT * 1.2f) + 1f) * 0.5f) : 1f);
            }
            // Same mapping at a slower rate: the scale runs from 0.95 to 1.05 with a period of
            // about 7.9 s.
            _discord.localScale = Vector3.one * (DecorConfig.DiscordPulse.Value
                ? Mathf.Lerp(0.95f, 1.05f, (Mathf.Sin(_pulseT * 0.8f) + 1f) * 0.5f) : 1f);
        }

        /// <summary>
        /// Runs every frame, so position and size edits in the config apply live.
        /// </summary>
        private void ApplyLayout()
        {
            Vector2 dm = DecorConfig.DiscordMargin.Value;
            // Negated because the rect is anchored and pivoted at the bottom-right corner.
            // Example: margin (40, 75) puts its right edge 40 px in from the screen edge and its
            // bottom 75 px up.
            _discord.anchoredPosition = new Vector2(-dm.x, dm.y);
            if (_discordAspect > 0f)
            {
                float dw = DecorConfig.DiscordWidth.Value;
                // Height follows the image ratio. Example: width 300 with a 200x100 image gives
                // 300x150.
                _discord.sizeDelta = new Vector2(dw, dw * _discordAspect);
            }

            Vector2 wm = DecorConfig.WelcomeMargin.Value;
            _welcome.anchoredPosition = new Vector2(wm.x, wm.y);
            _welcome.sizeDelta = DecorConfig.WelcomeSize.Value;
        }

        /// <summary>
        /// Loads logo.png once. Each pass then finds "Logo" under the main menu, disables the
        /// themed children and puts the sprite on the "LOGO" Image. A missing piece just returns,
        /// so a later pass can retry.
        /// </summary>
        private void ApplyLogo()
        {
            if (_logoMissing) return;
            if (_logoSprite == null)
            {
                Texture2D tex = LoadImage("logo.png");
                if (tex == null)
                {
                    _logoMissing = true;
                    return;
                }
                // Centred pivot at 100 pixels per unit. The displayed size is set by sizeDelta
                // below, not by the pixels-per-unit value.
                _logoSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            }

            // FindChild searches depth-first and returns the first match, so an earlier nested
            // object with the same name wins.
            Transform logo = FindChild(_menu.m_mainMenu.transform, "Logo");
            if (logo == null) return;
            foreach (string n in LogoChildrenToDisable)
            {
                Transform t = FindChild(logo, n);
                if (t != null && t.gameObject.activeSelf) t.gameObject.SetActive(false);
            }
            Transform logoT = FindChild(logo, "LOGO");
            Image img = logoT != null ? logoT.GetComponent<Image>() : null;
            if (img == null) return;
            logoT.gameObject.SetActive(true);
            img.sprite = _logoSprite;
            img.color = Color.white;
            img.preserveAspect = true;

            // The base position is captured from the untouched stock rect the first time, before
            // OffsetY is ever applied.
            if (_logoRect == null)
            {
                _logoRect = (RectTransform)logoT;
                _logoBasePos = _logoRect.anchoredPosition;
            }
            float w = DecorConfig.LogoWidth.Value;
            // Example: a 1000x400 logo at width 760 gets a height of 760 × 0.4 = 304.
            float aspect = (float)_logoSprite.texture.height / _logoSprite.texture.width;
            _logoRect.sizeDelta = new Vector2(w, w * aspect);
            _logoRect.anchoredPosition = _logoBasePos + new Vector2(0f, DecorConfig.LogoOffsetY.Value);
        }

        // esconde a franja temática e as palavras ASHLANDS / DEEP NORTH / MISTLANDS / PLAINS:
        // a logo do mod já é a versão definitiva (com a franja embaixo)
        private static readonly string[] LogoChildrenToDisable = new[]
        {
            "Ashlands", "AshlandsLogo", "Heat Distortion", "AshlandsLogo_Glow", "Ash",
            "Logo DeepNorth1 .0", "1.0 Embers", "SnowBlow", "SnowBlowSlow", "SnowBlowSlowFlat",
            "Snow", "Mistlands", "MistlandsLogo", "Mist", "Mist (1)", "Mist (2)", "Mist (3)",
            "Mist (4)", "Mist (5)", "H&H", "Embers", "Embers (1)", "Embers (2)", "Embers (3)"
        };

        /// <summary>
        /// Walks every Transform under the FejdStartup, inactive ones included, comparing
        /// lower-cased names. "merch" matches any name containing it, while the other names must
        /// match exactly. It only deactivates objects and returns early when all three flags are
        /// off, skipping the walk.
        /// </summary>
        private void HideClutter()
        {
            bool modded = DecorConfig.HideModdedWarning.Value;
            bool merch = DecorConfig.HideMerchStore.Value;
            bool changelog = DecorConfig.HideChangelog.Value;
            if (!modded && !merch && !changelog) return;
            foreach (Transform t in _menu.GetComponentsInChildren<Transform>(true))
            {
                string n = t.name.ToLowerInvariant();
                bool hide =
                    (modded && n == "modded_text") ||
                    (merch && (n.Contains("merch") || n == "valheim.shop")) ||
                    (changelog && (n == "canvas changelog" || n == "changelog" || n == "patchlogscroll" || n == "topic"));
                if (hide && t.gameObject.activeSelf) t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Overlay canvas created lazily by Build. A null value tells Update to build it.
        /// </summary>
        private GameObject _root;
        private CanvasGroup _group;
        private RectTransform _discord;
        private RectTransform _welcome;
        private TextMeshProUGUI _title;
        private TextMeshProUGUI _message;
        private float _alpha;
        private float _pulseT;
        private int _lastTextVersion = -1;
        private string _lastTitleCfg, _lastMessageCfg;

        /// <summary>
        /// Creates a separate screen-space overlay canvas instead of parenting into the menu, so
        /// its own CanvasGroup, starting at alpha 0, controls the fade.
        /// </summary>
        private void Build()
        {
            TMP_FontAsset font = CampUi.FindFont();
            Sprite roundedSprite = CampUi.MakeRoundedSprite();
            Sprite separatorSprite = CampUi.FindSeparatorSprite();
            _root = new GameObject("ValheimMenu_MainMenuUI", typeof(RectTransform));
            Canvas canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30; // acima do background do FejdStartup
            CanvasScaler scaler = _root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // A match value of 0.5 weighs width and height equally against the 1920x1080
            // reference, so every config pixel value is in reference units.
            scaler.matchWidthOrHeight = 0.5f;
            _root.AddComponent<GraphicRaycaster>();
            _group = _root.AddComponent<CanvasGroup>();
            _group.alpha = 0f;

            // Discord — canto inferior direito
            _discord = NewRect("Discord", _root.transform);
            _discord.anchorMin = _discord.anchorMax = new Vector2(1f, 0f);
            _discord.pivot = new Vector2(1f, 0f);
            Vector2 dm = DecorConfig.DiscordMargin.Value;
            _discord.anchoredPosition = new Vector2(-dm.x, dm.y);
            Image discordImg = _discord.gameObject.AddComponent<Image>();
            discordImg.preserveAspect = true;
            Texture2D discordTex = LoadImage("discord.png");
            // Drives the object's active state in Update. The transparent colour in the else
            // branch is a second guard against drawing an empty box.
            _hasDiscordImage = discordTex != null;
            if (discordTex != null)
            {
                discordImg.sprite = _discordSprite = Sprite.Create(discordTex, new Rect(0f, 0f, discordTex.width, discordTex.height), new Vector2(0.5f, 0.5f), 100f);
                _discordAspect = (float)discordTex.height / discordTex.width;
            }
            else
            {
                discordImg.color = new Color(0f, 0f, 0f, 0f);
            }
            Button btn = _discord.gameObject.AddComponent<Button>();
            btn.targetGraphic = discordImg;
            // With navigation disabled, keyboard or gamepad navigation never selects the button.
            btn.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
            ColorBlock cb = btn.colors;
            cb.normalColor = Color.white;
            cb.highlightedColor = new Color(1f, 0.92f, 0.75f, 1f);
            cb.pressedColor = new Color(0.75f, 0.7f, 0.6f, 1f);
            btn.colors = cb;
            // The click sound plays even when the URL is blank. A non-blank URL is trimmed before
            // it is opened.
            btn.onClick.AddListener(() =>
            {
                UiSfx.Click();
                string url = DecorConfig.DiscordUrl.Value;
                if (!string.IsNullOrWhiteSpace(url)) Application.OpenURL(url.Trim());
            });

            // Painel de boas-vindas — esquerda, ao lado das opções
            Vector2 wsize = DecorConfig.WelcomeSize.Value;
            Vector2 wmargin = DecorConfig.WelcomeMargin.Value;
            _welcome = NewRect("Welcome", _root.transform);
            _welcome.anchorMin = _welcome.anchorMax = new Vector2(0f, 0f);
            _welcome.pivot = new Vector2(0f, 0f);
            _welcome.anchoredPosition = new Vector2(wmargin.x, wmargin.y);
            _welcome.sizeDelta = wsize;
            Image wBg = _welcome.gameObject.AddComponent<Image>();
            wBg.sprite = roundedSprite;
            // Sliced drawing keeps the rounded corners at a fixed size when the panel is resized.
            wBg.type = Image.Type.Sliced;
            wBg.color = new Color(0.010f, 0.010f, 0.010f, 0.82f);
            // Background and texts don't take raycasts, so only the Discord button receives clicks
            // on this canvas.
            wBg.raycastTarget = false;

            _title = Text(font, "Title", _welcome, Texts.WelcomeTitle, 22f, new Color(0.95f, 0.78f, 0.22f, 1f));
            _title.fontStyle = FontStyles.Bold;
            _title.alignment = TextAlignmentOptions.Center;
            // The title spans the panel width minus 20 px on each side, is 32 px tall, and its top
            // sits 18 px below the panel top.
            Top(_title.rectTransform, y: -18f, h: 32f, inset: 20f);

            // The diamond is centred 65 px down, inside the 10 px separator strip that starts 60
            // px down, so it sits on the line.
            Separator(_welcome, y: -60f, separatorSprite);
            Diamond(_welcome, y: -65f);

            _message = Text(font, "Message", _welcome, Texts.WelcomeMessage, 15f, new Color(0.82f, 0.80f, 0.74f, 1f));
            _message.alignment = TextAlignmentOptions.TopLeft;
            _message.textWrappingMode = TextWrappingModes.Normal;
            // Auto-sizing between 11 and 15 lets long messages shrink to fit. The area is inset 22
            // px on three sides and 78 px from the top, clearing the title and separator.
            _message.enableAutoSizing = true;
            _message.fontSizeMin = 11f;
            _message.fontSizeMax = 15f;
            RectTransform mrt = _message.rectTransform;
            mrt.anchorMin = Vector2.zero;
            mrt.anchorMax = Vector2.one;
            mrt.offsetMin = new Vector2(22f, 22f);
            mrt.offsetMax = new Vector2(-22f, -78f);
        }

        // imagens editáveis ao lado do .cfg (config/ValheimMenu/<nome>)
        private static Texture2D LoadImage(string file)
        {
            // Returns null when the file is absent, fails to decode or throws. Decode failures
            // destroy the temporary texture, and exceptions are logged as warnings.
            try
            {
                string path = Path.Combine(Paths.ConfigPath, "ValheimMenu", file);
                if (!File.Exists(path)) return null;
                byte[] data = File.ReadAllBytes(path);
                // The 2x2 size is a placeholder, because LoadImage resizes the texture to the
                // image data. The true flag requests mipmaps.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = Path.GetFileNameWithoutExtension(file) };
                if (!tex.LoadImage(data))
                {
                    UnityEngine.Object.Destroy(tex);
                    return null;
                }
                tex.filterMode = FilterMode.Bilinear;
                tex.wrapMode = TextureWrapMode.Clamp;
                return tex;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[Menu] imagem {file}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Pre-order depth-first search with exact, case-sensitive name comparison. It returns null
        /// for a null parent or when nothing matches.
        /// </summary>
        private static Transform FindChild(Transform parent, string name)
        {
            if (parent == null) return null;
            foreach (Transform t in parent)
            {
                if (t.name == name) return t;
                Transform found = FindChild(t, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Passing false to SetParent keeps the local defaults, so callers set anchors and
        /// positions from a clean start.
        /// </summary>
        private static RectTransform NewRect(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private static TextMeshProUGUI Text(TMP_FontAsset font, string name, Transform parent, string text, float size, Color color)
        {
            RectTransform rt = NewRect(name, parent);
            // sem isso o Awake do TMP ativa um glitch "Arial" e as configs abaixo são ignoradas
            rt.gameObject.SetActive(false);
            TextMeshProUGUI t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (font != null) t.font = font;
            rt.gameObject.SetActive(true);
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.raycastTarget = false;
            // These defaults suit a single-line label. The message text overrides wrapping and
            // alignment after creation.
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.alignment = TextAlignmentOptions.MidlineLeft;
            return t;
        }

        /// <summary>
        /// Stretches the rect across the parent's top edge. The negative width trims inset pixels
        /// from each side, so a 360 px panel with inset 20 gives 320 px.
        /// </summary>
        private static void Top(RectTransform rt, float y, float h, float inset)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, y);
            rt.sizeDelta = new Vector2(-inset * 2f, h);
        }

        /// <summary>
        /// The strip is 30 px narrower than its parent and 10 px tall. Without a sprite it falls
        /// back to a translucent gold bar.
        /// </summary>
        private static Image Separator(RectTransform parent, float y, Sprite sprite)
        {
            RectTransform rt = NewRect("Separator", parent);
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, y);
            rt.sizeDelta = new Vector2(-30f, 10f);
            Image img = rt.gameObject.AddComponent<Image>();
            img.raycastTarget = false;
            if (sprite != null)
            {
                img.sprite = sprite;
                img.type = Image.Type.Sliced;
                img.color = Color.white;
            }
            else
            {
                img.color = new Color(0.85f, 0.65f, 0.15f, 0.5f);
            }
            return img;
        }

        /// <summary>
        /// An 11 px square rotated 45 degrees, which draws as a diamond about 15.6 px across.
        /// </summary>
        private static void Diamond(RectTransform parent, float y)
        {
            RectTransform rt = NewRect("Diamond", parent);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(0f, y);
            rt.sizeDelta = new Vector2(11f, 11f);
            rt.localRotation = Quaternion.Euler(0f, 0f, 45f);
            Image img = rt.gameObject.AddComponent<Image>();
            img.color = new Color(1f, 0.78f, 0.35f, 1f);
            img.raycastTarget = false;
        }
    }
}
