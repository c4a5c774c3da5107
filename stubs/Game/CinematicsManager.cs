// Stand-in for the game's CinematicsManager: plays the title screen's cinematic for a few seconds (no camera work,
// it only takes the time), then hands the menu back.
using System;
using System.Globalization;
using UnityEngine;

public class CinematicsManager : MonoBehaviour
{
    internal static CinematicsManager s_instance;

    internal float m_length = 5f;
    float _left;
    Action _ended;

    public static bool IsPlaying() => s_instance != null && s_instance._left > 0f;

    void Awake() => s_instance = this;

    void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    internal void Play(Action ended)
    {
        _left = m_length;
        _ended = ended;
        Console.WriteLine("[Cinematic] playing for " + m_length.ToString(CultureInfo.InvariantCulture) + " s");
    }

    void Update()
    {
        if (_left <= 0f) return;
        _left -= Time.unscaledDeltaTime;
        if (_left > 0f) return;
        Console.WriteLine("[Cinematic] ended");
        Action ended = _ended;
        _ended = null;
        ended?.Invoke();
    }

    internal override string Describe() =>
        IsPlaying() ? string.Format(CultureInfo.InvariantCulture, "playing, {0:0.##} s left", _left) : "idle";
}
