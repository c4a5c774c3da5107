using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ValheimMenu;

/// <summary>
/// Cena de seleção de personagem ao redor de uma fogueira do cenário do menu.
///
/// Cada perfil senta num assento em arco diante do fogo; passar o mouse levanta o
/// personagem e clicar o seleciona. Ao entrar, a câmera viaja até o escolhido e só
/// então o jogo segue com o start.
/// </summary>
internal sealed class CampfireSelect : MonoBehaviour
{
    internal static CampfireSelect Instance;

    // Quando `true`, este é um start que a própria cena Fogueira iniciou — passa direto pelo
    // Patch_StartGame em vez de ida e volta.
    internal static bool PassThroughStart;

    // Sem fogueira/personagem: cena do fundo vista pela câmera junto da UI original do menu.
    bool _ambient;

    FejdStartup _menu;
    Camera _cam;
    Phase _phase = Phase.Off;

    Sitter _hover;
    // Perfil com o mouse em cima na UI de nomes (fora dos assentos). Mantém o assento
    // em pé enquanto estiver ativo.
    PlayerProfile _uiHover;
    Sitter _focus;

    // Desfoque da câmera, suspenso enquanto a cena está ativa.
    readonly CameraBlur _blur = new();

    CampUi _ui;

    Vector3 _center;     // ponto do fogo, entre os assentos
    Vector3 _away;       // da câmera em direção ao fogo (horizontal)

    bool _campReady;
    Vector3 _campPos;
    Quaternion _campRot;

    // Trajeto câmera e do personagem do foco.
    Vector3 _shotFromPos, _shotToPos;
    Quaternion _shotFromRot, _shotToRot;
    Quaternion _actorFrom, _actorTo;
    float _shotStart;

    // Layout em cache: recalcular pose dos assentos só quando o roster ou as configs de
    // layout mudam — não a cada frame.
    int _layoutSeats = -1;
    /// <summary>
    /// _layoutSeats starts at -1 so the first SyncSitters always computes poses; ClearSitters
    /// resets it for the same reason.
    /// </summary>
    float _layoutRadius, _layoutArc;

    // Reaproveitados entre frames: SyncSitters/RefreshStanding/HandlePointer rodam todo
    // Update, então listas e corners de UI não podem ser realocados por frame.
    readonly List<Sitter> _sitters = new();
    readonly List<RaycastResult> _uiHits = new();
    readonly Vector3[] _uiCorners = new Vector3[4];

    // Arrasto para girar o personagem em foco (mouse esquerdo / stick direito).
    bool _dragging;
    Vector3 _lastMouse;

    static readonly AccessTools.FieldRef<FejdStartup, List<PlayerProfile>> ProfilesRef =
        SafeRef<List<PlayerProfile>>("m_profiles");

    /// <summary>
    /// Returns null when the field is missing, so every caller must check the ref before invoking
    /// it.
    /// </summary>
    static AccessTools.FieldRef<FejdStartup, T> SafeRef<T>(string field)
    {
        try { return AccessTools.FieldRefAccess<FejdStartup, T>(field); }
        catch { return null; } // se o campo sumir
    }
    static readonly AccessTools.FieldRef<FejdStartup, int> ProfileIndexRef =
        SafeRef<int>("m_profileIndex");
    static readonly MethodInfo UpdateCharacterListMethod =
        AccessTools.Method(typeof(FejdStartup), "UpdateCharacterList");
    static readonly MethodInfo OnCharacterStartMethod =
        AccessTools.Method(typeof(FejdStartup), "OnCharacterStart");
    static readonly FieldInfo LeftButtonField =
        AccessTools.Field(typeof(FejdStartup), "m_csLeftButton");
    static readonly FieldInfo RightButtonField =
        AccessTools.Field(typeof(FejdStartup), "m_csRightButton");

    /// <summary>
    /// Full state paths include the layer name and are checked on layer 0 through HasState.
    /// </summary>
    static readonly int SitHash = Animator.StringToHash("Base Layer.Emote_sit");
    static readonly int MoveHash = Animator.StringToHash("Base Layer.Movement");

    // A câmera é nossa enquanto a cena estiver em alguma fase.
    internal static bool OwnsCamera => Instance != null && Instance._phase != Phase.Off;
    // Há cena do fundo a mostrar (assim que o jogo monta o preview da seleção).
    internal static bool CampActive =>
        Instance != null && (Instance._phase != Phase.Off || Instance._ambient);
    /// <summary>
    /// Focus and Hold both count as travelling, so the roster arrows stay locked until the camera
    /// returns to Camp.
    /// </summary>
    internal bool IsTravelling => _phase == Phase.Focus || _phase == Phase.Hold;
    internal IReadOnlyList<Sitter> Sitters => _sitters;
    internal Camera Cam => _cam;

    internal void Init(FejdStartup menu)
    {
        _menu = menu;
        Instance = this;
        _ui = new CampUi(this, menu.transform);
    }

    void OnDestroy()
    {
        ClearSitters();
        _ui?.Destroy();
        _blur.Restore();
        // The static is cleared only if it still points here, so a newer instance is not
        // unregistered.
        if (Instance == this) Instance = null;
        // The static flag is cleared so a destroyed scene can't leave later starts passing
        // through.
        PassThroughStart = false;
    }

