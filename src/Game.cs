/*
 * Boots the game and drives it every frame as a single scene object that other code reaches
 * through static properties. Awake stores the instance and starts a coroutine that builds the
 * managers in a fixed order over many frames while advancing a splash screen. m_isInited becomes
 * true only at the end of that sequence, and Update, LateUpdate and the focus handlers do nothing
 * before then. After loading, Update ticks each manager once per frame, and the focus and quit
 * handlers save data and notify the managers. The class also swaps the player's character in place
 * and checks directional easter-egg codes for two character templates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using DarkTonic.MasterAudio;
using HeavyDutyInspector;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. The static accessors below dereference it without a check, so reading any
    /// of them before Awake throws a NullReferenceException; only Instance returns null instead.
    /// </summary>
    protected static Game s_instance = null;

    [SerializeField]
    [Comment("Determines compatability with Daily Challenges")]
    int m_dailyChallengeVersion;

    // Managers
    [SerializeField]
    EntityManager m_entitiesPrefab = null;

    /// <summary>
    /// Instantiated from m_entitiesPrefab during the load sequence and parented under this object;
    /// the Entities property returns null until then.
    /// </summary>
    EntityManager m_entities = null;

    /// <summary>
    /// Created from the "ui" resource late in the load sequence. CharactersAllowedToVocalise and
    /// the pause and focus paths read it through the UI property.
    /// </summary>
    UI m_ui = null;

    [SerializeField]
    GameCamera m_cameraPrefab = null;

    /// <summary>
    /// The camera is the first object the load sequence builds. ResetGamePositions and
    /// GetVolumeFalloff read its position.
    /// </summary>
    GameCamera m_camera = null;

    CharacterBase m_player = null;

    [SerializeField]
    Level m_levelPrefab = null;

    /// <summary>
    /// Built from m_levelPrefab only after the store, inventory and live events are initialised,
    /// because the selected theme is applied just before Level.Init.
    /// </summary>
    Level m_level = null;

    [SerializeField]
    SlowMoControl m_slowMo = null;

    [SerializeField]
    GameStateMachine m_gameState = null;

    [SerializeField]
    CustomCharacterManager m_customCharacters;

    [SerializeField]
    GameObject m_amazonGameCirclePrefab = null;

    [SerializeField]
    GameObject m_cafeBazaarCoreEventsPrefab = null;

    [SerializeField]
    GameObject m_cafeBazaarStoreEventsPrefab = null;

    [SerializeField]
    GameObject m_gameAnalyticsPrefab = null;

    [SerializeField]
    GDPRManager m_gdprManager = null;

    [SerializeField]
    Inventory m_inventory = null;

    [SerializeField]
    OfferManager m_offers = null;

    [SerializeField]
    OfferManager m_offersSubscription = null;

    [SerializeField]
    private int m_version;

    [SerializeField]
    Material m_spriteMaterial = null;

    [SerializeField]
    Material m_spriteMaterialChameleonPrefab = null;
    /// <summary>
    /// A runtime clone of the chameleon prefab material made in InitMaterials, so changes made
    /// through SpriteMaterialChameleon do not touch the shared asset.
    /// </summary>
    Material m_spriteMaterialChameleon = null;

    [SerializeField]
    StoreSettings m_storeSettings;

    [SerializeField]
    RateMeSettings m_rateUsStrings;

    [SerializeField]
    NewsClient m_news;

    internal NewsClient News
    {
        get { return m_news; }
    }


    /// <summary>
    /// Set by both Quit and OnApplicationQuit. Once it is set, OnApplicationFocus ignores focus
    /// changes, so the leave-app save and notifications do not run again during shutdown.
    /// </summary>
    bool m_quitting = false;

    public RateMeSettings RateUsStrings
    {
        get { return m_rateUsStrings; }
    }

    /// <summary>
    /// True when the saved last-played version differs from Application.version. It is reset at the
    /// start of each load sequence and is not serialized.
    /// </summary>
    [System.NonSerialized]
    bool m_newVersion = false;

    /// <summary>
    /// Drives CharactersAllowedToVocalise. Only OnCharacterTouch and HushCharacters write it,
    /// independently of m_lastTouchTime.
    /// </summary>
    float m_timeOfLastTouch;
    /// <summary>
    /// Seconds of no character touch after which characters stop vocalising.
    /// </summary>
    const float TIME_TILL_QUIET_TIME = 60;

    StoreManager m_storeManager = null;

    [SerializeField]
    EasterEggCode m_codeMatt = null;
    [SerializeField]
    EasterEggCode m_codeDean = null;

    /// <summary>
    /// Updated in Update on any frame with a touch or a held left mouse button. It starts at 0, so
    /// GetTimeSinceLastTouch returns the time since level load until the first touch.
    /// </summary>
    float m_lastTouchTime;
    [SerializeField]
    Material m_spriteMaterialSilouette = null;

    [SerializeField]
    ProtoNetSettings m_protonetSettings;

    [SerializeField]
    Scoreboard m_scoreboard;

    [SerializeField]
    ProtostarAdManager m_adManager;

    [SerializeField]
    MusicManager m_musicManagerPrefab = null;
    MusicManager m_musicManager = null;

    /// <summary>
    /// The following plain managers are constructed with this component but stay uninitialised
    /// until the load sequence calls their Init methods.
    /// </summary>
    LiveOps m_liveOps = new LiveOps();
    /// <summary>
    /// Points at either the native or the PlayFab service. It is set in InitGameServices and
    /// switched by EnablePlayfabGameServices.
    /// </summary>
    GameServices m_gameServices = null;
    GameServices m_gameServicesPlayfab = null;
    GameServices m_gameServicesNative = null;
    GameSave m_save = new GameSave();
    TimeManager m_timeManager = new TimeManager();
    DailyChallengeManager m_dailyChallenge = new DailyChallengeManager();
    ProtoPush m_protoPush = new ProtoPush();
    BackendManager m_backend = new BackendManager();
    Stats m_stats = new Stats();
    LiveEventManager m_liveEvents = new LiveEventManager();

    /// <summary>
    /// Gate for the update loops, focus handling, GetTimeSincePause and HasGameInitialised; set
    /// only at the end of SequenceLoad.
    /// </summary>
    bool m_isInited = false;

    const string SPLASH_SCREEN_PATH = "splashScreen";
    const string UI_PATH = "ui";
    const string PATH_MASTER_AUDIO = "MasterAudio";

    [SerializeField]
    RangeNormaliser m_soundFalloffMapping;

    bool m_gamePaused = false;
    /// <summary>
    /// Backend timestamp taken at the end of loading and again each time the app loses focus.
    /// GetTimeSincePause measures from it.
    /// </summary>
    System.DateTime m_timePaused;

    /// <summary>
    /// Keeps the total-characters leaderboard submission to at most one per run, even though both
    /// services report logins to OnLoginChanged.
    /// </summary>
    [System.NonSerialized]
    bool m_hasSubmittedTotalCharacters = false;

    /// <summary>
    /// Starts as an empty delegate so EnablePlayfabGameServices can invoke it without a null check
    /// when nothing has subscribed.
    /// </summary>
    public Action OnPrimaryGameServicesChange = () => { };


    /// <summary>
    /// Singleton instance of Game
    /// </summary>
    public static Game Instance
    {
        get { return s_instance; }
    }
    public int DailyChallengeVersion
    {
        get { return m_dailyChallengeVersion; }
    }

    public static GDPRManager GDPRManager
    {
        get { return s_instance.m_gdprManager; }
    }

    #region Small Manager Access Properties. Not in big list

    /// <summary>
	/// Custom Character (Custom Mode) Manager
	/// </summary>
	public static CustomCharacterManager CustomCharacters
    {
        get { return s_instance.m_customCharacters; }
    }

    public static DailyChallengeManager DailyChallengeManager
    {
        get { return s_instance.m_dailyChallenge; }
    }

    public static BackendManager Backend
    {
        get { return s_instance.m_backend; }
    }

    public static GameObject GameAnalyticsPrefab
    {
        get { return s_instance.m_gameAnalyticsPrefab; }
    }

    public static TimeManager TimeManager
    {
        get { return s_instance.m_timeManager; }
    }

    public static LiveOps LiveOps
    {
        get { return s_instance.m_liveOps; }
    }

    public static LiveEventManager LiveEvents
    {
        get { return s_instance.m_liveEvents; }
    }

    public bool NewVersion
    {
        get { return m_newVersion; }
    }

    public bool IsQuitting
    {
        get { return m_quitting; }
    }

    public bool CharactersAllowedToVocalise
    {
        get
        {
            // All three conditions must hold: no blocking dialog, not on the custom-mode recording
            // panel, and a character touch within 60 s. For example, with the last touch at 100 s,
            // 159 s gives 59 < 60 and is allowed, while 160 s is not.
            return !UI.IsDialogBlocking && (!State.CustomMode || !UI.Customize.IsOnRecordingPanel()) && (Time.timeSinceLevelLoad - m_timeOfLastTouch < TIME_TILL_QUIET_TIME);
        }
    }

    public void HushCharacters()
    {
        // Backdating the touch by exactly 60 s makes the difference equal 60, which fails the
        // strict < test at once. Characters stay quiet until the next OnCharacterTouch.
        m_timeOfLastTouch = Time.timeSinceLevelLoad - TIME_TILL_QUIET_TIME;
    }

    public void OnCharacterTouch()
    {
        m_timeOfLastTouch = Time.timeSinceLevelLoad;
    }

    /// <summary>
    /// SKU. ATM this is always google because we are currently not supporting amazon
    /// </summary>
    public string SKU
    {
        get { return "google"; }
    }

    public float GetTimeSinceLastTouch()
    {
        return Time.timeSinceLevelLoad - m_lastTouchTime;
    }

    public bool TestCode(CharacterBase character, MapDirection.Id direction, out bool advance)
    {
        // Only the two templates checked below have a code. For any other character, code stays
        // null, advance stays false and the method returns false.
        EasterEggCode code = null;
        advance = false;
        if (character.Template.Id == "matt")
        {
            code = m_codeMatt;
        }
        else if (character.Template.Id == "dean")
        {
            code = m_codeDean;
        }
        if (code.NotNull() == true)
        {
            // advance receives the result of feeding this direction to the code's Test.
            advance = code.Test(direction);
            // The transform happens only when the step was accepted, the whole code is complete
            // and a player exists. Resetting the code first lets it be entered again later.
            if (advance == true && code.IsComplete() == true && Player.NotNull() == true)
            {
                code.Reset();
                Player.EasterEggTransform(character.Template);
                character.ForceDetach();
                Sound.Play("characterRollover", 1f);
                return true;
            }
        }
        return false;
    }

    public bool TestCodeComplete(string templateId)
    {
        // Any template id without a code reports false.
        if (templateId == "matt")
        {
            return m_codeMatt.IsComplete();
        }
        else if (templateId == "dean")
        {
            return m_codeDean.IsComplete();
        }
        return false;
    }

    public static StoreManager StoreManager
    {
        get { return Instance.m_storeManager; }
    }

    public static Stats Stats
    {
        get { return Instance.m_stats; }
    }

    public Material SpriteMaterial
    {
        get { return m_spriteMaterial; }
    }

    public Material SpriteMaterialChameleon
    {
        get { return m_spriteMaterialChameleon; }
    }

    public Material SpriteMaterialSilouette
    {
        get { return m_spriteMaterialSilouette; }
    }

    public static MusicManager MusicManager
    {
        get { return Instance.m_musicManager; }
    }

    public static ProtostarAdManager AdManager
    {
        get { return s_instance.m_adManager; }
    }

    public static Scoreboard Scoreboard
    {
        get { return s_instance.m_scoreboard; }
    }

    public static GameServices GameServicesPlayfab
    {
        get { return Instance.m_gameServicesPlayfab; }
    }

    public static GameServices GameServices
    {
        get { return Instance.m_gameServices; }
    }

    public static GameServices GameServicesNative
    {
        get { return Instance.m_gameServicesNative; }
    }

    public void EnablePlayfabGameServices(bool enabled)
    {
        Debug.Log("EnablePlayfabGameServices " + enabled);
        // Switches only when the primary service is not already the requested one.
        if (enabled == true && m_gameServices == m_gameServicesNative)
        {
            m_gameServices = m_gameServicesPlayfab;
        }
        else if (enabled == false && m_gameServices != m_gameServicesNative)
        {
            m_gameServices = m_gameServicesNative;
        }

        // Fired on every call, even when the primary service did not change.
        OnPrimaryGameServicesChange();
    }

    public int Version
    {
        get { return m_version; }
    }

    public SlowMoControl SlowMoEffect
    {
        get { return m_slowMo; }
    }

    public static Inventory Inventory
    {
        get { return Instance.m_inventory; }
    }

    public static OfferManager Offers
    {
        get { return Instance.m_offers; }
    }

    public static ProtoPush PushManager
    {
        get { return s_instance.m_protoPush; }
    }

    /// <summary>
    /// The current player (will be null in the menus)
    /// </summary>
    public static CharacterBase Player
    {
        get { return s_instance.m_player; }
    }

    /// <summary>
    /// The save/load data manager
    /// </summary>
    public static GameSave Save
    {
        get { return s_instance.m_save; }
    }

    public static Level Level
    {
        get { return s_instance.m_level; }
    }

    public static GameCamera Camera
    {
        get { return s_instance.m_camera; }
    }

    public static GameStateMachine State
    {
        get { return s_instance.m_gameState; }
    }

    public static EntityManager Entities
    {
        get { return s_instance.m_entities; }
    }

    public static UI UI
    {
        get { return s_instance.m_ui; }
    }

    #endregion

    private void Awake()
    {
        // Set before anything else, so objects created during loading can use the static
        // accessors.
        s_instance = this;
        name = "game";

        InitGameSettings();
        // Init only starts the coroutine, so Awake returns long before the managers are ready.
        Init();
    }

    private void InitGameSettings()
    {
        Application.targetFrameRate = 60;
        Input.multiTouchEnabled = false;
    }

    public static bool HasGameInitialised
    {
        get { return s_instance.m_isInited; }
    }

    IEnumerator SequenceLoad()
    {
        // Each `yield return null` below hands control back for a frame so the splash can redraw.
        // The SetProgress values rise from 0 to 1 as fractions of the load.
        TeltaVanAnalytics.Init();
        m_camera = GameObject.Instantiate<GameCamera>(m_cameraPrefab);
        m_camera.name = m_cameraPrefab.name;
        m_camera.Init();

        UISplashScreen splash = GameObject.Instantiate<UISplashScreen>(Resources.Load<UISplashScreen>(SPLASH_SCREEN_PATH));
        splash.SetProgress(0);
        m_stats.Init(m_save.GetStringValue(GameSave.KeyString.STATS));
        yield return null;

        m_newVersion = false;
        m_save.Init();

        InitStringTable();

        m_timeManager.Init();

        TeltaVanAnalytics.PostInit();

        // The registered first-startup event makes OnFirstPlay run only once while the save
        // persists.
        if (m_save.FirstTimeEvents.IsTutorialEventRegistered("firstStartup") == false)
        {
            OnFirstPlay();
            m_save.FirstTimeEvents.RegisterTutorialEvent("firstStartup");
        }

        string lastPlayed = m_save.GetStringValue(GameSave.KeyString.LAST_PLAYED_VERSION);
        // For example, a saved "1.2" against a running "1.3" sets m_newVersion, stores "1.3", and
        // runs the inventory pre-init hook now. The post-init hooks run after the UI exists.
        if (lastPlayed != Application.version)
        {
            m_newVersion = true;
            m_save.SetStringValue(GameSave.KeyString.LAST_PLAYED_VERSION, Application.version);
            OnVersionUpdatePreInit();
        }
        TeltaVanAnalytics.PostInternetConnectionStatus();
        splash.SetProgress(0.05f);
        yield return null;

        m_customCharacters.PreInit();
        InitMaterials();
        m_liveOps.Init();
        // Resets the contiguous-sessions stat at the start of each launch.
        Game.Stats.SetStat("sessionsContiguous", 0, true);

        m_news.Init();

        splash.SetProgress(0.09f);
        yield return null;

        LeanTween.init();
        m_slowMo.Init();

        splash.SetProgress(0.11f);
        yield return null;

        m_gameState.Init();

        splash.SetProgress(0.14f);
        yield return null;

        NativeUtils.Init();

        m_entities = GameObject.Instantiate<EntityManager>(m_entitiesPrefab);
        m_entities.name = m_entitiesPrefab.name;
        m_entities.transform.parent = transform;

        m_entities.Init();
        splash.SetProgress(0.25f);
        yield return null;

        // The store is initialised before the inventory. Live events unlock trial items before
        // InitPostLiveEvents, so the inventory sees those unlocks.
        InitStore();
        m_inventory.Init();

        m_liveEvents.Init();
        m_liveEvents.UnlockTrialItems();

        m_inventory.InitPostLiveEvents();
        splash.SetProgress(0.3f);

        yield return null;

        m_offers.Init();

        InitGameServices();

        m_scoreboard.Init();

        splash.SetProgress(0.43f);
        yield return null;

        m_level = GameObject.Instantiate<Level>(m_levelPrefab);
        m_level.name = m_levelPrefab.name;
        // The selected theme is applied before Level.Init runs.
        m_inventory.SetThemeToSelected();
        m_level.Init();

        splash.SetProgress(0.5f);
        yield return null;

        m_dailyChallenge.Init();

        InitSound();

        splash.SetProgress(0.63f);
        yield return null;

        // The UI prefab is loaded on one frame and instantiated on the next.
        UI uiPrefab = Resources.Load<UI>(UI_PATH);

        splash.SetProgress(0.7f);
        yield return null;
        m_ui = GameObject.Instantiate<UI>(uiPrefab);

        m_ui.Init();

        splash.SetProgress(0.8f);

        yield return null;

        // Runs after the UI is created, so its text can be localised.
        StringTable.LocaliseAll();

        splash.SetProgress(0.85f);
        yield return null;

        m_customCharacters.Init();

        InitAds();

        splash.SetProgress(0.98f);

        yield return null;

        // The title screen is shown and the version post-init hooks run only after the UI, level
        // and daily challenge are ready.
        UI.ToTitle();
        Level.PostInit();

        if (m_newVersion == true)
        {
            OnVersionUpdatePostInit();
        }

        CloudInit();

        m_backend.Init();

        m_protoPush.Init();

        m_liveEvents.PostInit();
        UI.Title.ShowFrenzy(LiveEvents.IsFrenzyActive());

        // While a frenzy event is active, the in-game score panel is hidden entirely.
        if (LiveEvents.IsFrenzyActive() == true)
        {
            UI.InGame.HideEntireScorePanel();
        }

        // Music starts one second later, through LeanTween rather than this coroutine.
        LeanTween.delayedCall(1f, StartMusic);

        // Baseline for GetTimeSincePause until the app first loses focus.
        m_timePaused = Backend.GetNow();

        // From here on, Update, LateUpdate and the focus handlers start working.
        m_isInited = true;


        splash.SetProgress(1f);
        // Waits for the duration returned by the splash fade before destroying it.
        yield return new WaitForSeconds(splash.ToWhite());
        DestroyImmediate(splash.gameObject);

        m_ui.DoInitialFade();

        // Runs after the splash is destroyed, so its assets can be released too.
        Resources.UnloadUnusedAssets();

        yield return null;
    }

    private void Init()
    {
        StartCoroutine(SequenceLoad());
    }

    private void InitMaterials()
    {
        m_spriteMaterialChameleon = Instantiate<Material>(m_spriteMaterialChameleonPrefab);
    }

    private void OnVersionUpdatePreInit()
    {
        m_inventory.OnVersionUpdatePreInit();
    }

    /// <summary>
    /// Forwards the pause state to the IronSource ad SDK even before loading finishes.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        IronSource.Agent.onApplicationPause(pauseStatus);
    }

    public void OnVersionUpdatePostInit()
    {
        // Setting the status back to REMIND makes the rate-us prompt eligible again after an
        // update.
        Save.SetIntValue(GameSave.KeyInt.RATE_US_STATUS, (int)DialogResult.REMIND); // Always show rate us dialog if they celebrate a new version
        NativeUtils.SetRateUsReminder();

        m_inventory.OnVersionUpdatePostInit();
        m_offers.OnVersionUpdate();
    }

    private void CloudInit()
    {
        GoogleSaveManager.Init();
    }

	private void InitStore()
	{
		// The store is always the Google Play implementation.
		m_storeManager = new StoreManagerGooglePlay();

        m_storeManager.Init(m_storeSettings);
    }

    private void InitSound()
    {
        // MasterAudio is instantiated from Resources and renamed to the resource path. Re-applying
        // the stored SFX setting then makes the new instance match it.
        MasterAudio ma = GameObject.Instantiate<MasterAudio>(Resources.Load<MasterAudio>(PATH_MASTER_AUDIO));
        ma.name = PATH_MASTER_AUDIO;
        Sound.SetSFXEnabled(Sound.IsSFXEnabled());
        m_musicManager = GameObject.Instantiate<MusicManager>(m_musicManagerPrefab);
    }

    private void StartMusic()
    {
        MusicManager.PlayMusic("songAmbient");
    }

	private void InitStringTable()
	{
		StringTable.Init();
	}

    void InitAds()
    {
        // The provider is registered before Init so the ad manager has it when it initialises.
        m_adManager.RegisterAdProvider(new AdProviderIronSource());
        m_adManager.Init();
    }

    void InitGameServices()
    {
        // Both services are created and report login changes to OnLoginChanged. Native is the
        // primary until EnablePlayfabGameServices switches it.
        m_gameServicesNative = new GameServicesGPGS();
        m_gameServicesNative.Init();

        m_gameServicesPlayfab = new GameServicesPlayfab();
        m_gameServicesPlayfab.Init();
        m_gameServicesPlayfab.OnLoginChanged += OnLoginChanged;
        m_gameServicesNative.OnLoginChanged += OnLoginChanged;
        m_gameServices = m_gameServicesNative;
    }

    #region Update
    private void LateUpdate()
    {
        if (m_isInited == true)
        {
            m_camera.LateUpdateCamera();
            Level.LateUpdateLevel();	// For some reason this needs to be on late update otherwise there is flicker when shifting to the right.
        }
    }

    private void Update()
    {
        // Nothing ticks until the load sequence finishes, because several of these managers are
        // null or uninitialised before then.
        if (m_isInited == true)
        {

            // Process Live Events Every Frame
            if (m_liveEvents.NotNull() == true)
            {
                LiveEvents.UpdateEvents(false);
            }

            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                m_lastTouchTime = Time.timeSinceLevelLoad;
            }

            // Slow-motion receives the pause flag every frame, so SetGamePaused also affects the
            // time scale.
            m_slowMo.UpdateTimeScale(m_gamePaused);
            // The game state machine advances only outside the menus.
            if (UI.InMenus == false)
            {
                m_gameState.UpdateFSM();
            }

            m_offers.UpdateOffers();

            m_storeManager.UpdateStore();

            // Both services are ticked every frame, whichever one is currently primary.
            m_gameServicesPlayfab.UpdateService(State.IsPlaying);
            m_gameServicesNative.UpdateService(State.IsPlaying);

            m_adManager.UpdateAds(State.IsPlaying);
            m_backend.UpdateBackend();

            m_dailyChallenge.UpdateManager();

            m_inventory.UpdateInventory();

            m_news.Update();

            UpdateSound();

            m_timeManager.UpdateTime();

            if (m_protoPush.NotNull() == true)
            {
                m_protoPush.Update();
            }
        }
    }
    private void UpdateSound()
    {
        // Music is muted whenever the ad manager asks for audio suppression and unmuted otherwise.
        m_musicManager.Mute = AdManager.ShouldSuppressAudio();
    }

    #endregion

    internal void SetPlayer(CharacterBase player)
    {
        m_player = player;
    }

    internal string GetSelectedCharacter()
    {
        // Falls back to "monkey" when the saved id is not unlocked or is empty.
        string selected = Save.GetStringValue(GameSave.KeyString.SELECTED_CHAR);

        if (Inventory.IsCharacterUnlocked(selected) == false)
        {
            selected = "monkey";
        }

        if (selected.NotNullOrEmpty() == false)
        {
            selected = "monkey";
        }

        return selected;
    }

    public void SetSelectedCharacter(string charId)
    {
        Save.SetStringValue(GameSave.KeyString.SELECTED_CHAR, charId);
    }

    public void ResetGamePositions()
    {
        if (Player != null)
        {
            // The camera is shifted by -y - 10; for example, a camera at y = 250 gives -260. The
            // same offset goes to the background panels so they stay aligned with the camera.
            float ydist = -Camera.Position.y;
            ydist -= 10;

            Camera.ShiftPosition(ydist);
            Level.ShiftBackgroundPanels(ydist);
        }
    }

    public void OnApplicationFocus(bool focus)
    {
        // Focus changes are ignored until loading ends and once quitting has begun.
        if (m_isInited == true && !m_quitting)
        {
            if (focus == true)
            {
                OnReturningToApp();
            }
            else
            {
                OnLeavingApp();
            }
        }
    }

    void OnLeavingApp()
    {
        if (m_isInited == false)
        {
            return;
        }

        // Records the leave time for GetTimeSincePause, then notifies offers and live events,
        // refreshes local notifications and saves before the ad manager is told.
        m_timePaused = Backend.GetNow();
        Offers.OnLeavingApp();
        LiveEvents.OnLeavingApp();

        if (PushManager.NotNull() == true)
        {
            PushManager.UpdateLocalNotifications();
        }

        SaveData();
        AdManager.LeaveApp();
    }

    void OnReturningToApp()
    {
        if (m_isInited == false)
        {
            return;
        }

        // Reset contiguous sessions counter to 0. If user returns without a tick, this
        // is appropriate sign that no more sessions happened within the same user session
        Game.Stats.SetStat("sessionsContiguous", 0, true);

        // SetGamePaused(true) acts only in normal or daily challenge mode while playing, so
        // returning elsewhere just notifies the backend, the current state and ads.
        Backend.OnReturnToApp();
        SetGamePaused(true);
        State.CurrentState.OnReturnToApp();
        AdManager.ReturnToApp();
    }

    public void Quit()
    {
        Debug.Log("OnApplicationQuit");
        if (PushManager.NotNull() == true)
        {
            PushManager.UpdateLocalNotifications();
        }

        // Data is saved first. Application.Quit is then deferred by 0.1 s through LeanTween, with
        // m_quitting set so focus loss in the meantime is ignored.
        SaveData();

        m_quitting = true;
        float quitDelay = 0.1f;
        LeanTween.delayedCall(quitDelay, Application.Quit);
    }

    public void OnApplicationQuit()
    {
        m_quitting = true;
        // Pending tweens are cancelled, then the managers that own resources are destroyed.
        LeanTween.cancelAll(false);
        m_inventory.Destroy();
        m_offers.Destroy();
        m_storeManager.Destroy();
        Replays.Destroy();
        m_protoPush.Destroy();
    }

    public void SaveData(bool forceWrite = false)
    {
        // Writes the inventory, the serialized stats and the first-time events into the save. Only
        // forceWrite == true triggers ForceWrite.
        m_inventory.Save();
        m_save.SetStringValue(GameSave.KeyString.STATS, m_stats.GetSaveString());
        m_save.SaveFirstTimeEvents();

        if (forceWrite == true)
        {
            m_save.ForceWrite();
        }
    }

    public static void OpenFeedbackPage()
    {
    }

    public void OnFirstPlay()
    {
        // First-launch defaults: a rate-us reminder, with music, SFX and head start enabled.
        NativeUtils.SetRateUsReminder();
        Save.SetIntValue(GameSave.KeyInt.OPTION_ENABLED_MUSIC, 1);
        Save.SetIntValue(GameSave.KeyInt.OPTION_ENABLED_SFX, 1);
        Save.SetIntValue(GameSave.KeyInt.OPTION_ENABLED_HEAD_START, 1);

        string languageCode = NativeUtils.GetAndroidDeviceLanguage();
        Debug.Log("Application First Start : Detected language code as : " + languageCode);

        // Set the language based on android device language. Assume/assert that the GetLanguageFromCode function is mapping the ISO 639-2 codes to the DESCRIPTORS
        if (languageCode.NotNullOrEmpty() == true)
        {
            LocalizationManager.SetLanguageAndCode(LocalizationManager.GetLanguageFromCode(languageCode), languageCode);
        }

        // Analytics receives the starting language whether or not a device language code was
        // found.
        TeltaVanAnalytics.PostStartingLanguage();
    }

    internal float GetVolumeFalloff(float worldYPos)
    {
        // The input to the mapping is the vertical distance to the camera. For example, a sound at
        // y = 30 with the camera at y = 10 maps 20.
        return m_soundFalloffMapping.GetOutput((worldYPos - Game.Camera.Position.y).Abs());
    }

    //--------------------------------------------
    //		Returns 0 if game hasn't initialised yet
    //--------------------------------------------
    public TimeSpan GetTimeSincePause()
    {
        if (m_isInited == true)
        {
            // Time since the last leave-app timestamp, or since loading ended if the app has not
            // yet lost focus.
            return Backend.GetNow() - m_timePaused;
        }
        return new TimeSpan(0);
    }

    /// <summary>
    /// Pauses or unpauses the game while playing in normal or daily challenge mode
    /// </summary>
    internal void SetGamePaused(bool paused)
    {
		// Other modes ignore pause requests entirely.
		if (State.NormalMode == false && State.DailyChallengeMode == false)
		{
			return;
		}

		// When not playing, when a frenzy is active or when no player exists, nothing changes,
		// including m_gamePaused.
		if (State.IsPlaying == true && !LiveEvents.IsFrenzyActive() && Player != null)
        {
            UI.SetPaused(paused);
            if (paused == true)
            {
                MasterAudio.PauseEverything();
                m_musicManager.Quiet = true;
            }
            else
            {
                MasterAudio.UnpauseEverything();
                m_musicManager.Quiet = false;
            }

            m_gamePaused = paused;
        }
    }

    internal bool HasRandomCharacterSelected()
    {
        string character = GetSelectedCharacter();

        // The "magicOrb" character id stands for random selection.
        return character == "magicOrb";
    }

    void OnLoginChanged(GameServices service)
    {
        // The count submitted is the number of unlocked non-premium characters. Only the first
        // logged-in service to report sends it.
        int total = Inventory.GetNumUnlockedNonPremium();
        if (service.IsLoggedIn() == true && m_hasSubmittedTotalCharacters == false)
        {
            m_hasSubmittedTotalCharacters = true;
            service.SubmitScore(total, GameServicesDefines.Leaderboards.TOTAL_CHARACTERS);
        }
    }

    /// <summary>
    /// Returns true if we are allowed to share
    /// </summary>
    /// <returns></returns>
    internal bool AndroidAllowSharing()
    {
        // Sharing is allowed only on Android SDK levels below 26.
        return NativeUtils.GetAndroidSDKLevel() < 26;
    }

    /// <summary>
    /// Returns true if device can detect an internet connection
    /// </summary>
    /// <returns></returns>
    public static bool IsOnline()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }


    #region Static Functions

    /// <summary>
    /// Spawns a character
    /// </summary>
    internal static CharacterBase SpawnCharacter(string characterId, Vector3 pos)
    {
        EntityBase ent = null;
        // A custom-character template with this id takes precedence over the standard character
        // template.
        if (Entities.HasTemplate("characterCustom", characterId) == true)
        {
            ent = Entities.Spawn("characterCustom", characterId, pos);
        }
        else
        {
            ent = Entities.Spawn("character", characterId, pos);
        }

        // The `as` cast yields null if the spawned entity is not a CharacterBase.
        return ent as CharacterBase;
    }

    internal static void SwitchPlayerCharacter(CharacterTemplate newCharacter)
    {
        // With no current player, the method does nothing beyond the null check.
        CharacterBase player = Instance.m_player;
        if (newCharacter == null)
        {
            Debug.LogError("SwitchPlayerCharacter: newCharacter is nuull");
            return;
        }
        if (player != null)
        {
            // Velocity, position and grab node are captured before Despawn. The new character
            // appears at the same spot, keeps its momentum and reattaches to the node it was
            // holding.
            Vector2 vel = player.Rigidbody.velocity;
            Vector2 pos = player.Rigidbody.position;
            GrabNode grabNode = player.Node;
            player.Despawn();
            Instance.m_player = null;

            player = SpawnCharacter(newCharacter.Id, pos);
            Inventory.SetLastUsedCharacter(newCharacter);
            player.Rigidbody.velocity = vel;
            if (grabNode.NotNull() == true)
            {
                player.ForceAttach(grabNode);
            }
            Instance.SetPlayer(player);
        }
    }

    #endregion
}
