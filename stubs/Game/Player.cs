// Stand-in for the game's player, profiles and save system: profiles are read from <game>/characters/*.fch
// (file name = m_filename, first line = the character's name).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class Player : MonoBehaviour
{
    internal string PlayerName = "";

    internal override string Describe() => PlayerName;
}

public class PlayerProfile
{
    internal string m_filename;
    internal string m_playerName;

    public string GetName() => m_playerName;

    public void LoadPlayerData(Player player)
    {
        if (player != null) player.PlayerName = m_playerName;
    }
}

public class SaveSystem
{
    public static List<PlayerProfile> GetAllPlayerProfiles()
    {
        string dir = StartScene.GamePath("characters");
        if (!Directory.Exists(dir)) return new List<PlayerProfile>();
        return Directory.GetFiles(dir, "*.fch").OrderBy(f => f, System.StringComparer.Ordinal)
            .Select(f => new PlayerProfile
            {
                m_filename = Path.GetFileNameWithoutExtension(f),
                m_playerName = File.ReadLines(f).FirstOrDefault()?.Trim() ?? "",
            }).ToList();
    }
}

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;

    // A network view registers with the net scene when it wakes; the title screen has none, so only views made
    // while m_forceDisableInit is set come up without an error.
    void Awake()
    {
        if (!m_forceDisableInit) throw new System.InvalidOperationException("ZNetView " + name + ": no network scene here");
    }
}

public class FootStep : MonoBehaviour
{
}