    void Update()
    {
        if (_menu == null) return;
        // Camera.main is looked up only until found, then cached.
        if (_cam == null) _cam = Camera.main;

        // A cena completa só existe na seleção de personagem, com ao menos um perfil.
        bool entering = CampConfig.Enabled.Value && _cam != null
                       && InCharacterSelect() && ProfileCount() > 0;

        // Fora da seleção: o menu principal pode mostrar a fogueira de fundo, com o menu
        // real visível por cima enquanto a câmera do mundo fica no fogo.
        if (!entering)
        {
            bool mainShot = CampConfig.Enabled.Value
                && CampConfig.ShowOnMainMenu.Value
                && _cam != null && _menu.m_mainMenu != null
                && _menu.m_mainMenu.activeInHierarchy;
            bool creating = _menu.m_newCharacterPanel != null
                            && _menu.m_newCharacterPanel.activeInHierarchy;
            if (creating) ShowPreviewForCreation();

            // Leaving character select from Camp drops the camera. The sitters are kept only if
            // the main-menu background will show them.
            if (_phase == Phase.Camp) Release(mainShot);

            // No foco ou aguardando o mundo: se a seleção de mundo não abriu, solta a cena.
            if ((_phase == Phase.Focus || _phase == Phase.Hold) && !InWorldSelect())
                Release(mainShot);

            // The ambient scene is only set up while no phase holds the camera.
            if (_phase == Phase.Off)
            {
                // ───── Ambient: câmera própria, sem painel escurecido ─────
                _ambient = mainShot && EnsureProfiles() > 0;
                if (_ambient)
                {
                    if (!_campReady) SetupCamp();
                    SyncSitters();
                    HidePreview();
                }
                else if (_sitters.Count > 0)
                    ClearSitters();
            }
            _ui.Tick(false);
            return;
        }

        _ambient = false;
        // Coming back from Hold means the world select was left. Everyone sits again and the
        // camera returns to the camp shot.
        if (_phase == Phase.Off || _phase == Phase.Hold)
        {
            // De volta à seleção: todos sentam de novo e não há foco.
            if (_phase == Phase.Hold) SitAllDown();
            _phase = Phase.Camp;
            _focus = null;
        }
        if (!_campReady) SetupCamp();

        // As setas do jogo ficam escondidas enquanto a cena está ativa.
        SetArrowsVisible(false);

        SyncSitters();
        // O jogo alimenta o preview a cada frame; me escondendo já no Update, o
        // personagem nem aparece no primeiro frame, antes do LateUpdate da câmera.
        SyncArrowInteractable();
        // The preview is hidden every frame, because the game reactivates it while feeding it.
        HidePreview();

        // Painel "RemoveCharacter" do jogo (confirmar excluir) ativo: pausa o
        // Camp sem soltar a câmera — senão ela volta pro preview e pisca ao fechar.
        bool removeDlg = _menu.m_removeCharacterDialog != null && _menu.m_removeCharacterDialog.activeInHierarchy;

        if (_phase == Phase.Camp)
        {
            ComputeCampShot();
            if (!removeDlg) HandlePointer();
        }

        // The UI is interactive only in Camp and while the delete dialog is closed.
        _ui.Tick(_phase == Phase.Camp && !removeDlg);
    }

    void LateUpdate()
    {
        // Nothing is driven while Off, so in the ambient scene the game keeps positioning the
        // camera.
        if (_phase == Phase.Off || _cam == null) return;

        // Desliga o desfoque da câmera enquanto a cena está ativa.
        _blur.Suppress(_cam);

        Transform t = _cam.transform;
        switch (_phase)
        {
            case Phase.Camp:
                // SmoothDamp nos eixos separados deixava velocidades diferentes em x, y, z
                // → a direção cruzava uma meia-esfera inteira e o olhar dava pião antes
                // de pousar. Slerp + Lerp: os dois avançam juntos, no caminho mais curto.
                float k = 1f - Mathf.Exp(-CampConfig.CameraSmooth.Value * Time.unscaledDeltaTime);
                // k = 1 - exp(-smooth * dt) makes the easing independent of frame rate, and
                // unscaled time keeps it moving when timeScale is 0. With smooth 5 at 60 fps, k is
                // about 0.08, so each frame covers about 8% of the remaining gap.
                t.SetPositionAndRotation(
                    Vector3.Lerp(t.position, _campPos, k),
                    Quaternion.Slerp(t.rotation, _campRot, k));
                break;

            case Phase.Focus:
                // The duration is floored at 0.1 s, so a zero or negative setting can't divide by
                // zero.
                float dur = Mathf.Max(0.1f, CampConfig.FocusDuration.Value);
                float raw = Mathf.Clamp01((Time.unscaledTime - _shotStart) / dur);
                // The camera eases over the whole duration. The actor's turn runs on raw * 1.6, so
                // it is already complete at 62.5% of the trip (1 / 1.6).
                float f = Mathf.SmoothStep(0f, 1f, raw);
                t.SetPositionAndRotation(
                    Vector3.Lerp(_shotFromPos, _shotToPos, f),
                    Quaternion.Slerp(_shotFromRot, _shotToRot, f));
                // O personagem em foco gira para encarar a câmera.
                if (_focus?.Model != null)
                    _focus.Model.transform.rotation =
                        Quaternion.Slerp(_actorFrom, _actorTo, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(raw * 1.6f)));
                // This fires only once, because EnterWorldSelect switches the phase to Hold before
                // the next frame.
                if (raw >= 1f) EnterWorldSelect();
                break;

            case Phase.Hold:
                // Câmera parada no fim do trajeto; o personagem ainda pode ser girado.
                t.SetPositionAndRotation(_shotToPos, _shotToRot);
                RotateFocused();
                break;
        }

