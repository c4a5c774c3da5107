using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ValheimMenu;

internal sealed class CampfireSelect : MonoBehaviour
{
    internal static CampfireSelect Instance;

    // Preview ambiente: no menu principal, os personagens à volta da fogueira.
    private bool _ambient;

    private FejdStartup _menu;
    private Camera _cam;

    private enum Phase { Off, Camp, Focus, Hold }
    private Phase _phase = Phase.Off;

    // Um personagem do roster no mundo: uma instância do prefab do jogador por perfil.
    internal sealed class Sitter
    {
        public PlayerProfile Profile;
        public int Slot;               // 0..N-1 na órbita; SoloSlot = avulso no foco
        public GameObject Model;       // null depois de destruído
        public Animator Animator;
        public Transform Head;         // osso da cabeça para o hover
        public Quaternion SeatRotation;
        public Vector3 HomePos;        // pose de sentado no chão
        public bool Standing;           // anim de movimento (hover/foco)
        public float LastShown;         // Time.unscaledTime — eviction LRU dos avulsos
        public bool Visible = true;
    }
    private readonly List<Sitter> _sitters = new();   // visíveis AGORA (alvos de hover)
    internal IReadOnlyList<Sitter> Sitters => _sitters;

    // Sentados do anel e avulsos (selecionado fora do anel).
    private readonly List<Sitter> _seated = new();
    private readonly Dictionary<PlayerProfile, Sitter> _solo = new();

    // Câmera: a fogueira controla a câmera enquanto uma fase está ativa.
    internal static bool OwnsCamera => Instance != null && Instance._phase != Phase.Off;
    // Camp ativo: fase ativa ou preview ambiente.
    internal static bool CampActive => Instance != null && (Instance._phase != Phase.Off || Instance._ambient);
    internal bool IsTravelling => _phase == Phase.Focus || _phase == Phase.Hold;

    // UI da fogueira.
    private CampUi _ui;
    internal UnityEngine.Camera Cam => _cam;

    private readonly CameraBlur _blur = new();

    // Anel de sentados: centro = fogueira do mundo, assentos no raio configurado,
    // de frente para o centro.
    private Vector3 _center;          // fogueira (ou ponto na frente do preview)
    private Vector3 _away;            // direção câmera→fogueira em xz

    private bool _campReady;
    // Pose fixa da câmera no camp.
    private Vector3 _campPos;
    private Quaternion _campRot;
    private const int SoloCacheMax = 2;
    private const int SoloSlot = 100;

    // Foco: lerp da câmera até o personagem.
    private Vector3 _shotFromPos, _shotToPos;
    private Quaternion _shotFromRot, _shotToRot;
    private Quaternion _actorFrom, _actorTo;
    private float _shotStart;
    private Sitter _focus;             // personagem focado / travado

    // Layout com que o anel foi montado — refeito quando a config muda.
    private float _layoutRadius;       // raio com que o anel foi construído
    private float _layoutArc;          // arco de espaçamento dos assentos (graus)
    private int _layoutSeats = -1;     // número de assentos do anel montado

    private Sitter _hover;
    private PlayerProfile _uiHover;   // hover na lista da UI

    // Arrasto com o mouse gira o personagem focado.
    private bool _spinning;
    private float _lastMouseX;
    private const float SpinDegreesPerPixel = 0.5f;

    private static AccessTools.FieldRef<FejdStartup, T> SafeRef<T>(string field)
    {
        try { return AccessTools.FieldRefAccess<FejdStartup, T>(field); }
        catch { return null; }
    }

    private static readonly AccessTools.FieldRef<FejdStartup, List<PlayerProfile>> ProfilesRef =
        SafeRef<List<PlayerProfile>>("m_profiles");
    private static readonly AccessTools.FieldRef<FejdStartup, int> ProfileIndexRef =
        SafeRef<int>("m_profileIndex");
    // Reconstrói a lista de personagens e o preview do vanilla.
    private static readonly MethodInfo UpdateCharacterListMethod =
        AccessTools.Method(typeof(FejdStartup), "UpdateCharacterList");
    // Travar o personagem = mesmo caminho do botão Iniciar do vanilla.
    private static readonly MethodInfo OnCharacterStartMethod =
        AccessTools.Method(typeof(FejdStartup), "OnCharacterStart");
    // Setinhas do vanilla (personagem anterior/próximo).
    private static readonly FieldInfo LeftButtonField =
        AccessTools.Field(typeof(FejdStartup), "m_csLeftButton");
    private static readonly FieldInfo RightButtonField =
        AccessTools.Field(typeof(FejdStartup), "m_csRightButton");

    private static readonly int SitHash = Animator.StringToHash("Base Layer.Emote_sit");
    private static readonly int MoveHash = Animator.StringToHash("Base Layer.Movement");

    internal static bool PassThroughStart;   // OnCharacterStart real: libera o prefixo

