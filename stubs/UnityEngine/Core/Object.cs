// Stand-in for the Unity engine's Object: names, instance ids, the engine's null rules, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
    }

    public class Object
    {
        static readonly List<Object> Live = new List<Object>();
        static int _nextId = 1;

        readonly int _id;
        internal bool Destroyed;

        string _name = "";

        // A component's name is its game object's, as in the engine.
        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : _name;
            set
            {
                if (this is Component c && c.gameObject != null) c.gameObject.name = value;
                else _name = value;
            }
        }

        public Object()
        {
            // Scene assets get positive ids, objects made at run time negative ones.
            _id = Host.Loading ? _nextId++ : -_nextId++;
            Live.Add(this);
        }

        internal static IEnumerable<Object> AllLive => Live.ToArray();

        public int GetInstanceID() => _id;

        internal virtual string Describe() => null;

        internal virtual void AfterClone() { }

        internal virtual void OnDestroyedInternal() { }

        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _id;

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Host.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.Root().gameObject.Persistent = true;
        }

        internal virtual void DestroyNow()
        {
            if (Destroyed) return;
            Live.Remove(this);
            Destroyed = true;
            OnDestroyedInternal();
        }

        internal static void ResetAll()
        {
            foreach (Object o in Live.ToArray()) o.Destroyed = true;
            Live.Clear();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // The activity check covers only components, so inactive game objects are still
            // returned. Unity leaves out objects that are not active in the hierarchy by default.
            return Live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, t => t.SetPositionAndRotation(position, rotation));
        }

        // A game object or component is copied with its whole hierarchy, placed before it wakes.
        static T Instantiate<T>(T original, Action<Transform> place) where T : Object
        {
            if (original is GameObject go) return (T)(Object)go.CloneHierarchy(place);
            // When the game object holds several components of the original's type, the first one
            // on the copy is returned. Unity returns the copy of the very component that was
            // passed in.
            if (original is Component c) return (T)(Object)c.gameObject.CloneHierarchy(place).GetComponent(c.GetType());
            return (T)original.CloneAsset();
        }

        // A ScriptableObject or other asset: its fields are copied, plain serializable class fields deeply.
        internal Object CloneAsset()
        {
            Object copy = (Object)Activator.CreateInstance(GetType(), true);
            foreach (FieldInfo f in Fields(GetType()))
            {
                if (f.DeclaringType == typeof(Object)) continue;
                object v = f.GetValue(this);
                // A serializable class field is copied only one level deep by MemberwiseClone, so
                // whatever it references stays shared with the original. Unity's Instantiate
                // copies the whole serialized data.
                if (v != null && !(v is Object) && !(v is string) && v.GetType().IsClass && v.GetType().IsDefined(typeof(SerializableAttribute), false))
                    v = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                f.SetValue(copy, v);
            }
            copy.name = name + "(Clone)";
            copy.AfterClone();
            return copy;
        }

        internal Object ShallowCopy()
        {
            // MemberwiseClone copies every field, serialized or not, and runs no constructor.
            // Unity's Instantiate copies only serialized fields onto a freshly made object.
            Object copy = (Object)MemberwiseClone();
            copy.Destroyed = false;
            typeof(Object).GetField("_id", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(copy, Host.Loading ? _nextId++ : -_nextId++);
            Live.Add(copy);
            return copy;
        }

        // Points every field of this copy that references an object of the copied hierarchy at its copy.
        internal void Remap(Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(GetType()))
            {
                if (f.DeclaringType == typeof(Object)) continue;
                object v = f.GetValue(this);
                if (v is Object o && map.TryGetValue(o, out Object n)) f.SetValue(this, n);
                else if (v is IList list && !(v is Array) && f.FieldType.IsGenericType
                    && typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]))
                {
                    IList copy = (IList)Activator.CreateInstance(f.FieldType);
                    foreach (object e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out Object ne) ? ne : e);
                    f.SetValue(this, copy);
                }
                else if (v is Array arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                {
                    Array copy = (Array)arr.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object eo && map.TryGetValue(eo, out Object ne)) copy.SetValue(ne, i);
                    f.SetValue(this, copy);
                }
            }
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }

    public class ScriptableObject : Object
    {
    }
}
