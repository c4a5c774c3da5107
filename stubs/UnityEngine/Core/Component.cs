// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: lookups and the enabled flag.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject _gameObject;
        // Life-cycle bookkeeping, kept by Host.
        internal bool Awoken, Started, EnabledCalled;

        internal void Bind(GameObject go)
        {
            _gameObject = go;
        }

        internal void MarkDestroyed()
        {
            _gameObject.Detach(this);
            base.DestroyNow();
        }

        internal override void DestroyNow()
        {
            if (Destroyed) return;
            // Destroying a Transform here destroys its whole game object, unlike Unity, which
            // refuses to destroy a Transform component and logs an error.
            if (this is Transform) { _gameObject.DestroyNow(); return; }
            Host.Destroying(this);
            MarkDestroyed();
        }

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => _gameObject.Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Walk(transform, includeInactive, c => { if (c is T t) result.Add(t); });
        }

        public Component[] GetComponentsInChildren(Type t, bool includeInactive)
        {
            var list = new List<Component>();
            Walk(transform, includeInactive, c => { if (t.IsInstanceOfType(c)) list.Add(c); });
            return list.ToArray();
        }

        static void Walk(Transform t, bool includeInactive, Action<Component> visit)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.Components.ToArray()) visit(c);
            foreach (Transform child in t.Children.ToArray()) Walk(child, includeInactive, visit);
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);

        public Component GetComponentInParent(Type t, bool includeInactive)
        {
            for (Transform p = transform; p != null; p = p.parent)
                if (includeInactive || p.gameObject.activeInHierarchy)
                {
                    Component c = p.gameObject.GetComponent(t);
                    if (c != null) return c;
                }
            return null;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public virtual bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Host.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
