/*
 * Restyles the main-menu hierarchy under a FejdStartup component and keeps the changes reversible.
 * Update runs Scan at most every 0.75 seconds while the skin is enabled. Scan walks buttons, input
 * fields, images and texts in that order, styles each component once (tracked by instance ID), and
 * records a closure restoring its old state in an undo list. LateUpdate then repositions, every
 * frame, what depends on live layout: separators under titles, the name plate above the character
 * panel and trimmed panel backgrounds where panels overlap. Revert runs the undo list backwards
 * and clears all tracking, so the next Scan starts again from the stock look.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ValheimMenu;

/// <summary>
/// Cosmetic-only reskin of the main menu: rounded panels and buttons, the menu
/// font, title colours, separators under titles, hover effects and a name plate
/// above the character panel. Every change is recorded in an undo list, so the
/// whole look is reverted when the skin is disabled or its config changes.
/// </summary>
internal sealed class MenuSkin : MonoBehaviour
{
    /// <summary>
    /// Titles whose font size is below this get no separator line.
    /// </summary>
    private const float TitleSeparatorMinSize = 24f;

    /// <summary>
    /// Lower-case substrings; a text object whose name contains any of them counts as a title in
    /// IsTitle.
    /// </summary>
    private static readonly string[] TitleNames = { "topic", "title", "header", "caption", "heading" };

    /// <summary>
    /// Reflection handles are looked up once; any of them may be null if the field is not found, so
    /// every use goes through a null-conditional or an explicit null check.
    /// </summary>
    private static readonly FieldInfo CsNameField     = AccessTools.Field(typeof(FejdStartup), "m_csName");
    private static readonly FieldInfo CsSourceField   = AccessTools.Field(typeof(FejdStartup), "m_csSourceInfo");
    private static readonly FieldInfo MenuListField   = AccessTools.Field(typeof(FejdStartup), "m_menuList");
    private static readonly FieldInfo CineListField   = AccessTools.Field(typeof(FejdStartup), "m_cinematicsMenuList");
    private static readonly FieldInfo CineBackField   = AccessTools.Field(typeof(FejdStartup), "m_cinematicsBack");
    /// <summary>
    /// Field names of menu panels whose title texts never get a separator; resolved by name on each
    /// WantsSeparator call.
    /// </summary>
    private static readonly string[] NoSeparatorFields = { "m_startGamePanel", "m_manageSavesMenu", "m_serverOptions" };
    private static readonly FieldInfo CreateWorldField  = AccessTools.Field(typeof(FejdStartup), "m_createWorldPanel");
    /// <summary>
    /// Both types are looked up by name; when a lookup fails, tab detection and the settings
    /// exclusion are simply skipped.
    /// </summary>
    private static readonly Type TabHandlerType = AccessTools.TypeByName("TabHandler");
    private static readonly Type SettingsType = AccessTools.TypeByName("Settings");
    private static readonly FieldInfo TabsField = TabHandlerType != null ? AccessTools.Field(TabHandlerType, "m_tabs") : null;

    /// <summary>
    /// Set by Init and cleared in OnDestroy only if it still points at this instance.
    /// </summary>
    internal static MenuSkin Instance;
    /// <summary>
    /// Shared across instances and across reverts, so the top- and bottom-rounded textures are
    /// built at most once each.
    /// </summary>
    private static Sprite _sTop, _sBottom;

    /// <summary>
    /// Instance IDs of components already handled; Scan skips anything in here, and SetImage and
    /// AddSeparator add their images so later loops of the same scan leave them alone.
    /// </summary>
    private readonly HashSet<int> _seen = new();
    /// <summary>
    /// Restore closures in the order the changes were made; Revert runs them last-to-first.
    /// </summary>
    private readonly List<Action> _undo        = new();
    private readonly List<Panel> _panels = new();
    private readonly List<TitleSep> _seps = new();
    private readonly List<MenuFx> _fx = new();
    private readonly HashSet<Button> _tabButtons = new();     // set of stock tab buttons captured by CollectTabButtons()

    private FejdStartup _menu;
    private Sprite _rounded, _roundedTop, _roundedBottom, _separator;
    private TMP_FontAsset _font;
    /// <summary>
    /// Unscaled time before which Update will not scan again; Revert sets it to zero so the next
    /// enabled frame scans at once.
    /// </summary>
    private float _nextScan;
    /// <summary>
    /// True from the first Scan until Revert; LateUpdate does layout work only while it is set.
    /// </summary>
    private bool  _applied;
    private RectTransform _plate;
    /// <summary>
    /// The panel the name plate sits on; its sprite switches between bottom-rounded and fully
    /// rounded as the plate shows or hides.
    /// </summary>
    private Panel _barPanel;
    /// <summary>
    /// Buffers reused by every scan for GetComponentsInChildren results.
    /// </summary>
    private readonly List<Button> _btnBuf = new();
    private readonly List<Image> _imgBuf = new();
    private readonly List<TMP_Text> _txtBuf = new();
    private readonly List<TMP_InputField> _inputBuf = new();
    private readonly Vector3[] _corners = new Vector3[4];

    internal void Init(FejdStartup menu) { _menu = menu; Instance = this; }

    /// <summary>
    /// Forces a scan outside the 0.75-second cadence, only when an instance is bound to a menu and
    /// the skin is enabled.
    /// </summary>
    internal static void ScanNow()
    {
        if (Instance != null && Instance._menu != null && SkinConfig.Enabled.Value) Instance.Scan();
    }

    private void OnDestroy()
    {
        Revert();
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// When the config changes while applied, this frame only reverts; the next frame finds
    /// _applied false and _nextScan zero, so it scans straight away with the new values.
    /// </summary>
    private void Update()
    {
        if (_menu == null) return;

        if (!SkinConfig.Enabled.Value)
        {
            if (_applied) Revert();
            return;
        }

        if (SkinConfig.Changed)
        {
            SkinConfig.Changed = false;
            if (_applied)
            {
                Revert();
                return;
            }
        }

        if (Time.unscaledTime < _nextScan) return;
        _nextScan = Time.unscaledTime + 0.75f;
        Scan();
    }

    /// <summary>
    /// Runs after Update, so separators, plate and trims use the layout of the current frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!_applied) return;
        UpdateLayout();
    }

    private void Scan()
    {
        if (_rounded == null) _rounded = CampUi.MakeRoundedSprite();
        // The static cache is consulted first so a rebuilt instance or a revert does not create
        // new textures.
        if (_roundedTop == null) _roundedTop = _sTop != null ? _sTop : (_sTop = MakeRounded(true, false));
        if (_roundedBottom == null) _roundedBottom = _sBottom != null ? _sBottom : (_sBottom = MakeRounded(false, true));
        if (_separator == null) _separator = CampUi.FindSeparatorSprite();
        if (_font == null) _font = CampUi.FindFont();
        _applied = true;

        // Unity's null check drops entries whose objects were destroyed.
        _panels.RemoveAll(p => p.Img == null);
        _seps.RemoveAll(x => x.Text == null || x.Rt == null);
        _fx.RemoveAll(f => f == null);

        bool dump = SkinConfig.DumpUi.Value;
        var log = dump ? new StringBuilder() : null;

        // Buttons under these roots, or sharing the parent of the cinematics back button, are
        // treated as big.
        var menuList = TransformOf(MenuListField?.GetValue(_menu));
        var cineList = TransformOf(CineListField?.GetValue(_menu));
        var cineBackParent = TransformOf(CineBackField?.GetValue(_menu))?.parent;

        CollectTabButtons();

        // Buttons go first: SetImage marks their backgrounds as seen, so the image loop below does
        // not also treat a wood-textured button background as a panel.
        _btnBuf.Clear();
        _menu.GetComponentsInChildren(true, _btnBuf);
        foreach (var btn in _btnBuf)
        {
            if (btn == null || !_seen.Add(btn.GetInstanceID())) continue;

            var label = LabelOf(btn);
            if (dump)
                log.AppendLine(string.Format("[BTN] {0} | img={1} | transition={2} | text=\"{3}\"",
                    Path(btn.transform), SpriteName(btn.targetGraphic as Image), btn.transition,
                    Short(label != null ? label.text : null)));

            // A button whose TMP_Text child is empty or whitespace is released from _seen to be
            // retried; a button with no TMP_Text child at all stays seen and unstyled.
            if (label == null)
            {
                // the label may still be filled in later - try again on the next scan
                if (btn.GetComponentInChildren<TMP_Text>(true) != null) _seen.Remove(btn.GetInstanceID());
                continue;
            }

            bool big = (menuList != null && btn.transform.IsChildOf(menuList))
                    || (cineList != null && btn.transform.IsChildOf(cineList))
                    || (cineBackParent != null && btn.transform.parent == cineBackParent);

            // Tab membership comes from CollectTabButtons, which runs earlier in this scan.
            StyleButton(btn, _tabButtons.Contains(btn), big);
            if (SkinConfig.HoverEffects.Value) AddFx(btn, label, big);
        }

        // Input fields with an Image target graphic get the rounded sprite at a fixed 45% black.
        _inputBuf.Clear();
        _menu.GetComponentsInChildren(true, _inputBuf);
        foreach (var input in _inputBuf)
        {
            if (input == null || !_seen.Add(input.GetInstanceID())) continue;
            if (input.targetGraphic is Image bg)
                SetImage(bg, _rounded, Image.Type.Sliced, new Color(0f, 0f, 0f, 0.45f));
        }

        _imgBuf.Clear();
        _menu.GetComponentsInChildren(true, _imgBuf);
        foreach (var img in _imgBuf)
        {
            if (img == null || !_seen.Add(img.GetInstanceID())) continue;

            if (dump)
                log.AppendLine(string.Format("[IMG] {0} | sprite={1} | type={2} | size={3} | color={4}",
                    Path(img.transform), SpriteName(img), img.type, img.rectTransform.rect.size, img.color));

            // Only images whose sprite name starts with "woodpanel" become panels; the configured
            // colour is stored so ApplyTrim can restore it.
            if (img.sprite != null && img.sprite.name.StartsWith("woodpanel"))
            {
                SetImage(img, _rounded, Image.Type.Sliced, SkinConfig.PanelColor.Value);
                _panels.Add(new Panel
                {
                    Img = img,
                    Color = SkinConfig.PanelColor.Value,
                    HasMask = img.GetComponent<Mask>() != null
                });
            }
        }

        // Texts that are part of a handled button are still styled here, since only the button's
        // own ID was marked seen.
        _txtBuf.Clear();
        _menu.GetComponentsInChildren(true, _txtBuf);
        foreach (var txt in _txtBuf)
        {
            if (txt == null || !_seen.Add(txt.GetInstanceID())) continue;

            if (dump)
                log.AppendLine(string.Format("[TXT] {0} | \"{1}\" | font={2} | size={3} | color={4}",
                    Path(txt.transform), Short(txt.text), txt.font?.name, txt.fontSize, txt.color));

            StyleText(txt);
        }

        // Built once per applied cycle; it needs panels from this scan, so it comes after the
        // image loop.
        if (_plate == null && SkinConfig.NamePlate.Value) BuildNamePlate();

        if (dump && log.Length > 0)
            Plugin.Log.LogInfo("[Visual] dump:\n" + log.ToString());
    }

    /// <summary>
    /// Reads each TabHandler's m_tabs list by reflection and collects the Button in each entry's
    /// m_button field; entries without one are skipped.
    /// </summary>
    private void CollectTabButtons()
    {
        if (TabHandlerType == null || TabsField == null) return;

        foreach (var handler in _menu.GetComponentsInChildren(TabHandlerType, true))
        {
            if (!(TabsField.GetValue(handler) is IEnumerable tabs)) continue;
            foreach (var tab in tabs)
            {
                if (tab == null) continue;
                if (AccessTools.Field(tab.GetType(), "m_button")?.GetValue(tab) is Button button)
                    _tabButtons.Add(button);
            }
        }
    }

    /// <summary>
    /// Gives the button a rounded background and a colour-tint transition from the config, and
    /// hides large stock overlays; each change pushes its own undo closure.
    /// </summary>
    private void StyleButton(Button b, bool isTab, bool big)
    {
        var bg = b.targetGraphic as Image ?? b.GetComponent<Image>();
        if (bg == null) return;

        // If the target graphic was not an Image, the button's own Image becomes the target so the
        // tint reaches the rounded background.
        if (b.targetGraphic != bg)
        {
            var oldTg = b.targetGraphic;
            _undo.Add(() => { if (b != null) b.targetGraphic = oldTg; });
            b.targetGraphic = bg;
        }

        SetImage(bg, _rounded, Image.Type.Sliced, Color.white);

        var oldTransition = b.transition;
        var oldColors = b.colors;
        var oldSprites = b.spriteState;
        _undo.Add(() =>
        {
            if (b == null) return;
            b.transition = oldTransition;
            b.colors = oldColors;
            b.spriteState = oldSprites;
        });

        var normal = SkinConfig.ButtonColor.Value;
        var hover = SkinConfig.ButtonHoverColor.Value;
        // Big buttons get fully transparent colours in every state, so only their label and hover
        // effect remain visible.
        if (big)
        {
            hover = new Color(0f, 0f, 0f, 0f);
            normal = hover;
        }

        b.transition = Selectable.Transition.ColorTint;
        b.spriteState = default;
        // Pressed alpha is hover alpha times 1.6, capped at 1: 0.5 becomes 0.8, 0.7 becomes 1.
        // Disabled is half the normal alpha (0.6 becomes 0.3), except tabs, which show the hover
        // colour when disabled.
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

        // hide the stock frame/glow overlays that cover the whole button
        foreach (var child in b.GetComponentsInChildren<Image>(true))
        {
            // Skips the background, sprite-less images and images inside a text object.
            if (child == bg || child.sprite == null || child.GetComponentInParent<TMP_Text>() != null) continue;

            var btnRect = ((RectTransform)b.transform).rect;
            var childRect = child.rectTransform.rect;
            // Only overlays covering at least 60% of the button in both width and height are
            // hidden; for a 200×50 button, a child must be at least 120×30.
            if (childRect.width < btnRect.width * 0.6f || childRect.height < btnRect.height * 0.6f) continue;

            var spriteName = child.sprite.name.ToLowerInvariant();
            if (!spriteName.Contains("button") && !spriteName.Contains("border") &&
                !spriteName.Contains("frame") && !spriteName.Contains("glow")) continue;

            // Marked seen so the image loop does not restyle the hidden overlay.
            _seen.Add(child.GetInstanceID());
            bool was = child.enabled;
            child.enabled = false;
            _undo.Add(() => { if (child != null) child.enabled = was; });
        }
    }

    /// <summary>
    /// A MenuFx already bound to this button and not removed is left as is and is not added to _fx
    /// again; a removed one is replaced with a fresh component.
    /// </summary>
    private void AddFx(Button b, TMP_Text label, bool big)
    {
        var fx = b.GetComponent<MenuFx>();
        if (fx != null && !fx.Removed && fx.Button == b) return;
        if (fx == null || fx.Removed) fx = b.gameObject.AddComponent<MenuFx>();

        fx.Button = b;
        fx.Label = label;
        fx.Big = big;
        _fx.Add(fx);
    }

    /// <summary>
    /// The undo snapshot is taken before any change, so Revert restores font, material and colour
    /// even when only some were changed.
    /// </summary>
    private void StyleText(TMP_Text t)
    {
        var oldFont = t.font;
        var oldMat = t.fontSharedMaterial;
        var oldColor = t.color;
        _undo.Add(() =>
        {
            if (t == null) return;
            t.font = oldFont;
            t.fontSharedMaterial = oldMat;
            t.color = oldColor;
        });

        if (_font != null)
        {
            t.font = _font;
            t.fontSharedMaterial = _font.material;
        }

        bool title = IsTitle(t.name);
        // Hue is in 0..1. Between 0.11 and 0.19 (about 40° to 68°) a saturated, bright colour, or
        // any title, gets the title colour; between 0.04 and 0.11 it gets the text colour unless
        // the name looks like an alert. WithAlpha keeps the lower alpha: config 1.0 and old 0.8
        // give 0.8.
        Color.RGBToHSV(oldColor, out var hue, out var sat, out var val);

        if (title || (sat > 0.45f && val > 0.55f && hue > 0.11f && hue < 0.19f))
            t.color = WithAlpha(SkinConfig.TitleColor.Value, oldColor.a);
        else if (sat > 0.45f && val > 0.55f && hue >= 0.04f && hue <= 0.11f && !IsAlert(t.name))
            t.color = WithAlpha(SkinConfig.TextColor.Value, oldColor.a);

        // All four conditions must hold; WantsSeparator is checked last because it does reflection
        // lookups.
        if (title && SkinConfig.Separators.Value && t.fontSize >= TitleSeparatorMinSize && WantsSeparator(t))
            AddSeparator(t);
    }

    /// <summary>
    /// Marks the image seen and snapshots sprite, type and colour before overwriting them.
    /// </summary>
    private void SetImage(Image img, Sprite sprite, Image.Type type, Color color)
    {
        _seen.Add(img.GetInstanceID());

        var oldSprite = img.sprite;
        var oldType = img.type;
        var oldColor = img.color;
        _undo.Add(() =>
        {
            if (img == null) return;
            img.sprite = oldSprite;
            img.type = oldType;
            img.color = oldColor;
        });

        img.sprite = sprite;
        img.type = type;
        img.color = color;
    }

    /// <summary>
    /// Builds a 260×10 sliced line with a small gold diamond in its centre as a child of the title
    /// text; the undo closure destroys the whole object.
    /// </summary>
    private TitleSep AddSeparator(TMP_Text text)
    {
        if (text == null || _separator == null) return null;

        var go = new GameObject("VM_Separator", typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(text.rectTransform, false);
        // Anchoring at the text pivot makes anchoredPosition the same as the text's local
        // coordinates, which PlaceUnder relies on.
        rt.anchorMin = rt.anchorMax = text.rectTransform.pivot;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(260f, 10f);

        var line = go.AddComponent<Image>();
        line.sprite = _separator;
        line.type = Image.Type.Sliced;
        line.raycastTarget = false;

        var diamondGo = new GameObject("Diamond", typeof(RectTransform));
        var diamondRt = (RectTransform)diamondGo.transform;
        diamondRt.SetParent(rt, false);
        diamondRt.anchorMin = diamondRt.anchorMax = new Vector2(0.5f, 0.5f);
        diamondRt.sizeDelta = new Vector2(9f, 9f);
        // A 9×9 square rotated 45° is drawn as a diamond.
        diamondRt.localRotation = Quaternion.Euler(0f, 0f, 45f);

        var diamond = diamondGo.AddComponent<Image>();
        diamond.color = new Color(1f, 0.78f, 0.35f, 1f);
        diamond.raycastTarget = false;

        _seen.Add(line.GetInstanceID());
        _seen.Add(diamond.GetInstanceID());
        _undo.Add(() => { if (go != null) Object.Destroy(go); });

        // shown by PlaceUnder once the text has been laid out
        go.SetActive(false);

        var sep = new TitleSep { Text = text, Rt = rt };
        _seps.Add(sep);
        return sep;
    }

    /// <summary>
    /// Called every frame from LateUpdate while applied.
    /// </summary>
    private void UpdateLayout()
    {
        foreach (var sep in _seps) PlaceUnder(sep, sep.Text);
        UpdateNamePlate();
        UpdateOverlaps();
    }

    /// <summary>
    /// Does nothing until the text is active and has non-zero laid-out width, so a separator stays
    /// hidden until its title has real bounds.
    /// </summary>
    private void PlaceUnder(TitleSep s, TMP_Text anchor)
    {
        if (s?.Rt == null || anchor == null || !anchor.isActiveAndEnabled) return;

        var bounds = anchor.textBounds;
        if (bounds.size.x <= 0.01f) return;

        // Position is the centre of the text's bottom edge; when the anchor is another text, it is
        // converted into the separator's parent space via world space.
        var pos = new Vector3(bounds.center.x, bounds.min.y, 0f);
        if (anchor != s.Text)
            pos = s.Text.rectTransform.InverseTransformPoint(anchor.rectTransform.TransformPoint(pos));

        // Width is 1.5 times the text width, clamped to 180..460: 100 gives 180, 200 gives 300,
        // 400 gives 460. The line sits 5 units below the text.
        float width = Mathf.Clamp(bounds.size.x * 1.5f, 180f, 460f);
        s.Rt.sizeDelta = new Vector2(width, 10f);
        s.Rt.anchoredPosition = new Vector2(pos.x, pos.y - 5f);
        if (!s.Rt.gameObject.activeSelf) s.Rt.gameObject.SetActive(true);
    }

    /// <summary>
    /// Needs the character-name text and the character panel; with no panel under that panel yet,
    /// it returns and the next scan tries again.
    /// </summary>
    private void BuildNamePlate()
    {
        var name = CsNameField?.GetValue(_menu) as TMP_Text;
        if (name is null || _menu.m_selectCharacterPanel == null) return;

        // the widest panel of the character screen carries the plate
        Panel bar = null;
        float widest = 0f;
        foreach (var p in _panels)
        {
            if (p.Img == null || !p.Img.transform.IsChildOf(_menu.m_selectCharacterPanel.transform)) continue;
            float w = p.Img.rectTransform.rect.width;
            if (w > widest)
            {
                widest = w;
                bar = p;
            }
        }
        if (bar == null) return;

        var go = new GameObject("VM_NamePlate", typeof(RectTransform));
        _plate = (RectTransform)go.transform;
        _plate.SetParent(name.transform.parent, false);
        // Taking the name's sibling index puts the plate before the name, so the name draws on top
        // of it.
        _plate.SetSiblingIndex(name.transform.GetSiblingIndex());
        _plate.anchorMin = _plate.anchorMax = _plate.pivot = new Vector2(0.5f, 0.5f);
        // Ignored by layout groups so UpdateNamePlate alone controls its rect.
        go.AddComponent<LayoutElement>().ignoreLayout = true;

        var img = go.AddComponent<Image>();
        img.sprite = _roundedTop;
        img.type = Image.Type.Sliced;
        img.color = bar.Color;
        img.raycastTarget = false;
        _seen.Add(img.GetInstanceID());

        _barPanel = bar;
        // Bottom-rounded bar plus top-rounded plate form one shape; UpdateNamePlate swaps back to
        // fully rounded while the plate is hidden.
        bar.Img.sprite = _roundedBottom;

        var plate = _plate;
        // Runs before the bar's earlier SetImage undo, because undo goes in reverse, so the bar
        // ends with its stock sprite.
        _undo.Add(() =>
        {
            if (plate != null) Object.Destroy(plate.gameObject);
            if (bar.Img != null && bar.Img.sprite == _roundedBottom) bar.Img.sprite = _rounded;
        });
    }

    /// <summary>
    /// Shows the plate only while both the name and the bar are active, and sizes it each frame to
    /// the bar's width, from the bar's top edge up past the name text.
    /// </summary>
    private void UpdateNamePlate()
    {
        var name = CsNameField?.GetValue(_menu) as TMP_Text;
        if (_plate == null || _barPanel?.Img == null || name == null) return;

        bool visible = name.isActiveAndEnabled && _barPanel.Img.isActiveAndEnabled;
        if (_plate.gameObject.activeSelf != visible) _plate.gameObject.SetActive(visible);
        _barPanel.Img.sprite = visible ? _roundedBottom : _rounded;
        if (!visible) return;

        _barPanel.Img.rectTransform.GetWorldCorners(_corners);
        float left = _corners[0].x;
        float right = _corners[2].x;
        // World corners go bottom-left, top-left, top-right, bottom-right, so corner 1 gives the
        // bar's top edge, which becomes the plate's bottom.
        float bottom = _corners[1].y;

        var bounds = name.textBounds;
        float textTop = name.rectTransform.TransformPoint(new Vector3(0f, bounds.max.y, 0f)).y;
        float pad = 14f * name.rectTransform.lossyScale.y;
        // Top is 14 scaled units above the text, but at least 10 above the bar. With bar top 500,
        // text top 530 and scale 1: max(544, 510) = 544, so the plate is centred at 522 and 44
        // tall.
        float top = Mathf.Max(textTop + pad, bottom + 10f * name.rectTransform.lossyScale.y);

        var parentScale = _plate.parent.lossyScale;
        // A zero or negative parent scale would break the world-to-local division below.
        if (parentScale.x <= 0f || parentScale.y <= 0f) return;

        _plate.position = new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, _plate.position.z);
        // World extents are divided by the parent's scale to get sizeDelta in local units.
        _plate.sizeDelta = new Vector2((right - left) / parentScale.x, (top - bottom) / parentScale.y);
    }

    /// <summary>
    /// First refreshes each panel's active state and world rect, then computes for each active,
    /// mask-free panel the height where another panel covers its lower part, and trims its
    /// background above it.
    /// </summary>
    private void UpdateOverlaps()
    {
        foreach (var p in _panels)
        {
            p.Active = p.Img != null && p.Img.isActiveAndEnabled;
            if (!p.Active) continue;
            p.Img.rectTransform.GetWorldCorners(_corners);
            p.Rect = Rect.MinMaxRect(_corners[0].x, _corners[0].y, _corners[2].x, _corners[1].y);
        }

        for (int i = 0; i < _panels.Count; i++)
        {
            var panel = _panels[i];
            if (panel.Img == null) continue;

            float cut = float.NaN;
            if (panel.Active && !panel.HasMask)
            {
                float xMin = panel.Rect.xMin;
                float yMin = panel.Rect.yMin;
                float xMax = panel.Rect.xMax;
                float yMax = panel.Rect.yMax;
                // Margin is 10 units in world scale and is used for both tolerance and the gap
                // above the covering panel.
                float margin = 10f * panel.Img.rectTransform.lossyScale.y;

                for (int j = 0; j < _panels.Count; j++)
                {
                    var other = _panels[j];
                    if (i == j || !other.Active) continue;

                    // The other panel must share at least 30% of its own width horizontally with
                    // this one.
                    float oxMin = other.Rect.xMin;
                    float oyMin = other.Rect.yMin;
                    float oxMax = other.Rect.xMax;
                    float oyMax = other.Rect.yMax;

                    // another panel overlapping the lower part of this one
                    if (Mathf.Min(xMax, oxMax) - Mathf.Max(xMin, oxMin) < (oxMax - oxMin) * 0.3f) continue;
                    // Its top must lie inside this panel, more than one margin from either edge,
                    // and its bottom at most two margins above this panel's bottom. With this
                    // panel at y 0..600, margin 10, and another at 5..200: 200 is inside, 5 ≤ 20,
                    // so the cut is 210.
                    if (oyMax >= yMax - margin || oyMax <= yMin + margin || oyMin > yMin + margin * 2f) continue;

                    // With several covering panels, the highest cut wins.
                    float y = oyMax + margin;
                    cut = float.IsNaN(cut) ? y : Mathf.Max(cut, y);
                }
            }
            ApplyTrim(panel, cut);
        }
    }

    /// <summary>
    /// NaN means no trim: the trim child is hidden and the panel's colour restored. Otherwise the
    /// panel image becomes transparent and a child image in the panel colour covers from the cut to
    /// the top.
    /// </summary>
    private void ApplyTrim(Panel p, float cutWorldY)
    {
        if (float.IsNaN(cutWorldY))
        {
            if (p.Trim != null && p.Trim.gameObject.activeSelf)
            {
                p.Trim.gameObject.SetActive(false);
                p.Img.color = p.Color;
            }
            return;
        }

        if (p.Trim == null)
        {
            var go = new GameObject("VM_TrimmedBg", typeof(RectTransform));
            p.Trim = (RectTransform)go.transform;
            p.Trim.SetParent(p.Img.transform, false);
            // First sibling so it draws behind the panel's other children.
            p.Trim.SetAsFirstSibling();
            go.AddComponent<LayoutElement>().ignoreLayout = true;
            p.Trim.anchorMin = Vector2.zero;
            p.Trim.anchorMax = Vector2.one;
            p.Trim.offsetMin = p.Trim.offsetMax = Vector2.zero;

            var img = go.AddComponent<Image>();
            img.sprite = _rounded;
            img.type = Image.Type.Sliced;
            img.raycastTarget = false;
            _seen.Add(img.GetInstanceID());

            var trim = p.Trim;
            _undo.Add(() => { if (trim != null) Object.Destroy(trim.gameObject); });
        }

        if (!p.Trim.gameObject.activeSelf) p.Trim.gameObject.SetActive(true);
        p.Trim.GetComponent<Image>().color = p.Color;
        p.Img.color = new Color(p.Color.r, p.Color.g, p.Color.b, 0f);

        var rt = p.Img.rectTransform;
        float localCut = rt.InverseTransformPoint(new Vector3(0f, cutWorldY, 0f)).y;
        float bottom = rt.rect.yMin;
        // The bottom offset is the cut height above the rect's bottom, in local units, never
        // negative.
        p.Trim.offsetMin = new Vector2(0f, Mathf.Max(0f, localCut - bottom));
        p.Trim.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Fx components are removed first, then the undo list runs in reverse; each failing closure is
    /// logged and the rest still run.
    /// </summary>
    private void Revert()
    {
        foreach (var fx in _fx)
            if (fx != null) fx.Remove();
        _fx.Clear();

        for (int i = _undo.Count - 1; i >= 0; i--)
        {
            try { _undo[i](); }
            catch (Exception e) { Plugin.Log.LogDebug("[Visual] desfazer: " + e.Message); }
        }
        _undo.Clear();

        // Clearing the tracking lets the next Scan treat every component as new.
        _seen.Clear();
        _panels.Clear();
        _seps.Clear();
        _tabButtons.Clear();
        _plate = null;
        _barPanel = null;
        _applied = false;
        _nextScan = 0f;
    }

    /// <summary>
    /// Builds a 32×32 white sprite whose top and/or bottom corners are rounded with radius 10 and a
    /// 10-pixel slice border, so slicing never stretches the corners.
    /// </summary>
    private static Sprite MakeRounded(bool roundTop, bool roundBottom)
    {
        var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false)
        {
            name = "valheimmenu_rounded_" + (roundTop ? "top" : "") + (roundBottom ? "bottom" : ""),
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp
        };

        var px = new Color32[32 * 32];
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                // Texture row 0 is the bottom, so rows 16..31 form the top half.
                bool round = y >= 16 ? roundTop : roundBottom;
                float alpha = 1f;
                if (round)
                {
                    // Clamping the pixel centre into 10..22 gives the nearest point of the inner
                    // square; alpha is 10.5 minus the distance, clamped. Pixel (0,0): distance
                    // about 13.4, alpha 0. Pixel (5,5): distance about 6.4, alpha 1. Pixel (0,16):
                    // distance 9.5, alpha 1.
                    float cx = Mathf.Clamp(x + 0.5f, 10f, 22f);
                    float cy = Mathf.Clamp(y + 0.5f, 10f, 22f);
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(cx, cy));
                    alpha = Mathf.Clamp01(10f - dist + 0.5f);
                }
                px[y * 32 + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
            }
        }

        tex.SetPixels32(px);
        tex.Apply(false);
        // Kept across scene loads, matching the static cache in _sTop and _sBottom.
        Object.DontDestroyOnLoad(tex);

        var sprite = Sprite.Create(tex, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f, 0u,
            SpriteMeshType.FullRect, new Vector4(10f, 10f, 10f, 10f));
        Object.DontDestroyOnLoad(sprite);
        return sprite;
    }

    /// <summary>
    /// Order matters: the name text is always excluded, anything in the create-world panel is
    /// always included even under settings, then settings and the listed panels are excluded.
    /// </summary>
    private bool WantsSeparator(TMP_Text t)
    {
        var tr = t.transform;

        if (CsNameField?.GetValue(_menu) is Component csName && csName != null && tr == csName.transform)
            return false;

        var createWorld = TransformOf(CreateWorldField?.GetValue(_menu));
        if (createWorld != null && tr.IsChildOf(createWorld)) return true;

        if (SettingsType != null && t.GetComponentInParent(SettingsType, true) != null) return false;

        foreach (var field in NoSeparatorFields)
        {
            var root = TransformOf(AccessTools.Field(typeof(FejdStartup), field)?.GetValue(_menu));
            if (root != null && tr.IsChildOf(root)) return false;
        }
        return true;
    }

    /// <summary>
    /// Accepts a GameObject or Component and returns its transform; Unity's null check also rejects
    /// destroyed objects.
    /// </summary>
    private static Transform TransformOf(object o)
    {
        if (o is GameObject go && go != null) return go.transform;
        if (o is Component c && c != null) return c.transform;
        return null;
    }

    private static TMP_Text TextIn(object o)
    {
        if (o is TMP_Text t) return t;
        if (o is Component c && c != null) return c.GetComponentInChildren<TMP_Text>(true);
        if (o is GameObject go && go != null) return go.GetComponentInChildren<TMP_Text>(true);
        return null;
    }

    /// <summary>
    /// Returns null for a missing or whitespace-only label, which Scan treats as not ready yet.
    /// </summary>
    private static TMP_Text LabelOf(Button b)
    {
        var t = b.GetComponentInChildren<TMP_Text>(true);
        if (t == null || string.IsNullOrWhiteSpace(t.text)) return null;
        return t;
    }

    /// <summary>
    /// Texts whose names contain any of these substrings keep their orange-range colour.
    /// </summary>
    private static bool IsAlert(string name)
    {
        var n = name.ToLowerInvariant();
        return n.Contains("error") || n.Contains("warning") || n.Contains("erro");
    }

    private static bool IsTitle(string name)
    {
        var n = name.ToLowerInvariant();
        foreach (var key in TitleNames)
            if (n.Contains(key)) return true;
        return false;
    }

    private static Color WithAlpha(Color c, float a) => new Color(c.r, c.g, c.b, Mathf.Min(c.a, a));

    private static string SpriteName(Image img)
    {
        if (img == null || img.sprite == null) return "-";
        return img.sprite.name;
    }

    /// <summary>
    /// Builds a slash path from the object up to, but not including, the FejdStartup ancestor, or
    /// to the root if there is none.
    /// </summary>
    private static string Path(Transform t)
    {
        var path = t.name;
        for (var p = t.parent; p != null && p.GetComponent<FejdStartup>() == null; p = p.parent)
            path = p.name + "/" + path;
        return path;
    }

    /// <summary>
    /// Collapses newlines to spaces and cuts at 40 characters with an ellipsis for the dump log.
    /// </summary>
    private static string Short(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        s = s.Replace("\n", " ");
        return s.Length <= 40 ? s : s.Substring(0, 40) + "…";
    }

    /// <summary>
    /// State for one restyled wood panel; Active and Rect are recomputed every LateUpdate in
    /// UpdateOverlaps.
    /// </summary>
    private sealed class Panel
    {
        public Image Img;
        public Color Color;
        public RectTransform Trim;
        /// <summary>
        /// Panels with a Mask component are never trimmed.
        /// </summary>
        public bool HasMask;
        public bool Active;
        public Rect Rect;
    }

    /// <summary>
    /// Pairs a separator with the title text it follows.
    /// </summary>
    private sealed class TitleSep
    {
        public TMP_Text Text;
        public RectTransform Rt;
    }
}
