/*
 * Decorates the title screen. For a few seconds after Init it repeatedly swaps the menu logo for a
 * user PNG and hides unwanted menu items. On its first frame it builds its own full-screen overlay
 * holding a clickable Discord image and a welcome panel. Every frame Update fades that overlay
 * toward MenuVisibility.Alpha, lets it take clicks only while the menu is mostly visible, re-reads
 * positions and sizes from DecorConfig, refreshes the welcome texts when the language or text
 * settings change, and drives the pulse animation. Nothing happens until Init is called, and
 * OnDestroy frees the overlay plus the textures and sprites it loaded.
 */
using System;
using System.IO;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimMenu;

// Décor da tela de título (itens 6-9): logo trocada, Discord no canto, painel de boas-vindas.
// Overlay próprio de tela cheia (sortingOrder 30) que acompanha a visibilidade do menu
// (MenuVisibility) e só aceita clique com o menu visível.
internal sealed class MainMenuDecor : MonoBehaviour
{
    /// <summary>
    /// Seconds after Init during which logo and clutter passes repeat. With the 0.25 s interval
    /// below, a pass runs about every quarter second, roughly 12 in all.
    /// </summary>
    private const float APPLY_WINDOW = 3f;
    private const float APPLY_INTERVAL = 0.25f;
    /// <summary>
    /// Alpha change per second for the overlay fade, so going from 0 to 1 takes 0.25 s.
    /// </summary>
    private const float FADE_SPEED = 4f;
    private const string LogoFile = "logo.png";
    private const string DiscordFile = "discord.png";

    /// <summary>
    /// Decorative objects searched for anywhere below the menu's "Logo" object and switched off.
    /// Names that aren't found are skipped, and matching is exact and case-sensitive.
    /// </summary>
    private static readonly string[] LogoChildrenToDisable =
    {
        "Ashlands", "AshlandsLogo", "Heat Distortion", "AshlandsLogo_Glow", "Ash",
        "Logo DeepNorth1 .0", "1.0 Embers", "SnowBlow", "SnowBlowSlow", "SnowBlowSlowFlat", "Snow",
        "Mistlands", "MistlandsLogo", "Mist", "Mist (1)", "Mist (2)", "Mist (3)", "Mist (4)", "Mist (5)",
        "H&H", "Embers", "Embers (1)", "Embers (2)", "Embers (3)"
    };

    private FejdStartup _menu;
    private RectTransform _logoRect;
    private Vector2 _logoBasePos;
    private Sprite _logoSprite;
    private Sprite _discordSprite;
    /// <summary>
    /// Set once loading logo.png fails, so later passes stop reading the file and leave the stock
    /// logo alone for the life of this component.
    /// </summary>
    private bool _logoMissing;
    private bool _hasDiscordImage;
    /// <summary>
    /// Height divided by width of discord.png. It stays 0 without the file, and ApplyLayout then
    /// leaves the size untouched.
    /// </summary>
    private float _discordAspect;
    /// <summary>
    /// End of the re-apply window and time of the next pass, both in unscaled time so a paused or
    /// slowed timescale doesn't stretch them.
    /// </summary>
    private float _applyUntil;
    private float _nextApply;
    private GameObject _root;
    private CanvasGroup _group;
    private RectTransform _discord;
    private RectTransform _welcome;
    private TextMeshProUGUI _title;
    private TextMeshProUGUI _message;
    /// <summary>
    /// Overlay alpha as actually shown, eased toward the menu's visibility each frame.
    /// </summary>
    private float _alpha;
    private float _pulseT;
    /// <summary>
    /// Last-applied title and message settings and language. They start as null and false, so the
    /// first frame with non-null settings rewrites both texts.
    /// </summary>
    private string _lastTitleCfg;
    private string _lastMessageCfg;
    private bool _lastPt;

    /// <summary>
    /// _nextApply is still 0 here, so the first Update after Init runs a logo and clutter pass
    /// right away.
    /// </summary>
    internal void Init(FejdStartup menu)
    {
        _menu = menu;
        _applyUntil = Time.unscaledTime + APPLY_WINDOW;
    }

