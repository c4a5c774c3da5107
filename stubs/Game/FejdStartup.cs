// Stand-in for the game's title-screen controller FejdStartup: its fields, its menu screens and the methods the
// plug-in patches (same names and parameters). Not the game: only what the plug-in's jobs run through.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance { get; private set; }

    public GameObject m_mainMenu;
    public GameObject m_menuList;
    public GameObject m_characterSelectScreen;
    public GameObject m_selectCharacterPanel;
    public GameObject m_newCharacterPanel;
    public GameObject m_removeCharacterDialog;
    public GameObject m_startGamePanel;
    public GameObject m_createWorldPanel;
    public GameObject m_serverOptions;
    public GameObject m_cinematicsMenuList;
    public GameObject m_cinematicsBack;
    public ManageSavesMenu m_manageSavesMenu;
    public Button m_csLeftButton;
    public Button m_csRightButton;
    public TMP_Text m_csName;
    public TMP_Text m_csSourceInfo;
    public Transform m_characterPreviewPoint;
    internal Transform m_cameraMarkerMain;
    public Transform m_cameraMarkerCharacter;
    internal Transform m_cameraMarkerStartGame;
    public GameObject m_playerPrefab;
    public float m_characterRotateSpeed = 4f;
    public float m_characterRotateSpeedGamepad = 200f;

    List<PlayerProfile> m_profiles;
    int m_profileIndex;
    GameObject m_playerInstance;

    public void Awake()
    {
        instance = this;
        m_mainMenu.SetActive(true);
        m_characterSelectScreen.SetActive(false);
        m_startGamePanel.SetActive(false);
    }

    void Start()
    {
        UpdateCamera();
    }

    void Update()
    {
        // The arrow keys step through the characters while their screen is open.
        if (m_characterSelectScreen.activeInHierarchy && m_selectCharacterPanel.activeInHierarchy)
        {
            if (Input.GetKeyDown("left")) OnCharacterLeft();
            if (Input.GetKeyDown("right")) OnCharacterRight();
        }
    }

    void LateUpdate()
    {
        UpdateCamera();
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // Opens the settings panel, or closes it when open.
    public void OnButtonSettings()
    {
        Settings settings = GetComponentInChildren<Settings>(true);
        if (settings != null) settings.gameObject.SetActive(!settings.gameObject.activeSelf);
    }

    // The main menu steps aside while the cinematic plays and comes back when it ends.
    public void OnCinematics()
    {
        if (CinematicsManager.s_instance == null) return;
        m_mainMenu.SetActive(false);
        CinematicsManager.s_instance.Play(() => m_mainMenu.SetActive(true));
    }
}

public class ManageSavesMenu : MonoBehaviour
{
    public bool IsVisible() => gameObject.activeInHierarchy;
}
