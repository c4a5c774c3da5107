// Stand-in for the Unity engine's GameObject: components, active flags and the life-cycle calls they trigger.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        List<Component> _components = new List<Component>();
        Transform _transform;
        bool _active = true;
        internal bool Persistent;
        internal int layer;
        internal string scene;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene = SceneManagement.SceneManager.ActiveName;
            Type tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            _transform = (Transform)Attach(tt);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal IReadOnlyList<Component> Components => _components;

        public Transform transform => _transform;

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            var before = Host.ActiveStates(this);
            _active = value;
            Host.ActiveChanged(before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // A RectTransform takes the place of the plain Transform, keeping parent and children.
                if (type.IsInstanceOfType(_transform)) return _transform;
                Transform old = _transform;
                _components.Remove(old);
                _transform = (Transform)Attach(type);
                _components.Remove(_transform);
                _components.Insert(0, _transform);
                _transform.TakeOver(old);
                old.MarkDestroyed();
                return _transform;
            }
            // RequireComponent and DisallowMultipleComponent are not looked at here. Unity adds
            // the components a type requires and refuses a second copy of a type that disallows
            // duplicates.
            Component c = Attach(type);
            Host.Added(c);
            return c;
        }

        Component Attach(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Bind(this);
            _components.Add(c);
            return c;
        }

        internal void Detach(Component c) => _components.Remove(c);

        public T GetComponent<T>() => (T)(object)_components.FirstOrDefault(c => c is T);

        internal Component GetComponent(Type t) => _components.FirstOrDefault(t.IsInstanceOfType);

        public T GetComponentInChildren<T>(bool includeInactive = false) => _transform.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => _transform.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = _transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    results.AddRange(t.gameObject._components.OfType<T>());
        }

        internal override void DestroyNow()
        {
            if (Destroyed) return;
            _transform.parent?.RemoveChild(_transform);
            DestroyTree();
        }

        void DestroyTree()
        {
            foreach (Transform child in _transform.Children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in _components.ToArray()) Host.Destroying(c);
            foreach (Component c in _components.ToArray()) c.MarkDestroyed();
            base.DestroyNow();
        }

        // Instantiate: the whole hierarchy is copied and references inside it point at the copies.
        internal GameObject CloneHierarchy(Action<Transform> place)
        {
            var map = new Dictionary<Object, Object>();
            var all = new List<Object>();
            Collect(this, all);
            foreach (Object o in all) map[o] = o.ShallowCopy();
            foreach (Object o in all) map[o].Remap(map);
            GameObject root = (GameObject)map[this];
            root.name = name + "(Clone)";
            root.Persistent = false;
            root.scene = SceneManagement.SceneManager.ActiveName;
            root.transform.DetachRaw();
            place?.Invoke(root.transform);
            foreach (Object o in all) map[o].AfterClone();
            foreach (Object o in all)
                if (map[o] is Component c && !(c is Transform)) Host.Added(c);
            return root;
        }

        static void Collect(GameObject go, List<Object> all)
        {
            all.Add(go);
            all.AddRange(go._components);
            foreach (Transform child in go._transform.Children) Collect(child.gameObject, all);
        }
    }
}