    /// <summary>
    /// Textures are destroyed separately from their sprites because LoadImage created them and this
    /// component owns them.
    /// </summary>
    private void OnDestroy()
    {
        if (_root != null)
            UnityEngine.Object.Destroy(_root);
        if (_logoSprite != null)
        {
            if (_logoSprite.texture != null)
                UnityEngine.Object.Destroy(_logoSprite.texture);
            UnityEngine.Object.Destroy(_logoSprite);
        }
        if (_discordSprite != null)
        {
            if (_discordSprite.texture != null)
                UnityEngine.Object.Destroy(_discordSprite.texture);
            UnityEngine.Object.Destroy(_discordSprite);
        }
    }

    private void Update()
    {
        // This is also true once Unity has destroyed the menu object, which stops all work instead
        // of touching a dead reference.
        if (_menu == null)
            return;

        // Repete a troca da logo e a limpeza por alguns segundos depois da entrada no menu.
        if (Time.unscaledTime < _applyUntil && Time.unscaledTime >= _nextApply)
        {
            _nextApply = Time.unscaledTime + APPLY_INTERVAL;
            if (DecorConfig.LogoEnabled.Value)
                ApplyLogo();
            HideClutter();
        }

        // The overlay is built lazily and rebuilt if the root was destroyed. The lines below rely
        // on _group, _discord and _welcome existing.
        if (_root == null)
            Build();

        // Clicks are judged on the target rather than the fading alpha and are taken only above
        // half visibility. For example, with target 1 and _alpha 0, a 0.016 s frame moves _alpha
        // to 0.064 while clicks are already enabled.
        float target = MenuVisibility.Alpha(_menu);
        bool interactable = target > 0.5f;
        _alpha = Mathf.MoveTowards(_alpha, target, Time.unscaledDeltaTime * FADE_SPEED);
        _group.alpha = _alpha;
        _group.blocksRaycasts = interactable;

        // _hasDiscordImage is fixed when the overlay is built, so a discord.png added later only
        // shows after a rebuild.
        _discord.gameObject.SetActive(DecorConfig.DiscordEnabled.Value && _hasDiscordImage);
        _welcome.gameObject.SetActive(DecorConfig.WelcomeEnabled.Value);

        ApplyLayout();

        // Textos: seguem o idioma do jogo (Texts.Portuguese) e aceitam mudança pelo cfg.
        bool pt = Texts.Portuguese;
        // Texts are reassigned only when the language or a setting changed, so the labels aren't
        // rewritten every frame.
        if (pt != _lastPt || DecorConfig.WelcomeTitle.Value != _lastTitleCfg || DecorConfig.WelcomeMessage.Value != _lastMessageCfg)
        {
            _lastPt = pt;
            _lastTitleCfg = DecorConfig.WelcomeTitle.Value;
            _lastMessageCfg = DecorConfig.WelcomeMessage.Value;
            if (_title != null)
                _title.text = Texts.WelcomeTitle;
            if (_message != null)
                _message.text = Texts.WelcomeMessage;
        }

        // _pulseT only grows. A sine at 1.2 rad/s gives the logo a period of about 5.2 s between
        // scale 0.97 and 1.03. A sine at 0.8 rad/s gives the Discord image about 7.9 s between
        // 0.95 and 1.05. The logo is scaled only after the custom sprite was applied.
        _pulseT += Time.unscaledDeltaTime;
        if (_logoRect != null && _logoSprite != null)
            _logoRect.localScale = Vector3.one * (DecorConfig.LogoPulse.Value
                ? Mathf.Lerp(0.97f, 1.03f, (Mathf.Sin(_pulseT * 1.2f) + 1f) * 0.5f)
                : 1f);
        _discord.localScale = Vector3.one * (DecorConfig.DiscordPulse.Value
            ? Mathf.Lerp(0.95f, 1.05f, (Mathf.Sin(_pulseT * 0.8f) + 1f) * 0.5f)
            : 1f);
    }

