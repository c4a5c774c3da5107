// Stand-in for uGUI's Selectable, Button, Scrollbar, ColorBlock, Navigation and SpriteState (states, colour tint, click).
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { internal get; set; }
        public Color pressedColor { internal get; set; }
        public Color selectedColor { internal get; set; }
        public Color disabledColor { internal get; set; }
        public float colorMultiplier { internal get; set; }
        public float fadeDuration { internal get; set; }

        internal static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    public struct Navigation
    {
        public enum Mode
        {
            None,
        }

        bool _set;
        Mode _mode;

        public Mode mode
        {
            internal get => _mode;
            set { _mode = value; _set = true; }
        }

        // Never set: the engine's default (automatic), which lets a click select the object.
        internal bool IsNone => _set && _mode == Mode.None;
    }

    public struct SpriteState
    {
        // The sprites the sprite-swap transition shows per state (none: the image's own sprite).
        internal Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            ColorTint,
        }

        // The engine's sprite-swap transition (only ColorTint is named by the plug-in).
        internal const Transition SpriteSwap = (Transition)1;

        ColorBlock _colors = ColorBlock.defaultColorBlock;
        SpriteState _sprites;
        Transition _transition;
        bool _interactable = true;
        Graphic _targetGraphic;
        bool _inside, _down, _selected;

        public ColorBlock colors { get => _colors; set { _colors = value; Refresh(); } }
        public bool interactable { get => _interactable; set { _interactable = value; Refresh(); } }
        public Navigation navigation { internal get; set; }
        public SpriteState spriteState { get => _sprites; set { _sprites = value; Refresh(); } }
        public Graphic targetGraphic { get => _targetGraphic; set { _targetGraphic = value; Refresh(); } }
        public Transition transition { get => _transition; set { _transition = value; Refresh(); } }

        // Interactable itself and by every canvas group above it.
        internal bool IsInteractable() => _interactable && CanvasGroup.AllowsInteraction(gameObject);

        internal string State =>
            !IsInteractable() ? "disabled" : _down && _inside ? "pressed" : _selected ? "selected" : _inside ? "highlighted" : "normal";

        // The colour tint or sprite swap transition, applied at once (the fade is not timed).
        void Refresh()
        {
            if (_targetGraphic == null) return;
            string s = State;
            if (_targetGraphic is Image image)
                image.overrideSprite = transition != SpriteSwap ? null : s == "disabled" ? _sprites.disabledSprite
                    : s == "pressed" ? _sprites.pressedSprite : s == "selected" ? _sprites.selectedSprite
                    : s == "highlighted" ? _sprites.highlightedSprite : null;
            if (transition != Transition.ColorTint)
            {
                _targetGraphic.tint = Color.white;
                return;
            }
            Color c = s == "disabled" ? _colors.disabledColor : s == "pressed" ? _colors.pressedColor
                : s == "selected" ? _colors.selectedColor : s == "highlighted" ? _colors.highlightedColor : _colors.normalColor;
            _targetGraphic.tint = c * _colors.colorMultiplier;
        }

        // Canvas groups can change interactability without telling: the tint follows each frame.
        void LateUpdate() => Refresh();

        void OnDisable()
        {
            _inside = _down = _selected = false;
            Refresh();
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && !navigation.IsNone && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
            _down = true;
            Refresh();
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) { _down = false; Refresh(); }
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) { _inside = true; Refresh(); }
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) { _inside = false; Refresh(); }
        void ISelectHandler.OnSelect(BaseEventData eventData) { _selected = true; Refresh(); }
        void IDeselectHandler.OnDeselect(BaseEventData eventData) { _selected = false; Refresh(); }

        internal override string Describe() =>
            "interactable=" + IsInteractable() + " " + State + (transition == SpriteSwap ? " transition=SpriteSwap" : "");
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => _onClick;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        // As the engine: an inactive or non-interactable button ignores the click.
        internal void Press()
        {
            if (isActiveAndEnabled && IsInteractable()) _onClick.Invoke();
        }

        internal override void AfterClone()
        {
            var copy = new ButtonClickedEvent();
            copy.CopyFrom(_onClick);
            _onClick = copy;
        }
    }

    /// <summary>
    /// Unlike Unity's Scrollbar, this one has no drag handling and no onValueChanged event, and
    /// direction is never read, so the handle always runs bottom to top.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            BottomToTop,
        }

        RectTransform _handle;
        internal float value, size = 1f;

        public Direction direction { internal get; set; }
        public RectTransform handleRect { internal get => _handle; set { _handle = value; Set(this.value, size); } }

        // The handle spans `size` of the bar, its place given by value (0 = bottom, 1 = top).
        internal void Set(float value, float size)
        {
            this.value = Mathf.Clamp01(value);
            this.size = Mathf.Clamp01(size);
            if (_handle == null) return;
            float min = this.value * (1f - this.size);
            _handle.anchorMin = new Vector2(0f, min);
            _handle.anchorMax = new Vector2(1f, min + this.size);
        }

        internal override string Describe() =>
            base.Describe() + string.Format(CultureInfo.InvariantCulture, " value={0:0.##} size={1:0.##}", value, size);
    }
}
