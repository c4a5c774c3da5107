// Stand-in for the Unity engine's player loop: life-cycle messages called by name, frames, destroy queue, scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Host
    {
        internal static bool Loading;
        internal static readonly List<string> Errors = new List<string>();
        static readonly List<Component> All = new List<Component>();
        static readonly List<Component> Pending = new List<Component>();
        static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        // Messages are found by name on the object's type and its bases, public or not, as the engine does,
        // and invoked through reflection so that Harmony patches on them run.
        static void Call(Component c, string message)
        {
            Type type = c.GetType();
            if (!Methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[(type, message)] = m;
            }
            if (m == null) return;
            // A Start, Update or other message declared to return IEnumerator is invoked here, but
            // its iterator is dropped, so its body never runs. Unity runs such a Start as a
            // coroutine.
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Report(type.Name + "." + message, e.InnerException); }
        }

        // Like the engine: an exception in a message or handler is logged and the frame goes on.
        internal static void Report(string where, Exception e)
        {
            string line = "[Exception] " + where + ": " + e;
            Errors.Add(line);
            Console.WriteLine(line);
        }

        internal static void Added(Component c)
        {
            c.Awoken = c.Started = c.EnabledCalled = false;
            All.Add(c);
            if (Loading) Pending.Add(c);
            else Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.Destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.Awoken)
            {
                c.Awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.EnabledCalled && !c.Destroyed && c.gameObject.activeInHierarchy)
            {
                c.EnabledCalled = true;
                Call(c, "OnEnable");
            }
        }

        static void Disable(Component c)
        {
            if (!c.EnabledCalled) return;
            c.EnabledCalled = false;
            Call(c, "OnDisable");
        }

        internal static List<(GameObject, bool)> ActiveStates(GameObject go)
        {
            var list = new List<(GameObject, bool)>();
            void Walk(Transform t)
            {
                list.Add((t.gameObject, t.gameObject.activeInHierarchy));
                foreach (Transform child in t.Children) Walk(child);
            }
            Walk(go.transform);
            return list;
        }

        internal static void ActiveChanged(List<(GameObject, bool)> before)
        {
            if (Loading) return;
            foreach (var (go, was) in before)
            {
                if (go.Destroyed || go.activeInHierarchy == was) continue;
                foreach (Component c in go.Components.ToArray())
                    if (!All.Contains(c)) continue;
                    else if (was) Disable(c);
                    else Wake(c);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (Loading || !All.Contains(b)) return;
            if (b.enabled) Wake(b);
            else Disable(b);
        }

        internal static void Destroying(Component c)
        {
            if (!All.Remove(c)) return;
            Disable(c);
            if (c.Awoken) Call(c, "OnDestroy");
        }

        internal static void QueueDestroy(Object o)
        {
            if (!DestroyQueue.Contains(o)) DestroyQueue.Add(o);
        }

        internal static void BeginLoad(string sceneName)
        {
            SceneManagement.SceneManager.ActiveName = sceneName;
            Loading = true;
        }

        internal static void EndLoad()
        {
            Loading = false;
            foreach (Component c in Pending.ToArray()) Wake(c);
            Pending.Clear();
        }

        // One frame of dt seconds: Start, Update, LateUpdate, then the objects destroyed during the frame go.
        internal static void Step(float dt)
        {
            Time.Advance(dt);
            // Only Start, Update and LateUpdate are driven each frame. Unlike Unity's player loop,
            // no FixedUpdate is called and no coroutines are resumed.
            foreach (Component c in All.ToArray())
                if (Runs(c) && !c.Started)
                {
                    c.Started = true;
                    Call(c, "Start");
                }
            foreach (Component c in All.ToArray())
                if (Runs(c) && c.Started) Call(c, "Update");
            foreach (Component c in All.ToArray())
                if (Runs(c) && c.Started) Call(c, "LateUpdate");
            // Objects destroyed by an OnDestroy during this go at once too.
            while (DestroyQueue.Count > 0)
            {
                Object[] due = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (Object o in due) o.DestroyNow();
            }
            Input.EndFrame();
        }

        static bool Runs(Component c) => !c.Destroyed && c is Behaviour b && b.isActiveAndEnabled;

        // The scene ends: everything in it that was not kept with DontDestroyOnLoad is destroyed.
        internal static void UnloadScene(string next)
        {
            foreach (GameObject go in SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
                go.DestroyNow();
            SceneManagement.SceneManager.ActiveName = next;
        }

        // Forgets every object and all time, for a fresh start within one process.
        internal static void Reset()
        {
            Object.ResetAll();
            All.Clear();
            Pending.Clear();
            DestroyQueue.Clear();
            Errors.Clear();
            Loading = false;
            Time.Reset();
            Input.EndFrame();
            SceneManagement.SceneManager.ActiveName = "";
        }

        internal static IEnumerable<GameObject> Roots() =>
            Object.AllLive.OfType<GameObject>().Where(g => g.transform.parent == null);

        internal static GameObject Find(string name) =>
            Object.AllLive.OfType<GameObject>().FirstOrDefault(g => g.name == name);

        // Prints the object tree under the named object (or every root): active flag, pose or rect, and each
        // component's visible state.
        internal static void Dump(string rootName, TextWriter w)
        {
            foreach (GameObject go in rootName == null ? Roots() : new[] { Find(rootName) })
                if (go != null) Dump(go.transform, 0, w);
        }

        static void Dump(Transform t, int depth, TextWriter w)
        {
            GameObject go = t.gameObject;
            string line = new string(' ', depth * 2) + go.name + (go.activeSelf ? "" : " [inactive]") + "  " + t.Describe();
            if (!(t is RectTransform) && t.GetComponentInParent(typeof(Canvas), true) == null && Camera.main != null)
                line += "  screen " + Camera.ScreenPointOf(t);
            w.WriteLine(line);
            foreach (Component c in go.Components)
            {
                if (c is Transform) continue;
                string d = c.Describe();
                string off = c is Behaviour b && !b.enabled ? " [disabled]" : "";
                w.WriteLine(new string(' ', depth * 2 + 4) + c.GetType().Name + off + (d == null ? "" : ": " + d));
            }
            foreach (Transform child in t.Children) Dump(child, depth + 1, w);
        }
    }
}