    // Posição/tamanho são lidos do cfg a cada frame:
    // arrastar o valor no ConfigurationManager move a imagem na hora.
    private void ApplyLayout()
    {
        Vector2 m = DecorConfig.DiscordMargin.Value;
        // X is negated because the rect is anchored and pivoted at the bottom-right. A margin of
        // (40, 75) puts its right edge 40 units left of the screen edge and its bottom 75 units
        // up.
        _discord.anchoredPosition = new Vector2(-m.x, m.y);
        if (_discordAspect > 0f)
        {
            float w = DecorConfig.DiscordWidth.Value;
            // Height follows the image's aspect: width 300 with a 600x200 image (aspect 0.333)
            // gives 300x100.
            _discord.sizeDelta = new Vector2(w, w * _discordAspect);
        }

        Vector2 wm = DecorConfig.WelcomeMargin.Value;
        // The welcome panel is anchored bottom-left, so its margin is used with no sign change.
        _welcome.anchoredPosition = new Vector2(wm.x, wm.y);
        _welcome.sizeDelta = DecorConfig.WelcomeSize.Value;
    }

    // Troca a imagem "LOGO" pela PNG do usuário e desliga os filhos decorativos do Logo
    // (LogoChildrenToDisable). Idempotente: o primeiro sprite fica e as chamadas seguintes
    // só reaplicam tamanho/posição.
    private void ApplyLogo()
    {
        if (_logoMissing)
            return;
        if (_logoSprite == null)
        {
            var tex = LoadImage(LogoFile);
            if (tex == null)
            {
                _logoMissing = true;      // sem logo.png: para de tentar
                return;
            }
            _logoSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
        }

        // The search is recursive below the main menu. If no Logo object is found, this pass does
        // nothing more and the next pass retries.
        var logo = FindChild(_menu.m_mainMenu.transform, "Logo");
        if (logo == null)
            return;

        foreach (string child in LogoChildrenToDisable)
        {
            var t = FindChild(logo, child);
            if (t != null && t.gameObject.activeSelf)
                t.gameObject.SetActive(false);
        }

        var logoT = FindChild(logo, "LOGO");
        var img = logoT != null ? logoT.GetComponent<Image>() : null;
        if (img == null)
            return;
        logoT.gameObject.SetActive(true);             // o jogo pode ter desligado
        img.sprite = _logoSprite;
        img.color = Color.white;                      // a transparência do overlay mora no CanvasGroup
        img.preserveAspect = true;

        // The base position is captured only the first time, so OffsetY is added to the game's own
        // position instead of piling up: base y 200 with OffsetY 50 gives 250 on every pass.
        if (_logoRect == null)
        {
            _logoRect = (RectTransform)logoT;
            _logoBasePos = _logoRect.anchoredPosition;
        }
        float width = DecorConfig.LogoWidth.Value;
        // Height keeps the PNG's proportions: a 1024x512 file at width 760 gives 760x380.
        float aspect = (float)_logoSprite.texture.height / _logoSprite.texture.width;
        _logoRect.sizeDelta = new Vector2(width, width * aspect);
        _logoRect.anchoredPosition = _logoBasePos + new Vector2(0f, DecorConfig.LogoOffsetY.Value);
    }

