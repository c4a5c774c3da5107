// Stand-in for Unity's Animator (named states, bool/trigger parameters, current state; no animation playback).
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate,
    }

    public enum AnimatorUpdateMode
    {
        Normal,
    }

    public enum HumanBodyBones
    {
        Head,
    }

    public class Animator : Behaviour
    {
        const string BaseLayer = "Base Layer";

        // State names of layer 0 ("Base Layer"), in the order they were added.
        List<string> _states = new List<string>();
        Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        internal string currentState;
        internal float normalizedTime;

        public AnimatorCullingMode cullingMode { internal get; set; }
        public AnimatorUpdateMode updateMode { internal get; set; }
        public bool isHuman { get; internal set; }

        // Unity hashes state and parameter names with CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        internal void AddState(string name)
        {
            if (!_states.Contains(name))
                _states.Add(name);
            if (currentState == null)
                currentState = name;
        }

        // A state answers to its short name and to its full path "Base Layer.<name>".
        string StateOf(int layer, int hash)
        {
            if (layer != 0)
                return null;
            foreach (string s in _states)
                if (StringToHash(s) == hash || StringToHash(BaseLayer + "." + s) == hash)
                    return s;
            return null;
        }

        public bool HasState(int layerIndex, int stateID) => StateOf(layerIndex, stateID) != null;

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            string s = StateOf(layer, stateNameHash);
            // A state that is not found is ignored silently; Unity logs a message that the state
            // could not be found.
            if (s == null)
                return;
            currentState = s;
            this.normalizedTime = normalizedTime;
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer)
        {
            string s = StateOf(layer, stateHashName);
            if (s == null)
                return;
            currentState = s;
            normalizedTime = 0f;
        }

        /// <summary>
        /// Any name is stored; Unity sets only parameters defined in the controller and warns about
        /// others.
        /// </summary>
        public void SetBool(string name, bool value) => _bools[name] = value;

        internal bool GetBool(string name) => _bools.TryGetValue(name, out bool v) && v;

        // Nothing in the scene sets a trigger, so there is none to reset.
        public void ResetTrigger(string name)
        {
        }

        // Humanoid rigs map the head bone to the descendant named "Head".
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (!isHuman)
                return null;
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t.name == humanBoneId.ToString())
                    return t;
            return null;
        }

        internal override void AfterClone()
        {
            base.AfterClone();
            _states = new List<string>(_states);
            _bools = new Dictionary<string, bool>(_bools);
        }

        internal override string Describe()
        {
            var sb = new StringBuilder("state=" + (currentState ?? "-"));
            sb.Append(string.Format(CultureInfo.InvariantCulture, " t={0:F2}", normalizedTime));
            foreach (KeyValuePair<string, bool> kv in _bools)
                sb.Append(' ').Append(kv.Key).Append('=').Append(kv.Value ? "true" : "false");
            return sb.ToString();
        }
    }
}