        _ui.UpdateNames(_phase == Phase.Camp);
    }

    // 360° em torno do personagem (mouse arrastando / stick direito)
    void RotateFocused()
    {
        if (_focus?.Model == null) return;
        Transform m = _focus.Model.transform;
        // Whether a drag is active is decided once, on press. A press that starts over a panel
        // never rotates, even if the cursor later leaves it.
        Vector3 mp = Input.mousePosition;
        // Só arrasta se o clique não começou em cima de um painel de UI.
        if (Input.GetMouseButtonDown(0)) _dragging = !PointerOverPanel();
        else if (!Input.GetMouseButton(0)) _dragging = false;
        if (_dragging)
            m.Rotate(0f, -(mp.x - _lastMouse.x) * _menu.m_characterRotateSpeed * 0.1f, 0f);
        _lastMouse = mp;

        float joyX = JoyRightX();
        // A 0.05 dead zone keeps stick drift from slowly turning the model.
        if (Mathf.Abs(joyX) > 0.05f)
            m.Rotate(0f, -joyX * _menu.m_characterRotateSpeedGamepad * Time.unscaledDeltaTime, 0f);
    }

    // Cursor em cima de algum painel de UI que não ocupa a tela inteira?
    bool PointerOverPanel()
    {
        EventSystem es = EventSystem.current;
        if (es == null) return false;
        PointerEventData ped = new(es) { position = Input.mousePosition };
        _uiHits.Clear();
        es.RaycastAll(ped, _uiHits); // reaproveitando a lista (evita GC ao girar)
        foreach (RaycastResult hit in _uiHits)
        {
            if (hit.gameObject == null || hit.gameObject.transform is not RectTransform rt) continue;
            rt.GetWorldCorners(_uiCorners);
            Camera eventCam = hit.module != null ? hit.module.eventCamera : null;
            Vector2 lo = RectTransformUtility.WorldToScreenPoint(eventCam, _uiCorners[0]); // BL
            Vector2 hi = RectTransformUtility.WorldToScreenPoint(eventCam, _uiCorners[2]); // TR
            // Hits covering at least 80% of the screen in both directions are treated as
            // full-screen backdrops and ignored.
            float w = Mathf.Abs(hi.x - lo.x), h = Mathf.Abs(hi.y - lo.y);
            // Os painéis cheios do jogo (seleção de personagem etc.) cobrem quase a
            // tela inteira — não contam.
            if (w >= Screen.width * 0.8f && h >= Screen.height * 0.8f) continue;
            return true;
        }
        return false;
    }

    static readonly MethodInfo JoyRightXMethod =
        AccessTools.Method(AccessTools.TypeByName("ZInput"), "GetJoyRightStickX");
    static float JoyRightX()
    {
        if (JoyRightXMethod == null) return 0f;
        try
        {
            // Parâmetros opcionais recebem os valores padrão.
            ParameterInfo[] ps = JoyRightXMethod.GetParameters();
            var a = new object[ps.Length];
            // Parameters without a default get null. If that doesn't match the signature, Invoke
            // throws and the catch returns 0.
            for (int i = 0; i < ps.Length; i++)
                a[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
            // A result that is not a float also reads as 0.
            return JoyRightXMethod.Invoke(null, a) is float v ? v : 0f;
        }
        catch { return 0f; }
    }

    // Painel de criar personagem do jogo aberto?
    internal bool InCreation()
    {
        return _menu.m_newCharacterPanel != null && _menu.m_newCharacterPanel.activeInHierarchy;
    }

    // Tela de seleção de personagem aberta, fora da criação e com o painel de escolha ativo?
    internal bool InCharacterSelect()
    {
        if (_menu.m_characterSelectScreen == null || !_menu.m_characterSelectScreen.activeInHierarchy)
            return false;
        if (InCreation()) return false;
        if (_menu.m_selectCharacterPanel != null && !_menu.m_selectCharacterPanel.activeInHierarchy)
            return false;
        return true;
    }

    // Na seleção de mundo: seleção de personagem, menu principal e saves foram escondidos pelo jogo.
    bool InWorldSelect()
    {
        if (_menu.m_characterSelectScreen != null && _menu.m_characterSelectScreen.activeInHierarchy)
            return false;
        if (_menu.m_mainMenu != null && _menu.m_mainMenu.activeInHierarchy) return false;
        return _menu.m_manageSavesMenu == null || !_menu.m_manageSavesMenu.IsVisible();
    }

    internal List<PlayerProfile> Profiles() => ProfilesRef == null ? null : ProfilesRef.Invoke(_menu);

    int ProfileCount() => Profiles()?.Count ?? 0;
    // No menu principal a lista pode ainda não ter sido carregada no FejdStartup —
    // carrega aqui para o elenco aparecer no fundo.
    int EnsureProfiles()
    {
        if (ProfilesRef == null) return 0;
        if (ProfilesRef.Invoke(_menu) == null)
        {
            // Assigning through the field ref writes the menu's own profile list, so the game sees
            // the loaded profiles too.
            try { ProfilesRef.Invoke(_menu) = SaveSystem.GetAllPlayerProfiles(); }
            catch (Exception ex) { Plugin.Log.LogDebug("[Fogueira] perfis: " + ex.Message); }
        }
        return ProfileCount();
    }

    internal PlayerProfile SelectedProfile()
    {
        List<PlayerProfile> profiles = Profiles();
        if (profiles == null || profiles.Count == 0 || ProfileIndexRef == null) return null;
        // The game's index is clamped, so a stale index past the end still returns a valid
        // profile.
        return profiles[Mathf.Clamp(ProfileIndexRef.Invoke(_menu), 0, profiles.Count - 1)];
    }

    // Setas do elenco: avançam/voltam na mesma ordem em que os assentos se distribuem.
    internal bool StepRoster(int dir)
    {
        // Returns true while travelling so the arrow input is swallowed instead of reaching the
        // game.
        if (IsTravelling) return true; // consome sem refazer o trajeto
        if (_phase != Phase.Camp) return false;
        List<PlayerProfile> raw = Profiles();
        List<PlayerProfile> ordered = RosterOrder.Ordered(raw);
        if (ordered == null || ordered.Count == 0) return false;

        // Posição pelo perfil — o selecionado pode estar fora da lista ordenada (-1),
        // e aí parte do começo.
        int cur = ordered.IndexOf(SelectedProfile());
        // The index is clamped, not wrapped: at either end the step does nothing but still
        // consumes the input. If the selection is not in the ordered list, stepping starts from
        // index 0, so +1 lands on index 1.
        int target = Mathf.Clamp((cur < 0 ? 0 : cur) + dir, 0, ordered.Count - 1);
        if (target != cur) Select(ordered[target]);
        return true;
    }

    // Troca o perfil selecionado do jogo e reconstrói a lista de personagens.
    internal void Select(PlayerProfile profile)
    {
        List<PlayerProfile> profiles = Profiles();
        if (profiles == null || ProfileIndexRef == null) return;
        int index = profiles.IndexOf(profile);
        // Selecting the already-current index returns early, so the game's character list is not
        // rebuilt for nothing.
        if (index < 0 || index == ProfileIndexRef.Invoke(_menu)) return;
        ProfileIndexRef.Invoke(_menu) = index;
        try { UpdateCharacterListMethod?.Invoke(_menu, null); }
        catch (Exception ex) { Plugin.Log.LogDebug("[Fogueira] UpdateCharacterList: " + ex.Message); }
    }

    void Release(bool keepSitters = false)
    {
        _phase = Phase.Off;
        _focus = null;
        _hover = null;
        _uiHover = null;

        // Mantendo a cena de fundo, todos só sentam; numa saída pura, os assentos somem
        // de vez e o preview do jogo volta.
        if (keepSitters) SitAllDown();
        else ClearSitters();
        // Only a full exit rebuilds the game preview. When the background scene stays, the game's
        // preview stays hidden.
        if (!keepSitters) RestorePreview();
        _blur.Restore();
        SetArrowsVisible(true);
        RestoreArrowInteractable();
    }

    // Setas voltam a refletir o perfil de novo — chamado quando Camp terminou.
    void RestoreArrowInteractable()
    {
        int total = Profiles()?.Count ?? 0;
        int idx = ProfileIndexRef != null && _menu != null ? ProfileIndexRef.Invoke(_menu) : 0;
        // This uses the game's raw index against the raw list count, not the roster order, because
        // after release the game's own arrows act on its own list.
        if (LeftButtonField?.GetValue(_menu) is Selectable left) left.interactable = idx > 0;
        if (RightButtonField?.GetValue(_menu) is Selectable right)
            right.interactable = idx < total - 1;
    }

    // As setas sempre falam do mesmo perfil que o jogo vai ler na entrada.
    void SyncArrowInteractable()
    {
        List<PlayerProfile> ordered = RosterOrder.Ordered(Profiles());
        if (ordered == null) return;
        // Pelo perfil, pra seta não travar de vez quando o dono já sumiu da lista.
        int idx = ordered.IndexOf(SelectedProfile());
        // With the selection not in the ordered list (-1), both arrows are disabled.
        if (LeftButtonField?.GetValue(_menu) is Selectable left) left.interactable = idx > 0;
        if (RightButtonField?.GetValue(_menu) is Selectable right)
            right.interactable = idx >= 0 && idx < ordered.Count - 1;
    }

    void SetArrowsVisible(bool visible)
    {
        foreach (FieldInfo f in new[] { LeftButtonField, RightButtonField })
        {
            if (f == null) continue;
            Component c = null;
            try { c = f.GetValue(_menu) as Component; } catch { }
            if (c != null && c.gameObject.activeSelf != visible) c.gameObject.SetActive(visible);
        }
    }

    // ---------------------------------------------------------------------- cena
    // Centro no fogo mais próximo do preview e direção da câmera para ele; a pose da
    // câmera sai daqui.
    void SetupCamp()
    {
        Transform previewPoint = _menu.m_characterPreviewPoint;
        Vector3 fallback = previewPoint != null
            ? previewPoint.position
            : _cam.transform.position + _cam.transform.forward * 5f;

        _center = FindFire(fallback, out string source);
        // The centre takes the preview point's height, so seats and the camera aim are measured
        // from the floor rather than from the fire object's origin.
        _center.y = fallback.y; // o personagem senta no chão; a câmera olha acima do fogo

        Vector3 cam = _menu.m_cameraMarkerCharacter != null ? _menu.m_cameraMarkerCharacter.position : _cam.transform.position;

        // Da câmera para o fogo, no plano horizontal — os assentos ficam do outro lado.
        _away = Vector3.ProjectOnPlane(_center - cam, Vector3.up);
        // If the fire lies almost straight above or below the camera marker, the horizontal
        // direction is near zero and would not normalize. A fixed fallback direction is used
        // instead.
        if (_away.sqrMagnitude < 0.01f)
            _away = previewPoint != null ? -previewPoint.forward : Vector3.forward;
        _away.Normalize();

        ComputeCampShot();
        _campReady = true;
        Plugin.Log.LogDebug($"[Fogueira] centro {_center} ({source})");
    }

    // Enquadra o arco dos assentos (de -arco a +arco, raio R) na largura da tela.
    void ComputeCampShot()
    {
        float R = CampConfig.SeatRadius.Value;
        float arc = CampConfig.SeatArc.Value * Mathf.Deg2Rad;
        // The arc is capped at 90° because sin stops growing past that. With R 3 and arc 60°: 3 *
        // 0.866 + 0.9 ≈ 3.5 m half-width.
        float halfSpan = R * Mathf.Sin(Mathf.Min(arc, Mathf.PI * 0.5f)) + 0.9f; // + um assento de folga nas pontas

        float halfH = Mathf.Tan(_cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // This turns the vertical half-FOV into the horizontal half-angle, with aspect at least 1.
        // At fov 60 and 16:9: tan 30° = 0.577, times 1.778 = 1.026, atan ≈ 45.7°.
        float halfW = Mathf.Atan(halfH * Mathf.Max(1f, _cam.aspect));
        // The distance at which halfSpan fills half the screen width, plus 1.2 m. With the numbers
        // above, 3.5 / 1.026 + 1.2 ≈ 4.6 m.
        float dist = halfSpan / Mathf.Tan(halfW) + 1.2f;

        // Recuo: o mesmo enquadramento de antes, afastado — a câmera tem que ficar mais longe.
        dist *= CampConfig.CameraDistance.Value;
        // The floor is applied after the CameraDistance multiplier, so no setting brings the
        // camera closer than 3.5 m.
        dist = Mathf.Max(3.5f, dist);

        _campPos = _center - _away * dist + Vector3.up * CampConfig.CameraHeight.Value;

        // Olhando um pouco além do fogo, na direção dos assentos, e acima do chão.
        Vector3 aim = _center + _away * (R * 0.35f) + Vector3.up * 0.75f;
        _campRot = Quaternion.LookRotation(aim - _campPos, Vector3.up);
    }

    // ---------------------------------------------------------------------- fogueira
    static Vector3 FindFire(Vector3 origin, out string source)
    {
        // Primeiro um objeto de fogueira pelo nome, até 18 m da origem.
        Transform best = null;
        // 324 is 18 m squared, to compare with sqrMagnitude without a square root.
        float bestSqr = 324f;
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                string n = t.name.ToLowerInvariant();
                // Names are matched in lower case by prefix, or exactly "fire", so a bare "fire"
                // substring in other object names doesn't count.
                if (!n.StartsWith("fire_pit") && !n.StartsWith("campfire") && !n.StartsWith("firepit") && n != "fire")
                    continue;
                float d = (t.position - origin).sqrMagnitude;
                if (d < bestSqr) { bestSqr = d; best = t; }
            }
        }
        if (best != null)
        {
            source = best.name;
            return best.position;
        }

        // Senão, a partícula de fogo/chama mais próxima, até 10 m.
        ParticleSystem fx = null;
        // 100 is 10 m squared.
        float fxSqr = 100f;
        foreach (ParticleSystem ps in Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None))
        {
            string n = ps.name.ToLowerInvariant();
            if (!n.Contains("fire") && !n.Contains("flame")) continue;
            float d = (ps.transform.position - origin).sqrMagnitude;
            if (d < fxSqr) { fxSqr = d; fx = ps; }
        }
        if (fx != null)
        {
            source = "partícula " + fx.name;
            return fx.transform.position;
        }

        source = "sem fogueira, na frente do preview";
        // With no fire found, the centre is placed 2.2 m along world forward from the origin.
        return origin + Vector3.forward * 2.2f;
    }

    // ---------------------------------------------------------------------- assentos
    void SyncSitters()
    {
        // Perfil do hover na UI pode ter sido deletado/invalidado entre frames — descarta.
        List<PlayerProfile> rawProfiles = Profiles();
        if (_uiHover != null && (rawProfiles == null || !rawProfiles.Contains(_uiHover)))
            _uiHover = null;

        List<PlayerProfile> ordered = RosterOrder.Ordered(rawProfiles);
        int seats = Mathf.Min(CampConfig.MaxSeats.Value, ordered.Count);
        PlayerProfile selected = SelectedProfile();

        // A pose dos assentos depende do roster, do raio e do arco — os três só mudam
        // sob configuração nova, então a repose dos assentos vigentes é por evento.
        if (_layoutSeats != seats || !Mathf.Approximately(_layoutRadius, CampConfig.SeatRadius.Value)
            || !Mathf.Approximately(_layoutArc, CampConfig.SeatArc.Value))
        {
            _layoutSeats = seats;
            _layoutRadius = CampConfig.SeatRadius.Value;
            _layoutArc = CampConfig.SeatArc.Value;
            foreach (Sitter s in AllSitters())
            {
                if (s.Model == null) continue;
                SeatPose(s.Slot, seats, out Vector3 pos, out Quaternion rot);
                s.HomePos = pos;
                s.SeatRotation = rot;
                s.Model.transform.rotation = rot;
                PlaceModel(s);
            }
        }

        // Assentos sem modelo, fora do roster (deletados) ou que não cabem mais.
        for (int i = _seated.Count - 1; i >= 0; i--)
        {
            Sitter s = _seated[i];
            // Slot < seats is tested before ordered[s.Slot], and seats ≤ ordered.Count, so the
            // index is always in range. Sitters whose slot no longer holds the same profile are
            // rebuilt.
            if (s.Model == null || s.Slot >= seats || ordered[s.Slot] != s.Profile)
            {
                DestroySitter(s);
                _seated.RemoveAt(i);
            }
        }

        // Preenche os assentos vazios com o elenco.
        for (int slot = 0; slot < seats; slot++)
        {
            // This fills any gap left by the removal pass, not only slots at the end.
            if (_seated.Exists(s => s.Slot == slot)) continue;
            SeatPose(slot, seats, out Vector3 pos, out Quaternion rot);
            Sitter fresh = SpawnSitter(ordered[slot], slot, pos, rot);
            if (fresh != null) _seated.Add(fresh);
        }

        // Selecionado fora dos assentos (além do limite): com a cena ativa, aparece
        // sozinho no assento sentinela.
        PlayerProfile soloProfile = null;
        // The solo seat appears only while a phase is active. In the ambient main-menu scene the
        // phase is Off, so a selected profile beyond MaxSeats is simply not shown.
        if (_phase != Phase.Off && selected != null && !IsSeated(ordered, seats, selected))
            soloProfile = selected;
        if (soloProfile != null && !_solo.ContainsKey(soloProfile))
        {
            SeatPose(SoloSlot, seats, out Vector3 pos, out Quaternion rot);
            Sitter solo = SpawnSitter(soloProfile, SoloSlot, pos, rot);
            if (solo != null) _solo[soloProfile] = solo;
        }

        // Com o sentinela em cena, os assentos do elenco se escondem; dos sentinelas,
        // só o do selecionado aparece.
        foreach (Sitter s in _seated) SetVisible(s, soloProfile == null);
        // At most one solo sitter is visible at a time. The others stay cached, hidden below
        // ground, until the cache limit evicts them.
        foreach (KeyValuePair<PlayerProfile, Sitter> kv in _solo) SetVisible(kv.Value, kv.Key == soloProfile);

        PruneSoloCache(rawProfiles, soloProfile);

        // AllSitters percorreria _seated+_solo a cada frame (LateUpdate, UI, RefreshStanding):
        // reusamos a lista com os visíveis.
        _sitters.Clear();
        foreach (Sitter s in AllSitters())
            if (s.Visible && s.Model != null) _sitters.Add(s);
        // A hover on a sitter that just became hidden is dropped, so it can't keep standing
        // off-screen.
        if (_hover != null && !_hover.Visible) _hover = null;

        // O personagem em que o mouse está (assento ou solo) fica em pé.
        RefreshStanding();
    }

    static bool IsSeated(List<PlayerProfile> ordered, int seats, PlayerProfile p)
    {
        // Only the first `seats` entries count as seated; later ones go to the solo seat.
        for (int i = 0; i < seats; i++) if (ordered[i] == p) return true;
        return false;
    }

    // ---------------------------------------------------------------------- cache dos perfis fora do roster
    // Perfis selecionados fora dos assentos ganham um sentinela; os mais antigos saem do cache.
    const int SoloCacheMax = 2;
    /// <summary>
    /// The sentinel slot is a value outside the roster slots; SeatPose places it at the centre of
    /// the arc.
    /// </summary>
    const int SoloSlot = 100;
    readonly List<Sitter> _seated = new();
    readonly Dictionary<PlayerProfile, Sitter> _solo = new();

    IEnumerable<Sitter> AllSitters()
    {
        foreach (Sitter s in _seated) yield return s;
        foreach (Sitter s in _solo.Values) yield return s;
    }

    void SetVisible(Sitter s, bool visible)
    {
        // This is a no-op when unchanged. On becoming visible, rotation and sit pose are reset,
        // because a hidden model may have been left standing or turned.
        if (s.Model == null || s.Visible == visible) return;
        s.Visible = visible;
        if (visible)
        {
            s.LastShown = Time.unscaledTime;
            s.Model.transform.rotation = s.SeatRotation;
            SetSitting(s, true, true);
        }
        PlaceModel(s);
    }

    // Escondido = personagem 500 m abaixo do assento, fora de cena.
    static void PlaceModel(Sitter s)
    {
        if (s.Model == null) return;
        // Hidden models are moved, not deactivated. Their Animators keep running (culling is
        // AlwaysAnimate), so they reappear mid-cycle.
        s.Model.transform.position = s.Visible ? s.HomePos : s.HomePos + Vector3.down * 500f;
    }

    // Descarta sentinelas de perfis que sumiram e limita o cache, sem tirar o de `keep`.
    void PruneSoloCache(List<PlayerProfile> profiles, PlayerProfile keep)
    {
        List<PlayerProfile> dead = null;
        foreach (KeyValuePair<PlayerProfile, Sitter> kv in _solo)
            if (profiles == null || !profiles.Contains(kv.Key) || kv.Value.Model == null)
                (dead ??= new List<PlayerProfile>()).Add(kv.Key);
        if (dead != null)
            foreach (PlayerProfile p in dead) { DestroySitter(_solo[p]); _solo.Remove(p); }

        // Eviction goes oldest LastShown first and never removes `keep`. If only `keep` is left
        // above the limit, the loop stops instead of spinning.
        while (_solo.Count > SoloCacheMax)
        {
            PlayerProfile oldest = null;
            float min = float.MaxValue;
            foreach (KeyValuePair<PlayerProfile, Sitter> kv in _solo)
                if (kv.Key != keep && kv.Value.LastShown < min)
                { min = kv.Value.LastShown; oldest = kv.Key; }
            if (oldest == null) break;
            DestroySitter(_solo[oldest]);
            _solo.Remove(oldest);
        }
    }

    void DestroySitter(Sitter s)
    {
        if (s == _hover) _hover = null;
        if (s == _focus) _focus = null;
        if (s.Model != null) Object.Destroy(s.Model);
    }

    void SeatPose(int slot, int seats, out Vector3 pos, out Quaternion rot)
    {
        float R = CampConfig.SeatRadius.Value;

        // O sentinela fica no meio do arco, do lado do fogo oposto à câmera.
        if (slot == SoloSlot)
        {
            pos = SnapToGround(_center + _away * R);
            rot = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(_center - pos, Vector3.up),
                Vector3.up);
            return;
        }

        float arc = CampConfig.SeatArc.Value;
        // Slots spread evenly from -arc to +arc. With 5 seats and arc 60 the angles are -60, -30,
        // 0, 30, 60. A single seat gets t 0.5, which is angle 0, the middle.
        float t = seats <= 1 ? 0.5f : (slot / (float)(seats - 1));
        float angle = Mathf.Lerp(-arc, arc, t);
        Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * _away;

        pos = SnapToGround(_center + dir * R);

        // Rosto para o centro — o elenco fica em arco encarando o fogo.
        rot = Quaternion.LookRotation(
            Vector3.ProjectOnPlane(_center - pos, Vector3.up),
            Vector3.up);
    }

    // ---------------------------------------------------------------------- personagem
    Sitter SpawnSitter(PlayerProfile profile, int slot, Vector3 pos, Quaternion rot)
    {
        GameObject go = null;
        // The previous value of the static flag is saved and restored in finally. The prefab's
        // ZNetView skips its init only during this Instantiate, and the global state is left as it
        // was.
        bool prev = ZNetView.m_forceDisableInit;
        try
        {
            ZNetView.m_forceDisableInit = true;
            go = Object.Instantiate(_menu.m_playerPrefab, pos, rot);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning($"[Fogueira] falha criando {profile?.GetName()}: {ex.Message}");
            if (go != null) Object.Destroy(go);
            return null;
        }
        finally { ZNetView.m_forceDisableInit = prev; }

        go.name = "ValheimMenu_Sitter_" + slot;

        // Passos/foley/efeitos do personagem não podem tocar no menu.
        foreach (FootStep step in go.GetComponentsInChildren<FootStep>(true))
            Object.DestroyImmediate(step);

        // Sem física: nada cai nem empurra o personagem.
        if (go.GetComponent<Rigidbody>() is Rigidbody rb) Object.Destroy(rb);
        // Colliders are disabled and not removed, so the model keeps its hierarchy intact.
        foreach (Collider c in go.GetComponentsInChildren<Collider>(true)) c.enabled = false;

        Animator anim = go.GetComponentInChildren<Animator>();
        foreach (Animator a in go.GetComponentsInChildren<Animator>(true))
        {
            a.updateMode = AnimatorUpdateMode.Normal;
            a.cullingMode = AnimatorCullingMode.AlwaysAnimate; // o modelo pode estar fora de cena
        }

        Player player = go.GetComponent<Player>();
        // A failed load is logged and the sitter is still created, with whatever look the prefab
        // has.
        try { profile.LoadPlayerData(player); }
        catch (Exception ex) { Plugin.Log.LogWarning($"[Fogueira] dados de {profile.GetName()}: {ex.Message}"); }

        // Player desligado: o modelo só mostra aparência e animações. ZNetView já nasce
        // sem init pelo m_forceDisableInit.
        if (player) player.enabled = false;

        Sitter s = new()
        {
            Profile = profile,
            Slot = slot,
            Model = go,
            Animator = anim,
            Head = FindHead(go.transform, anim),
            SeatRotation = rot,
            HomePos = pos,
            LastShown = Time.unscaledTime,
        };
        // Entra já sentado, num ponto qualquer do ciclo.
        SetSitting(s, true, instant: true);
        return s;
    }

    void SetSitting(Sitter s, bool sit, bool instant)
    {
        if (s.Animator == null) return;
        s.Standing = !sit;
        s.Animator.SetBool("emote_sit", sit);
        // The stop trigger is cleared so a stop left pending from standing doesn't pull the model
        // straight back up.
        if (sit) s.Animator.ResetTrigger("emote_stop");

        int hash = sit ? SitHash : MoveHash;
        // The bool is still set when the state is missing. Only the forced Play or crossfade is
        // skipped.
        if (!s.Animator.HasState(0, hash)) return;

        // Instant entry starts at a random normalized time, so the sitters don't animate in
        // lockstep.
        if (instant)
            s.Animator.Play(hash, 0, UnityEngine.Random.value); // cada um num ponto diferente do ciclo
        else
            s.Animator.CrossFadeInFixedTime(hash, 0.35f, 0);
    }

    void RefreshStanding()
    {
        PlayerProfile selected = SelectedProfile();
        foreach (Sitter s in _sitters)
        {
            // Em pé: hover, foco, hover na UI, ou o selecionado enquanto a cena está ativa.
            bool stand = s == _hover || s == _focus || s.Profile == _uiHover
                         || (s.Profile == selected && _phase != Phase.Off);
            if (stand != s.Standing) SetSitting(s, !stand, false);
        }
    }

    // Volta ao assento e senta todo mundo.
    void SitAllDown()
    {
        foreach (Sitter s in AllSitters())
        {
            if (s.Model != null) s.Model.transform.rotation = s.SeatRotation;
            if (s.Standing) SetSitting(s, true, false);
        }
    }

    void ClearSitters()
    {
        foreach (Sitter s in AllSitters())
            if (s.Model != null) Object.Destroy(s.Model);
        _seated.Clear();
        _solo.Clear();
        _sitters.Clear();
        _hover = null;
        _layoutSeats = -1;
    }

    // Cabeça real do modelo: ossos Humanoid Head, ou o primeiro Transform chamado Head.
    static Transform FindHead(Transform root, Animator anim)
    {
        if (anim != null && anim.isHuman)
        {
            Transform h = anim.GetBoneTransform(HumanBodyBones.Head);
            if (h != null) return h;
        }
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            if (t.name.Equals("Head", StringComparison.OrdinalIgnoreCase)) return t;
        return null;
    }

    // Pé no chão — raio para baixo contra terreno e sólidos estáticos, ignorando triggers.
    static Vector3 SnapToGround(Vector3 p)
    {
        int mask = LayerMask.GetMask("terrain", "static_solid", "Default");
        RaycastHit hit;
        // The ray starts 3 m above the point and reaches 6 m, so ground within ±3 m is found.
        // Otherwise the height is left unchanged.
        if (Physics.Raycast(p + Vector3.up * 3f, Vector3.down, out hit, 6f, mask, QueryTriggerInteraction.Ignore))
            p.y = hit.point.y;
        return p;
    }

    // ---------------------------------------------------------------------- hover/click
    internal Vector3 HeadPos(Sitter s)
    {
        if (s.Head != null) return s.Head.position;
        // Without a head bone, fixed heights are used: 1.75 m standing, 1.15 m sitting.
        return s.Model.transform.position + Vector3.up * (s.Standing ? 1.75f : 1.15f);
    }

    // Mouse sobre o nome de um perfil na UI: o personagem dele fica em pé.
    internal void SetUiHover(PlayerProfile p)
    {
        _uiHover = p;
        RefreshStanding();
    }

    // Clicar no personagem da UI é o mesmo que clicar em cima dele na fogueira.
    internal void OnRosterClick(PlayerProfile p)
    {
        if (_phase != Phase.Camp || p == SelectedProfile()) return;
        Select(p);
    }

    void HandlePointer()
    {
        // Por cima da UI, nenhum assento recebe hover.
        Sitter over = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()
                      ? null
                      : PickUnderMouse();

        if (over != _hover) { _hover = over; RefreshStanding(); }
        if (over == null || !Input.GetMouseButtonDown(0)) return;
        if (over.Profile == SelectedProfile()) return; // "atual" já é ele
        UiSfx.Click();
        Select(over.Profile);
    }

    // Os assentos projetam retângulos sobrepostos na tela — escolhe o mais próximo da câmera.
    Sitter PickUnderMouse()
    {
        Vector3 m = Input.mousePosition;
        Sitter best = null;
        float bestDist = float.MaxValue;
        foreach (Sitter s in _sitters)
        {
            if (s.Model == null) continue;
            Vector3 feet = _cam.WorldToScreenPoint(s.Model.transform.position);
            Vector3 head = _cam.WorldToScreenPoint(HeadPos(s) + Vector3.up * 0.25f);
            // A point with z ≤ 0 is behind the camera, and its screen position is meaningless.
            if (feet.z <= 0 || head.z <= 0) continue;

            float span = Mathf.Abs(head.y - feet.y);
            // The hit box is at least 18 px half-width, so distant or small models stay clickable.
            // Otherwise it is 24% of the projected feet-to-head height.
            float half = Mathf.Max(18f, span * 0.24f);
            float y0 = Mathf.Min(feet.y, head.y), y1 = Mathf.Max(feet.y, head.y);
            float cx = (feet.x + head.x) * 0.5f;

            if (m.x < cx - half || m.x > cx + half) continue;
            if (m.y < y0 || m.y > y1) continue;
            // Overlapping boxes resolve to the sitter whose feet are nearest the camera.
            if (feet.z < bestDist) { bestDist = feet.z; best = s; }
        }
        return best;
    }

    // Start clicado com a cena ativa: primeiro a câmera vai até o personagem selecionado,
    // e só ao fim do trajeto o start do jogo segue.
    internal bool TryBeginFocusFromStart()
    {
        if (_phase != Phase.Camp) return false;
        PlayerProfile sel = SelectedProfile();
        Sitter target = _sitters.Find(s => s.Profile == sel);
        // If the selected profile has no visible sitter, the focus trip is skipped.
        if (target == null || target.Model == null) return false;
        BeginFocus(target);
        return true;
    }

    void BeginFocus(Sitter s)
    {
        _focus = s;
        _hover = null;
        _uiHover = null;
        _phase = Phase.Focus;
        _shotStart = Time.unscaledTime;

        Transform cam = _cam.transform;
        _shotFromPos = cam.position;
        _shotFromRot = cam.rotation;

        Vector3 actor = s.Model.transform.position;

        // Mesmo lado da câmera de campo — rosto, barba, capacete ficam virados para a lente.
        Vector3 dir = Vector3.ProjectOnPlane(_campPos - actor, Vector3.up);
        // A model sitting exactly at the camera's horizontal position would give a zero direction;
        // facing back along _away is used then.
        if (dir.sqrMagnitude < 0.01f) dir = -_away;
        dir.Normalize();

        Vector3 right = Vector3.Cross(Vector3.up, dir).normalized;
        float near = CampConfig.FocusDistance.Value;
        // Câmera um pouco acima e deslocada para o lado, olhando para peito/ombros.
        _shotToPos = actor + dir * near + Vector3.up * 1.5f - right * (near * 0.28f);
        // Both points are shifted sideways by 28% of the focus distance. With near 2 the camera
        // sits 2 m out, 1.5 m up and 0.56 m to the side, looking at chest height.
        Vector3 focus = actor + Vector3.up * 1.2f - right * (near * 0.28f) + right * 0.35f;
        _shotToRot = Quaternion.LookRotation(focus - _shotToPos, Vector3.up);

        _actorFrom = s.Model.transform.rotation;
        // The actor ends up facing the same horizontal direction the camera comes from.
        _actorTo = Quaternion.LookRotation(dir, Vector3.up);

        RefreshStanding();
        // Solta o foco do botão antes de mover a câmera.
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
    }

    void EnterWorldSelect()
    {
        // Trajeto concluído: segura a câmera e dispara o start do jogo, que passa
        // direto pelo Patch_StartGame.
        _phase = Phase.Hold;
        // The flag is true only for the duration of the synchronous OnCharacterStart call. The
        // finally clears it even if the call throws, so later starts are never passed through by
        // mistake.
        PassThroughStart = true;
        try { OnCharacterStartMethod?.Invoke(_menu, null); }
        catch (Exception ex) { Plugin.Log.LogWarning($"[Fogueira] OnCharacterStart: {ex.Message}"); }
        finally { PassThroughStart = false; }
    }

    // ---------------------------------------------------------------------- preview do jogo
    internal void HidePreview()
    {
        GameObject pv = null;
        Player p = _menu.GetPreviewPlayer();
        if (p != null) pv = p.gameObject;
        if (pv == null) return;
        // Only the active flag is touched; the game's preview object itself is kept.
        if (pv.activeSelf) pv.SetActive(false);
    }

    // Mostrado quando a criação do personagem é exibida (NEW CHARACTER).
    void ShowPreviewForCreation()
    {
        GameObject pv = null;
        Player p = _menu.GetPreviewPlayer();
        if (p != null) pv = p.gameObject;
        if (pv != null && !pv.activeSelf) pv.SetActive(true);
    }

    void RestorePreview()
    {
        // Reconstrói o preview do jogo, só na seleção de personagem.
        if (_menu == null || !InCharacterSelect()) return;
        // Rebuilding the character list makes the game recreate its own preview.
        try { UpdateCharacterListMethod?.Invoke(_menu, null); }
        catch (Exception ex) { Plugin.Log.LogDebug($"[Fogueira] restaurar preview: {ex.Message}"); }
    }

    /// <summary>
    /// One placed character. Slot is its roster index, or SoloSlot for the solo seat; HomePos and
    /// SeatRotation are its seat pose.
    /// </summary>
    internal sealed class Sitter
    {
        public PlayerProfile Profile;
        public int Slot;
        public GameObject Model;
        public Animator Animator;
        public Transform Head;
        public Quaternion SeatRotation;
        public Vector3 HomePos;
        public bool Standing;
        public float LastShown;
        public bool Visible = true;
    }

    /// <summary>
    /// Off: camera not owned. Camp: orbiting the fire. Focus: travelling to the selected sitter.
    /// Hold: parked while the world select is open.
    /// </summary>
    enum Phase
    {
        Off,
        Camp,
        Focus,
        Hold,
    }
}