    // ---- Ciclo ----

    internal void Init(FejdStartup menu)
    {
        _menu = menu;
        Instance = this;
        _ui = new CampUi(this, menu.transform);
    }

    private void OnDestroy()
    {
        ClearSitters();
        _ui?.Destroy();
        _blur.Restore();
        if (Instance == this) Instance = null;
        PassThroughStart = false;
    }

    private void Update()
    {
        if (_menu == null) return;
        if (_cam == null) _cam = Camera.main;

        bool entering = CampConfig.Enabled.Value && _cam != null
            && InCharacterSelect() && ProfileCount() > 0;

        if (!entering)
        {
            bool ambient = CampConfig.Enabled.Value && CampConfig.ShowOnMainMenu.Value
                && _cam != null && _menu.m_mainMenu != null && _menu.m_mainMenu.activeInHierarchy;
            // Criação de personagem: o preview é o jogador de verdade.
            if (_menu.m_newCharacterPanel != null && _menu.m_newCharacterPanel.activeInHierarchy)
                ShowPreviewForCreation();
            // Órbita sai; com o ambient ligado os sentados continuam sentados.
            if (_phase == Phase.Camp) Release(keepSitters: ambient);
            // Focus and Hold survive leaving character select only while the world selection is
            // showing; anything else releases.
            if ((_phase == Phase.Focus || _phase == Phase.Hold) && !InWorldSelect())
                Release(keepSitters: ambient);

            if (_phase == Phase.Off)
            {
                _ambient = ambient && EnsureProfiles() > 0;
                if (_ambient)
                {
                    if (!_campReady) SetupCamp();
                    SyncSitters();
                    HidePreview();
                }
                else if (_sitters.Count > 0) ClearSitters();
            }

            _ui.Tick(false);
            return;
        }

        _ambient = false;
        // Entrou na tela (ou voltou da seleção de mundo): parte do camp.
        if (_phase == Phase.Off || _phase == Phase.Hold)
        {
            // Returning from world select makes the locked character sit back down before the ring
            // is reused.
            if (_phase == Phase.Hold) SitAllDown();   // quem ficou de pé senta
            _phase = Phase.Camp;
            _focus = null;
        }
        if (!_campReady) SetupCamp();

        SetArrowsVisible(false);
        SyncSitters();
        SyncArrowInteractable();
        HidePreview();

        // Popup central aberto: o clique é da janela, não dos sentados.
        bool dialogOpen = _menu.m_removeCharacterDialog != null
            && _menu.m_removeCharacterDialog.activeInHierarchy;
        if (_phase == Phase.Camp)
        {
            ComputeCampShot();
            // Pointer handling is skipped while the delete dialog is open so clicks do not select
            // sitters behind it.
            if (!dialogOpen)
                HandlePointer();
        }

        _ui.Tick(_phase == Phase.Camp && !dialogOpen);
    }

    private void LateUpdate()
    {
        if (_phase == Phase.Off || _cam == null) return;
        _blur.Suppress(_cam);

        var t = _cam.transform;
        switch (_phase)
        {
            case Phase.Camp:
            {
                // Frame-rate independent smoothing: with CameraSmooth 4 and a 1/60 s frame, k = 1
                // - e^(-0.0667) ≈ 0.064, so each frame closes about 6% of the remaining gap.
                float k = 1f - Mathf.Exp(-CampConfig.CameraSmooth.Value * Time.unscaledDeltaTime);
                t.SetPositionAndRotation(Vector3.Lerp(t.position, _campPos, k),
                    Quaternion.Slerp(t.rotation, _campRot, k));
                break;
            }
            case Phase.Focus:
            {
                // Floor of 0.1 s keeps the division finite when FocusDuration is configured as
                // zero or negative.
                float dur = Mathf.Max(0.1f, CampConfig.FocusDuration.Value);
                float raw = Mathf.Clamp01((Time.unscaledTime - _shotStart) / dur);
                float e = Mathf.SmoothStep(0f, 1f, raw);
                t.SetPositionAndRotation(Vector3.Lerp(_shotFromPos, _shotToPos, e),
                    Quaternion.Slerp(_shotFromRot, _shotToRot, e));
                // O personagem vira para a câmera no início do foco.
                if (_focus?.Model != null)
                    _focus.Model.transform.rotation =
                        Quaternion.Slerp(_actorFrom, _actorTo, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(raw * 1.6f)));
                // Transition fires on the first frame raw reaches 1 and switches the phase to
                // Hold, so OnCharacterStart is invoked once per focus.
                if (raw >= 1f) EnterWorldSelect();
                break;
            }
            case Phase.Hold:
                t.SetPositionAndRotation(_shotToPos, _shotToRot);
                HandleActorSpin();
                break;
        }

