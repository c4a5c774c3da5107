// Stand-in for the Unity engine's EventSystems handler interfaces and event data (PointerEventData, RaycastResult).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    // The engine's pointer-up message; no caller in the plug-in implements it, the stand-in's Selectable does.
    internal interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    /// <summary>
    /// Empty in this stub; Unity's AbstractEventData also carries used, Use() and Reset().
    /// </summary>
    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        internal readonly EventSystem eventSystem;

        /// <summary>
        /// Internal here, so outside code cannot build one, unlike Unity, where this constructor is
        /// public.
        /// </summary>
        internal BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only the left button exists in this stub; Unity's enum also has Right and Middle.
        /// </summary>
        public enum InputButton
        {
            Left,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; internal set; }
        public bool dragging { get; internal set; }
        public Vector2 position { get; set; }

        internal Vector2 delta, pressPosition;
        internal GameObject pointerEnter, pointerPress, rawPointerPress, pointerDrag;
        internal bool eligibleForClick;
        internal readonly List<GameObject> hovered = new List<GameObject>();
    }

    public struct RaycastResult
    {
        public BaseRaycaster module;
        public GameObject gameObject { get; internal set; }

        // Sorting keys: the canvas's sorting order, the draw order in the canvas, the order found.
        internal int sortingOrder, depth, index;
    }

    public abstract class UIBehaviour : MonoBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour
    {
        // Overlay canvases are raycast in screen pixels, without a camera.
        public Camera eventCamera => null;

        internal abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
