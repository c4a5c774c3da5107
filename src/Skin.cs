/*
 * Binds the menu skin's settings and animates each menu item when it is hovered, selected or
 * clicked. SkinConfig binds the visual options to a BepInEx config file, and sets a static Changed
 * flag whenever a color, separator, hover or nameplate option changes. MenuFx is attached to an
 * item, and its Button and Label must be set. It initializes lazily in Update. Each frame it eases
 * a hover value and a click value and turns them into label scale and color, plus two fading
 * diamonds on big titles. Remove detaches it and puts the captured scale and color back.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ValheimMenu
{
    // Visual: tema escuro e arredondado em todo o menu (painéis, botões, textos).
    internal static class SkinConfig
    {
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<Color> PanelColor;
        internal static ConfigEntry<Color> TitleColor;
        internal static ConfigEntry<Color> TextColor;
        internal static ConfigEntry<Color> ButtonColor;
        internal static ConfigEntry<Color> ButtonHoverColor;
        internal static ConfigEntry<bool> Separators;
        internal static ConfigEntry<bool> HoverEffects;
        internal static ConfigEntry<bool> NamePlate;
        internal static ConfigEntry<bool> DumpUi;
        /// <summary>
        /// Any change to the colors, Separators, HoverEffects or NamePlate sets this to true, and
        /// nothing here clears it.
        /// </summary>
        internal static bool Changed;
        /// <summary>
        /// Must run before any MenuFx updates, because Update and Apply read HoverEffects.Value and
        /// TitleColor.Value without null checks.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            Enabled = cfg.Bind("10 - Visual", "Enabled", true, "Estilo escuro arredondado em todo o menu (painéis, botões, textos) / Dark rounded style across the whole menu (panels, buttons, texts)");
            PanelColor = cfg.Bind("10 - Visual", "PanelColor", new Color(0.01f, 0.01f, 0.01f, 0.82f), "Cor dos painéis / Panel color");
            TitleColor = cfg.Bind("10 - Visual", "TitleColor", new Color(0.95f, 0.80f, 0.40f, 1f), "Cor dos títulos e do texto com o mouse em cima / Title and hovered text color");
            TextColor = cfg.Bind("10 - Visual", "TextColor", new Color(0.85f, 0.82f, 0.75f, 1f), "Cor dos textos / Text color");
            ButtonColor = cfg.Bind("10 - Visual", "ButtonColor", new Color(1f, 1f, 1f, 0.07f), "Fundo dos botões / Button background");
            ButtonHoverColor = cfg.Bind("10 - Visual", "ButtonHoverColor", new Color(1f, 0.78f, 0.35f, 0.22f), "Fundo dos botões com o mouse em cima / Button background on hover");
            Separators = cfg.Bind("10 - Visual", "Separators", true, "Risco com losango embaixo dos títulos grandes / Ornament line under big titles");
            HoverEffects = cfg.Bind("10 - Visual", "HoverEffects", true, "Efeito ao passar o mouse e ao clicar nos botões / Hover and click effect on buttons");
            NamePlate = cfg.Bind("10 - Visual", "NamePlate", true, "Fundo escuro atrás do nome do personagem, emendado na barra de baixo / Dark backdrop behind the character name, joined to the bottom bar");
            DumpUi = cfg.Bind("10 - Visual", "DumpUi", false, "Debug: loga a estrutura da interface do menu / Debug: logs the menu UI structure");
            // One shared handler. Enabled and DumpUi are not subscribed, so toggling them leaves
            // Changed untouched.
            EventHandler changed = (_, __) => Changed = true;
            PanelColor.SettingChanged += changed;
            TitleColor.SettingChanged += changed;
            TextColor.SettingChanged += changed;
            ButtonColor.SettingChanged += changed;
            ButtonHoverColor.SettingChanged += changed;
            Separators.SettingChanged += changed;
            HoverEffects.SettingChanged += changed;
            NamePlate.SettingChanged += changed;
        }
    }
    // Efeito de passar o mouse: os botões e os nomes dos menus aumentam um pouco e trocam de cor.
    internal sealed class MenuFx : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        internal Button Button;         // botão do item (sem ele o efeito não inicia)
        internal TMP_Text Label;        // texto a animar
        internal bool Big;              // títulos grandes: mais aumento e dois losangos de ornamento

        /// <summary>
        /// _started gates everything: until TryInit succeeds, nothing animates and OnDisable leaves
        /// scale and color alone.
        /// </summary>
        bool _hover, _selected, _started;
        /// <summary>
        /// _t moves at 7 per second, so a full swing takes about 0.14 s. _punch decays at 6 per
        /// second, about 0.17 s.
        /// </summary>
        float _t, _punch;               // 0..1 hover; 0..1 clique (onda rápida de volta)
        Vector3 _baseScale;
        Color _baseColor, _lastApplied;
        RectTransform[] _diamonds;      // só nos títulos grandes
        Image[] _diamondImgs;
        /// <summary>
        /// -1 lies outside _t's 0..1 range, so the first Update after init or after OnDisable
        /// always reaches Apply.
        /// </summary>
        float _lastT = -1f;

        internal bool Removed;

        void TryInit()
        {
            // Returning without setting _started makes Update retry every frame until both Label
            // and Button are assigned.
            if (_started || Label == null || Button == null) return;
            // sobras de losangos de uma instância antiga sobre o mesmo texto: limpa
            foreach (Transform ch in Label.transform)
                if (ch.name.StartsWith("VM_HoverDiamond")) Destroy(ch.gameObject);
            // Scale and color are captured once here. Apply always multiplies from _baseScale, so
            // the growth never compounds across frames.
            _baseScale = transform.localScale;
            _baseColor = _lastApplied = Label.color;
            if (Big)
            {
                _diamonds = new[] { Diamond(-1), Diamond(1) };
                _diamondImgs = new[] { _diamonds[0].GetComponent<Image>(), _diamonds[1].GetComponent<Image>() };
            }
            _started = true;
        }

        // losango = Image quadrado rotacionado 45°
        RectTransform Diamond(int side)
        {
            var g = new GameObject("VM_HoverDiamond", typeof(RectTransform));
            var rt = (RectTransform)g.transform;
            rt.SetParent(Label.rectTransform, false);
            // With both anchors at the label's pivot, anchoredPosition shares the label's local
            // origin, which lets Apply place the diamonds in textBounds coordinates.
            rt.anchorMin = rt.anchorMax = Label.rectTransform.pivot;
            rt.sizeDelta = new Vector2(9f, 9f);
            rt.localRotation = Quaternion.Euler(0f, 0f, 45f);
            var img = g.AddComponent<Image>();
            img.raycastTarget = false;
            // Starts fully transparent; Apply raises the alpha with Smooth(_t).
            img.color = new Color(1f, 0.78f, 0.35f, 0f);
            // Both names keep the VM_HoverDiamond prefix, so the cleanup loop in TryInit finds
            // leftovers from either side.
            g.name = side < 0 ? "VM_HoverDiamondL" : "VM_HoverDiamondR";
            return rt;
        }

        public void OnPointerEnter(PointerEventData e) => _hover = true;
        public void OnPointerExit(PointerEventData e) => _hover = false;
        public void OnSelect(BaseEventData e) => _selected = true;     // teclado / gamepad: o item selecionado "acende"
        public void OnDeselect(BaseEventData e) => _selected = false;
        public void OnPointerDown(PointerEventData e)
        {
            // Only a left click on an interactable button starts the punch, which Update then
            // decays.
            if (e.button == PointerEventData.InputButton.Left && Button != null && Button.interactable) _punch = 1f;
        }

        // zera o estado quando o objeto é desativado
        void OnDisable()
        {
            _hover = _selected = false;
            _t = _punch = 0f;
            _lastT = -1f;
            // With _t and _punch at zero, Apply restores the base scale and color and hides the
            // diamonds, so a disabled item doesn't come back enlarged or highlighted.
            if (_started && !Removed) Apply();
        }

        void Update()
        {
            if (Removed) return;
            if (!_started) { TryInit(); if (!_started) return; }
            // a cor base pode mudar por fora: guarda o valor que deve voltar
            if (Label != null && Label.color != _lastApplied) _baseColor = Label.color;
            // títulos grandes: detecção também pela posição do mouse sobre o texto, caso os eventos
            // de hover/clique não cheguem
            var hover = _hover;
            // For big titles, the mouse is also tested against the label's rectangle, and a left
            // press there starts the punch as well.
            if (Big && !hover && Label != null && Label.isActiveAndEnabled && Button != null)
            {
                hover = RectTransformUtility.RectangleContainsScreenPoint(
                    Big ? Label.rectTransform : (RectTransform)Button.transform, Input.mousePosition);
                if (hover && Input.GetMouseButtonDown(0) && Button != null && Button.interactable) _punch = 1f;
            }
            // Turning HoverEffects off sets the target to 0, so highlighted items ease back
            // instead of snapping.
            bool active = (hover || _selected) && Button != null && Button.interactable && SkinConfig.HoverEffects.Value;
            _t = Mathf.MoveTowards(_t, active ? 1f : 0f, Time.unscaledDeltaTime * 7f);
            _punch = Mathf.MoveTowards(_punch, 0f, Time.unscaledDeltaTime * 6f);
            // Skips Apply when _t hasn't moved, no punch is running and the label still shows the
            // last applied color.
            if (_t == _lastT && _punch == 0f && (Label == null || Label.color == _lastApplied)) return;
            _lastT = _t;
            Apply();
        }

        void Apply()
        {
            // pequeno "pulo" enquanto o mouse está em cima e um aperto seco de escala ao clicar
            float grow = Big ? 0.08f : 0.03f;
            // Fully hovered, a normal item gets k = 1.03 and a big title gets 1.08. As _punch
            // decays from 1 to 0, sin(_punch·π) rises from 0 to 1 and back. The squeeze therefore
            // peaks at −0.06 halfway through, about 0.08 s after the click.
            float k = 1f + grow * Smooth(_t) - 0.06f * Mathf.Sin(_punch * Mathf.PI);
            transform.localScale = _baseScale * k;
            if (Label != null)
            {
                var tc = SkinConfig.TitleColor.Value;
                // Keeps the base alpha, so only the RGB blends toward TitleColor and a faded label
                // stays faded.
                _lastApplied = Color.Lerp(_baseColor, new Color(tc.r, tc.g, tc.b, _baseColor.a), Smooth(_t));
                Label.color = _lastApplied;
            }
            // losangos dos títulos grandes: "٭titulo٭", aproximam do texto
            if (_diamonds != null && Label != null)
            {
                // Example: for text 100 wide, the offset is 50+16+6 = 72 at _t = 0 and 66 at _t =
                // 1, so the diamonds slide 6 units inward as they fade in. The 20 minimum keeps
                // short titles from crowding the diamonds.
                float off = Mathf.Max(20f, Label.textBounds.size.x * 0.5f) + 16f + 6f * (1f - Smooth(_t));
                float cx = Label.textBounds.center.x, cy = Label.textBounds.center.y;
                for (int i = 0; i < 2; i++)
                {
                    if (_diamonds[i] == null) continue;
                    _diamonds[i].anchoredPosition = new Vector2(cx + (i == 0 ? -off : off), cy);
                    var img = _diamondImgs[i];
                    if (img == null) continue;
                    var c = img.color;
                    c.a = Smooth(_t);
                    img.color = c;
                }
            }
        }
        /// <summary>
        /// Smoothstep: it maps 0, 0.5 and 1 to themselves and is flat at both ends, so motion
        /// starts and stops gently.
        /// </summary>
        static float Smooth(float x) => x * x * (3f - 2f * x);

        // reaplicação da skin: retira o efeito de verdade, sem deixar escala ou cor acumuladas
        internal void Remove()
        {
            // Set first so that Update and OnDisable stop calling Apply. OnDisable can still run
            // while the component is being destroyed.
            Removed = true;
            if (_started)
            {
                transform.localScale = _baseScale;
                if (Label != null) Label.color = _baseColor;
            }
            if (_diamonds != null)
                foreach (var d in _diamonds)
                    if (d != null) Destroy(d.gameObject);
            // Destruction is deferred to the end of the frame, and Removed keeps the remaining
            // Update calls inert until then.
            Destroy(this);
        }
    }
}