        _ui.UpdateNames(_phase == Phase.Camp);
    }

    // ---- Estado do vanilla ----

    internal bool InCreation() => _menu.m_newCharacterPanel != null
        && _menu.m_newCharacterPanel.activeInHierarchy;

    // Tela de seleção de personagem ativa (fora da criação).
    internal bool InCharacterSelect()
    {
        if (_menu.m_characterSelectScreen == null || !_menu.m_characterSelectScreen.activeInHierarchy) return false;
        if (_menu.m_newCharacterPanel != null && _menu.m_newCharacterPanel.activeInHierarchy) return false; // criação
        if (_menu.m_selectCharacterPanel != null && !_menu.m_selectCharacterPanel.activeInHierarchy) return false;
        return true;
    }

    private bool InWorldSelect()
    {
        // World select is inferred as none of character select, main menu or save manager being
        // visible.
        return !((_menu.m_characterSelectScreen != null && _menu.m_characterSelectScreen.activeInHierarchy)
            || (_menu.m_mainMenu != null && _menu.m_mainMenu.activeInHierarchy)
            || (_menu.m_manageSavesMenu != null && _menu.m_manageSavesMenu.IsVisible()));
    }

    internal List<PlayerProfile> Profiles() => ProfilesRef?.Invoke(_menu);    // instância viva, nunca cópia

    private int ProfileCount() => Profiles()?.Count ?? 0;

    private int EnsureProfiles()
    {
        if (ProfilesRef == null) return 0;
        if (ProfilesRef.Invoke(_menu) == null)
        {
            // The profile list is loaded from disk only when the field is null, so the main-menu
            // ambient preview has characters before the select screen opens.
            try { ProfilesRef.Invoke(_menu) = SaveSystem.GetAllPlayerProfiles(); }
            catch (Exception ex) { Plugin.Log.LogDebug($"[Fogueira] perfis: {ex.Message}"); }
        }
        return ProfileCount();
    }

    // Selecionado = índice da lista do vanilla.
    internal PlayerProfile SelectedProfile()
    {
        var list = Profiles();
        if (list == null || list.Count == 0 || ProfileIndexRef == null) return null;
        // Stored index is clamped so a stale index after a profile removal still returns a valid
        // entry.
        return list[Mathf.Clamp(ProfileIndexRef.Invoke(_menu), 0, list.Count - 1)];
    }

    // Passo A-Z no roster (teclado/controle).
    internal bool StepRoster(int dir)
    {
        // While the camera travels, roster steps are consumed without effect.
        if (IsTravelling) return true;
        if (_phase != Phase.Camp) return false;
        var ordered = RosterOrder.Ordered(Profiles());
        if (ordered == null || ordered.Count == 0) return false;
        int idx = ordered.IndexOf(SelectedProfile());
        // A selection not found in the ordered roster steps from the first entry; stepping past
        // either end clamps and returns true as handled.
        int next = Mathf.Clamp((idx < 0 ? 0 : idx) + dir, 0, ordered.Count - 1);
        if (next == idx) return true;
        Select(ordered[next]);
        return true;
    }

    internal void Select(PlayerProfile profile)
    {
        var list = Profiles();
        if (list == null || ProfileIndexRef == null) return;
        int i = list.IndexOf(profile);
        // Selecting the already selected profile or an unknown one skips the vanilla list rebuild.
        if (i < 0 || i == ProfileIndexRef.Invoke(_menu)) return;
        ProfileIndexRef.Invoke(_menu) = i;
        // Atualiza cartões e preview do vanilla.
        try { UpdateCharacterListMethod?.Invoke(_menu, null); }
        catch (Exception ex) { Plugin.Log.LogDebug($"[Fogueira] UpdateCharacterList: {ex.Message}"); }
    }

    // ---- Camp ----

    private void Release(bool keepSitters = false)
    {
        _phase = Phase.Off;
        _focus = null;
        _hover = null;
        _uiHover = null;
        if (keepSitters) SitAllDown();   // continuam sentados
        else ClearSitters();
        // Devolve o preview do vanilla.
        if (!keepSitters) RestorePreview();

        _blur.Restore();
        SetArrowsVisible(true);
        RestoreArrowInteractable();
    }

    // Setas do vanilla: seta no extremo da lista fica apagada.
    private void RestoreArrowInteractable()
    {
        var list = Profiles();
        int n = list?.Count ?? 0;
        int idx = ProfileIndexRef != null && _menu != null ? ProfileIndexRef.Invoke(_menu) : 0;
        // Vanilla arrows use the raw list index, unlike SyncArrowInteractable which uses the
        // sorted roster order.
        if (LeftButtonField?.GetValue(_menu) is Selectable l) l.interactable = idx > 0;
        if (RightButtonField?.GetValue(_menu) is Selectable r) r.interactable = idx < n - 1;
    }

    private void SyncArrowInteractable()
    {
        var ordered = RosterOrder.Ordered(Profiles());
        if (ordered == null) return;
        int idx = ordered.IndexOf(SelectedProfile());
        if (LeftButtonField?.GetValue(_menu) is Selectable l) l.interactable = idx > 0;
        if (RightButtonField?.GetValue(_menu) is Selectable r)
            r.interactable = idx >= 0 && idx < ordered.Count - 1;
    }

    // Mostra/esconde as setinhas do vanilla.
    private void SetArrowsVisible(bool visible)
    {
        foreach (var field in new[] { LeftButtonField, RightButtonField })
        {
            if (field == null) continue;
            Component c = null;
            try { c = field.GetValue(_menu) as Component; } catch { }
            if (c != null && c.gameObject.activeSelf != visible) c.gameObject.SetActive(visible);
        }
    }

    // Fogueira é DO mundo. Sem fogueira, projeta na frente do preview.
    private void SetupCamp()
    {
        var pp = _menu.m_characterPreviewPoint;
        Vector3 preview = pp != null ? pp.position : _cam.transform.position + _cam.transform.forward * 5f;
        _center = FindFire(preview, out string src);
        // Seat ring uses the preview height, not the fire's, so all seats start at one level
        // before SnapToGround.
        _center.y = preview.y;   // anel no chão do preview (todos ficam na mesma cota)

        // Direção da câmera para a fogueira no plano xz.
        Vector3 cam = _menu.m_cameraMarkerCharacter != null
            ? _menu.m_cameraMarkerCharacter.position : _cam.transform.position;
        _away = Vector3.ProjectOnPlane(_center - cam, Vector3.up);
        // Camera marker almost on top of the fire leaves no usable direction; fall back to the
        // preview's back vector, or world forward.
        if (_away.sqrMagnitude < 0.01f)
            _away = pp != null ? -pp.forward : Vector3.forward;
        _away.Normalize();

        ComputeCampShot();

        _campReady = true;
        Plugin.Log.LogDebug($"[Fogueira] centro {_center} ({src})");
    }

    // Personagens e fogueira ficam no mesmo retrato fixo; nenhum avatar dirige a câmera.
    private void ComputeCampShot()
    {
        float arc = CampConfig.SeatArc.Value * Mathf.Deg2Rad;
        float r = CampConfig.SeatRadius.Value;
        // Arc is capped at 90 degrees so the sine stays increasing; 0.9 adds margin for the outer
        // characters' bodies.
        float halfWidth = r * Mathf.Sin(Mathf.Min(arc, Mathf.PI * 0.5f)) + 0.9f;
        float vHalf = _cam.fieldOfView * 0.5f * Mathf.Deg2Rad;
        // Horizontal half-FOV from the vertical one; aspect below 1 is treated as 1 so portrait
        // windows do not pull the camera closer.
        float hHalf = Mathf.Atan(Mathf.Tan(vHalf) * Mathf.Max(1f, _cam.aspect));
        // Example: halfWidth 3, vertical FOV 60, aspect 16/9 gives hHalf ≈ 45.7°, distance ≈ (2.93
        // + 1.2) * CameraDistance.
        float dist = (halfWidth / Mathf.Tan(hHalf) + 1.2f) * CampConfig.CameraDistance.Value;
        // Minimum 3.5 keeps the camera out of the ring when the seats are few or the radius small.
        dist = Mathf.Max(3.5f, dist);
        _campPos = _center - _away * dist + Vector3.up * CampConfig.CameraHeight.Value;
        Vector3 look = _center + _away * (r * 0.35f) + Vector3.up * 0.75f;
        _campRot = Quaternion.LookRotation(look - _campPos, Vector3.up);
    }

    // Fogueira = objeto mais próximo com nome de fogueira; senão, partícula de fogo.
    private static Vector3 FindFire(Vector3 origin, out string source)
    {
        Scene scene = SceneManager.GetActiveScene();
        Transform best = null;
        // Named fire objects are only accepted within 18 units of the preview point.
        float bestSq = 18f * 18f;  // distância máxima em linha reta
        foreach (var root in scene.GetRootGameObjects())
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                string n = t.name.ToLowerInvariant();
                if (!n.StartsWith("fire_pit") && !n.StartsWith("campfire")
                    && !n.StartsWith("firepit") && n != "fire")
                    continue;
                float sq = (t.position - origin).sqrMagnitude;
                if (sq < bestSq) { bestSq = sq; best = t; }
            }
        if (best != null) { source = best.name; return best.position; }

        // Particle fallback has a tighter limit: sqrMagnitude 100 means 10 units.
        float bestPs = 100f;
        ParticleSystem bestP = null;
        foreach (var ps in UnityEngine.Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None))
        {
            string n = ps.name.ToLowerInvariant();
            if (!n.Contains("fire") && !n.Contains("flame")) continue;
            float sq = (ps.transform.position - origin).sqrMagnitude;
            if (sq < bestPs) { bestPs = sq; bestP = ps; }
        }
        if (bestP != null) { source = "partícula " + bestP.name; return bestP.transform.position; }

        source = "sem fogueira, na frente do preview";
        // No fire found: ring centre is placed 2.2 units along world +Z from the preview point.
        return origin + Vector3.forward * 2.2f;
    }

    // O anel de assentos segue o roster ordenado; só instancia quem falta.
    private void SyncSitters()
    {
        var profiles = Profiles();
        // Hover preso a perfil que saiu do roster é descartado.
        if (_uiHover != null && (profiles == null || !profiles.Contains(_uiHover)))
            _uiHover = null;
        var campistas = RosterOrder.Ordered(profiles);
        int seats = Mathf.Min(CampConfig.MaxSeats.Value, campistas.Count);
        var selected = SelectedProfile();

        // Layout mudou: reposiciona quem já existe.
        if (_layoutSeats != seats
            || !Mathf.Approximately(_layoutRadius, CampConfig.SeatRadius.Value)
            || !Mathf.Approximately(_layoutArc, CampConfig.SeatArc.Value))
        {
            _layoutSeats = seats;
            _layoutRadius = CampConfig.SeatRadius.Value;
            _layoutArc = CampConfig.SeatArc.Value;
            foreach (var s in AllSitters())
            {
                if (s.Model == null) continue;
                SeatPose(s.Slot, seats, out var p, out var rot);
                s.HomePos = p;
                s.SeatRotation = rot;
                s.Model.transform.rotation = rot;
                PlaceModel(s);
            }
        }

        // Remove quem saiu do seu assento e instancia os assentos que faltam.
        _seated.RemoveAll(s =>
        {
            // A seated sitter survives only if its slot still exists and the ordered roster still
            // has the same profile at that slot; reordering or a shrink destroys and respawns.
            bool keep = s.Model != null && s.Slot < seats && campistas[s.Slot] == s.Profile;
            if (!keep) DestroySitter(s);
            return !keep;
        });
        for (int slot = 0; slot < seats; slot++)
            if (!_seated.Exists(x => x.Slot == slot))
            {
                SeatPose(slot, seats, out var p, out var rot);
                var s = SpawnSitter(campistas[slot], slot, p, rot);
                if (s != null) _seated.Add(s);
            }

        PlayerProfile soloProfile = null;
        // A selected profile beyond the MaxSeats cut gets a solo sitter placed in front of the
        // ring, and only outside Phase.Off.
        if (_phase != Phase.Off && selected != null && !IsSeated(campistas, seats, selected))
            soloProfile = selected;
        if (soloProfile != null && !_solo.ContainsKey(soloProfile))
        {
            SeatPose(SoloSlot, seats, out var p, out var rot);
            var s = SpawnSitter(soloProfile, SoloSlot, p, rot);
            if (s != null) _solo[soloProfile] = s;
        }
        // Com o selecionado fora do anel, os sentados somem e só ele aparece.
        foreach (var s in _seated) SetVisible(s, soloProfile == null);
        foreach (var (profile, s) in _solo) SetVisible(s, profile == soloProfile);
        PruneSoloCache(profiles, keep: soloProfile);

        _sitters.Clear();
        foreach (var s in AllSitters())
            if (s.Visible && s.Model != null) _sitters.Add(s);
        if (_hover != null && !_hover.Visible) _hover = null;  // escondido não é alvo
        RefreshStanding();
    }

    private static bool IsSeated(List<PlayerProfile> ordered, int seats, PlayerProfile p)
    {
        for (int i = 0; i < seats; i++) if (ordered[i] == p) return true;
        return false;
    }

    private IEnumerable<Sitter> AllSitters()
    {
        foreach (var s in _seated) yield return s;
        foreach (var s in _solo.Values) yield return s;
    }

    // Visível = posição real, sentado no chão. Escondido = mesmo GameObject
    // movido para baixo do mundo.
    private void SetVisible(Sitter s, bool visible)
    {
        if (s.Model == null || s.Visible == visible) return;
        s.Visible = visible;
        if (visible)
        {
            s.LastShown = Time.unscaledTime;
            s.Model.transform.rotation = s.SeatRotation;
            SetSitting(s, sit: true, instant: true);
        }
        PlaceModel(s);
    }

    private static void PlaceModel(Sitter s)
    {
        if (s.Model == null) return;
        // Hidden sitters keep their GameObject and animator but are moved 500 units down; HomePos
        // is untouched so showing them again is exact.
        s.Model.transform.position = s.Visible ? s.HomePos : s.HomePos + Vector3.down * 500f;
    }

    // Descarta avulsos de perfis que saíram; depois LRU por LastShown —
    // o perfil em uso nunca é despejado.
    private void PruneSoloCache(List<PlayerProfile> profiles, PlayerProfile keep)
    {
        List<PlayerProfile> stale = null;
        foreach (var kv in _solo)
        {
            bool gone = profiles == null || !profiles.Contains(kv.Key) || kv.Value.Model == null;
            if (gone) (stale ??= new List<PlayerProfile>()).Add(kv.Key);
        }
        if (stale != null)
            foreach (var p in stale) { DestroySitter(_solo[p]); _solo.Remove(p); }

        // Loop ends when the only remaining entries are the kept profile; with SoloCacheMax 2 and
        // three cached, the oldest LastShown that is not keep is destroyed.
        while (_solo.Count > SoloCacheMax)
        {
            PlayerProfile victim = null;
            float oldest = float.MaxValue;
            foreach (var kv in _solo)
                if (kv.Key != keep && kv.Value.LastShown < oldest)
                { oldest = kv.Value.LastShown; victim = kv.Key; }
            // Every remaining entry is the kept profile, so nothing more can be evicted.
            if (victim == null) return;
            DestroySitter(_solo[victim]);
            _solo.Remove(victim);
        }
    }

    private void DestroySitter(Sitter s)
    {
        if (s == _hover) _hover = null;
        if (s == _focus) _focus = null;
        if (s.Model != null) UnityEngine.Object.Destroy(s.Model);
    }

    // Pose no chão do anel, de frente para a fogueira.
    private void SeatPose(int slot, int seats, out Vector3 pos, out Quaternion rot)
    {
        float radius = CampConfig.SeatRadius.Value;
        if (slot == SoloSlot) // avulso: no meio do anel
        {
            // The solo position equals the ring's middle seat (angle 0), which is free while the
            // ring is hidden.
            pos = SnapToGround(_center + _away * radius);
            rot = Quaternion.LookRotation(Vector3.ProjectOnPlane(_center - pos, Vector3.up), Vector3.up);
        }
        else
        {
            float arc = CampConfig.SeatArc.Value;
            // With one seat t = 0.5 places it at angle 0, straight in front of the fire; with 5
            // seats and arc 40, angles are -40, -20, 0, 20, 40.
            float t = seats <= 1 ? 0.5f : slot / (float)(seats - 1);
            float angle = Mathf.Lerp(-arc, arc, t);
            var dir = Quaternion.AngleAxis(angle, Vector3.up) * _away;
            pos = SnapToGround(_center + dir * radius);
            rot = Quaternion.LookRotation(Vector3.ProjectOnPlane(_center - pos, Vector3.up), Vector3.up);
        }
    }

    private Sitter SpawnSitter(PlayerProfile profile, int slot, Vector3 pos, Quaternion rot)
    {
        GameObject go = null;
        bool prevInit = ZNetView.m_forceDisableInit;
        try
        {
            // Player prefab instances would otherwise initialise their network view; the flag is
            // restored in finally even if Instantiate throws, so later real spawns are unaffected.
            ZNetView.m_forceDisableInit = true;
            go = UnityEngine.Object.Instantiate(_menu.m_playerPrefab, pos, rot);
        }
        catch (Exception ex)
        {
            // go is only assigned once Instantiate returns, so on a throw it is still null and
            // nothing is destroyed here; the catch only logs and skips this profile.
            Plugin.Log.LogWarning($"[Fogueira] falha criando {profile?.GetName()}: {ex.Message}");
            if (go != null) UnityEngine.Object.Destroy(go);
            return null;
        }
        finally { ZNetView.m_forceDisableInit = prevInit; }
        go.name = "ValheimMenu_Sitter_" + slot;
        foreach (var fs in go.GetComponentsInChildren<FootStep>(true))
            UnityEngine.Object.DestroyImmediate(fs);

        var rb = go.GetComponent<Rigidbody>();
        if (rb != null) UnityEngine.Object.Destroy(rb);
        // Colliders are disabled and the rigidbody removed so sitters neither block the camera
        // raycasts nor fall.
        foreach (var col in go.GetComponentsInChildren<Collider>(true)) col.enabled = false;

        var anim = go.GetComponentInChildren<Animator>();
        foreach (var a in go.GetComponentsInChildren<Animator>(true))
        {
            a.updateMode = AnimatorUpdateMode.Normal;
            a.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        var player = go.GetComponent<Player>();
        try { profile.LoadPlayerData(player); }
        catch (Exception ex) { Plugin.Log.LogWarning($"[Fogueira] dados de {profile.GetName()}: {ex.Message}"); }
        // Player component is disabled after loading the profile data so it does not run its own
        // update.
        if (player != null) player.enabled = false;

        var s = new Sitter
        {
            Profile = profile, Slot = slot, Model = go,
            Animator = anim, Head = FindHead(go.transform, anim),
            SeatRotation = rot, HomePos = pos, LastShown = Time.unscaledTime,
        };
        SetSitting(s, sit: true, instant: true);
        return s;
    }

    // Sentado = Emote_sit; de pé = Movement.
    private void SetSitting(Sitter s, bool sit, bool instant)
    {
        if (s.Animator == null) return;
        s.Standing = !sit;
        s.Animator.SetBool("emote_sit", sit);
        if (sit) s.Animator.ResetTrigger("emote_stop");
        int state = sit ? SitHash : MoveHash;
        // The bool is set even when the state is absent, so the animator still follows its own
        // transitions.
        if (!s.Animator.HasState(0, state)) return;
        // Instant changes start at a random normalised time so sitters are out of step.
        if (instant) s.Animator.Play(state, 0, UnityEngine.Random.value);   // fase aleatória: ninguém respira em sincronia
        else s.Animator.CrossFadeInFixedTime(state, 0.35f, 0);
    }

    // Hover/foco/selecionado = anim de movimento (Movement).
    private void RefreshStanding()
    {
        var selected = SelectedProfile();
        foreach (var s in _sitters)
        {
            bool up = s == _hover || s == _focus || s.Profile == _uiHover
                || (s.Profile == selected && _phase != Phase.Off);
            if (up == s.Standing) continue;
            SetSitting(s, sit: !up, instant: false);
        }
    }

    // Todos voltam à pose do assento e quem estava de pé senta.
    private void SitAllDown()
    {
        foreach (var s in AllSitters())
        {
            if (s.Model != null) s.Model.transform.rotation = s.SeatRotation;
            if (s.Standing) SetSitting(s, sit: true, instant: false);
        }
    }

    private void ClearSitters()
    {
        foreach (var s in AllSitters()) if (s.Model != null) UnityEngine.Object.Destroy(s.Model);
        _seated.Clear();
        _solo.Clear();
        _sitters.Clear();
        _hover = null;
        // -1 forces the next SyncSitters to recompute the layout.
        _layoutSeats = -1;
    }

    // Osso da cabeça: o do humanoide; senão, o Transform chamado Head.
    private static Transform FindHead(Transform root, Animator anim)
    {
        if (anim != null && anim.isHuman)
        {
            var head = anim.GetBoneTransform(HumanBodyBones.Head);
            if (head != null) return head;
        }
        foreach (var t in root.GetComponentsInChildren<Transform>(true))
            if (t.name.Equals("Head", StringComparison.OrdinalIgnoreCase)) return t;
        return null;
    }

    private static Vector3 SnapToGround(Vector3 p)
    {
        // Ray starts 3 above and checks 6 down, so ground within 3 units either way is found;
        // otherwise the height is kept.
        int mask = LayerMask.GetMask("terrain", "static_solid", "Default");
        if (Physics.Raycast(p + Vector3.up * 3f, Vector3.down, out var hit,
                6f, mask, QueryTriggerInteraction.Ignore))
            p.y = hit.point.y;
        return p;
    }

    internal Vector3 HeadPos(Sitter s)
    {
        if (s.Head != null) return s.Head.position;
        // Fallback head height depends on pose: 1.75 standing, 1.15 sitting above the model
        // origin.
        return s.Model.transform.position + Vector3.up * (s.Standing ? 1.75f : 1.15f);
    }

    // Hover na lista = mesmo efeito que passar o mouse no sentado.
    internal void SetUiHover(PlayerProfile p)
    {
        _uiHover = p;
        RefreshStanding();
    }

    internal void OnRosterClick(PlayerProfile p)
    {
        if (_phase != Phase.Camp) return;
        if (p != SelectedProfile()) Select(p);
    }

    private void HandlePointer()
    {
        bool overUi = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        Sitter hover = overUi ? null : PickUnderMouse();
        if (hover != _hover)
        {
            _hover = hover;
            RefreshStanding();
        }

        if (hover != null && Input.GetMouseButtonDown(0))
        {
            // Clicking the already selected sitter plays no sound and does nothing.
            if (hover.Profile == SelectedProfile()) return;
            UiSfx.Click();
            Select(hover.Profile);
        }
    }

    // Hit-test por retângulo entre pés e cabeça na tela.
    private Sitter PickUnderMouse()
    {
        Vector3 mouse = Input.mousePosition;
        Sitter best = null;
        float bestDepth = float.MaxValue;
        foreach (var s in _sitters)
        {
            if (s.Model == null) continue;
            var screenFeet = _cam.WorldToScreenPoint(s.Model.transform.position);
            var screenHead = _cam.WorldToScreenPoint(HeadPos(s) + Vector3.up * 0.25f);
            // Points behind the camera have z at or below zero and would project mirrored, so they
            // are skipped.
            if (screenFeet.z <= 0f || screenHead.z <= 0f) continue;

            float height = Mathf.Abs(screenHead.y - screenFeet.y);
            // Hit box is about a quarter of the on-screen height, at least 18 px, so distant
            // characters stay clickable.
            float halfW = Mathf.Max(18f, height * 0.24f);
            float minY = Mathf.Min(screenFeet.y, screenHead.y);
            float maxY = Mathf.Max(screenFeet.y, screenHead.y);
            float centerX = (screenFeet.x + screenHead.x) * 0.5f;
            if (mouse.x < centerX - halfW || mouse.x > centerX + halfW
                || mouse.y < minY || mouse.y > maxY)
                continue;

            // Overlapping rectangles resolve to the sitter nearest the camera by feet depth.
            if (screenFeet.z < bestDepth)
            {
                bestDepth = screenFeet.z;
                best = s;
            }
        }
        return best;
    }

    // ---- Foco: travar o personagem ----

    internal bool TryBeginFocusFromStart()
    {
        if (_phase != Phase.Camp) return false;
        var selected = SelectedProfile();
        var s = _sitters.Find(x => x.Profile == selected);
        if (s == null || s.Model == null) return false;
        BeginFocus(s);
        return true;
    }

    private void BeginFocus(Sitter s)
    {
        _focus = s;
        _hover = null;
        _uiHover = null;
        _phase = Phase.Focus;
        _shotStart = Time.unscaledTime;

        _shotFromPos = _cam.transform.position;
        _shotFromRot = _cam.transform.rotation;

        var pos = s.Model.transform.position;
        Vector3 toward = Vector3.ProjectOnPlane(_campPos - pos, Vector3.up);
        // Sitter at the camp camera position gives no horizontal direction; face opposite the
        // ring's away axis.
        if (toward.sqrMagnitude < 0.01f) toward = -_away;
        toward.Normalize();
        Vector3 side = Vector3.Cross(Vector3.up, toward).normalized;
        float baseDist = CampConfig.FocusDistance.Value;
        // Scale clamp to 0.5–2 bounds the shot distance and heights for oddly scaled models.
        float scale = Mathf.Clamp(s.Model.transform.lossyScale.y, 0.5f, 2f);
        baseDist *= scale;
        _shotToPos = pos + toward * baseDist + Vector3.up * 1.5f * scale
            - side * (baseDist * 0.28f);   // à esquerda: à direita mora o painel
        Vector3 look = pos + Vector3.up * 1.2f * scale
            - side * (baseDist * 0.28f) + side * 0.35f * scale;
        _shotToRot = Quaternion.LookRotation(look - _shotToPos, Vector3.up);
        _actorFrom = s.Model.transform.rotation;
        _actorTo = Quaternion.LookRotation(toward, Vector3.up); // de frente para a câmera; o arrasto gira depois

        RefreshStanding();
        // Clearing UI selection keeps a focused button from being triggered again by keyboard or
        // controller during the move.
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
    }

    // Arrasto com o botão esquerdo gira o personagem focado.
    private void HandleActorSpin()
    {
        if (_focus == null || _focus.Model == null) { _spinning = false; return; }

        float mx = Input.mousePosition.x;
        if (Input.GetMouseButtonDown(0))
        {
            // Clique sobre a UI não inicia arrasto.
            bool overUi = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            _spinning = !overUi;
            _lastMouseX = mx;
        }
        // Releasing the button ends the drag; a drag started over UI never rotates.
        if (!Input.GetMouseButton(0)) _spinning = false;
        if (!_spinning) return;

        float dx = mx - _lastMouseX;
        _lastMouseX = mx;
        // Dragging right turns the model negatively around world up; 100 px gives 50 degrees.
        _focus.Model.transform.Rotate(0f, -dx * SpinDegreesPerPixel, 0f, Space.World);
    }

    // Foco terminou: segue pelo mesmo caminho do botão Iniciar do vanilla;
    // PassThroughStart libera o prefixo nesse instante.
    private void EnterWorldSelect()
    {
        _spinning = false; _phase = Phase.Hold;
        // The prefix on OnCharacterStart lets the real call through only while this flag is true;
        // finally clears it even if the reflected call throws.
        try { PassThroughStart = true; OnCharacterStartMethod?.Invoke(_menu, null); }
        catch (Exception ex) { Plugin.Log.LogWarning($"[Fogueira] OnCharacterStart: {ex.Message}"); }
        finally { PassThroughStart = false; }
    }

    // ---- Preview vanilla ----

    internal void HidePreview()
    {
        GameObject inst = null;
        var player = _menu.GetPreviewPlayer();
        if (player != null) inst = player.gameObject;
        if (inst == null) return;
        if (inst.activeSelf) inst.SetActive(false);
    }

    private void ShowPreviewForCreation()
    {
        GameObject inst = null;
        var player = _menu.GetPreviewPlayer();
        if (player != null) inst = player.gameObject;
        if (inst != null && !inst.activeSelf) inst.SetActive(true);
    }

    private void RestorePreview()
    {
        if (_menu == null || !InCharacterSelect()) return;
        try { UpdateCharacterListMethod?.Invoke(_menu, null); }
        catch (Exception ex) { Plugin.Log.LogDebug($"[Fogueira] restaurar preview: {ex.Message}"); }
    }
}
