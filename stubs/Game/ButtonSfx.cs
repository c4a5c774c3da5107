// Stand-in for the game's ButtonSfx: the click a menu button plays, kept as a prefab (m_sfxPrefab) that is copied per
// click; the copy "plays" (prints a line) and goes away when its sound is over.
using System;
using UnityEngine;

public class ButtonSfx : MonoBehaviour
{
    public GameObject m_sfxPrefab;
}

// A playing sound effect: announced when it starts, destroyed after its length.
internal sealed class SfxPlay : MonoBehaviour
{
    internal float Length = 0.3f;
    float _end;

    void Awake()
    {
        _end = Time.unscaledTime + Length;
        Console.WriteLine("[Sfx] " + gameObject.name);
    }

    void Update()
    {
        if (Time.unscaledTime >= _end) Destroy(gameObject);
    }
}
