// Stand-in for the Unity engine's EventSystem with its standalone mouse input module: each frame it raycasts the UI
// under the mouse and sends enter/exit, down/up/click, begin-drag/drag/end-drag and select/deselect to the handlers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> Systems = new List<EventSystem>();
        internal const float DragThreshold = 10f;

        GameObject _selected;
        PointerEventData _pointer;
        readonly List<RaycastResult> _hits = new List<RaycastResult>();

        // The last one enabled.
        public static EventSystem current
        {
            get
            {
                Systems.RemoveAll(s => s == null);
                return Systems.Count > 0 ? Systems[Systems.Count - 1] : null;
            }
        }

        void OnEnable()
        {
            Systems.Remove(this);
            Systems.Add(this);
        }

        void OnDisable() => Systems.Remove(this);

        // As the engine: true while the mouse is over an object that the UI raycast hit on the last processed frame.
        public bool IsPointerOverGameObject() => _pointer != null && _pointer.pointerEnter != null;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster module in Object.AllLive.OfType<BaseRaycaster>())
                if (!module.Destroyed && module.isActiveAndEnabled) module.Raycast(eventData, raycastResults);
            // Topmost first: higher canvas sorting order, then later drawn, then first found.
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder)
                : a.depth != b.depth ? b.depth.CompareTo(a.depth) : a.index.CompareTo(b.index));
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == _selected) return;
            var data = new BaseEventData(this);
            Execute<IDeselectHandler>(_selected, h => h.OnDeselect(data));
            _selected = selected;
            Execute<ISelectHandler>(_selected, h => h.OnSelect(data));
        }

        void Update()
        {
            if (current != this) return;
            PointerEventData p = _pointer ??= new PointerEventData(this);
            Vector2 pos = Input.mousePosition;
            p.delta = Vector2.Sub(pos, p.position);
            p.position = pos;
            RaycastAll(p, _hits);
            GameObject over = _hits.Count > 0 ? _hits[0].gameObject : null;

            if (Input.GetMouseButtonDown(0)) Press(p, over);
            if (Input.GetMouseButtonUp(0)) Release(p, over);
            EnterExit(p, over);
            Drag(p);
        }

        void Press(PointerEventData p, GameObject over)
        {
            p.eligibleForClick = true;
            p.delta = Vector2.zero;
            p.dragging = false;
            p.pressPosition = p.position;
            // A press outside the selected object's handlers drops the selection.
            if (GetEventHandler<ISelectHandler>(over) != _selected) SetSelectedGameObject(null);
            p.pointerPress = ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(p)) ?? GetEventHandler<IPointerClickHandler>(over);
            p.rawPointerPress = over;
            p.pointerDrag = GetEventHandler<IDragHandler>(over);
        }

        void Release(PointerEventData p, GameObject over)
        {
            Execute<IPointerUpHandler>(p.pointerPress, h => h.OnPointerUp(p));
            // The click goes to the pressed object when the release is over it too and no other object took the drag.
            if (p.eligibleForClick && p.pointerPress != null && p.pointerPress == GetEventHandler<IPointerClickHandler>(over))
                Execute<IPointerClickHandler>(p.pointerPress, h => h.OnPointerClick(p));
            p.eligibleForClick = false;
            p.pointerPress = p.rawPointerPress = null;
            if (p.pointerDrag != null && p.dragging) Execute<IEndDragHandler>(p.pointerDrag, h => h.OnEndDrag(p));
            p.dragging = false;
            p.pointerDrag = null;
            if (over != p.pointerEnter)
            {
                EnterExit(p, null);
                EnterExit(p, over);
            }
        }

        void Drag(PointerEventData p)
        {
            if (p.pointerDrag == null || (p.delta.x == 0f && p.delta.y == 0f)) return;
            if (!p.dragging && Vector2.Distance(p.pressPosition, p.position) >= DragThreshold)
            {
                Execute<IBeginDragHandler>(p.pointerDrag, h => h.OnBeginDrag(p));
                p.dragging = true;
            }
            if (!p.dragging) return;
            if (p.pointerPress != p.pointerDrag)
            {
                Execute<IPointerUpHandler>(p.pointerPress, h => h.OnPointerUp(p));
                p.eligibleForClick = false;
                p.pointerPress = p.rawPointerPress = null;
            }
            Execute<IDragHandler>(p.pointerDrag, h => h.OnDrag(p));
        }

        // Exit goes to the old hovered objects up to the common parent, enter to the new ones up to it.
        void EnterExit(PointerEventData p, GameObject enter)
        {
            if (enter == null || p.pointerEnter == null)
            {
                foreach (GameObject h in p.hovered.ToArray()) Execute<IPointerExitHandler>(h, x => x.OnPointerExit(p));
                p.hovered.Clear();
                if (enter == null)
                {
                    p.pointerEnter = null;
                    return;
                }
            }
            if (p.pointerEnter == enter) return;
            Transform common = null;
            if (p.pointerEnter != null)
                for (Transform t = enter.transform; t != null && common == null; t = t.parent)
                    if (p.pointerEnter.transform.IsChildOf(t)) common = t;
            if (p.pointerEnter != null)
                for (Transform t = p.pointerEnter.transform; t != null && t != common; t = t.parent)
                {
                    Execute<IPointerExitHandler>(t.gameObject, x => x.OnPointerExit(p));
                    p.hovered.Remove(t.gameObject);
                }
            p.pointerEnter = enter;
            for (Transform t = enter.transform; t != null && t != common; t = t.parent)
            {
                Execute<IPointerEnterHandler>(t.gameObject, x => x.OnPointerEnter(p));
                p.hovered.Add(t.gameObject);
            }
        }

        // The handlers of type T on go: its enabled components implementing T.
        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null) return list;
            foreach (Component c in go.Components.ToArray())
                if (c is T h && !(c is Behaviour b && !b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        static bool Execute<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(go);
            foreach (T h in handlers)
            {
                // Like the engine: an exception in a handler is logged and the others still run.
                try { call(h); }
                catch (Exception e) { Host.Report(h.GetType().Name + " (" + typeof(T).Name + ")", e); }
            }
            return handlers.Count > 0;
        }

        // The first object from go up its parents that handles T.
        internal static GameObject GetEventHandler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            GameObject target = GetEventHandler<T>(go);
            Execute(target, call);
            return target;
        }

        internal override string Describe() =>
            "over=" + (_pointer?.pointerEnter != null ? _pointer.pointerEnter.name : "none") +
            " selected=" + (_selected != null ? _selected.name : "none") + (_pointer != null && _pointer.dragging ? " dragging" : "");
    }
}
