// Stand-in for the Unity engine's UnityAction and UnityEvent (a list of listeners called in order).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _calls.Add(call);

        internal void Invoke()
        {
            foreach (UnityAction call in _calls.ToArray()) call();
        }

        // A copy made by Instantiate keeps the listeners wired in the scene.
        internal void CopyFrom(UnityEvent other) => _calls = new List<UnityAction>(other._calls);
    }
}
