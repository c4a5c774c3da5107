/*
 * Restyles the main menu screen by repeatedly walking the FejdStartup hierarchy and swapping
 * sprites, colors, fonts and button transitions for a themed look. Update throttles Scan to every
 * half second, and LateUpdate repositions separators, the character name plate and trimmed panel
 * backgrounds every frame. Each change is recorded as an undo closure in _undo, and _seen tracks
 * which component instance IDs were already handled so each is styled once per application. Revert
 * runs the closures in reverse order and clears all tracking state. Revert fires when the theme is
 * disabled, when the configuration key changes, or when the component is destroyed, and the next
 * scan then rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimMenu
{
    /// <summary>
    /// Reescreve o visual do menu principal.
    ///
    /// Varre a hierarquia do próprio FejdStartup a cada meio segundo e trata o que encontra: painéis
    /// por sprite (só os "woodpanel"), títulos pelo nome do objeto, o resto é botão, campo de texto e
    /// rótulo simples, cada um tratado no seu próprio tipo. Tudo o que muda fica registrado para ser
    /// desfeito quando o tema é desligado ou a configuração muda.
    /// </summary>
    internal sealed class MenuSkin : MonoBehaviour
    {
        /// <summary>
        /// Points at the most recently initialised skin, so the static ScanNow can reach it;
        /// cleared in OnDestroy only if it still refers to this instance.
        /// </summary>
        internal static MenuSkin Instance;

        /// <summary>
        /// Substrings matched case-insensitively against object names by IsTitle; any hit marks the
        /// text as a title.
        /// </summary>
        static readonly string[] TitleNames = { "topic", "title", "header", "caption", "heading" };
        /// <summary>
        /// Reflection handles to non-public FejdStartup fields; each may be null, so every read
        /// below goes through "?.".
        /// </summary>
        static readonly FieldInfo CsNameField = AccessTools.Field(typeof(FejdStartup), "m_csName");
        static readonly FieldInfo CsSourceField = AccessTools.Field(typeof(FejdStartup), "m_csSourceInfo");
        static readonly FieldInfo MenuListField = AccessTools.Field(typeof(FejdStartup), "m_menuList");
        static readonly FieldInfo CineListField = AccessTools.Field(typeof(FejdStartup), "m_cinematicsMenuList");
        static readonly FieldInfo CineBackField = AccessTools.Field(typeof(FejdStartup), "m_cinematicsBack");

        // Painéis do FejdStartup cujos títulos nunca levam o grifo.
        static readonly string[] NoSeparatorFields =
            { "m_startGamePanel", "m_manageSavesMenu", "m_serverOptions" };
        static readonly FieldInfo CreateWorldField = AccessTools.Field(typeof(FejdStartup), "m_createWorldPanel");
        /// <summary>
        /// Looked up by name at runtime; when either type is absent, tab collection and the
        /// settings exclusion are skipped.
        /// </summary>
        static readonly Type TabHandlerType = AccessTools.TypeByName("TabHandler");
        static readonly Type SettingsType = AccessTools.TypeByName("Settings");
        static readonly FieldInfo TabsField = TabHandlerType != null ? AccessTools.Field(TabHandlerType, "m_tabs") : null;

        /// <summary>
        /// A restyled "woodpanel" image together with the color it was given, so the color can be
        /// restored after a trim turns the image transparent.
        /// </summary>
        private sealed class Panel
        {
            public Image Img;
            public Color Color;
            public RectTransform Trim; // VM_TrimmedBg quando um painel está cortado por outro
        }

        /// <summary>
        /// A separator graphic and the title text it must follow each frame.
        /// </summary>
        private sealed class TitleSep
        {
            public TMP_Text Text;
            public RectTransform Rt;
        }

        /// <summary>
        /// Titles with a smaller font size never get a separator, even when their name matches
        /// TitleNames.
        /// </summary>
        const float TitleSeparatorMinSize = 24f;

        /// <summary>
        /// Instance IDs of components already handled; Scan skips them, and Revert clears the set
        /// so everything is handled again on the next scan.
        /// </summary>
        private readonly HashSet<int> _seen = new HashSet<int>();
        /// <summary>
        /// Restore actions in the order the changes were made; Revert runs them backwards so a
        /// component changed twice ends at its first recorded state.
        /// </summary>
        private readonly List<Action> _undo = new List<Action>();
        private readonly List<Panel> _panels = new List<Panel>();
        private readonly List<TitleSep> _seps = new List<TitleSep>();
        private readonly List<MenuFx> _fx = new List<MenuFx>();
        private readonly HashSet<Button> _tabButtons = new HashSet<Button>();

        // Buffers reutilizados pela varredura: GetComponentsInChildren aloca um array por chamada, e
        // a varredura se repete a cada meio segundo.
        private readonly List<Button> _btnBuf = new List<Button>();
        private readonly List<Image> _imgBuf = new List<Image>();
        private readonly List<TMP_Text> _txtBuf = new List<TMP_Text>();
        private readonly List<TMP_InputField> _inputBuf = new List<TMP_InputField>();

        /// <summary>
        /// Shared buffer for GetWorldCorners; each call overwrites it, so callers copy the values
        /// they need into locals before the next call.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];

        private FejdStartup _menu;
        private Sprite _rounded;
        private Sprite _roundedTop;
        private Sprite _roundedBottom;
        private Sprite _separator;
        private TMP_FontAsset _font;
        private float _nextScan;
        private bool _applied;
        /// <summary>
        /// Config snapshot taken at scan time; Update compares it with a fresh Key() to detect
        /// edits.
        /// </summary>
        private string _appliedKey;

        // nome do personagem e sua barra
        private RectTransform _plate;
        private Panel _barPanel;
        private TitleSep _nameSep;

        /// <summary>
        /// Must run before Update does anything, since every entry point returns early while _menu
        /// is null.
        /// </summary>
        internal void Init(FejdStartup menu)
        {
            _menu = menu;
            Instance = this;
        }

        /// <summary>
        /// Força uma varredura imediata, se o tema estiver ligado.
        /// </summary>
        internal static void ScanNow()
        {
            // Works only after Init has run, and only while the theme is enabled; a disabled theme
            // makes this a no-op.
            if (Instance != null && Instance._menu != null && SkinConfig.Enabled.Value) Instance.Scan();
        }

        private void OnDestroy()
        {
            // Restores the menu before the component goes away, so no modified sprites or created
            // objects outlive it.
            Revert();
            if (Instance == this) Instance = null;
        }

        private void Update()
        {
            if (_menu == null) return;
            if (!SkinConfig.Enabled.Value)
            {
                // Reverting only when something was applied keeps a disabled theme from repeating
                // the work every frame.
                if (_applied) Revert();
                return;
            }
            // Revert sets _nextScan to zero, so the check below passes and the restyle happens in
            // this same frame.
            if (_applied && _appliedKey != Key()) Revert(); // .cfg mudou: refaz tudo do zero
            // Unscaled time keeps the half-second throttle working even when the game's time scale
            // is zero.
            if (Time.unscaledTime < _nextScan) return;
            _nextScan = Time.unscaledTime + 0.5f;
            Scan();
        }

        private void LateUpdate()
        {
            // Layout tracking runs after Update so it sees positions and text bounds already
            // updated this frame.
            if (_applied) UpdateLayout();
        }

        /// <summary>
        /// Concatenates every config value that affects styling; any edit changes the string and
        /// triggers a full revert and rescan.
        /// </summary>
        private static string Key() => $"{SkinConfig.PanelColor.Value}{SkinConfig.TitleColor.Value}" +
                                       $"{SkinConfig.TextColor.Value}{SkinConfig.ButtonColor.Value}" +
                                       $"{SkinConfig.ButtonHoverColor.Value}{SkinConfig.Separators.Value}" +
                                       $"{SkinConfig.HoverEffects.Value}{SkinConfig.NamePlate.Value}";

        /// <summary>
        /// Shared sprites and the font are built or found lazily and kept across reverts, since
        /// only their use is undone. The passes run in a fixed order: buttons, input fields,
        /// images, then text. Buttons go first so the images they claim are already in _seen when
        /// the image pass runs.
        /// </summary>
        private void Scan()
        {
            if (_rounded == null) _rounded = CampUi.MakeRoundedSprite();
            if (_roundedTop == null) _roundedTop = MakeRounded(true, false);
            if (_roundedBottom == null) _roundedBottom = MakeRounded(false, true);
            if (_separator == null) _separator = CampUi.FindSeparatorSprite();
            if (_font == null) _font = CampUi.FindFont();
            // Marked as applied before styling, so a change made partway through can still be
            // reverted.
            _applied = true; _appliedKey = Key();

            bool dump = SkinConfig.DumpUi.Value;
            var sb = dump ? new StringBuilder() : null;

            // Transforms of the main and cinematics menu lists, used below to pick out large list
            // buttons; each is null when the field is missing or unset.
            var menuList = TransformOf(MenuListField?.GetValue(_menu));
            var cineList = TransformOf(CineListField?.GetValue(_menu));
            // CineBackField cai em CinematicsBack, irmão do mesmo painel de cinemática
            var cineHost = TransformOf(CineBackField?.GetValue(_menu))?.parent;
            // Must run before the button loop, which checks membership in _tabButtons.
            CollectTabButtons();

            // Do mais genérico para o mais específico, para que títulos e grifos fiquem por último.
            _btnBuf.Clear(); _menu.GetComponentsInChildren(true, _btnBuf);
            foreach (var b in _btnBuf)
            {
                // Add returns false for an ID already in the set, which skips components handled
                // in earlier scans.
                if (b == null || !_seen.Add(b.GetInstanceID())) continue;
                var label = LabelOf(b);
                if (dump) sb.AppendLine($"[BTN] {Path(b.transform)} | img={SpriteName(b.targetGraphic as Image)}" +
                                        $" | transition={b.transition} | text=\"{Short(label?.text)}\"");
                // A button with no TMP_Text child at all stays in _seen and is never styled. One
                // whose label exists but is blank is released for the next scan.
                if (label == null)
                {
                    // Rótulo ainda vazio: o botão volta a ser tentado na próxima varredura.
                    if (b.GetComponentInChildren<TMP_Text>(true) != null) _seen.Remove(b.GetInstanceID());
                    continue;
                }
                // Botões das listas do menu principal e de cinemáticas ganham os cantos arredondados,
                // mas com fundo transparente.
                bool big = (menuList != null && b.transform.IsChildOf(menuList))
                           || (cineList != null && b.transform.IsChildOf(cineList))
                           || (cineHost != null && b.transform.parent == cineHost);
                StyleButton(b, _tabButtons.Contains(b), big);
                if (SkinConfig.HoverEffects.Value) AddFx(b, label, big);
            }

            _inputBuf.Clear(); _menu.GetComponentsInChildren(true, _inputBuf);
            foreach (var f in _inputBuf)
            {
                if (f == null || !_seen.Add(f.GetInstanceID())) continue;
                // Input backgrounds get the rounded sprite with a 45% black fill; SetImage also
                // records them as seen, so the image pass leaves them alone.
                if (f.targetGraphic is Image img) SetImage(img, _rounded, Image.Type.Sliced, new Color(0f, 0f, 0f, 0.45f));
            }

            _imgBuf.Clear(); _menu.GetComponentsInChildren(true, _imgBuf);
            foreach (var img in _imgBuf)
            {
                if (img == null || !_seen.Add(img.GetInstanceID())) continue;
                if (dump) sb.AppendLine($"[IMG] {Path(img.transform)} | sprite={SpriteName(img)} | type={img.type}" +
                                        $" | size={img.rectTransform.rect.size} | color={img.color}");
                // Only images whose sprite name starts with "woodpanel" become panels; all other
                // images were only recorded as seen.
                if (img.sprite == null || !img.sprite.name.StartsWith("woodpanel")) continue;
                SetImage(img, _rounded, Image.Type.Sliced, SkinConfig.PanelColor.Value);
                // Each new panel joins _panels so UpdateOverlaps can trim it and BuildNamePlate
                // can choose it as the name bar.
                _panels.Add(new Panel { Img = img, Color = SkinConfig.PanelColor.Value });
            }

            _txtBuf.Clear(); _menu.GetComponentsInChildren(true, _txtBuf);
            foreach (var t in _txtBuf)
            {
                if (t == null || !_seen.Add(t.GetInstanceID())) continue;
                if (dump) sb.AppendLine($"[TXT] {Path(t.transform)} | \"{Short(t.text)}\" | font={t.font?.name}" +
                                        $" | size={t.fontSize} | color={t.color}");
                StyleText(t);
            }

            // The plate is built at most once per application. If no suitable bar exists yet,
            // _plate stays null and the next scan tries again.
            if (_plate == null && SkinConfig.NamePlate.Value) BuildNamePlate();
            if (dump && sb.Length > 0) Plugin.Log.LogInfo("[Visual] dump:\n" + sb);
        }

        /// <summary>Botões das abas dos TabHandler, para distinguir a lista de abas dos botões da própria página.</summary>
        private void CollectTabButtons()
        {
            // Reads each TabHandler's m_tabs list by reflection, then each tab's m_button field.
            // Entries that are null or are not a Button are skipped.
            if (TabHandlerType == null || TabsField == null) return;
            foreach (var h in _menu.GetComponentsInChildren(TabHandlerType, true))
            {
                // Handlers whose tab list is missing or not enumerable are skipped.
                if (!(TabsField.GetValue(h) is System.Collections.IEnumerable tabs)) continue;
                foreach (var tab in tabs)
                {
                    if (tab == null) continue;
                    var f = AccessTools.Field(tab.GetType(), "m_button");
                    if (f?.GetValue(tab) is Button b) _tabButtons.Add(b);
                }
            }
        }

        /// <summary>
        /// The button's target graphic, or its own Image if there is none, becomes a white rounded
        /// rectangle. The visible color then comes entirely from the tint in the ColorBlock.
        /// </summary>
        private void StyleButton(Button b, bool isTab, bool big)
        {
            var img = b.targetGraphic as Image ?? b.GetComponent<Image>();
            if (img != null) SetImage(img, _rounded, Image.Type.Sliced, Color.white);

            var oldTransition = b.transition;
            var oldColors = b.colors;
            var oldSprites = b.spriteState;
            // The previous transition, colors and sprite state are captured before they are
            // overwritten, so Revert restores them even if the button used sprite swaps.
            _undo.Add(() => { if (b == null) return; b.transition = oldTransition; b.colors = oldColors; b.spriteState = oldSprites; });

            Color normal = SkinConfig.ButtonColor.Value;
            Color hover = SkinConfig.ButtonHoverColor.Value;
            // Big list buttons get a fully transparent tint in every state, so only their rounded
            // shape and label remain.
            if (big) { hover = new Color(0, 0, 0, 0); normal = hover; }

            // Switching to ColorTint and clearing spriteState stops the original highlighted or
            // pressed sprites from replacing the rounded one.
            b.transition = Selectable.Transition.ColorTint;
            b.spriteState = new SpriteState();
            // Pressed is the hover color with alpha raised 1.6 times and capped at 1, so a hover
            // alpha of 0.5 gives 0.8. Disabled non-tab buttons use half the normal alpha. Disabled
            // tab buttons show the hover color.
            b.colors = new ColorBlock
            {
                normalColor = normal,
                highlightedColor = hover,
                selectedColor = hover,
                pressedColor = new Color(hover.r, hover.g, hover.b, Mathf.Min(1f, hover.a * 1.6f)),
                disabledColor = isTab ? hover : new Color(normal.r, normal.g, normal.b, normal.a * 0.5f),
                colorMultiplier = 1f,
                fadeDuration = 0.12f
            };

            // Arte própria do botão (borda, moldura, brilho...) compete com o retângulo.
            foreach (var child in b.GetComponentsInChildren<Image>(true))
            {
                // Images under a TMP_Text are kept, as are images with no sprite. Only sprites
                // whose names mention button, border, frame or glow are hidden.
                if (child == img || child.sprite == null) continue;
                if (child.GetComponentInParent<TMP_Text>() != null) continue;
                string n = child.sprite.name.ToLowerInvariant();
                if (!n.Contains("button") && !n.Contains("border") && !n.Contains("frame") && !n.Contains("glow")) continue;
                // Marked as seen so the image pass does not restyle a graphic that was just
                // hidden.
                _seen.Add(child.GetInstanceID());
                bool was = child.enabled;
                child.enabled = false;
                // The enabled state is captured per child, so Revert brings back only what was
                // visible before.
                _undo.Add(() => { if (child != null) child.enabled = was; });
            }
        }

        /// <summary>
        /// If a MenuFx is already bound to this button, it is not configured again or added twice
        /// to _fx. An unbound one is reused; otherwise a new one is added.
        /// </summary>
        private void AddFx(Button b, TMP_Text label, bool big)
        {
            var existing = b.GetComponent<MenuFx>();
            if (existing != null && existing.Button == b) return;
            if (existing == null) existing = b.gameObject.AddComponent<MenuFx>();
            existing.Button = b; existing.Label = label; existing.Big = big;
            _fx.Add(existing);
        }

        /// <summary>
        /// Font, material and color are saved first so Revert restores the text exactly. Recoloring
        /// is chosen by name, or by the original color's hue, saturation and value.
        /// </summary>
        private void StyleText(TMP_Text t)
        {
            var oldFont = t.font;
            var oldMat = t.fontSharedMaterial;
            var oldColor = t.color;
            _undo.Add(() => { if (t == null) return; t.font = oldFont; t.fontSharedMaterial = oldMat; t.color = oldColor; });

            if (_font != null) { t.font = _font; t.fontSharedMaterial = _font.material; }

            bool title = IsTitle(t.name);
            // Example: the color (1, 0.8, 0.2) gives a hue of 45°, or 0.125, with saturation 0.8
            // and value 1, so it falls in the amber band and gets TitleColor.
            Color.RGBToHSV(oldColor, out float h, out float s, out float v);
            if (title || (s > 0.45f && v > 0.55f && h > 0.11f && h < 0.19f)) // âmbar
                t.color = WithAlpha(SkinConfig.TitleColor.Value, oldColor.a);
            else if (s > 0.45f && v > 0.55f && h >= 0.02f && h <= 0.11f) // laranja
                t.color = WithAlpha(SkinConfig.TextColor.Value, oldColor.a);
            // bege e claro já batem com a paleta: ficam como estão.

            if (title && SkinConfig.Separators.Value && t.fontSize >= TitleSeparatorMinSize && WantsSeparator(t))
                AddSeparator(t);
        }

        /// <summary>
        /// Also marks the image as seen, so a later pass in the same or a future scan does not
        /// replace the sprite a second time.
        /// </summary>
        private void SetImage(Image img, Sprite sprite, Image.Type type, Color color)
        {
            _seen.Add(img.GetInstanceID());
            var oldSprite = img.sprite;
            var oldType = img.type;
            var oldColor = img.color;
            _undo.Add(() => { if (img == null) return; img.sprite = oldSprite; img.type = oldType; img.color = oldColor; });
            img.sprite = sprite;
            img.type = type;
            img.color = color;
        }

        /// <summary>
        /// Returns null without creating anything when the text is missing or no separator sprite
        /// was found.
        /// </summary>
        private TitleSep AddSeparator(TMP_Text text)
        {
            if (text == null || _separator == null) return null;
            // The separator is parented to the title and anchored at its pivot, so
            // anchoredPosition in PlaceUnder is measured from the text's own pivot.
            var go = new GameObject("VM_Separator", typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(text.rectTransform, false);
            rt.anchorMin = rt.anchorMax = text.rectTransform.pivot;
            rt.pivot = new Vector2(0.5f, 0.5f);
            // A starting size only; PlaceUnder resizes the width on each frame.
            rt.sizeDelta = new Vector2(260f, 10f);
            var img = go.AddComponent<Image>();
            img.sprite = _separator;
            img.type = Image.Type.Sliced;
            img.raycastTarget = false;

            // Losango âmbar no centro do grifo.
            var diamond = new GameObject("Diamond", typeof(RectTransform));
            var dr = (RectTransform)diamond.transform;
            dr.SetParent(rt, false);
            dr.anchorMin = dr.anchorMax = new Vector2(0.5f, 0.5f);
            dr.sizeDelta = new Vector2(9f, 9f);
            // A 9×9 square turned 45° draws the diamond at the middle of the separator.
            dr.localRotation = Quaternion.Euler(0f, 0f, 45f);
            var di = diamond.AddComponent<Image>();
            // Raycast targets are off so the decoration never intercepts clicks meant for the
            // menu.
            di.color = new Color(1f, 0.78f, 0.35f, 1f);
            di.raycastTarget = false;

            _seen.Add(img.GetInstanceID());
            _seen.Add(di.GetInstanceID());
            // Destroying the root also removes the diamond child, so a single undo entry covers
            // both.
            _undo.Add(() => { if (go != null) Destroy(go); });
            // Fica oculto até o LateUpdate posicioná-lo sob o texto.
            go.SetActive(false);
            var sep = new TitleSep { Text = text, Rt = rt };
            _seps.Add(sep);
            return sep;
        }

        /// <summary>
        /// Repõe cada grifo sob o texto do seu título, acompanha a plate do nome e corta os painéis
        /// sobrepostos. Roda no LateUpdate, a cada quadro enquanto o tema está aplicado.
        /// </summary>
        private void UpdateLayout()
        {
            // Every frame, because title text and layout can change after the separator is
            // created.
            foreach (var s in _seps) PlaceUnder(s, s.Text);
            UpdateNamePlate();
            UpdateOverlaps();
        }

        /// <summary>Repõe o grifo sob a base do texto. Aproximação sem reflow: o grifo é fino.</summary>
        private void PlaceUnder(TitleSep s, TMP_Text anchor)
        {
            // Returns early when the anchor is inactive, so a separator created hidden stays
            // hidden until its title is shown.
            if (s == null || s.Rt == null || anchor == null || !anchor.isActiveAndEnabled) return;
            // textBounds are local to the text's rect, so the bottom-center point can be used
            // directly as an anchored position when the anchor is the separator's own title.
            var b = anchor.textBounds; // em espaço do rect do TMP
            if (b.size.x <= 0.01f) return; // layout ainda não rodou para esse texto
            var local = new Vector3(b.center.x, b.min.y, 0f);
            // With a different anchor text, such as the source line under the character name, the
            // point is moved through world space into the title's local space.
            if (anchor != s.Text) local = s.Text.rectTransform.InverseTransformPoint(anchor.rectTransform.TransformPoint(local));
            // The width is 1.5 times the text width, clamped to 180–460. A 100-wide title gives
            // 150, raised to 180; a 400-wide title gives 600, capped at 460.
            float w = Mathf.Clamp(b.size.x * 1.5f, 180f, 460f);
            s.Rt.sizeDelta = new Vector2(w, 10f);
            // Placed 5 units below the text's baseline bound, which is the center of the
            // 10-unit-high separator.
            s.Rt.anchoredPosition = new Vector2(local.x, local.y - 5f);
            if (!s.Rt.gameObject.activeSelf) s.Rt.gameObject.SetActive(true);
        }

        /// <summary>
        /// Cria a plate do nome do personagem: um fundo com os cantos de cima arredondados sobre a
        /// barra mais larga do painel de seleção de personagem, que passa a ter só os cantos de baixo
        /// arredondados. A geometria é ajustada em UpdateNamePlate.
        /// </summary>
        private void BuildNamePlate()
        {
            // The bar chosen is the widest panel inside the character selection panel; ties keep
            // the first one found.
            var nameT = CsNameField?.GetValue(_menu) as TMP_Text;
            if (nameT == null || _menu.m_selectCharacterPanel == null) return;
            Panel bar = null;
            float best = 0f;
            foreach (var p in _panels)
            {
                if (p.Img == null || !p.Img.transform.IsChildOf(_menu.m_selectCharacterPanel.transform)) continue;
                float w = p.Img.rectTransform.rect.width;
                if (w > best) { best = w; bar = p; }
            }
            if (bar == null) return;

            var go = new GameObject("VM_NamePlate", typeof(RectTransform));
            _plate = (RectTransform)go.transform;
            _plate.SetParent(nameT.transform.parent, false);
            // Taking the name's sibling index puts the plate just before the name, so the plate
            // draws behind the text.
            _plate.SetSiblingIndex(nameT.transform.GetSiblingIndex());
            _plate.pivot = _plate.anchorMin = _plate.anchorMax = new Vector2(0.5f, 0.5f);
            var pimg = go.AddComponent<Image>();
            pimg.sprite = _roundedTop;
            pimg.type = Image.Type.Sliced;
            // Reuses the bar's panel color so the plate and bar read as one shape with rounded top
            // and bottom.
            pimg.color = bar.Color;
            pimg.raycastTarget = false;
            _seen.Add(pimg.GetInstanceID());

            _barPanel = bar;
            // Set directly, not through SetImage; the bar's original sprite is already captured by
            // the SetImage undo from the image pass.
            bar.Img.sprite = _roundedBottom;

            var plate = _plate;
            _undo.Add(() =>
            {
                if (plate != null) Destroy(plate.gameObject);
                // Restores the plain rounded sprite only if the bar still shows the bottom-rounded
                // one. The earlier SetImage undo, run after this one, then brings back the
                // original sprite.
                if (bar.Img != null && bar.Img.sprite == _roundedBottom) bar.Img.sprite = _rounded;
            });
        }

        /// <summary>Acompanha o layout do nome: a barra do painel embaixo, a plate em cima.</summary>
        private void UpdateNamePlate()
        {
            var nameT = CsNameField?.GetValue(_menu) as TMP_Text;
            if (_nameSep != null && nameT != null)
            {
                // Sem o texto de origem desenhado, o grifo fica sob o próprio nome.
                var src = TextIn(CsSourceField?.GetValue(_menu));
                // A source text counts only when active and laid out, meaning it has a nonzero
                // width; otherwise the separator follows the name itself.
                var anchor = src != null && src.isActiveAndEnabled && src.textBounds.size.x > 0.01f ? src : nameT;
                PlaceUnder(_nameSep, anchor);
                // When anchored to the source text, the separator is recentred horizontally on the
                // name and dropped 2 more units.
                if (anchor != nameT && _nameSep.Rt != null && nameT.textBounds.size.x > 0.01f)
                    _nameSep.Rt.anchoredPosition = new Vector2(nameT.textBounds.center.x, _nameSep.Rt.anchoredPosition.y - 2f);
            }
            if (_plate == null || _barPanel?.Img == null || nameT == null) return;
            // The plate shows only while both the name and the bar are active. Otherwise the bar
            // goes back to the fully rounded sprite so it does not look cut off.
            bool on = nameT.isActiveAndEnabled && _barPanel.Img.isActiveAndEnabled;
            if (_plate.gameObject.activeSelf != on) _plate.gameObject.SetActive(on);
            _barPanel.Img.sprite = on ? _roundedBottom : _rounded;
            if (!on) return;

            _barPanel.Img.rectTransform.GetWorldCorners(_corners);
            // World corners come in the order bottom-left, top-left, top-right, bottom-right, so
            // index 0 gives left, 2 gives right and 1 gives the top.
            float barL = _corners[0].x, barR = _corners[2].x, barTop = _corners[1].y;

            nameT.rectTransform.GetWorldCorners(_corners);
            var b = nameT.textBounds;
            float textTop = nameT.rectTransform.TransformPoint(new Vector3(0f, b.max.y, 0f)).y;
            float pad = 14f * nameT.rectTransform.lossyScale.y;
            // The plate top is 14 scaled units above the text or 10 above the bar, whichever is
            // higher. Example at scale 1: bar top 100 and text top 120 give max(134, 110) = 134.
            float topWorld = Mathf.Max(textTop + pad, barTop + 10f * nameT.rectTransform.lossyScale.y);

            var ls = _plate.parent.lossyScale;
            // A zero or negative parent scale would make the division below meaningless, so layout
            // is skipped for that frame.
            if (ls.x <= 0f || ls.y <= 0f) return;
            _plate.position = new Vector3((barL + barR) * 0.5f, (barTop + topWorld) * 0.5f, _plate.position.z);
            // World positions are converted to local size by dividing by the parent scale.
            // Continuing the example, the plate is centered at y = 117 with a height of 34.
            _plate.sizeDelta = new Vector2((barR - barL) / ls.x, (topWorld - barTop) / ls.y);
        }

        /// <summary>
        /// Quando outro painel ocupa a parte de baixo de um painel, este ganha um fundo cortado logo
        /// acima do topo do outro e sua própria imagem fica transparente. A margem é de 10px na
        /// escala do painel.
        /// </summary>
        private void UpdateOverlaps()
        {
            // For each panel A, finds the highest top edge of any other active panel B that sits
            // inside A, reaches A's bottom and covers at least 30% of its own width horizontally.
            for (int i = 0; i < _panels.Count; i++)
            {
                var a = _panels[i];
                if (a.Img == null) continue;
                float cut = float.NaN; // maior corte encontrado, em Y de mundo
                // Panels with a Mask are never trimmed: making their image transparent would
                // affect the masked content.
                if (a.Img.isActiveAndEnabled && a.Img.GetComponent<Mask>() == null)
                {
                    a.Img.rectTransform.GetWorldCorners(_corners);
                    // Copied into locals before the inner loop, which reuses _corners for each
                    // other panel.
                    float l = _corners[0].x, bot = _corners[0].y, r = _corners[2].x, top = _corners[1].y;
                    float lift = 10f * a.Img.rectTransform.lossyScale.y;
                    for (int j = 0; j < _panels.Count; j++)
                    {
                        if (i == j) continue;
                        var b = _panels[j];
                        if (b.Img == null || !b.Img.isActiveAndEnabled) continue;
                        b.Img.rectTransform.GetWorldCorners(_corners);
                        float l2 = _corners[0].x, bot2 = _corners[0].y, r2 = _corners[2].x, top2 = _corners[1].y;
                        float ov = Mathf.Min(r, r2) - Mathf.Max(l, l2);
                        if (ov < (r2 - l2) * 0.3f) continue; // pouca sobreposição horizontal
                        // B's top must lie strictly inside A, more than one lift away from both
                        // A's top and A's bottom.
                        if (top2 >= top - lift || top2 <= bot + lift) continue;
                        if (bot2 > bot + lift * 2f) continue; // o de baixo precisa chegar até a base deste
                        // Example at scale 1: A spans 0–500, and B has top 200 and bottom 5, which
                        // is within 20 of A's base; the cut is 210.
                        float c = top2 + lift;
                        cut = float.IsNaN(cut) ? c : Mathf.Max(cut, c);
                    }
                }
                // Called with NaN when nothing qualifies, which hides any existing trim and
                // restores the panel color.
                ApplyTrim(a, cut);
            }
        }

        /// <summary>
        /// The trim is a child stretched over the whole panel. Raising its bottom offset to the cut
        /// leaves only the part of the background above the other panel visible.
        /// </summary>
        private void ApplyTrim(Panel a, float cutWorldY)
        {
            bool want = !float.IsNaN(cutWorldY);
            if (!want)
            {
                if (a.Trim != null && a.Trim.gameObject.activeSelf)
                {
                    a.Trim.gameObject.SetActive(false);
                    a.Img.color = a.Color;
                }
                return;
            }
            if (a.Trim == null)
            {
                var go = new GameObject("VM_TrimmedBg", typeof(RectTransform));
                a.Trim = (RectTransform)go.transform;
                a.Trim.SetParent(a.Img.transform, false);
                // First sibling, so the trimmed background draws behind the panel's other
                // children.
                a.Trim.SetAsFirstSibling();
                a.Trim.anchorMin = Vector2.zero; a.Trim.anchorMax = Vector2.one;
                a.Trim.offsetMin = a.Trim.offsetMax = Vector2.zero;
                var bimg = go.AddComponent<Image>();
                bimg.sprite = _rounded;
                bimg.type = Image.Type.Sliced;
                bimg.raycastTarget = false;
                _seen.Add(bimg.GetInstanceID()); // a varredura não deve tratá-lo de novo
                var trim = a.Trim;
                _undo.Add(() => { if (trim != null) Destroy(trim.gameObject); });
            }
            if (!a.Trim.gameObject.activeSelf) a.Trim.gameObject.SetActive(true);
            a.Trim.GetComponent<Image>().color = a.Color;
            // The original image stays active with alpha 0, so its layout and raycasts are
            // unchanged while the trim shows the color.
            a.Img.color = new Color(a.Color.r, a.Color.g, a.Color.b, 0f); // o fundo cortado substitui a imagem original

            var rt = a.Img.rectTransform;
            // Example: for a panel 500 high with its pivot at the center, yMin is -250. A cut at
            // local y -40 gives a bottom offset of 210.
            float localTop = rt.InverseTransformPoint(new Vector3(0f, cutWorldY, 0f)).y; // no espaço do rect, sem rotação nos painéis do menu
            float local0 = rt.rect.yMin;
            a.Trim.offsetMin = new Vector2(0f, Mathf.Max(0f, localTop - local0));
            a.Trim.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Each undo is wrapped on its own, so a failure in one is logged and the rest still run.
        /// </summary>
        private void Revert()
        {
            // Remove os efeitos de hover antes de desfazer o resto.
            foreach (var f in _fx) if (f != null) f.Remove();
            _fx.Clear();
            for (int i = _undo.Count - 1; i >= 0; i--)
            {
                try { _undo[i](); } catch (Exception e) { Plugin.Log.LogDebug("[Visual] desfazer: " + e.Message); }
            }
            _undo.Clear(); _seen.Clear(); _panels.Clear(); _seps.Clear(); _tabButtons.Clear();
            _plate = null; _barPanel = null; _nameSep = null;
            _applied = false;
            // Zero forces the next enabled Update to scan immediately, without waiting out the
            // half-second throttle.
            _nextScan = 0f;
        }

        #region sprites

        /// <summary>
        /// Builds a 32×32 white alpha mask with 10-pixel corner arcs, only on the rounded halves.
        /// The sprite border equals the radius, so nine-slicing keeps the corners at constant size
        /// whatever the panel size.
        /// </summary>
        private static Sprite MakeRounded(bool roundTop, bool roundBottom)
        {
            const int N = 32, r = 10;
            var t = new Texture2D(N, N, TextureFormat.RGBA32, false)
            {
                name = "valheimmenu_rounded_" + (roundTop ? "top" : "") + (roundBottom ? "bottom" : ""),
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            var px = new Color32[N * N];
            for (int y = 0; y < N; y++)
            {
                for (int x = 0; x < N; x++)
                {
                    // Texture rows start at the bottom, so rows 16 and above form the top half.
                    bool top = y >= N / 2;
                    bool round = top ? roundTop : roundBottom;
                    float a = 1f;
                    if (round)
                    {
                        // Distância ao centro do arco mais próximo; fora dos cantos ela é zero.
                        float cx = Mathf.Clamp(x + 0.5f, r, N - r);
                        float cy = Mathf.Clamp(y + 0.5f, r, N - r);
                        float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
                        // The 0.5 offset gives a one-pixel soft edge along the arc for
                        // antialiasing.
                        a = Mathf.Clamp01(r - d + 0.5f);
                    }
                    px[y * N + x] = new Color32(255, 255, 255, (byte)(a * 255));
                }
            }
            t.SetPixels32(px);
            t.Apply(false);
            // Kept across scene loads, like the sprite below, since it is cached and reused after
            // reverts.
            UnityEngine.Object.DontDestroyOnLoad(t);
            var s = Sprite.Create(t, new Rect(0, 0, N, N), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, new Vector4(r, r, r, r));
            UnityEngine.Object.DontDestroyOnLoad(s);
            return s;
        }

        #endregion

        #region classificação

        // O nome do personagem nunca leva grifo; títulos do painel de criar mundo sempre levam.
        private bool WantsSeparator(TMP_Text t)
        {
            var tr = t.transform;
            // Order matters: the name check comes first, and the create-world rule is checked
            // before the exclusions, so its titles get separators even inside settings or listed
            // panels.
            if (CsNameField?.GetValue(_menu) is UnityEngine.Component cs && cs != null && tr == cs.transform) return false;
            var cw = TransformOf(CreateWorldField?.GetValue(_menu));
            if (cw != null && tr.IsChildOf(cw)) return true;
            // Nada dentro das configurações.
            if (SettingsType != null && t.GetComponentInParent(SettingsType, true) != null) return false;
            // Nem dentro dos painéis de NoSeparatorFields.
            foreach (var f in NoSeparatorFields)
            {
                var p = TransformOf(AccessTools.Field(typeof(FejdStartup), f)?.GetValue(_menu));
                if (p != null && tr.IsChildOf(p)) return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts a GameObject or any Component. The Unity null comparison also turns destroyed
        /// objects into null.
        /// </summary>
        private static Transform TransformOf(object o)
        {
            if (o is GameObject g && g != null) return g.transform;
            if (o is UnityEngine.Component c && c != null) return c.transform;
            return null;
        }

        /// <summary>
        /// Accepts a text directly, or searches a component or object's children, including
        /// inactive ones.
        /// </summary>
        private static TMP_Text TextIn(object o)
        {
            if (o is TMP_Text t) return t;
            if (o is UnityEngine.Component c && c != null) return c.GetComponentInChildren<TMP_Text>(true);
            if (o is GameObject g && g != null) return g.GetComponentInChildren<TMP_Text>(true);
            return null;
        }

        /// <summary>
        /// Treats a blank label as missing, which lets Scan retry the button once text is assigned.
        /// </summary>
        private static TMP_Text LabelOf(Button b)
        {
            var lbl = b.GetComponentInChildren<TMP_Text>(true);
            return lbl != null && !string.IsNullOrWhiteSpace(lbl.text) ? lbl : null;
        }

        private static bool IsTitle(string name)
        {
            string n = name.ToLowerInvariant();
            foreach (var k in TitleNames) if (n.Contains(k)) return true;
            return false;
        }

        private static Color WithAlpha(Color c, float a) => new Color(c.r, c.g, c.b, Mathf.Min(c.a, a));

        private static string SpriteName(Image img) => img != null && img.sprite != null ? img.sprite.name : "-";

        /// <summary>
        /// Builds a slash-joined path upward, stopping before the FejdStartup object or at the
        /// root.
        /// </summary>
        private static string Path(Transform t)
        {
            string p = t.name;
            for (var cur = t.parent; cur != null && cur.GetComponent<FejdStartup>() == null; cur = cur.parent) p = cur.name + "/" + p;
            return p;
        }

        /// <summary>
        /// Newlines become spaces and anything over 40 characters is cut, with an ellipsis, to keep
        /// each dump line readable.
        /// </summary>
        private static string Short(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            s = s.Replace("\n", " ");
            return s.Length > 40 ? s.Substring(0, 40) + "…" : s;
        }

        #endregion
    }
}
