// Stand-in for the game's title screen: the character screen (profiles, preview, arrows, start) and the world select.
using UnityEngine;

public partial class FejdStartup
{
    public void ShowCharacterSelection()
    {
        m_mainMenu.SetActive(false);
        m_startGamePanel.SetActive(false);
        m_characterSelectScreen.SetActive(true);
        m_selectCharacterPanel.SetActive(true);
        m_profiles = SaveSystem.GetAllPlayerProfiles();
        UpdateCharacterList();
    }

    public void UpdateCharacterList()
    {
        if (m_profiles == null) m_profiles = SaveSystem.GetAllPlayerProfiles();
        m_profileIndex = Mathf.Clamp(m_profileIndex, 0, Mathf.Max(0, m_profiles.Count - 1));
        bool any = m_profiles.Count > 0;
        m_csName.text = any ? m_profiles[m_profileIndex].GetName() : "";
        m_csLeftButton.interactable = m_profileIndex > 0;
        m_csRightButton.interactable = m_profileIndex < m_profiles.Count - 1;
        if (any) SetupCharacterPreview(m_profiles[m_profileIndex]);
        else ClearCharacterPreview();
    }

    void SetupCharacterPreview(PlayerProfile profile)
    {
        ClearCharacterPreview();
        ZNetView.m_forceDisableInit = true;
        m_playerInstance = Instantiate(m_playerPrefab, m_characterPreviewPoint.position, m_characterPreviewPoint.rotation);
        ZNetView.m_forceDisableInit = false;
        profile.LoadPlayerData(m_playerInstance.GetComponent<Player>());
    }

    void ClearCharacterPreview()
    {
        if (m_playerInstance != null) Destroy(m_playerInstance);
        m_playerInstance = null;
    }

    public Player GetPreviewPlayer() => m_playerInstance != null ? m_playerInstance.GetComponent<Player>() : null;

    public void OnCharacterLeft()
    {
        if (m_profileIndex <= 0) return;
        m_profileIndex--;
        UpdateCharacterList();
    }

    public void OnCharacterRight()
    {
        if (m_profileIndex >= m_profiles.Count - 1) return;
        m_profileIndex++;
        UpdateCharacterList();
    }

    // The chosen character goes on to the world select.
    public void OnCharacterStart()
    {
        if (m_profiles == null || m_profiles.Count == 0) return;
        System.Console.WriteLine("[Game] OnCharacterStart: " + m_profiles[m_profileIndex].GetName());
        m_characterSelectScreen.SetActive(false);
        ShowStartGame();
    }

    public void ShowStartGame()
    {
        m_startGamePanel.SetActive(true);
        UpdateWorldList();
    }

    /// <summary>
    /// An empty body, so the world panel lists no worlds; the game's own method fills the world
    /// list.
    /// </summary>
    void UpdateWorldList()
    {
    }

    internal void OnCharacterBack()
    {
        ClearCharacterPreview();
        m_characterSelectScreen.SetActive(false);
        m_mainMenu.SetActive(true);
    }

    internal void OnWorldBack()
    {
        m_startGamePanel.SetActive(false);
        ShowCharacterSelection();
    }

    // The camera stands at the marker of the screen that is open.
    void UpdateCamera()
    {
        Camera cam = Camera.main;
        Transform marker = m_startGamePanel.activeInHierarchy ? m_cameraMarkerStartGame
            : m_characterSelectScreen.activeInHierarchy ? m_cameraMarkerCharacter : m_cameraMarkerMain;
        if (cam == null || marker == null) return;
        cam.transform.SetPositionAndRotation(marker.position, marker.rotation);
    }
}