    // Item 9: esconde avisos/links da tela de título.
    private void HideClutter()
    {
        bool warning = DecorConfig.HideModdedWarning.Value;
        bool merch = DecorConfig.HideMerchStore.Value;
        bool changelog = DecorConfig.HideChangelog.Value;
        // Returns before the full hierarchy scan when nothing is set to be hidden.
        if (!warning && !merch && !changelog)
            return;
        // The scan includes inactive objects. Names are lowercased so matching ignores case, and
        // hidden objects are never switched back on.
        foreach (var t in _menu.GetComponentsInChildren<Transform>(true))
        {
            string n = t.name.ToLowerInvariant();
            // "Modded_Text" = aviso de versão modificada; "valheim.shop"/"merch*" = Merch Store;
            // os demais nomes = changelog.
            if (warning && n == "modded_text" ||
                merch && (n.Contains("merch") || n == "valheim.shop") ||
                changelog && (n == "canvas changelog" || n == "changelog" || n == "patchlogscroll" || n == "topic"))
            {
                if (t.gameObject.activeSelf)
                    t.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The overlay root is created first because _group and both builders below depend on it. The
    /// canvas scales from a 1920x1080 reference, weighting width and height equally (match 0.5).
    /// </summary>
    private void Build()
    {
        var font = CampUi.FindFont();
        var bgSprite = CampUi.MakeRoundedSprite();
        var dividerSprite = CampUi.FindSeparatorSprite();

        _root = new GameObject("ValheimMenu_MainMenuUI", typeof(RectTransform));
        var canvas = _root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Acima do menu; quando o menu some, este overlay some junto (MenuVisibility.Alpha = 0).
        canvas.sortingOrder = 30;
        var scaler = _root.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;
        _root.AddComponent<GraphicRaycaster>();
        _group = _root.AddComponent<CanvasGroup>();
        // Starts invisible; Update fades it in once the menu is visible.
        _group.alpha = 0f;

        BuildDiscordButton();
        BuildWelcomePanel(font, bgSprite, dividerSprite);
    }

    /// <summary>
    /// Places the Discord image at the bottom-right and loads discord.png only here. Without the
    /// file the image stays transparent and Update keeps it hidden.
    /// </summary>
    private void BuildDiscordButton()
    {
        _discord = NewRect("Discord", _root.transform);
        _discord.anchorMin = _discord.anchorMax = new Vector2(1f, 0f);
        _discord.pivot = new Vector2(1f, 0f);
        Vector2 m = DecorConfig.DiscordMargin.Value;
        _discord.anchoredPosition = new Vector2(-m.x, m.y);

        var img = _discord.gameObject.AddComponent<Image>();
        img.preserveAspect = true;
        var tex = LoadImage(DiscordFile);
        _hasDiscordImage = tex != null;
        if (tex != null)
        {
            img.sprite = _discordSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            _discordAspect = (float)tex.height / tex.width;
        }
        else
        {
            img.color = new Color(0f, 0f, 0f, 0f);    // sem imagem: transparente; escondido no Update
        }

        var button = _discord.gameObject.AddComponent<Button>();
        button.targetGraphic = img;
        // With no navigation, keyboard or gamepad focus doesn't move onto this button.
        button.navigation = new Navigation { mode = Navigation.Mode.None };
        // Button tints multiply the image color, so white leaves the PNG unchanged while hover
        // warms it and press darkens it.
        var cb = button.colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = new Color(1f, 0.92f, 0.75f, 1f);
        cb.pressedColor = new Color(0.75f, 0.7f, 0.6f, 1f);
        button.colors = cb;
        button.onClick.AddListener(() =>
        {
            UiSfx.Click();
            // The URL is read at click time, so a changed setting takes effect without rebuilding.
            string url = DecorConfig.DiscordUrl.Value;
            if (!string.IsNullOrWhiteSpace(url))
                Application.OpenURL(url.Trim());
        });
    }

    /// <summary>
    /// Layout inside the panel is measured from its top edge. The title sits 18 units down and is
    /// 32 tall, the separator band runs from -60 to -70, and the diamond is centered at -65 on that
    /// band. The message fills the rest, with 22 units of padding and 78 units from the top.
    /// </summary>
    private void BuildWelcomePanel(TMP_FontAsset font, Sprite bgSprite, Sprite dividerSprite)
    {
        Vector2 size = DecorConfig.WelcomeSize.Value;
        Vector2 m = DecorConfig.WelcomeMargin.Value;
        _welcome = NewRect("Welcome", _root.transform);
        _welcome.anchorMin = _welcome.anchorMax = new Vector2(0f, 0f);   // canto inferior esquerdo
        _welcome.pivot = new Vector2(0f, 0f);
        _welcome.anchoredPosition = new Vector2(m.x, m.y);
        _welcome.sizeDelta = size;

        var bg = _welcome.gameObject.AddComponent<Image>();
        bg.sprite = bgSprite;
        bg.type = Image.Type.Sliced;
        bg.color = new Color(0.01f, 0.01f, 0.01f, 0.82f);
        // The background, texts and ornaments don't catch raycasts, so in this overlay only the
        // Discord button reacts to clicks.
        bg.raycastTarget = false;

        _title = Text(font, "Title", _welcome, Texts.WelcomeTitle, 22f, new Color(0.95f, 0.78f, 0.22f, 1f));
        _title.fontStyle = FontStyles.Bold;
        _title.alignment = TextAlignmentOptions.Center;
        Top(_title.rectTransform, -18f, 32f, 20f);

        Separator(_welcome, -60f, dividerSprite);
        Diamond(_welcome, -65f);

        _message = Text(font, "Message", _welcome, Texts.WelcomeMessage, 15f, new Color(0.82f, 0.8f, 0.74f, 1f));
        _message.alignment = TextAlignmentOptions.TopLeft;
        _message.textWrappingMode = TextWrappingModes.Normal;
        // Auto-sizing shrinks a long message from 15 down to 11 points to fit the panel.
        _message.enableAutoSizing = true;
        _message.fontSizeMin = 11f;
        _message.fontSizeMax = 15f;
        var mr = _message.rectTransform;
        mr.anchorMin = Vector2.zero;
        mr.anchorMax = Vector2.one;
        mr.offsetMin = new Vector2(22f, 22f);
        mr.offsetMax = new Vector2(-22f, -78f);
    }

    // ---- helpers ----

    private static Texture2D LoadImage(string file)
    {
        try
        {
            string path = Path.Combine(Paths.ConfigPath, "ValheimMenu", file);
            if (!File.Exists(path))
                return null;
            byte[] data = File.ReadAllBytes(path);
            // The 2x2 size is replaced when the image is decoded. Mipmaps are enabled so the
            // trilinear filter set below can use them.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = Path.GetFileNameWithoutExtension(file) };
            if (!ImageConversion.LoadImage(tex, data))
            {
                UnityEngine.Object.Destroy(tex);
                return null;
            }
            tex.filterMode = FilterMode.Trilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            return tex;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("[Menu] imagem " + file + ": " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Searches depth-first: each child is checked, then its whole subtree, before its next
    /// sibling, so the first match in that order wins. Inactive children are included.
    /// </summary>
    private static Transform FindChild(Transform parent, string name)
    {
        if (parent == null)
            return null;
        foreach (Transform c in parent)
        {
            if (c.name == name)
                return c;
            var found = FindChild(c, name);
            if (found != null)
                return found;
        }
        return null;
    }

    private static RectTransform NewRect(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Passing worldPositionStays false keeps the new rect's local values instead of
        // compensating for the parent's transform.
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    // Adiciona o TextMeshProUGUI com o objeto inativo e só ativa depois de trocar a fonte.
    private static TextMeshProUGUI Text(TMP_FontAsset font, string name, Transform parent, string text, float size, Color color)
    {
        var rt = NewRect(name, parent);
        rt.gameObject.SetActive(false);
        var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
        if (font != null)
            t.font = font;
        rt.gameObject.SetActive(true);
        t.text = text;
        t.fontSize = size;
        t.color = color;
        t.raycastTarget = false;
        // Defaults are no wrapping and left alignment; callers override them afterwards, as the
        // welcome message does.
        t.textWrappingMode = TextWrappingModes.NoWrap;
        t.alignment = TextAlignmentOptions.Left;
        return t;
    }

    /// <summary>
    /// Stretches rt across the parent's top edge, y units down and h tall, narrowed by inset on
    /// each side: an inset of 20 gives sizeDelta.x -40.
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
    /// A 10-unit band hung y units below the parent's top, 15 units in from each side. Without the
    /// sprite it falls back to a half-transparent gold bar.
    /// </summary>
    private static Image Separator(RectTransform parent, float y, Sprite sprite)
    {
        var rt = NewRect("Separator", parent);
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = new Vector2(0f, y);
        rt.sizeDelta = new Vector2(-30f, 10f);
        var img = rt.gameObject.AddComponent<Image>();
        img.raycastTarget = false;
        if (sprite != null)
        {
            img.sprite = sprite;          // risco com losango do sprite extraído do menu
            img.type = Image.Type.Sliced;
            img.color = Color.white;
        }
        else
        {
            img.color = new Color(0.85f, 0.65f, 0.15f, 0.5f);
        }
        return img;
    }

    // Pequeno losango de ouro embaixo do título (o que encaixa no risco abaixo dele).
    private static void Diamond(RectTransform parent, float y)
    {
        var rt = NewRect("Diamond", parent);
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(0f, y);
        // The diamond is an 11x11 square turned 45 degrees.
        rt.sizeDelta = new Vector2(11f, 11f);
        rt.localRotation = Quaternion.Euler(0f, 0f, 45f);
        var img = rt.gameObject.AddComponent<Image>();
        img.color = new Color(1f, 0.78f, 0.35f, 1f);
        img.raycastTarget = false;
    }
}
