/*
 * Animates a menu button's label on hover, selection and click: the button scales up, the label
 * color blends toward the configured title color, and Big buttons get two small diamond images
 * that fade in beside the text. Pointer and selection events only set flags. Update initializes
 * lazily once Label and Button are assigned, eases a hover value and a click value in unscaled
 * time, and Apply writes scale, color and diamonds from them. Remove restores the captured scale
 * and color and destroys the diamonds and the component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimMenu;

internal sealed class MenuFx : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
{
    internal UnityEngine.UI.Button Button;
    internal TMP_Text Label;
    internal bool Big;

    private RectTransform[] _diamonds;
    private Vector3 _baseScale;
    private Color _baseColor;
    private Color _lastApplied;
    private bool _hover, _selected, _started;
    private float _t, _punch;

    private void TryInit()
    {
        if (_started || Label == null || Button == null) return;
        var stale = new System.Collections.Generic.List<Transform>();
        // Clears diamonds left on this label by an earlier instance; the renamed L and R children
        // still match the prefix.
        foreach (Transform child in Label.transform) if (child.name.StartsWith("VM_HoverDiamond")) stale.Add(child);
        foreach (var t in stale) Destroy(t.gameObject);
        _baseScale = transform.localScale;
        _baseColor = _lastApplied = Label.color;
        if (Big) _diamonds = new[] { Diamond(-1), Diamond(+1) };
        _started = true;
    }

    private RectTransform Diamond(int side)
    {
        var go = new GameObject("VM_HoverDiamond", typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(Label.rectTransform, false);
        // Anchoring at the pivot makes anchoredPosition share the origin of the label's local
        // space, which textBounds uses.
        rt.anchorMin = rt.anchorMax = Label.rectTransform.pivot;
        rt.sizeDelta = new Vector2(9f, 9f);
        rt.localRotation = Quaternion.Euler(0f, 0f, 45f);
        var img = go.AddComponent<Image>();
        img.raycastTarget = false;
        // Starts fully transparent; Apply drives the alpha from the hover value.
        img.color = new Color(1f, 0.78f, 0.35f, 0f);
        go.name = side < 0 ? "VM_HoverDiamondL" : "VM_HoverDiamondR";
        return rt;
    }

    public void OnPointerEnter(PointerEventData e) => _hover = true;
    public void OnPointerExit(PointerEventData e) => _hover = false;
    public void OnSelect(BaseEventData e) => _selected = true;
    public void OnDeselect(BaseEventData e) => _selected = false;
    public void OnPointerDown(PointerEventData e)
    {
        if (e.button == PointerEventData.InputButton.Left && Button != null && Button.interactable) _punch = 1f;
    }

    private void OnDisable()
    {
        _hover = _selected = false;
        _t = _punch = 0f;
        // Update stops while disabled, so the resting scale and color are written at once rather
        // than left mid-animation.
        if (_started) Apply();
    }

    private void Update()
    {
        if (!_started) { TryInit(); if (!_started) return; }
        // A color that differs from what Apply last wrote came from elsewhere, so it becomes the
        // new base to blend from.
        if (Label != null && Label.color != _lastApplied) _baseColor = Label.color; // palette reapplied
        bool hover = _hover;
        if (Big && !hover && Label != null && Label.isActiveAndEnabled && Button != null)
        {
            // Poll the label rectangle under the mouse as a fallback to pointer events.
            RectTransform hit = Big ? Label.rectTransform : (RectTransform)Button.transform;
            hover = RectTransformUtility.RectangleContainsScreenPoint(hit, Input.mousePosition, null);
            if (hover && Input.GetMouseButtonDown(0) && Button.interactable) _punch = 1f;
        }
        bool engaged = (hover || _selected) && Button != null && Button.interactable && SkinConfig.HoverEffects.Value;
        // At 7 per second a full fade in or out takes about 0.14 s.
        _t = Mathf.MoveTowards(_t, engaged ? 1f : 0f, Time.unscaledDeltaTime * 7f);
        _punch = Mathf.MoveTowards(_punch, 0f, Time.unscaledDeltaTime * 6f);
        Apply();
    }

    private void Apply()
    {
        float peak = Big ? 0.08f : 0.03f;
        // The sine dips to its lowest at a punch of 0.5. A Big button at full hover sits at 1.08,
        // and an idle button mid-punch sits at 0.94.
        float scale = 1f + peak * Smooth(_t) - 0.06f * Mathf.Sin(_punch * Mathf.PI); // punch to 94%, recover
        transform.localScale = _baseScale * scale;
        if (Label != null)
        {
            Color warm = SkinConfig.TitleColor.Value; // warms the whole palette, not just the alpha
            _lastApplied = Color.Lerp(_baseColor, new Color(warm.r, warm.g, warm.b, _baseColor.a), Smooth(_t));
            Label.color = _lastApplied;
        }
        if (_diamonds != null && Label != null)
        {
            // Positioned along the button's own horizontal, just outside the
            // rendered text, and faded by the same hover state.
            float offset = Mathf.Max(20f, Label.textBounds.size.x * 0.5f) + 16f + 6f * (1f - Smooth(_t));
            float cx = Label.textBounds.center.x, cy = Label.textBounds.center.y;
            for (int side = 0; side < 2; side++)
            {
                if (_diamonds[side] == null) continue;
                _diamonds[side].anchoredPosition = new Vector2(cx + (side == 0 ? -offset : offset), cy);
                var img = _diamonds[side].GetComponent<Image>();
                var c = img.color;
                c.a = Smooth(_t);
                img.color = c;
            }
        }
    }

    /// <summary>
    /// Smoothstep maps 0 to 0, 0.5 to 0.5 and 1 to 1, easing at both ends.
    /// </summary>
    private static float Smooth(float x) { return x * x * (3f - 2f * x); }

    internal void Remove()
    {
        // Base values exist only after initialization, so nothing is restored before then.
        if (_started)
        {
            transform.localScale = _baseScale;
            if (Label != null) Label.color = _baseColor;
        }
        if (_diamonds != null)
            foreach (var rt in _diamonds) if (rt != null) Destroy(rt.gameObject);
        Destroy(this);
    }
}
