/*
 * Builds and runs a screen-space overlay with two parts: a roster of profiles shown in the saved
 * formation order, and name labels floating over seated characters. Tick runs once per frame. On
 * the first visible frame it builds the hierarchy. After that it fades the canvas, rebuilds rows
 * only when the ordered values change, re-applies config texts, and animates each row and the drag
 * ghost. The pointer callbacks share _dragging and the sibling order of the rows under _content. A
 * drag reorders rows by sibling index, and RowEndDrag reads that order back to save it.
 * UpdateNames keeps one label per sitter, and Destroy tears everything down so the next visible
 * Tick rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace ValheimMenu
{
    /// <summary>
    /// UI da fogueira: à direita, a LISTA DE ATIVOS, na ordem da “formação”, com um rádio diamante em cada um.
    /// Clicar escolhe o perfil. Arrastar reordena — a nova ordem é a formação salva.
    /// Também desenha as etiquetas de nome sobre quem está sentado na cena.
    /// </summary>
    internal sealed class CampUi
    {
        // --- Estilo ---
        private static readonly Color Gold = new Color(0.95f, 0.80f, 0.40f);
        private static readonly Color TextNormal = new Color(0.85f, 0.82f, 0.75f);
        private static readonly Color TextSelected = new Color(1f, 0.90f, 0.60f);
        private static readonly Color TextSecondary = new Color(0.72f, 0.70f, 0.66f, 0.85f);

        /// <summary>
        /// Used as the preferred height of each row, which the vertical layout enforces, and as the
        /// ghost's height.
        /// </summary>
        private const float RowHeight = 44f;
        private const float PanelWidth = 320f;

        /// <summary>
        /// Supplies profiles, the selection, sitters, the camera and head positions, and receives
        /// clicks and hover changes from the roster.
        /// </summary>
        private readonly CampfireSelect _owner;
        /// <summary>
        /// Rows are kept in creation order. After a drag, the display order is the sibling order
        /// under _content, not the order of this list.
        /// </summary>
        private readonly List<RosterRow> _rows = new List<RosterRow>();

        // -------------------------------------------------------------- estado

        // UI ativa
        private GameObject _root;
        private RectTransform _rootRect;
        private CanvasGroup _group;
        /// <summary>
        /// Full-screen parent of the 3D name labels, kept apart from the roster panel so hiding the
        /// panel leaves the labels alone.
        /// </summary>
        private RectTransform _names;
        private RectTransform _panel;
        private RectTransform _viewport;
        private RectTransform _content;
        private ScrollRect _scroll;
        private TextMeshProUGUI _hint;

        /// <summary>
        /// Fade value between 0 and 1. It moves 5 units per second of unscaled time, so a full fade
        /// in or out takes 0.2 s.
        /// </summary>
        private float _alpha;
        /// <summary>
        /// Non-null from RowBeginDrag until RowEndDrag or CancelDrag. While it is set, rows are not
        /// rebuilt, hover is ignored and clicks are dropped.
        /// </summary>
        private RosterRow _dragging;
        /// <summary>
        /// The start value of -10 puts the click guard in RowClicked far in the past, so a click in
        /// the first quarter second is not swallowed.
        /// </summary>
        private float _dragEndedAt = -10f;        // para não abrir um menu no click-solto do arraste

        // ghost do drag
        private RectTransform _ghost;
        private CanvasGroup _ghostGroup;
        private TextMeshProUGUI _ghostName;
        /// <summary>
        /// Pointer position in root-local coordinates. TickGhost eases the ghost toward it each
        /// frame.
        /// </summary>
        private Vector2 _ghostTarget;
        /// <summary>
        /// Fade-in progress of the ghost from 0 to 1. RowBeginDrag resets it to 0.
        /// </summary>
        private float _ghostT;

        // detecção de mudança na lista — assinatura de VALORES, não de referências
        private string _signature = "";

        // dependentes de config: re-texta quando o jogador muda assentos, idioma ou textos
        private int _hintSeats = -1;
        /// <summary>
        /// The title and hint config strings are compared by reference. Assigning a new string
        /// object, even one with equal text, therefore re-applies both texts.
        /// </summary>
        private string _lastTitleCfg;
        private string _lastHintCfg;
        private bool _lastPt;
        /// <summary>
        /// List reference returned by the last RosterOrder.Ordered call. When the same reference
        /// comes back, the signature is not recomputed.
        /// </summary>
        private List<PlayerProfile> _lastOrdered;

        // fontes/sprites/materiais
        private static TMP_FontAsset _cachedFont;
        /// <summary>
        /// Static caches outlive Destroy and every instance. The rounded sprite is also kept across
        /// scene loads.
        /// </summary>
        private static Sprite _roundedCache;
        private TMP_FontAsset _font;
        private Sprite _rounded;          // quadrado de vértices arredondados
        private Sprite _separator;        // ícone “Divider” do FejdStartup, com fallback neutro
        private TextMeshProUGUI _rosterTitle;

        // etiquetas 3D
        private readonly List<CampfireSelect.Sitter> _deadBuf = new List<CampfireSelect.Sitter>();
        /// <summary>
        /// One label per sitter, keyed by object reference. Labels are created lazily in
        /// UpdateNames and removed once their sitter leaves the list.
        /// </summary>
        private readonly Dictionary<CampfireSelect.Sitter, TextMeshProUGUI> _labels = new Dictionary<CampfireSelect.Sitter, TextMeshProUGUI>();

        internal CampUi(CampfireSelect owner, Transform parent)
        {
            _owner = owner;
        }

        /// <summary>
        /// Destroying the root also destroys every child made by Build, including the ghost and the
        /// name labels. The stale _labels entries then compare equal to null in Unity, and
        /// UpdateNames recreates them.
        /// </summary>
        internal void Destroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root);
            _root = null;
            // The next Build starts empty: its rows and hint are made anew.
            _rows.Clear();
            // Clearing the signature, the last list and the seat count makes the next visible Tick
            // rebuild the rows and rewrite the hint.
            _signature = "";
            _lastOrdered = null;
            _hintSeats = -1;
        }

        // -------------------------------------------------------------------- construção

        private void Build()
        {
            // Resolved before any element is made, because Text reads _font and the images read
            // _rounded and _separator.
            _font = FindFont();
            _rounded = MakeRoundedSprite();
            _separator = FindSeparatorSprite();

            // Build runs only from Tick, when _root is null and the UI is visible.
            _root = new GameObject("ValheimMenu_CampUI", typeof(RectTransform));
            _rootRect = _root.transform as RectTransform;

            // Canvas próprio, em overlay, escalado a partir de 1920x1080.
            var canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 40;
            var scaler = _root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // A value of 0.5 weights width and height equally when scaling from the 1920x1080
            // reference.
            scaler.matchWidthOrHeight = 0.5f;
            _root.AddComponent<GraphicRaycaster>();
            _group = _root.AddComponent<CanvasGroup>();
            // Starts transparent. Tick raises the alpha toward 1 while the UI is visible.
            _group.alpha = 0f;

            // etiquetas 3D — camada invisível, ocupa a tela toda
            _names = NewRect("Names", _root.transform);
            // Stretched over the whole canvas, so UpdateNames can map a screen point to a local
            // position anywhere on screen.
            Stretch(_names);

            // --- roster ---
            _panel = NewRect("Roster", _root.transform);
            // Anchored to the right middle with a right pivot, so the panel keeps 58 units of
            // margin from the right edge and sits 30 units above center.
            _panel.anchorMin = _panel.anchorMax = new Vector2(1f, 0.5f);
            _panel.pivot = new Vector2(1f, 0.5f);
            _panel.anchoredPosition = new Vector2(-58f, 30f);
            _panel.sizeDelta = new Vector2(PanelWidth, 600f);

            var bg = NewRect("Background", _panel);
            Stretch(bg);
            // The background extends 18 units past the panel on each side and 16 units above and
            // below, framing the rows and texts.
            bg.offsetMin = new Vector2(-18f, -16f);
            bg.offsetMax = new Vector2(18f, 16f);
            var bgImg = bg.gameObject.AddComponent<Image>();
            bgImg.sprite = _rounded;
            bgImg.type = Image.Type.Sliced;
            bgImg.color = new Color(0.01f, 0.01f, 0.01f, 0.82f);
            // Decorative images here turn off raycasts, so only rows, the viewport and the
            // scrollbar receive pointer events.
            bgImg.raycastTarget = false;

            // título, hint e separadores
            var title = Text("Title", _panel, Texts.RosterTitle, 24, Gold);
            _rosterTitle = title;
            title.fontStyle = FontStyles.Bold;
            title.characterSpacing = 2f;
            title.alignment = TextAlignmentOptions.Center;
            // Auto-sizing between 16 and 24 lets a long configured title fit the 40-unit-tall box.
            title.enableAutoSizing = true;
            title.fontSizeMin = 16f;
            title.fontSizeMax = 24f;
            var tr = title.rectTransform;
            tr.anchorMin = new Vector2(0f, 1f);
            tr.anchorMax = new Vector2(1f, 1f);
            tr.pivot = new Vector2(0.5f, 1f);
            tr.anchoredPosition = Vector2.zero;
            tr.sizeDelta = new Vector2(0f, 40f);
            // The separator hangs 46 units below the panel top, under the 40-unit title box, with
            // the diamond placed over it as an ornament.
            AddSeparator(_panel, -46f, 0f);
            AddDiamond(_panel, new Vector2(0.5f, 1f), new Vector2(0f, -41f), 12f, new Color(1f, 0.78f, 0.35f, 1f));

            // Created empty. Tick writes the real hint as soon as the seat count differs from
            // _hintSeats.
            _hint = Text("Hint", _panel, "", 14, TextSecondary);
            var hr = _hint.rectTransform;
            hr.anchorMin = new Vector2(0f, 0f);
            hr.anchorMax = new Vector2(1f, 0f);
            hr.pivot = new Vector2(0.5f, 0f);
            hr.anchoredPosition = new Vector2(0f, 0f);
            hr.sizeDelta = new Vector2(0f, 40f);
            _hint.alignment = TextAlignmentOptions.Center;
            _hint.textWrappingMode = TextWrappingModes.Normal;
            _hint.fontStyle = FontStyles.Italic;

            // lista com scroll
            var scroll = NewRect("Scroll", _panel);
            scroll.anchorMin = Vector2.zero;
            scroll.anchorMax = Vector2.one;
            scroll.offsetMin = new Vector2(0f, 46f);     // espaço do hint (embaixo) e do título (em cima)
            scroll.offsetMax = new Vector2(0f, -62f);

            _viewport = NewRect("Viewport", scroll);
            Stretch(_viewport);
            // The right 12 units are left free for the 4-unit-wide scrollbar.
            _viewport.offsetMax = new Vector2(-12f, 0f);
            // Imagem quase invisível — serve de área de raycast para o scroll.
            var vpImg = _viewport.gameObject.AddComponent<UnityEngine.UI.Image>();
            vpImg.color = new Color(0f, 0f, 0f, 0.001f);
            var mask = _viewport.gameObject.AddComponent<UnityEngine.UI.RectMask2D>();
            // A vertical softness of 18 fades rows out at the top and bottom edges of the viewport
            // instead of cutting them off.
            mask.softness = new Vector2Int(0, 18);

            _content = NewRect("Content", _viewport);
            _content.anchorMin = new Vector2(0f, 1f);
            _content.anchorMax = new Vector2(1f, 1f);
            _content.pivot = new Vector2(0.5f, 1f);
            // The content is anchored to the top, and the fitter below sets its height to the
            // layout's preferred size. With 5 rows that is 8 + 12 padding + 5×44 + 4×2 spacing =
            // 248, the height AutoScrollWhileDragging compares with the viewport.
            _content.sizeDelta = Vector2.zero;
            var vl = _content.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            vl.spacing = 2f;
            vl.padding = new RectOffset(0, 0, 8, 12);
            vl.childControlHeight = true;
            vl.childControlWidth = true;
            vl.childForceExpandHeight = false;
            vl.childForceExpandWidth = true;
            var fitter = _content.gameObject.AddComponent<UnityEngine.UI.ContentSizeFitter>();
            fitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;

            // scrollbar fina, em tom de ouro
            var barPanel = NewRect("Scrollbar", scroll);
            barPanel.anchorMin = new Vector2(1f, 0f);
            barPanel.anchorMax = new Vector2(1f, 1f);
            barPanel.pivot = new Vector2(1f, 0.5f);
            // Because the anchors stretch vertically, a y of -16 makes the bar 16 units shorter
            // than the scroll area, and x gives it a 4-unit width.
            barPanel.sizeDelta = new Vector2(4f, -16f);
            var barBg = barPanel.gameObject.AddComponent<Image>();
            barBg.sprite = _rounded;
            barBg.type = Image.Type.Sliced;
            barBg.color = new Color(1f, 1f, 1f, 0.06f);
            var bar = barPanel.gameObject.AddComponent<Scrollbar>();
            bar.direction = Scrollbar.Direction.BottomToTop;
            // Navigation is off, so keyboard or gamepad navigation never moves selection onto the
            // scrollbar.
            bar.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
            var area = NewRect("Area", barPanel);
            Stretch(area);
            var handle = NewRect("Handle", area);
            Stretch(handle);
            var handleImg = handle.gameObject.AddComponent<Image>();
            handleImg.sprite = _rounded;
            handleImg.type = Image.Type.Sliced;
            handleImg.color = Color.white;
            bar.handleRect = handle;
            bar.targetGraphic = handleImg;
            var colors = bar.colors;
            colors.normalColor = new Color(Gold.r, Gold.g, Gold.b, 0.45f);
            colors.highlightedColor = new Color(Gold.r, Gold.g, Gold.b, 0.85f);
            colors.pressedColor = Gold;
            // The selected color equals the normal color, so the handle does not stay highlighted
            // after it is clicked.
            colors.selectedColor = colors.normalColor;
            bar.colors = colors;

            _scroll = scroll.gameObject.AddComponent<ScrollRect>();
            _scroll.viewport = _viewport;
            _scroll.content = _content;
            _scroll.horizontal = false;
            _scroll.vertical = true;
            // Clamped movement keeps verticalNormalizedPosition within 0..1, which
            // AutoScrollWhileDragging relies on when it adds to that position.
            _scroll.movementType = ScrollRect.MovementType.Clamped;
            _scroll.scrollSensitivity = 40f;
            _scroll.verticalScrollbar = bar;
            // AutoHide hides the bar whenever the content fits inside the viewport.
            _scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            // ghost do drag
            BuildGhost();
        }

        // -------------------------------------------------------------------- lista

        private void RebuildRows(List<PlayerProfile> ordered)
        {
            // Every row is destroyed and remade, so per-row animation state (Offset, HoverT,
            // Flash) starts fresh. This runs only when the signature changes.
            foreach (var row in _rows) if (row != null) UnityEngine.Object.Destroy(row.gameObject);
            _rows.Clear();

            foreach (var p in ordered)
            {
                var rowRt = NewRect("Row", _content);
                rowRt.pivot = new Vector2(0.5f, 0.5f);
                // The layout group controls child heights, and this element fixes each row at
                // RowHeight.
                rowRt.gameObject.AddComponent<LayoutElement>().preferredHeight = RowHeight;

                // A fully transparent Image still receives raycasts, which gives the row a hit
                // area for the pointer handlers.
                var rowImg = rowRt.gameObject.AddComponent<Image>();   // alvo dos eventos
                rowImg.color = new Color(0f, 0f, 0f, 0f);

                var row = rowRt.gameObject.AddComponent<RosterRow>();
                row.Owner = this;
                row.Profile = p;

                row.Visual = NewRect("Visual", rowRt);
                Stretch(row.Visual);
                row.VisualGroup = row.Visual.gameObject.AddComponent<CanvasGroup>();
                row.VisualGroup.blocksRaycasts = false;     // eventos sobem p/ o rowRt, que é o alvo

                // glow atrás do item
                row.Glow = row.Visual.gameObject.AddComponent<Image>();
                row.Glow.sprite = _rounded;
                row.Glow.type = Image.Type.Sliced;
                row.Glow.color = new Color(0f, 0f, 0f, 0f);
                row.Glow.raycastTarget = false;
                row.Visual.offsetMin = new Vector2(10f, 2f);
                // Visual is inset 10 units horizontally and 2 vertically. Tick moves it vertically
                // by Offset without touching the row's layout slot.
                row.Visual.offsetMax = new Vector2(-10f, -2f);

                // grip em escada (3 barras)
                row.Grip = new Image[3];
                // Three 12×2 bars, 12 units from the left edge, with y offsets of (1−g)×5: g=0
                // gives +5, g=1 gives 0 and g=2 gives −5.
                for (int g = 0; g < 3; g++)
                {
                    row.Grip[g] = Bar("Grip" + g, row.Visual, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                        new Vector2(12f, (1 - g) * 5f), new Vector2(12f, 2f));
                    row.Grip[g].sprite = _rounded;
                    row.Grip[g].type = Image.Type.Sliced;
                }

                // ícone de selecionado (losango no tom ouro que combina com os títulos, antes do texto)
                row.SelIcon = AddDiamond(row.Visual, new Vector2(0f, 0.5f), new Vector2(38f, 0f), 10f, TextSelected);

                // ícone de SENTADO — sempre na beira direita
                row.SeatIcon = AddDiamond(row.Visual, new Vector2(1f, 0.5f), new Vector2(-20f, 0f), 7f, CampConfig.SeatedColor.Value);

                // nome, auto-size, centrado
                row.Name = Text("Name", row.Visual, p.GetName(), 22, TextNormal);
                var nr = row.Name.rectTransform;
                Stretch(nr);
                // Insets of 48 on both sides keep the name clear of the grip and selection diamond
                // on the left and the seat diamond on the right.
                nr.offsetMin = new Vector2(48f, 0f);
                nr.offsetMax = new Vector2(-48f, 0f);
                row.Name.alignment = TextAlignmentOptions.Center;
                row.Name.enableAutoSizing = true;
                row.Name.fontSizeMin = 14f;
                row.Name.fontSizeMax = 22f;
                row.Name.overflowMode = TextOverflowModes.Ellipsis;

                // divider — marca o fim dos assentos
                row.Divider = Bar("Divider", rowRt, new Vector2(0.15f, 0f), new Vector2(0.85f, 0f), new Vector2(0.5f, 0.5f),
                    new Vector2(0f, -1f), new Vector2(0f, 8f));
                // Without a menu sprite, the divider stays a plain image, and Tick tints it gold.
                if (_separator != null)
                {
                    row.Divider.sprite = _separator;
                    row.Divider.type = Image.Type.Sliced;
                }

                // Rows are added in the same order as their siblings, so the two orders match
                // until a drag moves a sibling.
                _rows.Add(row);
            }
        }

        /// <summary>
        /// The ghost is a child of the root, not of the masked content, so it is not clipped. Its
        /// center anchor makes anchoredPosition equal to the root-local point from ScreenToRoot.
        /// </summary>
        private void BuildGhost()
        {
            _ghost = NewRect("DragGhost", _root.transform);
            _ghost.anchorMin = _ghost.anchorMax = new Vector2(0.5f, 0.5f);
            _ghost.pivot = new Vector2(0.5f, 0.5f);
            _ghost.sizeDelta = new Vector2(300f, RowHeight);

            _ghostGroup = _ghost.gameObject.AddComponent<CanvasGroup>();
            // The ghost sits under the pointer during a drag, so it must not block events meant
            // for the rows beneath it.
            _ghostGroup.blocksRaycasts = false;
            _ghostGroup.alpha = 0f;

            var img = _ghost.gameObject.AddComponent<Image>();
            img.sprite = _rounded;
            img.type = Image.Type.Sliced;
            img.color = new Color(0.08f, 0.06f, 0.03f, 0.88f);
            img.raycastTarget = false;

            var edge = NewRect("Edge", _ghost);
            Stretch(edge);
            edge.offsetMin = new Vector2(-1.5f, -1.5f);
            edge.offsetMax = new Vector2(1.5f, 1.5f);
            edge.SetAsFirstSibling();
            var edgeImg = edge.gameObject.AddComponent<Image>();
            edgeImg.sprite = _rounded;
            edgeImg.type = Image.Type.Sliced;
            edgeImg.color = new Color(Gold.r, Gold.g, Gold.b, 0.75f);
            edgeImg.raycastTarget = false;

            AddDiamond(_ghost, new Vector2(0f, 0.5f), new Vector2(26f, 0f), 10f, TextSelected);
            AddDiamond(_ghost, new Vector2(1f, 0.5f), new Vector2(-26f, 0f), 10f, TextSelected);

            _ghostName = Text("Name", _ghost, "", 24, TextSelected);
            Stretch(_ghostName.rectTransform);
            _ghostName.rectTransform.offsetMin = new Vector2(40f, 0f);
            _ghostName.rectTransform.offsetMax = new Vector2(-40f, 0f);
            _ghostName.alignment = TextAlignmentOptions.Center;
            _ghostName.fontStyle = FontStyles.Bold;

            _ghost.gameObject.SetActive(false);   // invisível até o drag começar
        }

        // -------------------------------------------------------------------- update

        internal void Tick(bool visible)
        {
            // Só constrói a UI quando ela aparece pela primeira vez.
            if (_root == null)
            {
                // Nothing is created while the UI has never been visible.
                if (!visible) return;
                Build();
            }

            // Every speed in Tick is per second of unscaled time, so the animations run the same
            // whether or not game time is scaled.
            float dt = Time.unscaledDeltaTime;
            // At 5 per second the fade moves from 0 to 1 in 0.2 s.
            _alpha = Mathf.MoveTowards(_alpha, visible ? 1f : 0f, dt * 5f);
            _group.alpha = _alpha;
            // Raycasts are blocked only while visible, so a panel that is fading out cannot catch
            // clicks.
            _group.blocksRaycasts = visible;
            _group.interactable = visible;
            // The config can hide the roster panel at any time, while the name layer under _names
            // stays active.
            _panel.gameObject.SetActive(CampConfig.ShowRoster.Value);
            if (!visible)
            {
                // Hiding mid-drag ends the drag and clears the signature. The next visible frame
                // then rebuilds the rows from the stored order.
                if (_dragging != null) CancelDrag();
                return;
            }

            // --- ordem dos ativos (a formação) ---
            var ordered = RosterOrder.Ordered(_owner.Profiles());
            // Rows are never rebuilt during a drag, because RebuildRows would destroy the row
            // being dragged.
            if (_dragging == null && !ReferenceEquals(ordered, _lastOrdered))
            {
                _lastOrdered = ordered;
                // The signature is made of key:name values. A new list with the same content does
                // not rebuild, while a rename or reorder does.
                var sig = Signature(ordered);
                if (sig != _signature)
                {
                    _signature = sig;
                    RebuildRows(ordered);
                }
            }
            else
            {
                // Also reached when the list reference is unchanged, in which case
                // AutoScrollWhileDragging returns at once because nothing is dragged.
                AutoScrollWhileDragging();
            }

            // --- textos dependentes da config (ajusta sem reconstruir a lista) ---
            int seats = CampConfig.MaxSeats.Value;
            bool pt = Texts.Portuguese;
            // The hint and title are rewritten only when the seat count, the language flag or a
            // config string reference changes.
            if (seats != _hintSeats || pt != _lastPt
                || !ReferenceEquals(CampConfig.RosterTitle.Value, _lastTitleCfg) || !ReferenceEquals(CampConfig.RosterHint.Value, _lastHintCfg))
            {
                _hintSeats = seats;
                _lastPt = pt;
                _lastTitleCfg = CampConfig.RosterTitle.Value;
                _lastHintCfg = CampConfig.RosterHint.Value;
                _hint.text = Texts.RosterHint(seats);
                if (_rosterTitle != null) _rosterTitle.text = Texts.RosterTitle;
            }

            var selected = _owner.SelectedProfile();
            // Frame-rate-independent smoothing factor: the share of the remaining distance covered
            // this frame. At 60 fps, 1 − e^(−14/60) ≈ 0.21.
            float smooth = 1f - Mathf.Exp(-14f * dt);

            foreach (var row in _rows)
            {
                // The sibling index is the live display position, so the seated marks follow a row
                // while it is dragged. With 3 seats, positions 0–2 are seated.
                int i = row.transform.GetSiblingIndex();
                bool seated = i < seats;
                bool isSelected = row.Profile == selected;
                bool isDrag = row == _dragging;
                // Hover highlights are suppressed for every row while any drag is active.
                bool hovered = !isDrag && _dragging == null && row.Hovered;

                // Offset decays toward 0, which turns the jump made by RowDragAt into a slide to
                // the new slot.
                row.Offset = Mathf.Lerp(row.Offset, 0f, smooth);
                row.HoverT = Mathf.MoveTowards(row.HoverT, hovered ? 1f : 0f, dt * 7f);
                // RowEndDrag sets Flash to 1. It falls at 2.2 per second, so the drop highlight
                // lasts about 0.45 s.
                row.Flash = Mathf.MoveTowards(row.Flash, 0f, dt * 2.2f);
                row.Visual.anchoredPosition = new Vector2(0f, row.Offset);

                // Glow alpha is 0.16 for the dragged row. Otherwise it is up to 0.07 from hover
                // plus up to 0.22 from the drop flash.
                float glow = isDrag ? 0.16f : 0.07f * row.HoverT + 0.22f * row.Flash;
                row.Glow.color = new Color(Gold.r, Gold.g, Gold.b, glow);
                var gripCol = new Color(Gold.r, Gold.g, Gold.b, 0.65f * row.HoverT);
                foreach (var bar in row.Grip) bar.color = gripCol;
                // The dragged row stays in its slot at 28% opacity as a placeholder while the
                // ghost follows the pointer.
                row.VisualGroup.alpha = isDrag ? 0.28f : 1f;

                row.SelIcon.gameObject.SetActive(isSelected);
                row.SeatIcon.gameObject.SetActive(seated);
                row.SeatIcon.color = CampConfig.SeatedColor.Value;   // re-aplica se o jogador trocou a cor

                row.Name.color = isSelected ? TextSelected :
                    Color.Lerp(TextNormal, Color.white, row.HoverT * 0.6f);
                row.Name.fontStyle = isSelected ? FontStyles.Bold : FontStyles.Normal;

                // marcador fixo da fronteira dos ativos — último ativo, se não for o da cauda
                bool divider = i == seats - 1 && i < _rows.Count - 1;
                row.Divider.gameObject.SetActive(divider);
                row.Divider.color = _separator != null ? Color.white : new Color(Gold.r, Gold.g, Gold.b, 0.45f);
            }

            // Runs last, after the pointer callbacks of this frame have set _ghostTarget.
            TickGhost(dt);
        }

        // --- etiquetas 3D ---------------------------------------------------

        internal void UpdateNames(bool show)
        {
            if (_root == null) return;   // UI não construída ainda / destruída
            // Labels are kept in step with the owner's sitter list. Stale ones are dropped first,
            // then each sitter gets a label, is projected to the screen and is restyled.
            var camera = _owner.Cam;
            var sitters = _owner.Sitters;

            // Sitters are matched by reference. Keys are gathered in _deadBuf first, because the
            // dictionary cannot change while its keys are enumerated.
            if (_labels.Count > 0)
            {
                _deadBuf.Clear();
                foreach (var s in _labels.Keys)
                {
                    bool alive = false;
                    for (int i = 0; i < sitters.Count; i++) if (ReferenceEquals(sitters[i], s)) { alive = true; break; }
                    if (!alive) _deadBuf.Add(s);
                }
                foreach (var s in _deadBuf)
                {
                    // The check covers labels already destroyed with the root by Destroy.
                    if (_labels[s] != null) UnityEngine.Object.Destroy(_labels[s].gameObject);
                    _labels.Remove(s);
                }
            }

            var selected = _owner.SelectedProfile();
            foreach (var s in sitters)
            {
                // A label is created when the sitter has none, or when its label was destroyed
                // together with an earlier root.
                if (!_labels.TryGetValue(s, out var lab) || lab == null)
                {
                    lab = Text("Name_" + s.Profile.GetName(), _names, s.Profile.GetName(), CampConfig.NameSize.Value, Color.white);
                    lab.rectTransform.anchorMin = lab.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                    // With the pivot at bottom center and bottom-aligned text, the label rests
                    // above the projected point.
                    lab.rectTransform.pivot = new Vector2(0.5f, 0f);
                    lab.rectTransform.sizeDelta = new Vector2(400f, 60f);
                    lab.alignment = TextAlignmentOptions.Bottom;
                    // The outline is set only when a font resolved.
                    if (lab.font != null) { lab.outlineWidth = 0.22f; lab.outlineColor = new Color32(0, 0, 0, 220); }
                    _labels[s] = lab;
                }

                // The label is hidden when names are off, the sitter has no model or there is no
                // camera.
                bool onScreen = show && s.Model != null && camera != null;
                Vector3 screen = Vector3.zero;
                if (onScreen)
                {
                    screen = camera.WorldToScreenPoint(_owner.HeadPos(s) + Vector3.up * 0.35f);
                    // A z of 0 or less means the point lies behind the camera, where
                    // WorldToScreenPoint would give a mirrored position.
                    onScreen = screen.z > 0f;
                }
                lab.gameObject.SetActive(onScreen);
                if (!onScreen) continue;

                // The camera argument is null because the canvas is a screen-space overlay. The
                // result is relative to the center of _names.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_names, screen, null, out var local);
                lab.rectTransform.anchoredPosition = local;
                // Size and colors are re-applied every frame, so changes made in the options show
                // without recreating the labels.
                lab.fontSize = CampConfig.NameSize.Value;
                bool isSel = s.Profile == selected;
                lab.color = isSel ? CampConfig.SelectedColor.Value : CampConfig.NameColor.Value;   // re-aplica se trocou em Opções
                lab.fontStyle = isSel ? FontStyles.Bold : FontStyles.Normal;
            }
        }

        // -------------------------------------------------------------------- interação

        /// <summary>Click sem arraste: escolhe o perfil. O rádio acompanha.</summary>
        internal void RowClicked(RosterRow row)
        {
            // Releasing a drag can also fire a click. Any click within 0.25 s after RowEndDrag,
            // for example at 10.1 s after a drop at 10.0 s, is ignored.
            if (_dragging != null || Time.unscaledTime - _dragEndedAt < 0.25f) return;   // arraste que acabou
            PlayClick();
            _owner.OnRosterClick(row.Profile);
        }

        /// <summary>
        /// Hover is reported to the owner with the row's profile on enter and null on exit, and not
        /// at all during a drag.
        /// </summary>
        internal void RowHover(RosterRow row, bool enter)
        {
            if (_dragging != null) return;
            _owner.SetUiHover(enter ? row.Profile : null);
        }

        /// <summary>
        /// The owner's hover is cleared, and the ghost is shown with the row's name at the pointer.
        /// SetAsLastSibling draws it above the panel.
        /// </summary>
        internal void RowBeginDrag(RosterRow row, PointerEventData e)
        {
            _dragging = row;
            _owner.SetUiHover(null);
            _ghostName.text = row.Profile.GetName();
            _ghost.gameObject.SetActive(true);
            _ghost.SetAsLastSibling();
            // Resetting the progress makes each new drag replay the ghost's fade and scale-in.
            _ghostT = 0f;
            ScreenToRoot(e.position, out _ghostTarget);
            _ghost.anchoredPosition = _ghostTarget;
            PlayClick();
        }

        internal void RowDrag(RosterRow row, PointerEventData e)
        {
            // Events from any row other than the dragged one are ignored.
            if (_dragging != row) return;
            ScreenToRoot(e.position, out _ghostTarget);
            // The ghost target and the row's slot are both updated from the same pointer position.
            RowDragAt(row, e.position);
        }

        /// <summary>
        /// The drag ends, the drop flash starts and the order shown on screen is saved.
        /// </summary>
        internal void RowEndDrag(RosterRow row)
        {
            if (_dragging != row) return;
            _dragging = null;
            // This timestamp feeds the 0.25 s click guard in RowClicked.
            _dragEndedAt = Time.unscaledTime;
            row.Flash = 1f;
            _ghost.gameObject.SetActive(false);

            // salva a ordem final sem reconstruir a lista — a assinatura passa a bater com ela
            var order = new List<PlayerProfile>();
            // The order is read from the children of _content, which follow sibling order, not
            // from _rows.
            foreach (Transform child in _content)
            {
                var r = child.GetComponent<RosterRow>();
                if (r != null) order.Add(r.Profile);
            }
            RosterOrder.Save(order);
            // Once the signature matches the saved order, the next Tick keeps these rows, so the
            // Offset and Flash animations continue.
            _signature = Signature(order);
            PlayClick();
        }

        /// <summary>
        /// Clears the drag without saving. Rows moved during the drag keep their sibling positions
        /// until the rebuild forced below.
        /// </summary>
        private void CancelDrag()
        {
            _dragging = null;
            if (_ghost != null) _ghost.gameObject.SetActive(false);
            // esquece a assinatura: o próximo Tick visível reconstrói a lista
            _signature = "";
            // A null reference makes the next Tick compare signatures even if Ordered returns the
            // same list object.
            _lastOrdered = null;
        }

        /// <summary>Move a linha para a posição sob o cursor; as demais animam do lugar antigo até o novo.</summary>
        private void RowDragAt(RosterRow row, Vector2 screen)
        {
            // Moves the row by sibling index, then gives every other row an Offset equal to its
            // jump, so it visually starts where it was.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_content, screen, null, out var local)) return;

            // conta quantas linhas ficam acima do cursor
            int target = 0;
            // The target index is the number of other rows whose y lies above the pointer. A
            // pointer between the 2nd and 3rd other rows gives 2.
            foreach (Transform child in _content)
            {
                if (child == row.transform) continue;
                if (child.localPosition.y > local.y) target++;
            }
            // Nothing changes when the row already sits at the target index.
            if (target == row.transform.GetSiblingIndex()) return;

            // Positions are recorded before the move, to measure each row's jump.
            var before = new Dictionary<RosterRow, float>();
            foreach (var r in _rows) before[r] = r.transform.localPosition.y;

            row.transform.SetSiblingIndex(target);
            // Layout is forced now so the new localPosition values can be read at once instead of
            // after the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);

            foreach (var r in _rows)
            {
                if (r == row) continue;
                // Rows are 46 apart (44 + 2 spacing). A row pushed from y −76 to −122 gets +46, is
                // drawn where it was, then slides down as Offset decays.
                r.Offset += before[r] - r.transform.localPosition.y;   // começa onde estava, anda até o destino
            }
        }

        /// <summary>Arrastar além da borda desloca a lista no scroll — a troca sobe/desce sem soltar.</summary>
        private void AutoScrollWhileDragging()
        {
            // Scrolls only during a drag and only when the content is taller than the viewport.
            if (_scroll == null || _viewport == null || _dragging == null) return;
            float range = _content.rect.height;
            float view = _viewport.rect.height;
            if (range <= view) return;

            // Reads the mouse position directly, because no pointer event arrives while the
            // pointer rests near an edge.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewport, Input.mousePosition, null, out var local)) return;
            var vr = _viewport.rect;

            float dir = 0f;
            // A band of 45 units at the top or bottom edge starts scrolling: up near the top, down
            // near the bottom.
            if (local.y > vr.yMax - 45f) dir = 1f;
            else if (local.y < vr.yMin + 45f) dir = -1f;
            if (dir == 0f) return;

            // The speed is scaled to 420 content units per second. With 500 content and 300
            // viewport, that is 420 / 200 = 2.1 normalized units per second.
            float speed = 420f / (range - view);
            _scroll.verticalNormalizedPosition = Mathf.Clamp01(_scroll.verticalNormalizedPosition + dir * speed * Time.unscaledDeltaTime);
            // Scrolling moves rows under a still pointer, so the dragged row is placed again.
            RowDragAt(_dragging, Input.mousePosition);
        }

        /// <summary>
        /// The ghost eases toward the pointer, fades in, grows slightly and tilts against its
        /// horizontal lag.
        /// </summary>
        private void TickGhost(float dt)
        {
            if (_ghost == null || !_ghost.gameObject.activeSelf) return;
            // At 6 per second, the fade and scale-in finish in about 0.17 s.
            _ghostT = Mathf.MoveTowards(_ghostT, 1f, dt * 6f);
            float s = Mathf.SmoothStep(0f, 1f, _ghostT);
            _ghostGroup.alpha = s;
            float smooth = 1f - Mathf.Exp(-22f * dt);
            // Exponential smoothing at rate 22 trails the pointer slightly whatever the frame
            // rate.
            _ghost.anchoredPosition = Vector2.Lerp(_ghost.anchoredPosition, _ghostTarget, smooth);
            _ghost.localScale = Vector3.one * Mathf.Lerp(1f, 1.06f, s);
            // Tilt is the lag × 0.08, clamped to ±4°, plus a fixed −1.5° at full fade. A ghost 25
            // units left of its target gets −2 − 1.5 = −3.5°.
            float drift = (_ghostTarget.x - _ghost.anchoredPosition.x) * 0.08f;
            _ghost.localRotation = Quaternion.Euler(0f, 0f, Mathf.Clamp(-drift, -4f, 4f) - 1.5f * s);
        }

        // -------------------------------------------------------------------- helpers

        private static string Signature(List<PlayerProfile> ordered) =>
            string.Join("|", ordered.Select(p => RosterOrder.Key(p) + ":" + p.GetName()));

        /// <summary>
        /// The return value is discarded. The output is relative to the root's pivot, which matches
        /// the ghost's center anchor.
        /// </summary>
        private void ScreenToRoot(Vector2 screen, out Vector2 local) =>
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rootRect, screen, null, out local);

        private static void PlayClick() => UiSfx.Click();

        // -------------------------------------------------------------------- fonte / sprites / materiais

        internal static TMP_FontAsset FindFont()
        {
            // Resolved once per process. A null result is not cached, so a later call searches
            // again.
            if (_cachedFont != null) return _cachedFont;
            // Counts the text components per font. A font whose name contains "averia" wins,
            // otherwise the most used font.
            var counts = new Dictionary<TMP_FontAsset, int>();
            // Searches the start menu's texts when its instance exists, otherwise every loaded
            // TMP_Text.
            var src = FejdStartup.instance != null
                ? FejdStartup.instance.GetComponentsInChildren<TMP_Text>(true)
                : Resources.FindObjectsOfTypeAll<TMP_Text>();
            foreach (var t in src)
            {
                if (t == null || t.font == null) continue;
                counts.TryGetValue(t.font, out var c);
                counts[t.font] = c + 1;
            }
            var chosen = counts.Keys.FirstOrDefault(f => f.name.ToLowerInvariant().Contains("averia"))
                         ?? counts.OrderByDescending(kv => kv.Value).Select(kv => kv.Key).FirstOrDefault();
            // When no text has a font, this falls back to any loaded font asset, again preferring
            // the same name match.
            if (chosen == null)
            {
                var anyFonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                chosen = anyFonts.FirstOrDefault(f => f != null && f.name.ToLowerInvariant().Contains("averia"))
                         ?? anyFonts.FirstOrDefault(f => f != null);
            }
            _cachedFont = chosen;
            Plugin.Log.LogDebug("[UI] fonte: " + (_cachedFont != null ? _cachedFont.name : "NENHUMA"));
            return _cachedFont;
        }

        /// <summary>
        /// Not cached, so each Build searches again. Callers treat null as "use a tinted plain
        /// image".
        /// </summary>
        internal static Sprite FindSeparatorSprite()
        {
            // Without the start menu instance there is nothing to search.
            if (FejdStartup.instance == null) return null;
            var names = new[] { "divider", "separator", "ornament", "line" };
            Sprite fallback = null;
            foreach (var image in FejdStartup.instance.GetComponentsInChildren<Image>(true))
            {
                if (image.sprite == null || image.sprite.texture == null) continue;
                string lower = image.gameObject.name.ToLowerInvariant();
                string spriteName = image.sprite.name.ToLowerInvariant();
                // A match on the object name with a texture wider than 50 returns at once. The
                // first match on the sprite name is only kept as a fallback.
                if (names.Any(lower.Contains) && image.sprite.texture.width > 50) return image.sprite;
                if (fallback == null && names.Any(spriteName.Contains)) fallback = image.sprite;
            }
            return fallback;
        }

        /// <summary>
        /// Makes a 32×32 white sprite whose alpha forms a rounded rectangle with a 10-pixel corner
        /// radius, for use as a sliced image.
        /// </summary>
        internal static Sprite MakeRoundedSprite()
        {
            if (_roundedCache != null) return _roundedCache;
            const int n = 32;
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { name = "valheimmenu_rounded" };
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            var pixels = new Color32[n * n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // Each pixel center is clamped into the inner square [10, 22], and the
                    // distance to that clamped point is 0 inside and grows in the corners. Pixel
                    // (0,0) lies ≈13.4 away, so alpha = clamp01(10.5 − 13.4) = 0, while pixel
                    // (3,3) lies ≈9.2 away, so alpha is 1.
                    float cx = Mathf.Clamp(x + 0.5f, 10f, n - 10f);
                    float cy = Mathf.Clamp(y + 0.5f, 10f, n - 10f);
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
                    float alpha = Mathf.Clamp01(10f - dist + 0.5f);
                    pixels[y * n + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply(false);
            // The texture and sprite are kept across scene loads, matching the static cache that
            // outlives the scene.
            UnityEngine.Object.DontDestroyOnLoad(tex);
            // Borders of 10 match the corner radius, so sliced images stretch the middle and keep
            // the corners intact.
            _roundedCache = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(10f, 10f, 10f, 10f));
            UnityEngine.Object.DontDestroyOnLoad(_roundedCache);
            return _roundedCache;
        }

        // --- helpers de layout ---

        private void AddSeparator(RectTransform parent, float y, float inset)
        {
            // Anchored across the parent's top and narrowed by 20 + inset units in total, with a
            // height of 10.
            var line = Bar("Separator", parent, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0f, y), new Vector2(-20f - inset, 10f));
            if (_separator != null) { line.sprite = _separator; line.type = Image.Type.Sliced; line.color = Color.white; }
            else line.color = new Color(0.85f, 0.65f, 0.15f, 0.5f);
        }

        /// <summary>Losango — um quadrado girado 45°.</summary>
        private Image AddDiamond(RectTransform parent, Vector2 anchor, Vector2 pos, float size, Color color)
        {
            // Equal anchors make sizeDelta the exact size, so the square is size×size before the
            // 45° turn.
            var img = Bar("Diamond", parent, anchor, anchor, new Vector2(0.5f, 0.5f), pos, new Vector2(size, size));
            img.color = color;
            img.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
            return img;
        }

        /// <summary>
        /// SetParent with false keeps the default local values instead of preserving a world
        /// position.
        /// </summary>
        private static RectTransform NewRect(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>
        /// Creates a positioned, sized Image child that never takes raycasts, used for grips,
        /// dividers, separators and diamonds.
        /// </summary>
        private static Image Bar(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot,
            Vector2 pos, Vector2 size)
        {
            var rt = NewRect(name, parent);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            var img = rt.gameObject.AddComponent<Image>();
            // Decorative images must not steal pointer events from the row's hit area.
            img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// Fills the parent exactly. Callers then adjust offsetMin and offsetMax for insets.
        /// </summary>
        private static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Every text is created inactive, given the shared font, reactivated, then filled in.
        /// </summary>
        private TextMeshProUGUI Text(string name, Transform parent, string text, float size, Color color)
        {
            var rt = NewRect(name, parent);
            // Desativado na criação: sem isso, o Awake do TMP pode rodar antes da fonte ser atribuída e
            // falhar ("font asset is required"). O gameObject é reativado logo depois.
            rt.gameObject.SetActive(false);
            var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (_font != null) t.font = _font;   // antes do texto: reconstrói só os caracteres da fonte atribuída
            rt.gameObject.SetActive(true);
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.raycastTarget = false;
            // No wrapping by default. The hint turns wrapping back on after creation.
            t.textWrappingMode = TextWrappingModes.NoWrap;
            return t;
        }
    }
}
