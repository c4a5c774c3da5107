/*
 * Builds and drives an overlay canvas for the campfire screen: name labels projected above each
 * sitter's head, and a scrollable roster panel on the right whose rows can be clicked or dragged
 * to reorder. Nothing is created until the first visible Tick calls Build. Tick must run every
 * frame to fade the canvas, rebuild rows only when the ordered profile list's signature changes,
 * refresh texts and animate rows and the drag ghost. UpdateNames positions the head labels
 * separately. The Row* methods take a row's pointer events; during a drag the row's sibling order
 * changes live, and on drop that order is saved through RosterOrder.Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimMenu
{
    /// <summary>
    /// Every Unity object made here descends from _root, so destroying _root removes the canvas,
    /// rows, labels and ghost together.
    /// </summary>
    internal sealed class CampUi
    {
        // LAYOUT: os nomes ficam por cima das cabeças dos personagens à
        // volta da fogueira; o ROSTER é uma lista única, fixa na lateral
        // direita do ecrã. Cada linha tem um grip para arrastar e trocar a
        // ordem; a ordem manda nas cadeiras e é gravada para a próxima vez.
        // Tudo é desenhado por código (sprite arredondado gerado em runtime).
        private const float RowHeight = 44f;
        /// <summary>
        /// Width of the roster panel in reference units; the dark background extends 18 units
        /// beyond it on each side.
        /// </summary>
        private const float PanelWidth = 320f;

        // Paleta base (ouro/âmbar).
        private static readonly Color Gold = new Color(0.95f, 0.8f, 0.4f, 1f);
        private static readonly Color TextNormal = new Color(0.85f, 0.82f, 0.75f, 1f);
        private static readonly Color TextSelected = new Color(1f, 0.9f, 0.6f, 1f);
        private static readonly Color TextSecondary = new Color(0.72f, 0.7f, 0.66f, 0.85f);

        /// <summary>
        /// Static, so all instances and the static helpers share one font lookup; a null result is
        /// not kept, and FindFont searches again on the next call.
        /// </summary>
        private static TMP_FontAsset _cachedFont;
        /// <summary>
        /// Shared rounded sprite, made once by MakeRoundedSprite and reused across Build and
        /// Destroy cycles.
        /// </summary>
        private static Sprite _roundedCache;

        private readonly CampfireSelect _owner;
        /// <summary>
        /// Rows in creation order; during a drag the on-screen order is the sibling order under
        /// _content, not the order of this list.
        /// </summary>
        private readonly List<RosterRow> _rows = new List<RosterRow>();
        /// <summary>
        /// Scratch list reused by UpdateNames for sitters to drop, since entries cannot be removed
        /// from _labels while its keys are being enumerated.
        /// </summary>
        private readonly List<CampfireSelect.Sitter> _deadBuf = new List<CampfireSelect.Sitter>();
        /// <summary>
        /// Head labels keyed by sitter reference; an entry can outlive its label object after
        /// Destroy, and UpdateNames replaces it when the label compares null.
        /// </summary>
        private readonly Dictionary<CampfireSelect.Sitter, TextMeshProUGUI> _labels =
            new Dictionary<CampfireSelect.Sitter, TextMeshProUGUI>();

        private GameObject _root;
        private RectTransform _rootRect;
        private CanvasGroup _group;
        private RectTransform _names;
        private RectTransform _panel;
        private RectTransform _viewport;
        private RectTransform _content;
        private ScrollRect _scroll;
        private TextMeshProUGUI _hint;
        private TMP_FontAsset _font;
        private Sprite _rounded;
        private Sprite _separator;
        private TextMeshProUGUI _rosterTitle;

        // Último valor aplicado de cada texto configurável (hint, título):
        // a UI é construída uma vez e só refresca o TMP quando o valor muda.
        private string _lastTitleCfg;
        private string _lastHintCfg;

        // Número de cadeiras usado no último hint aplicado.
        private int _hintSeats = -1;
        // Última Texts.Version aplicada; quando muda, o hint é reaplicado
        // sem reconstruir a UI.
        private int _lastTextVersion = -1;

        // Última lista ordenada vista: quando a referência é a mesma, não
        // é preciso recalcular a assinatura.
        private List<PlayerProfile> _lastOrdered;

        /// <summary>
        /// Current fade level of the whole canvas, eased toward 1 or 0 in Tick.
        /// </summary>
        private float _alpha;

        // INTERAÇÃO
        private RosterRow _dragging;
        /// <summary>
        /// Unscaled time of the last drop; starting at -10 keeps the first click from landing
        /// inside the 0.25 s window that RowClicked ignores.
        /// </summary>
        private float _dragEndedAt = -10f;
        /// <summary>
        /// Floating copy of the dragged row, parented to the root so it can move outside the scroll
        /// viewport.
        /// </summary>
        private RectTransform _ghost;
        private CanvasGroup _ghostGroup;
        private TextMeshProUGUI _ghostName;
        /// <summary>
        /// Where the ghost is heading, in _rootRect local units; TickGhost eases the ghost toward
        /// it.
        /// </summary>
        private Vector2 _ghostTarget;
        /// <summary>
        /// Ghost fade-in progress from 0 to 1, reset at each drag start.
        /// </summary>
        private float _ghostT;

        // Assinatura da lista para só reconstruir linhas quando precisa —
        // reconstrução a cada Tick mataria o hover e o drag.
        private string _signature = "";

        /// <summary>
        /// Only stores the owner; no Unity objects exist until the first visible Tick calls Build.
        /// </summary>
        internal CampUi(CampfireSelect owner, Transform parent)
        {
            _owner = owner;
        }

        internal void Destroy()
        {
            // Labels, rows and the ghost are descendants of _root, so this single call removes
            // them all.
            if (_root != null) UnityEngine.Object.Destroy(_root);
            _root = null;
            // The next Build starts empty: its rows and hint are made anew.
            _rows.Clear();
            // An empty signature equals that of an empty profile list, so with no profiles nothing
            // is rebuilt, which matches the cleared _rows.
            _signature = "";
            _lastOrdered = null;
            _hintSeats = -1;
        }

        // ------------------------------------------------------------
        //  CONSTRUÇÃO
        // ------------------------------------------------------------

        private void Build()
        {
            // Font and separator must be looked up before any Text or Bar call below, since Text
            // reads _font and the separator code reads _separator.
            _font = FindFont();
            _rounded = MakeRoundedSprite();
            _separator = FindSeparatorSprite();

            _root = new GameObject("ValheimMenu_CampUI", typeof(RectTransform));
            _rootRect = (RectTransform)_root.transform;
            Canvas canvas = _root.AddComponent<Canvas>();
            // Screen-space overlay, which is why every screen-to-local conversion in this class
            // passes a null camera.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 40;
            CanvasScaler scaler = _root.AddComponent<CanvasScaler>();
            // Scales from a 1920x1080 reference, weighting width and height equally, so every size
            // in this class is in reference units.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            _root.AddComponent<GraphicRaycaster>();

            _group = _root.AddComponent<CanvasGroup>();
            // Starts invisible; Tick raises alpha while visible.
            _group.alpha = 0f;

            // Nomes projetados do mundo para o ecrã (ver UpdateNames).
            _names = NewRect("Names", _root.transform);
            Stretch(_names);

            // Roster — lateral direita, centrado no eixo vertical, com
            // pivot na quina direita.
            _panel = NewRect("Roster", _root.transform);
            _panel.anchorMin = _panel.anchorMax = new Vector2(1f, 0.5f);
            _panel.pivot = new Vector2(1f, 0.5f);
            // Sits 58 units in from the right edge and 30 above centre; its 600-unit height holds
            // the title, the scroll area and the hint.
            _panel.anchoredPosition = new Vector2(-58f, 30f);
            _panel.sizeDelta = new Vector2(PanelWidth, 600f);

            RectTransform bg = NewRect("Background", _panel);
            Stretch(bg);
            // The card overhangs the panel by 18 units left and right and 16 top and bottom,
            // leaving a margin around the contents.
            bg.offsetMin = new Vector2(-18f, -16f);
            bg.offsetMax = new Vector2(18f, 16f);
            Image bgImg = bg.gameObject.AddComponent<Image>();
            bgImg.sprite = _rounded;
            // Sliced keeps the 10-unit rounded corners fixed while the card stretches.
            bgImg.type = Image.Type.Sliced;
            bgImg.color = new Color(0.01f, 0.01f, 0.01f, 0.82f);
            bgImg.raycastTarget = false;

            // Título
            TextMeshProUGUI title = Text("Title", _panel, Texts.RosterTitle, 24f, Gold);
            _rosterTitle = title;
            title.fontStyle = FontStyles.Bold;
            title.characterSpacing = 2f;
            title.alignment = TextAlignmentOptions.Center;
            // Long titles shrink from 24 down to 16 to fit the 40-unit strip at the top.
            title.enableAutoSizing = true;
            title.fontSizeMin = 16f;
            title.fontSizeMax = 24f;
            RectTransform titleRt = title.rectTransform;
            titleRt.anchorMin = new Vector2(0f, 1f);
            titleRt.anchorMax = new Vector2(1f, 1f);
            titleRt.pivot = new Vector2(0.5f, 1f);
            titleRt.anchoredPosition = Vector2.zero;
            titleRt.sizeDelta = new Vector2(0f, 40f);

            AddSeparator(_panel, -46f, 0f);
            AddDiamond(_panel, new Vector2(0.5f, 1f), new Vector2(0f, -41f),
                12f, new Color(1f, 0.78f, 0.35f, 1f));

            // Hint
            _hint = Text("Hint", _panel, "", 14f, TextSecondary);
            RectTransform hintRt = _hint.rectTransform;
            hintRt.anchorMin = new Vector2(0f, 0f);
            hintRt.anchorMax = new Vector2(1f, 0f);
            hintRt.pivot = new Vector2(0.5f, 0f);
            hintRt.anchoredPosition = new Vector2(0f, 0f);
            hintRt.sizeDelta = new Vector2(0f, 40f);
            _hint.alignment = TextAlignmentOptions.Center;
            // Wraps, unlike the other labels made by Text, so a longer hint can use the whole
            // 40-unit bottom strip.
            _hint.textWrappingMode = TextWrappingModes.Normal;
            _hint.fontStyle = FontStyles.Italic;

            // Área das linhas, dentro do scroll. A scrollbar é faixa
            // PRÓPRIA à DIREITA da viewport, em vez de sobrepor as linhas.
            RectTransform scrollRt = NewRect("Scroll", _panel);
            scrollRt.anchorMin = Vector2.zero;
            scrollRt.anchorMax = Vector2.one;
            // 46 de fundo (hint) e 62 em cima (título + separador).
            scrollRt.offsetMin = new Vector2(0f, 46f);
            scrollRt.offsetMax = new Vector2(0f, -62f);

            _viewport = NewRect("Viewport", scrollRt);
            Stretch(_viewport);
            // Viewport stops 12 units short of the right edge, leaving room for the 4-unit
            // scrollbar.
            _viewport.offsetMax = new Vector2(-12f, 0f);
            Image vpImg = _viewport.gameObject.AddComponent<Image>();
            // The almost transparent image gives pointer raycasts something to hit, so wheel input
            // over the gaps between rows still reaches the ScrollRect.
            vpImg.color = new Color(0f, 0f, 0f, 0.001f);
            RectMask2D mask = _viewport.gameObject.AddComponent<RectMask2D>();
            // Softens the top and bottom 18 units where rows scroll out of view.
            mask.softness = new Vector2Int(0, 18);

            _content = NewRect("Content", _viewport);
            // Anchored to the top at full width with height set by the size fitter, so rows stack
            // downward and scrolling starts once they outgrow the viewport.
            _content.anchorMin = new Vector2(0f, 1f);
            _content.anchorMax = new Vector2(1f, 1f);
            _content.pivot = new Vector2(0.5f, 1f);
            _content.sizeDelta = Vector2.zero;
            VerticalLayoutGroup layout = _content.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 2f;
            // 8 units above the first row and 12 below the last; with 44-unit rows and 2 spacing,
            // five rows need 8 + 5*44 + 4*2 + 12 = 248 units.
            layout.padding = new RectOffset(0, 0, 8, 12);
            layout.childControlHeight = true;
            layout.childControlWidth = true;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = true;
            ContentSizeFitter csf = _content.gameObject.AddComponent<ContentSizeFitter>();
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            RectTransform sbRt = NewRect("Scrollbar", scrollRt);
            sbRt.anchorMin = new Vector2(1f, 0f);
            sbRt.anchorMax = new Vector2(1f, 1f);
            sbRt.pivot = new Vector2(1f, 0.5f);
            // 4 units wide and 16 shorter than the scroll area, leaving 8 at each end.
            sbRt.sizeDelta = new Vector2(4f, -16f);
            Image sbBg = sbRt.gameObject.AddComponent<Image>();
            sbBg.sprite = _rounded;
            sbBg.type = Image.Type.Sliced;
            sbBg.color = new Color(1f, 1f, 1f, 0.06f);
            Scrollbar sb = sbRt.gameObject.AddComponent<Scrollbar>();
            sb.direction = Scrollbar.Direction.BottomToTop;
            // Navigation off, so keyboard or gamepad focus never lands on the scrollbar.
            sb.navigation = new Navigation { mode = Navigation.Mode.None };

            RectTransform sbArea = NewRect("Area", sbRt);
            Stretch(sbArea);
            RectTransform handle = NewRect("Handle", sbArea);
            Stretch(handle);
            Image handleImg = handle.gameObject.AddComponent<Image>();
            // Sliced: a faixa é de 4px e um Simple a esmagava num ponto.
            handleImg.sprite = _rounded;
            handleImg.type = Image.Type.Sliced;
            handleImg.color = Color.white;
            sb.handleRect = handle;
            sb.targetGraphic = handleImg;
            ColorBlock scrollColors = sb.colors;
            // Handle is gold at 45% alpha, brighter on hover and full gold while pressed; selected
            // uses the normal colour so it does not stay lit after use.
            scrollColors.normalColor = new Color(Gold.r, Gold.g, Gold.b, 0.45f);
            scrollColors.highlightedColor = new Color(Gold.r, Gold.g, Gold.b, 0.85f);
            scrollColors.pressedColor = Gold;
            scrollColors.selectedColor = scrollColors.normalColor;
            sb.colors = scrollColors;

            // Added after the viewport, content and scrollbar exist so all its references are set
            // in one place.
            _scroll = scrollRt.gameObject.AddComponent<ScrollRect>();
            _scroll.viewport = _viewport;
            _scroll.content = _content;
            _scroll.horizontal = false;
            _scroll.vertical = true;
            _scroll.movementType = ScrollRect.MovementType.Clamped;
            _scroll.scrollSensitivity = 40f;
            _scroll.verticalScrollbar = sb;
            // The scrollbar hides whenever every row fits.
            _scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            // Built last as a root child so it draws above the names and the panel; RowBeginDrag
            // also moves it to the last sibling.
            BuildGhost();
        }

        // ------------------------------------------------------------
        //  TICK
        // ------------------------------------------------------------

        internal void Tick(bool visible)
        {
            // Building waits for the first visible frame; while hidden and not yet built, nothing
            // is created.
            if (_root == null)
            {
                if (!visible) return;
                Build();
            }

            float dt = Time.unscaledDeltaTime;
            // Moves 5 per second, so a full fade takes 0.2 s at any frame rate; unscaled time
            // keeps it moving when the time scale is zero.
            _alpha = Mathf.MoveTowards(_alpha, visible ? 1f : 0f, dt * 5f);
            _group.alpha = _alpha;
            // Raycasts and interaction switch off at once when hidden, even while alpha is still
            // fading out.
            _group.blocksRaycasts = visible;
            _group.interactable = visible;
            // Follows the config every frame, so toggling ShowRoster takes effect without a
            // rebuild.
            _panel.gameObject.SetActive(CampConfig.ShowRoster.Value);

            if (!visible)
            {
                // A drag interrupted by hiding ends without saving the order.
                if (_dragging != null) CancelDrag();
                return;
            }

            List<PlayerProfile> ordered = RosterOrder.Ordered(_owner.Profiles());
            // Rows are never rebuilt mid-drag, since that would destroy the dragged row; the
            // reference check skips building the signature string when the same list object comes
            // back.
            if (_dragging == null && !ReferenceEquals(ordered, _lastOrdered))
            {
                _lastOrdered = ordered;
                string sig = Signature(ordered);
                // A new list with the same keys and names in the same order keeps the existing
                // rows and their hover state.
                if (sig != _signature)
                {
                    _signature = sig;
                    RebuildRows(ordered);
                }
            }
            else
            {
                // Reached while dragging, or when the list is unchanged, in which case
                // AutoScrollWhileDragging returns at once because _dragging is null.
                AutoScrollWhileDragging();
            }

            int seats = CampConfig.MaxSeats.Value;
            int textVersion = Texts.Version;
            // Reference comparison on the config strings is cheap and catches any reassignment;
            // the texts are rewritten only when seats, text version, title or hint changed.
            if (seats != _hintSeats
                || textVersion != _lastTextVersion
                || !ReferenceEquals(CampConfig.RosterTitle.Value, _lastTitleCfg)
                || !ReferenceEquals(CampConfig.RosterHint.Value, _lastHintCfg))
            {
                _hintSeats = seats;
                _lastTextVersion = textVersion;
                _lastTitleCfg = CampConfig.RosterTitle.Value;
                _lastHintCfg = CampConfig.RosterHint.Value;
                _hint.text = Texts.RosterHint(seats);
                if (_rosterTitle != null) _rosterTitle.text = Texts.RosterTitle;
            }

            PlayerProfile selected = _owner.SelectedProfile();
            // Frame-rate independent easing: at 60 fps dt is about 0.0167, giving 1 - e^-0.233,
            // about 0.21 of the remaining distance per frame.
            float follow = 1f - Mathf.Exp(-14f * dt);
            foreach (RosterRow row in _rows)
            {
                // Sibling index, not list position, gives the live order during a drag, so the
                // seat marker changes as the row passes the seat boundary.
                int index = row.transform.GetSiblingIndex();
                bool seated = index < seats;
                bool isSelected = row.Profile == selected;
                bool isDragged = row == _dragging;
                // Hover effects are off for every row while any drag is running.
                bool hovered = !isDragged && _dragging == null && row.Hovered;

                // Offset decays toward zero, sliding a row moved by RowDragAt into its new slot.
                row.Offset = Mathf.Lerp(row.Offset, 0f, follow);
                row.HoverT = Mathf.MoveTowards(row.HoverT, hovered ? 1f : 0f, dt * 7f);
                // Flash is set to 1 on drop and fades out in about 0.45 s.
                row.Flash = Mathf.MoveTowards(row.Flash, 0f, dt * 2.2f);
                row.Visual.anchoredPosition = new Vector2(0f, row.Offset);

                // Example: a fully hovered row just after a drop gets 0.07 + 0.22 = 0.29 alpha;
                // the dragged row holds 0.16.
                float glow = isDragged ? 0.16f : 0.07f * row.HoverT + 0.22f * row.Flash;
                row.Glow.color = new Color(Gold.r, Gold.g, Gold.b, glow);

                Color gripColor = new Color(Gold.r, Gold.g, Gold.b, 0.65f * row.HoverT);
                foreach (Image bar in row.Grip)
                {
                    bar.color = gripColor;
                }

                // The dragged row stays in the list as a faint placeholder while the ghost follows
                // the pointer.
                row.VisualGroup.alpha = isDragged ? 0.28f : 1f;
                row.SelIcon.gameObject.SetActive(isSelected);
                row.SeatIcon.gameObject.SetActive(seated);
                row.SeatIcon.color = CampConfig.SeatedColor.Value;
                row.Name.color = isSelected
                    ? TextSelected
                    : Color.Lerp(TextNormal, Color.white, row.HoverT * 0.6f);
                row.Name.fontStyle = isSelected ? FontStyles.Bold : FontStyles.Normal;

                // Divisor apenas abaixo da última linha com cadeira.
                bool showDivider = index == seats - 1 && index < _rows.Count - 1;
                row.Divider.gameObject.SetActive(showDivider);
                // With a found sprite the divider keeps the sprite's own colours; otherwise it is
                // a plain gold bar.
                row.Divider.color = _separator != null
                    ? Color.white
                    : new Color(Gold.r, Gold.g, Gold.b, 0.45f);
            }

            // Ghost animation runs after the rows on every visible frame.
            TickGhost(dt);
        }

        // ------------------------------------------------------------
        //  NOMES SOBRE OS PERSONAGENS
        // ------------------------------------------------------------

        internal void UpdateNames(bool show)
        {
            // Labels live under _names, so nothing happens before Build.
            if (_root == null) return;

            Camera cam = _owner.Cam;
            IReadOnlyList<CampfireSelect.Sitter> sitters = _owner.Sitters;

            // Drops labels whose sitter object is gone from the owner's list; matching is by
            // reference, so a replaced sitter gets a new label even with the same profile.
            if (_labels.Count > 0)
            {
                _deadBuf.Clear();
                foreach (CampfireSelect.Sitter key in _labels.Keys)
                {
                    bool alive = false;
                    for (int i = 0; i < sitters.Count; i++)
                    {
                        if (ReferenceEquals(sitters[i], key))
                        {
                            alive = true;
                            break;
                        }
                    }
                    if (!alive) _deadBuf.Add(key);
                }
                // Removal runs after the key loop, through _deadBuf, because the dictionary cannot
                // change while its keys are being enumerated.
                foreach (CampfireSelect.Sitter dead in _deadBuf)
                {
                    if (_labels[dead] != null) UnityEngine.Object.Destroy(_labels[dead].gameObject);
                    _labels.Remove(dead);
                }
            }

            PlayerProfile selected = _owner.SelectedProfile();
            foreach (CampfireSelect.Sitter sitter in sitters)
            {
                TextMeshProUGUI label;
                // A missing entry, or one whose label was destroyed along with an earlier root,
                // gets a fresh label.
                if (!_labels.TryGetValue(sitter, out label) || label == null)
                {
                    label = Text("Name_" + sitter.Profile.GetName(), _names, sitter.Profile.GetName(),
                        CampConfig.NameSize.Value, Color.white);
                    label.rectTransform.anchorMin = label.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                    // Bottom-centre pivot with bottom alignment places the text's lower edge at
                    // the projected point, so the name rises upward from above the head.
                    label.rectTransform.pivot = new Vector2(0.5f, 0f);
                    label.rectTransform.sizeDelta = new Vector2(400f, 60f);
                    label.alignment = TextAlignmentOptions.Bottom;
                    if (label.font != null)
                    {
                        label.outlineWidth = 0.22f;
                        label.outlineColor = new Color32(0, 0, 0, 220);
                    }
                    _labels[sitter] = label;
                }

                // No projection while hidden, before the model exists, or without a camera.
                bool onScreen = show && sitter.Model != null && cam != null;
                Vector3 screen = Vector3.zero;
                if (onScreen)
                {
                    // Projects a point 0.35 units above HeadPos; z at or below zero means the
                    // point is behind the camera, so the label is hidden.
                    screen = cam.WorldToScreenPoint(_owner.HeadPos(sitter) + Vector3.up * 0.35f);
                    onScreen = screen.z > 0f;
                }
                label.gameObject.SetActive(onScreen);
                if (onScreen)
                {
                    Vector2 local;
                    // Null camera matches the overlay canvas; the result is relative to the centre
                    // of the stretched _names rect, which is where the label anchors sit.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(_names, screen, null, out local);
                    label.rectTransform.anchoredPosition = local;
                    // Size, colour and style are reapplied every visible frame, so config changes
                    // show without recreating labels.
                    label.fontSize = CampConfig.NameSize.Value;
                    bool isSelected = sitter.Profile == selected;
                    label.color = isSelected ? CampConfig.SelectedColor.Value : CampConfig.NameColor.Value;
                    label.fontStyle = isSelected ? FontStyles.Bold : FontStyles.Normal;
                }
            }
        }

        // ------------------------------------------------------------
        //  ROSTER
        // ------------------------------------------------------------

        // Recria as linhas do roster, uma por personagem, na ordem dada.
        private void RebuildRows(List<PlayerProfile> ordered)
        {
            // Every row is recreated from scratch; _rows is emptied at once, while Unity removes
            // the destroyed objects at the end of the frame.
            foreach (RosterRow r in _rows)
            {
                if (r != null) UnityEngine.Object.Destroy(r.gameObject);
            }
            _rows.Clear();

            foreach (PlayerProfile p in ordered)
            {
                // Each slot is a layout child of _content; the layout group sets its width and the
                // LayoutElement its 44-unit height.
                RectTransform slot = NewRect("Row", _content);
                slot.pivot = new Vector2(0.5f, 0.5f);
                LayoutElement le = slot.gameObject.AddComponent<LayoutElement>();
                le.preferredHeight = RowHeight;

                Image slotBg = slot.gameObject.AddComponent<Image>();
                // A fully transparent image gives the slot a raycast target for hover, click and
                // drag while drawing nothing.
                slotBg.color = new Color(0f, 0f, 0f, 0f);

                RosterRow row = slot.gameObject.AddComponent<RosterRow>();
                row.Owner = this;
                row.Profile = p;

                RectTransform vis = NewRect("Visual", slot);
                Stretch(vis);
                row.Visual = vis;
                row.VisualGroup = vis.gameObject.AddComponent<CanvasGroup>();
                // Visual ignores raycasts, so pointer events land on the slot, which stays still
                // while Visual slides by Offset.
                row.VisualGroup.blocksRaycasts = false;

                row.Glow = vis.gameObject.AddComponent<Image>();
                // Glow é a mesma pílula arredondada do resto do painel.
                row.Glow.sprite = _rounded;
                row.Glow.type = Image.Type.Sliced;
                row.Glow.color = new Color(0f, 0f, 0f, 0f);
                row.Glow.raycastTarget = false;
                // Visual inset 10 units at the sides and 2 above and below, leaving a gap between
                // the glows of neighbouring rows.
                row.Visual.offsetMin = new Vector2(10f, 2f);
                row.Visual.offsetMax = new Vector2(-10f, -2f);

                // Grip de arrasto — três barrinhas, só aparecem no hover.
                row.Grip = new Image[3];
                for (int i = 0; i < 3; i++)
                {
                    // Three bars 12 units from the left edge at y = 5, 0 and -5, each 12 by 2.
                    row.Grip[i] = Bar(
                        "Grip" + i, vis, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                        new Vector2(0f, 0.5f), new Vector2(12f, (1 - i) * 5f),
                        new Vector2(12f, 2f));
                    row.Grip[i].sprite = _rounded;
                    row.Grip[i].type = Image.Type.Sliced;
                }

                // Losango à esquerda (selecionado) e à direita (sentado).
                row.SelIcon = AddDiamond(vis, new Vector2(0f, 0.5f), new Vector2(38f, 0f), 10f, TextSelected);
                // Takes the configured colour here; Tick sets it again each frame, so later colour
                // changes apply.
                row.SeatIcon = AddDiamond(vis, new Vector2(1f, 0.5f), new Vector2(-20f, 0f), 7f, CampConfig.SeatedColor.Value);

                row.Name = Text("Name", vis, p.GetName(), 22f, TextNormal);
                Stretch(row.Name.rectTransform);
                // 48-unit side insets keep the centred name clear of the grip, the selection
                // diamond and the seat marker.
                row.Name.rectTransform.offsetMin = new Vector2(48f, 0f);
                row.Name.rectTransform.offsetMax = new Vector2(-48f, 0f);
                row.Name.alignment = TextAlignmentOptions.Center;
                row.Name.enableAutoSizing = true;
                row.Name.fontSizeMin = 14f;
                row.Name.fontSizeMax = 22f;
                // Names shrink from 22 down to 14, then end in an ellipsis.
                row.Name.overflowMode = TextOverflowModes.Ellipsis;

                // Divisor abaixo desta linha — decorativo, nunca captura
                // cliques.
                row.Divider = Bar("Divider", slot,
                    new Vector2(0.15f, 0f), new Vector2(0.85f, 0f),
                    new Vector2(0.5f, 0.5f), new Vector2(0f, -1f),
                    new Vector2(0f, 8f));
                if (_separator != null)
                {
                    row.Divider.sprite = _separator;
                    row.Divider.type = Image.Type.Sliced;
                }

                _rows.Add(row);
            }
        }

        internal void RowClicked(RosterRow row)
        {
            // Clicks are ignored during a drag and for 0.25 s after one ends, so the release that
            // finishes a drag is not also taken as a selection.
            if (_dragging != null || Time.unscaledTime - _dragEndedAt < 0.25f) return;
            PlayClick();
            _owner.OnRosterClick(row.Profile);
        }

        internal void RowHover(RosterRow row, bool enter)
        {
            if (_dragging != null) return;
            // Entering reports the row's profile to the owner; leaving clears it with null.
            _owner.SetUiHover(enter ? row.Profile : null);
        }

        internal void RowBeginDrag(RosterRow row, PointerEventData e)
        {
            _dragging = row;
            // Clears the owner's hover, since hover stays frozen until the drop.
            _owner.SetUiHover(null);
            _ghostName.text = row.Profile.GetName();
            _ghost.gameObject.SetActive(true);
            // Last sibling under the root, so the ghost draws above the names and the panel.
            _ghost.SetAsLastSibling();
            _ghostT = 0f;
            // The ghost starts right at the pointer; later frames ease it toward each new target.
            ScreenToRoot(e.position, out _ghostTarget);
            _ghost.anchoredPosition = _ghostTarget;
            PlayClick();
        }

        internal void RowDrag(RosterRow row, PointerEventData e)
        {
            // Events from any row other than the dragged one are ignored.
            if (_dragging != row) return;
            ScreenToRoot(e.position, out _ghostTarget);
            // Updates the ghost's target, then re-evaluates the row's slot under the pointer.
            RowDragAt(row, e.position);
        }

        internal void RowEndDrag(RosterRow row)
        {
            if (_dragging != row) return;
            _dragging = null;
            // The drop time feeds the click suppression in RowClicked; Flash makes the dropped row
            // glow briefly.
            _dragEndedAt = Time.unscaledTime;
            row.Flash = 1f;
            _ghost.gameObject.SetActive(false);

            // The new order is read from the sibling order under _content, which RowDragAt has
            // been changing, not from _rows.
            List<PlayerProfile> order = new List<PlayerProfile>();
            foreach (Transform child in _content)
            {
                RosterRow r = child.GetComponent<RosterRow>();
                if (r != null) order.Add(r.Profile);
            }
            RosterOrder.Save(order);
            // Set to the saved order's signature, so the next Tick does not rebuild when
            // RosterOrder returns this same order.
            _signature = Signature(order);
            PlayClick();
        }

        /// <summary>
        /// Clearing the signature and cached list makes the next visible Tick rebuild rows from
        /// RosterOrder.Ordered, dropping sibling moves that were never saved.
        /// </summary>
        private void CancelDrag()
        {
            _dragging = null;
            // The ghost may not exist yet, hence the null check.
            if (_ghost != null) _ghost.gameObject.SetActive(false);
            _signature = "";
            _lastOrdered = null;
        }

        // Move a linha arrastada para a posição sob o ponteiro; as outras
        // linhas ganham um offset que as faz deslizar para o novo lugar.
        private void RowDragAt(RosterRow row, Vector2 screen)
        {
            Vector2 local;
            // Pointer converted to _content local space; if the conversion fails, nothing moves.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_content, screen, null, out local)) return;

            // Target index is the number of other rows above the pointer. Example: a pointer
            // between the second and third other rows gives 2, placing the dragged row third.
            int target = 0;
            foreach (Transform child in _content)
            {
                if (child != row.transform && child.localPosition.y > local.y) target++;
            }
            // Already in that slot: nothing changes, which keeps repeated drag events cheap.
            if (target == row.transform.GetSiblingIndex()) return;

            // Positions before the move are recorded so each displaced row can start drawing from
            // its old spot.
            Dictionary<RosterRow, float> before = new Dictionary<RosterRow, float>();
            foreach (RosterRow r in _rows)
            {
                before[r] = r.transform.localPosition.y;
            }
            row.transform.SetSiblingIndex(target);
            // Layout is rebuilt now so localPosition reflects the new order in this same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
            foreach (RosterRow r in _rows)
            {
                if (r == row) continue;
                // Offset absorbs the jump: a row pushed down one slot drops 46 units in layout,
                // its Offset grows by 46, so it appears where it was and Tick eases it down.
                r.Offset += before[r] - r.transform.localPosition.y;
            }
        }

        private void AutoScrollWhileDragging()
        {
            if (_scroll == null || _viewport == null || _dragging == null) return;

            float contentH = _content.rect.height;
            float viewH = _viewport.rect.height;
            // No scrolling when every row already fits.
            if (contentH <= viewH) return;

            Vector2 local;
            // Uses Input.mousePosition because this runs from Tick, outside any pointer event.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_viewport, Input.mousePosition, null, out local)) return;

            Rect view = _viewport.rect;
            float dir = 0f;
            // 45-unit bands at the top and bottom of the viewport; at or above the top band dir 1
            // raises the normalized position, at or below the bottom band dir -1 lowers it.
            if (local.y > view.yMax - 45f) dir = 1f;
            else if (local.y < view.yMin + 45f) dir = -1f;
            if (dir == 0f) return;

            // Dividing by the scrollable range turns a fixed 420 units per second into normalized
            // speed. Example: content 1000 and view 500 give 0.84 per second, about 1.2 s end to
            // end.
            float speed = 420f / (contentH - viewH);
            _scroll.verticalNormalizedPosition = Mathf.Clamp01(
                _scroll.verticalNormalizedPosition + dir * speed * Time.unscaledDeltaTime);
            // The content moved under a still pointer, so the drop slot is worked out again.
            RowDragAt(_dragging, Input.mousePosition);
        }

        // ------------------------------------------------------------
        //  GHOST DO DRAG
        // ------------------------------------------------------------

        private void BuildGhost()
        {
            // Anchored at the root centre, matching the root-local coordinates ScreenToRoot
            // produces for _ghostTarget.
            _ghost = NewRect("DragGhost", _root.transform);
            _ghost.anchorMin = _ghost.anchorMax = new Vector2(0.5f, 0.5f);
            _ghost.pivot = new Vector2(0.5f, 0.5f);
            _ghost.sizeDelta = new Vector2(300f, RowHeight);
            _ghostGroup = _ghost.gameObject.AddComponent<CanvasGroup>();
            // The ghost never blocks raycasts, so pointer events keep reaching the rows beneath
            // it.
            _ghostGroup.blocksRaycasts = false;
            _ghostGroup.alpha = 0f;

            Image bg = _ghost.gameObject.AddComponent<Image>();
            bg.sprite = _rounded;
            bg.type = Image.Type.Sliced;
            bg.color = new Color(0.08f, 0.06f, 0.03f, 0.88f);
            bg.raycastTarget = false;

            // Moldura fina em volta do ghost.
            RectTransform ghostEdge = NewRect("Edge", _ghost);
            Stretch(ghostEdge);
            ghostEdge.offsetMin = new Vector2(-1.5f, -1.5f);
            ghostEdge.offsetMax = new Vector2(1.5f, 1.5f);
            // First sibling, so the diamonds and name draw over the frame.
            ghostEdge.SetAsFirstSibling();
            Image edgeImg = ghostEdge.gameObject.AddComponent<Image>();
            edgeImg.sprite = _rounded;
            edgeImg.type = Image.Type.Sliced;
            edgeImg.color = new Color(Gold.r, Gold.g, Gold.b, 0.75f);
            edgeImg.raycastTarget = false;

            AddDiamond(_ghost, new Vector2(0f, 0.5f), new Vector2(26f, 0f), 10f, TextSelected);
            AddDiamond(_ghost, new Vector2(1f, 0.5f), new Vector2(-26f, 0f), 10f, TextSelected);

            _ghostName = Text("Name", _ghost, "", 24f, TextSelected);
            Stretch(_ghostName.rectTransform);
            _ghostName.rectTransform.offsetMin = new Vector2(40f, 0f);
            _ghostName.rectTransform.offsetMax = new Vector2(-40f, 0f);
            _ghostName.alignment = TextAlignmentOptions.Center;
            _ghostName.fontStyle = FontStyles.Bold;
            // Hidden until RowBeginDrag shows it.
            _ghost.gameObject.SetActive(false);
        }

        private void TickGhost(float dt)
        {
            // Runs only while the ghost is shown.
            if (_ghost == null || !_ghost.gameObject.activeSelf) return;

            // Fade-in takes about 1/6 s; SmoothStep eases alpha, scale and tilt together.
            _ghostT = Mathf.MoveTowards(_ghostT, 1f, dt * 6f);
            float ease = Mathf.SmoothStep(0f, 1f, _ghostT);
            _ghostGroup.alpha = ease;

            // Faster easing than the rows: at 60 fps about 0.31 of the remaining gap per frame.
            float follow = 1f - Mathf.Exp(-22f * dt);
            _ghost.anchoredPosition = Vector2.Lerp(_ghost.anchoredPosition, _ghostTarget, follow);
            // Grows to 1.06 times its size as it fades in.
            _ghost.localScale = Vector3.one * Mathf.Lerp(1f, 1.06f, ease);

            // Inclina ligeiramente na direção do movimento.
            float lag = (_ghostTarget.x - _ghost.anchoredPosition.x) * 0.08f;
            // Example: a target 30 units right of the ghost gives lag 2.4, so at full ease the
            // rotation is -2.4 - 1.5 = -3.9 degrees; lag is clamped to ±4 before the fixed tilt.
            _ghost.localRotation = Quaternion.Euler(0f, 0f, Mathf.Clamp(-lag, -4f, 4f) - 1.5f * ease);
        }

        // ------------------------------------------------------------
        //  UTILITÁRIOS
        // ------------------------------------------------------------

        private static string Signature(List<PlayerProfile> ordered)
        {
            // Key and name for each profile, joined by '|', so any change in order, membership or
            // name changes the string; an empty list gives an empty string.
            return string.Join("|", ordered.Select(p => RosterOrder.Key(p) + ":" + p.GetName()));
        }

        private void ScreenToRoot(Vector2 screen, out Vector2 local)
        {
            // Null camera for the overlay canvas; the result is in root-local units.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rootRect, screen, null, out local);
        }

        private static void PlayClick()
        {
            UiSfx.Click();
        }

        // Prefere a fonte do jogo (Averia); senão a mais usada no menu.
        internal static TMP_FontAsset FindFont()
        {
            // Cached font returned at once; the search below runs again whenever no font has been
            // found yet.
            if (_cachedFont != null) return _cachedFont;

            Dictionary<TMP_FontAsset, int> counts = new Dictionary<TMP_FontAsset, int>();
            // Counts how many texts use each font asset, inactive ones included, under
            // FejdStartup.instance when it exists, else across every loaded TMP_Text.
            TMP_Text[] texts = FejdStartup.instance != null
                ? FejdStartup.instance.GetComponentsInChildren<TMP_Text>(true)
                : Resources.FindObjectsOfTypeAll<TMP_Text>();
            foreach (TMP_Text t in texts)
            {
                if (t == null || t.font == null) continue;
                int n;
                counts.TryGetValue(t.font, out n);
                counts[t.font] = n + 1;
            }

            // A font whose name contains "averia" wins; otherwise the most used one.
            TMP_FontAsset found = counts.Keys.FirstOrDefault(f => f.name.ToLowerInvariant().Contains("averia"));
            if (ReferenceEquals(found, null))
            {
                found = counts.OrderByDescending(kv => kv.Value).Select(kv => kv.Key).FirstOrDefault();
            }
            _cachedFont = found;

            // With no texts to count, loaded font assets are searched with the same name
            // preference, then any non-null asset is taken.
            if (_cachedFont == null)
            {
                TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                TMP_FontAsset fallback = all.FirstOrDefault(f => f != null && f.name.ToLowerInvariant().Contains("averia"));
                if (ReferenceEquals(fallback, null))
                {
                    fallback = all.FirstOrDefault(f => f != null);
                }
                _cachedFont = fallback;
            }

            Plugin.Log.LogDebug("[UI] fonte: " + (_cachedFont != null ? _cachedFont.name : "NENHUMA"));
            return _cachedFont;
        }

        internal static Sprite FindSeparatorSprite()
        {
            // Without FejdStartup.instance there is no sprite, and callers draw plain coloured
            // bars.
            if (FejdStartup.instance == null) return null;

            string[] keys = { "divider", "separator", "ornament", "line" };
            Sprite bySpriteName = null;
            foreach (Image img in FejdStartup.instance.GetComponentsInChildren<Image>(true))
            {
                if (img.sprite == null || img.sprite.texture == null) continue;

                string objName = img.gameObject.name.ToLowerInvariant();
                string spriteName = img.sprite.name.ToLowerInvariant();
                // An image whose object name contains a key and whose texture is wider than 50
                // pixels is returned at once; failing that, the first sprite whose own name
                // contains a key is kept as a fallback.
                if (keys.Any(k => objName.Contains(k)) && img.sprite.texture.width > 50)
                {
                    return img.sprite;
                }
                if (bySpriteName == null && keys.Any(k => spriteName.Contains(k)))
                {
                    bySpriteName = img.sprite;
                }
            }
            return bySpriteName;
        }

        // Sprite branco 32x32 com cantos arredondados (raio 10), para
        // usar como Sliced.
        internal static Sprite MakeRoundedSprite()
        {
            // Built once; later calls reuse the cached sprite.
            if (_roundedCache != null) return _roundedCache;

            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = "valheimmenu_rounded" };
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;

            Color32[] pixels = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // Clamping the pixel centre to the 10..22 square finds the nearest point of
                    // the inner square; the distance is 0 inside it and grows toward the corners.
                    float cx = Mathf.Clamp(x + 0.5f, 10f, 22f);
                    float cy = Mathf.Clamp(y + 0.5f, 10f, 22f);
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
                    // Alpha is clamp(10.5 - dist): pixel (0,16) at 9.5 and pixel (3,3) at about
                    // 9.2 are opaque, while pixel (2,2) at about 10.6 and corner (0,0) at about
                    // 13.4 are transparent, giving round corners with about one pixel of soft
                    // edge.
                    float alpha = Mathf.Clamp01(10f - dist + 0.5f);
                    pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply(false);
            UnityEngine.Object.DontDestroyOnLoad(tex);

            _roundedCache = Sprite.Create(tex, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f),
                100f, 0u, SpriteMeshType.FullRect, new Vector4(10f, 10f, 10f, 10f));
            UnityEngine.Object.DontDestroyOnLoad(_roundedCache);
            return _roundedCache;
        }

        private void AddSeparator(RectTransform parent, float y, float inset)
        {
            // Stretches across the top of the parent, 10 units tall; its width is the parent's
            // less 20 plus inset, so with inset 0 it stops 10 units short of each side.
            Image sep = Bar("Separator", parent,
                new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(0.5f, 1f), new Vector2(0f, y),
                new Vector2(-20f - inset, 10f));
            // With a found sprite it is drawn sliced in the sprite's own colours; otherwise it is
            // a semi-transparent gold bar.
            if (_separator != null)
            {
                sep.sprite = _separator;
                sep.type = Image.Type.Sliced;
                sep.color = Color.white;
                return;
            }
            sep.color = new Color(0.85f, 0.65f, 0.15f, 0.5f);
        }

        private Image AddDiamond(RectTransform parent, Vector2 anchor, Vector2 pos, float size, Color color)
        {
            // A square of the given size turned 45 degrees reads as a diamond; its diagonal is
            // about 1.41 times that size.
            Image diamond = Bar("Diamond", parent, anchor, anchor, new Vector2(0.5f, 0.5f), pos, new Vector2(size, size));
            diamond.color = color;
            diamond.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
            return diamond;
        }

        private static RectTransform NewRect(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays false keeps the new rect's local defaults, so sizes set
            // afterwards are in the parent's canvas units.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private static Image Bar(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 pivot, Vector2 pos, Vector2 size)
        {
            RectTransform rt = NewRect(name, parent);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            Image img = rt.gameObject.AddComponent<Image>();
            // Raycasts off, so grips, diamonds, dividers and separators never take pointer events.
            img.raycastTarget = false;
            return img;
        }

        private static void Stretch(RectTransform rt)
        {
            // Fills the parent exactly; callers change the offsets afterwards for insets or
            // overhangs.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        private TextMeshProUGUI Text(string name, Transform parent, string text, float size, Color color)
        {
            RectTransform rt = NewRect(name, parent);
            // Inativo enquanto recebe o componente, para que a fonte seja
            // atribuída antes do primeiro Awake/OnEnable do TMP.
            rt.gameObject.SetActive(false);
            TextMeshProUGUI tmp = rt.gameObject.AddComponent<TextMeshProUGUI>();
            // Without a found font the component keeps its own default.
            if (_font != null) tmp.font = _font;
            rt.gameObject.SetActive(true);
            tmp.text = text;
            tmp.fontSize = size;
            tmp.color = color;
            // Text never takes raycasts; pointer events go to the row slots.
            tmp.raycastTarget = false;
            // NoWrap by default; callers that need wrapping, such as the hint, turn it back on.
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            return tmp;
        }
    }
}
