using UnityEngine;
using PlayFab.ClientModels;
using TMPro;
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using static GameServices;
#if UNITY_IOS
using UnityEngine.SocialPlatforms.GameCenter;
#endif

public class UILeaderboard : MonoBehaviour
{
    static System.Text.StringBuilder m_timeBuilder = new StringBuilder();
    private const float CHALLENGE_STATS_REFRESH_TIME = 60f;

    [SerializeField] private Transform m_entriesContainer = null;
    [SerializeField] private ScrollRect m_entriesScroller = null;
    [SerializeField] private UILeaderboardEntry m_leaderboardPrefab = null;
    [SerializeField] private UILeaderboardEntry m_worldLeaderboardPrefab = null;
    [SerializeField] private Transform m_addFriends = null;
    [SerializeField] private Transform m_facebookLogin = null;
    [SerializeField] private Transform m_loading = null;
    [SerializeField] private Text m_loadingText = null;
    [SerializeField] private GameObject m_error = null;
    [SerializeField] private Text m_errorText = null;
    [SerializeField] private GameObject m_loginInfo = null;
    [SerializeField] private UIFriendProfile m_friendProfile;
    [SerializeField] private UIPlayerProfile m_playerProfile;
    [SerializeField] private UIWorldInfo m_worldInfo;
    [SerializeField] private GameObject m_lockedInfo;
    [SerializeField] private GameObject m_serverConnectRequiredInfo;
    [SerializeField] private GameObject m_ageConsentRequiredInfo;
    [SerializeField] private GameObject m_lock;
    [SerializeField] private UIGeneralInfo m_generalInfo;
    [SerializeField] private UILoginIncentive m_loginIncentive = null;
    [SerializeField] private UIChallengeTutorial m_tutorialInfo = null;
    [SerializeField] private UIButton m_generalInfoButton;
    [SerializeField] private GameObject m_generalInfoPulse;

    [SerializeField] private Text m_lockedRequirementText = null;
    [SerializeField] private Text m_lockedRemainingText = null;
    [SerializeField] private Sprite m_crownIcon = null;
    public UIPlayerProfile PlayerProfile => m_playerProfile;
    public UIGeneralInfo GeneralInfo => m_generalInfo;
    public Sprite CrownIcon => m_crownIcon;

    private StateType m_state;
    public enum StateType
    {
        NONE,
        LOGIN,
        LEADERBOARD,
        INFO_PANEL,
        ERROR,
        BUSY
    };
    string m_currentError;
    private LeaderboardBase m_friendScores;
    private List<UILeaderboardEntry> m_leaderboardEntries = new List<UILeaderboardEntry>();

    [SerializeField] private Sprite m_worldBeatenIcon = null;
    [SerializeField] private Sprite m_unknownIcon = null;
    public Sprite WorldBeatenIcon => m_worldBeatenIcon;
    public Sprite UnknownIcon => m_unknownIcon;

    private float m_worldScoreRefreshTicker;
    public float WorldScoreRefreshTicker
    {
        get => m_worldScoreRefreshTicker;
        set => m_worldScoreRefreshTicker = value;
    }

    internal void Init()
    {
        m_friendScores = null;

        Game.Instance.OnPrimaryGameServicesChange += OnPrimaryGameServicesChange;
        m_state = StateType.NONE;
        Game.Backend.m_onFacebookLoginComplete += OnFacebookConnected;
        Game.DailyChallengeManager.OnChallengeError += OnChallengeError;
        Game.Backend.OnLoggedInSuccessfully += OnPlayfabLogin;
    }

    internal void SetUpScreen(bool firstEntry = false)
    {
        if (m_friendScores.IsNull())
        {
            CreateLeaderboard();
        }

        if (firstEntry)
            m_state = StateType.NONE;
        // Make sure our score is up to date on the leaderboard
        if (Game.DailyChallengeManager.IsCompleted())
        {
            m_friendScores.SetFloatingPlayerScore(Game.DailyChallengeManager.GetBestScore(), Game.Backend.UserId, Game.Backend.PlayerDisplayName, Game.Backend.PlayerPic());
        }
        HideAllPanels();

        // check enabled (consent UI only available when we're connected)
        if (!Game.DailyChallengeManager.IsModeEnabled())
        {
            ToLocked();
        }
        else if (Game.GDPRManager.IsUserInEU() && Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.BELOW_16)
        {
            // If the user is in the EU and hasn't consented to play the Daily challenge, show the consent screen.
            ToAgeConsentDeclined();
        }
        else if (Game.GDPRManager.IsUserInEU() && Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.UNREQUESTED)
        {
            // If the user is in the EU and they haven't seen the screen yet, show them the consent screen.
            ToAgeConsentUnrequested();
        }
        else if (Game.GDPRManager.IsUserInEU() && (Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.DECLINED || Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.UNREQUESTED))
        {
            ToServerConnectDeclined();
        }
        else if (Game.DailyChallengeManager.NeedToAwardStar)
        {
            ToPlayerProfile();
        }
        else if (Game.DailyChallengeManager.NeedToAwardBeatWorldBest)
        {
            ToWorldInfo();
        }
        else if (!Game.IsOnline())
        {
            ToError("GAME/DAILY_OFFLINE");
        }
        else if (Game.DailyChallengeManager.ErrorGettingChallenge)
        {
            ToError("GAME/DAILY_FETCH_ERROR");
        }
        else if (!Game.DailyChallengeManager.IsModeReady())
        {
            ToBusy(TermDefines.FETCHING_CHALLENGE);
        }
        else if (!Game.DailyChallengeManager.IsValidVersion())
        {
            ToError("GAME/DAILY_LB_ERROR_VERSION");
        }
        else if (Game.Backend.IsLoggingIn() || Game.Backend.IsConnecting())
        {
            ToBusy(TermDefines.FETCHING_CHALLENGE);
        }
        else if (!Game.DailyChallengeManager.HasSeenChallenge())
        {
            ToNewChallenge();
        }
        else
        {
            if (Game.Backend.IsLoggedInAndOnFacebook())
            {
                if (m_friendScores == null)
                {
                    CreateLeaderboard();
                    RefreshLeaderBoard();
                }
                else if (m_friendScores.Loadstate == LeaderboardBase.LoadResult.LOADING)
                {
                    ToBusy(TermDefines.LOADING_LEADERBOARD);
                }
                else
                {
                    RefreshLeaderBoard();
                }
            }
            else
            {
                ToLeaderboard();
            }
            if (Game.State.CurrentState.SettleConditionMet())
            {
                Game.UI.ChallengeTitle.HideDarkness();
                if (Game.Player == null)
                {
                    Game.State.CurrentState.SpawnPlayer();
                }
            }
        }
    }

    public bool AllowStateChange()
    {
        if (m_state == StateType.NONE || m_state == StateType.LEADERBOARD || m_state == StateType.BUSY)
        {
            if (Game.State.IsReady)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Refreshes the backend leaderboard scores and updates the screen
    /// </summary>
    public void RefreshLeaderBoard()
    {
        if (m_friendScores.NotNull() && Game.DailyChallengeManager.IsModeReady())
        {
            var lr = m_friendScores.RefreshScores();
            if (AllowStateChange())
            {
                switch (lr)
                {
                    case LeaderboardBase.LoadResult.LOADING:
                        ToBusy(TermDefines.LOADING_LEADERBOARD);
                        break;
                    case LeaderboardBase.LoadResult.LOADED:
                    case LeaderboardBase.LoadResult.LOADED_CACHED:
                        ToLeaderboard();
                        break;
                    case LeaderboardBase.LoadResult.NONE:
                    case LeaderboardBase.LoadResult.EMPTY:
                        ToLeaderboard();
                        break;
                    case LeaderboardBase.LoadResult.FAILED:
                        ToError("GAME/DAILY_LB_ERROR");
                        break;
                    case LeaderboardBase.LoadResult.OFFLINE:
                        ToError("GAME/DAILY_OFFLINE");
                        break;
                    case LeaderboardBase.LoadResult.UNAUTHORISED:
                        ToError("GAME/DAILY_LB_ERROR");
                        break;
                    default:
                        Debug.LogError("RefreshLeaderBoard Unexpected Result " + lr.ToString());
                        break;
                }
            }
            else
            {
                if (m_state == StateType.NONE) //we are waiting somewhere else in the game
                {
                    ToLeaderboard(); // so update whenever we can
                }
            }
        }
        else
        {
            Debug.LogError("Dont call RefreshLeaderBoard if not ready");
        }
    }

    private void HideAllPanels()
    {
        m_entriesContainer.gameObject.SetActive(false);
        m_friendProfile.gameObject.SetActive(false);
        m_playerProfile.gameObject.SetActive(false);
        m_worldInfo.gameObject.SetActive(false);
        m_error.SetActive(false);
        m_loginInfo.SetActive(false);
        m_addFriends.gameObject.SetActive(false);
        m_lockedInfo.SetActive(false);
        m_loading.gameObject.SetActive(false);
        m_generalInfo.gameObject.SetActive(false);
        m_tutorialInfo.gameObject.SetActive(false);
        m_loginIncentive.gameObject.SetActive(false);
        m_serverConnectRequiredInfo.SetActive(false);
        m_ageConsentRequiredInfo.SetActive(false);

        m_generalInfoButton.Init();
        m_generalInfoButton.DisableButton();
    }

    public void FillOutLeaderboard(bool refresh)
    {
        if (refresh)
        {
            DestroyEntries();
            AddScores();
        }
        ShowEntries();
    }

    /// <summary>
    /// Fills out the leaderboard with the top scoring friends
    /// </summary>
    private void AddScores()
    {
        List<FriendInfo> noScoreFriends = new List<FriendInfo>();
        int numRows = 0;
        int playerIndex = -1;
        if (m_friendScores.NotNull())
        {
            numRows = m_friendScores.GetNumRows();
            playerIndex = m_friendScores.GetPlayerIndex();
        }

        //Try and find facebook friends of the player
        Game.Backend.GetNonScoredFriends(m_friendScores, noScoreFriends);

        long worldScore = -1;
        DailyChallengeManager.DailyChallengeStats stats = Game.DailyChallengeManager.GetCurrentChallengeStats();
        if (stats.NotNull())
        {
            worldScore = CharacterDefines.EncodeScore(Game.DailyChallengeManager.GetCurrentWorldScore(), 0, HatDefines.HatId.NONE);
            if (worldScore <= 0)
            {
                worldScore = -1;
            }
        }

        int ct = 0;
        int i = 0;
        for (; i < numRows; i++)
        {
            var row = m_friendScores.GetRow(i);
            if (row.Score > worldScore)
            {
                break;
            }
            UILeaderboardEntry entry = Instantiate(m_leaderboardPrefab);
            entry.GetComponent<RectTransform>().SetParent(m_entriesContainer, false);
            entry.Backing.SetActive((ct & 1) == 0);
            entry.SetInfo(this, row, ct == playerIndex);
            m_leaderboardEntries.Add(entry);
            ct++;
        }

        UILeaderboardEntry worldEntry = Instantiate(m_worldLeaderboardPrefab);
        worldEntry.GetComponent<RectTransform>().SetParent(m_entriesContainer, false);
        var worldRow = new LeaderboardBase.GameServicesLeaderboardRow(ct, String.Empty, StringTable.Localise(TermDefines.WORLD_AVERAGE), worldScore, null);
        worldEntry.SetInfo(this, worldRow, false, true);
        m_leaderboardEntries.Add(worldEntry);
        ct++;

        for (; i < numRows; i++)
        {
            var row = m_friendScores.GetRow(i);
            UILeaderboardEntry entry = Instantiate(m_leaderboardPrefab);
            entry.GetComponent<RectTransform>().SetParent(m_entriesContainer, false);
            entry.Backing.SetActive((ct & 1) == 0);
            entry.SetInfo(this, row, i == playerIndex);
            m_leaderboardEntries.Add(entry);
            ct++;
        }
        if (!Game.DailyChallengeManager.IsCompleted())
        {
            //Add the current player's score to the bottom of the list
            UILeaderboardEntry playerEntry = Instantiate(m_leaderboardPrefab);
            playerEntry.GetComponent<RectTransform>().SetParent(m_entriesContainer, false);
            playerEntry.Backing.SetActive((ct & 1) == 0);
            var playerRow = new LeaderboardBase.GameServicesLeaderboardRow(ct, Game.Backend.UserId, Game.Backend.PlayerDisplayName, -1, Game.Backend.PlayerPic());
            playerEntry.SetInfo(this, playerRow, true);
            m_leaderboardEntries.Add(playerEntry);
            ct++;
        }

        for (i = 0; i < noScoreFriends.Count; ++i)
        {
            UILeaderboardEntry entry = Instantiate(m_leaderboardPrefab);
            entry.GetComponent<RectTransform>().SetParent(m_entriesContainer, false);
            entry.Backing.SetActive((ct & 1) == 0);
            LeaderboardBase.GameServicesLeaderboardRow row = new LeaderboardBase.GameServicesLeaderboardRow(ct, noScoreFriends[i].FriendPlayFabId, noScoreFriends[i].FacebookInfo.FullName, -1, Game.Backend.GetFriendPic(noScoreFriends[i].FriendPlayFabId));
            entry.SetInfo(this, row);
            m_leaderboardEntries.Add(entry);
            ct++;
        }
    }

    private void DestroyEntries()
    {
        for (int i = 0; i < m_leaderboardEntries.Count; i++)
        {
            if (m_leaderboardEntries[i] != null)
            {
                Destroy(m_leaderboardEntries[i].gameObject);
            }
        }
        m_leaderboardEntries.Clear();
    }

    public void ShowEntries()
    {
        if (m_leaderboardEntries != null)
        {
            for (int i = 0; i < m_leaderboardEntries.Count; i++)
            {
                if (m_leaderboardEntries[i] != null)
                {
                    m_leaderboardEntries[i].gameObject.SetActive(true);
                }
            }
        }

        if (Game.Backend.IsLoggedInAndOnFacebook())
        {
            m_addFriends.gameObject.SetActive(true);
            m_facebookLogin.gameObject.SetActive(false);

            //Make sure add friends is last so it is on top
            m_addFriends.SetAsLastSibling();
        }
        else
        {
            // We reset our leaderboard scroller when we aren't connected to facebook so
            // that we can look at it and see the blacked out scores
            ResetLeaderboardScroller();
            m_addFriends.gameObject.SetActive(false);
            m_facebookLogin.gameObject.SetActive(false);
        }

        m_entriesScroller.vertical = Game.Backend.IsLoggedInAndOnFacebook();
        m_entriesContainer.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        Game.Backend.OnFriendPicLoaded += OnFriendPicLoaded;
        Game.Backend.OnFriendListLoaded += OnFriendListLoaded;
        Game.Backend.OnFetchChallengeStatsCallback += OnChallengeStatsUpdated;
    }

    private void ToNewChallenge()
    {
        if (Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.SEEN_DAILY_TUTORIAL))
        {
            ToGeneralInfo(true);
            Game.UI.ChallengeTitle.ShowDarkness();
        }
        else
        {
            ToLocked(false);
            Game.Entities.SpawnParticle(ParticleDefines.LOCK_BUILDUP, m_lock.transform.position);
            m_lock.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            LeanTween.delayedCall(1f, DoUnlockEffect);
            LeanTween.delayedCall(3f, ShowTutorial);
        }
    }

    private void DoUnlockEffect()
    {
        Sound.Play(SoundDefines.UNLOCK_DAILY_STAR);
        LeanTween.scale(m_lock, new Vector3(1.2f, 1.2f, 1f), 2).setEase(LeanTweenType.easeOutSine);
    }

    private void ShowTutorial()
    {
        m_tutorialInfo.gameObject.SetActive(true);
        m_lockedInfo.SetActive(false);
        Game.Entities.SpawnParticle(ParticleDefines.DAILY_STAR_GET, this.transform.position);
        Game.UI.ChallengeTitle.ShowTutorial();
        Sound.Play(SoundDefines.DAILY_STAR_STING_0);
        m_state = StateType.INFO_PANEL;
    }

    private void ToLocked(bool allowPlayerGrabbing = true)
    {
        m_lockedInfo.SetActive(true);

        var localisedText = StringTable.Localise("GAME/UNLOCK_CHALLENGE_REQUIREMENT");
        if (localisedText.NotNullOrEmpty())
            m_lockedRequirementText.text = string.Format(localisedText, DailyChallengeManager.CHARACTERS_TO_UNLOCK);

        localisedText = StringTable.Localise("GAME/UNLOCK_CHALLENGE_REMAINING");
        if (localisedText.NotNullOrEmpty())
            m_lockedRemainingText.text = string.Format(localisedText, Mathf.Clamp(DailyChallengeManager.CHARACTERS_TO_UNLOCK - Game.Inventory.GetNumUnlockedNonPremium(), 0, DailyChallengeManager.CHARACTERS_TO_UNLOCK));

        Game.UI.ChallengeTitle.ShowLockedInfo(allowPlayerGrabbing);
        m_state = StateType.INFO_PANEL;
    }

    private void ToServerConnectDeclined()
    {
        Game.UI.ChallengeTitle.ShowLockedInfo();
        m_serverConnectRequiredInfo.SetActive(true);
        m_state = StateType.INFO_PANEL;
    }

    private void ToAgeConsentDeclined()
    {
        Game.UI.ChallengeTitle.ShowLockedInfo();
        m_ageConsentRequiredInfo.SetActive(true);
        m_state = StateType.INFO_PANEL;
    }

    private void ToAgeConsentUnrequested()
    {
        Game.UI.ChallengeTitle.ShowLockedInfo();
        m_ageConsentRequiredInfo.SetActive(true);
        m_state = StateType.INFO_PANEL;

        Game.UI.Dialog.ShowFeatureConsentScreen("GAME/GDPR_CONFIRM_AGE", null, null, null, null, UIDialog.LocaliseFlags.ALL, UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly));
    }

    private void CreateLeaderboard()
    {
        m_friendScores = Game.GameServicesPlayfab.CreateLeaderboard();
        m_friendScores.Init(GameServicesDefines.Leaderboards.DAILY_CHALLENGE, UserScope.FriendsOnly, TimeScope.Today);
        m_friendScores.OnRefreshResult += OnLeaderboardLoadstateChanged;
    }

    private void GameServices_OnLoginChanged()
    {
        if (m_state == StateType.LEADERBOARD || m_state == StateType.BUSY)
        {
            RefreshLeaderBoard();
        }
    }

    public void OnDisable()
    {
        m_state = StateType.NONE;
        Game.Backend.OnFriendPicLoaded -= OnFriendPicLoaded;
        Game.Backend.OnFriendListLoaded -= OnFriendListLoaded;
        Game.Backend.OnFetchChallengeStatsCallback -= OnChallengeStatsUpdated;
    }

    private void ToBusy(string info)
    {
        m_state = StateType.BUSY;
        HideAllPanels();
        m_timeInBusy = 0;
        if (m_loadingText != null)
            m_loadingText.SetLocalisionTerm(info);
        m_loading.gameObject.SetActive(true);
        Game.UI.ChallengeTitle.ShowWait();
    }

    private void ToLeaderboard()
    {
        m_state = StateType.LEADERBOARD;

        HideAllPanels();
        m_generalInfoButton.EnableButton();
        FillOutLeaderboard(true);
        Game.UI.ChallengeTitle.ShowChallengeName();
        Game.DailyChallengeManager.UpdateWorldScore();
    }

    public void ShowFriendProfile(string playerId, long rawScore, UIFriendProfile.ModeType mode)
    {
        if (!m_friendProfile.gameObject.activeSelf)
        {
            m_state = StateType.INFO_PANEL;
            HideAllPanels();
            m_friendProfile.Show(playerId, rawScore, mode);
        }
    }

    private void ToLoginIncentive()
    {
        m_state = StateType.INFO_PANEL;
        m_loginIncentive.gameObject.SetActive(true);
    }

    public void ToPlayerProfile()
    {
        m_state = StateType.INFO_PANEL;
        HideAllPanels();
        m_playerProfile.Show();
    }

    private void ToError(string error)
    {
        HideAllPanels();
        m_error.SetActive(true);
        m_errorText.SetLocalisionTerm(error);
        Game.UI.ChallengeTitle.TurnOnDarkness(true);
        m_state = StateType.ERROR;
        Game.UI.ChallengeTitle.ShowError();
        m_currentError = error;
        if (Game.Player == null)
        {
            Game.State.CurrentState.SpawnPlayer();
        }
    }

    public void OnPressCloseProfile()
    {
        m_state = StateType.NONE;
        SetUpScreen();
    }

    public void ToWorldInfo()
    {
        m_state = StateType.INFO_PANEL;
        HideAllPanels();
        m_worldInfo.gameObject.SetActive(true);
    }

    public void OnPressShowGeneralInfo()
    {
        ToGeneralInfo(false);
    }

    private void ToGeneralInfo(bool newChallenge)
    {
        m_state = StateType.INFO_PANEL;
        if (!Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.SEEN_DAILY_TUTORIAL))
        {
            newChallenge = true;
            m_generalInfoPulse.SetActive(false);
            Game.UI.ChallengeTitle.ShowChallengeName();
            Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.SEEN_DAILY_TUTORIAL);
        }
        HideAllPanels();
        if (!m_generalInfo.gameObject.activeSelf)
        {
            m_generalInfo.gameObject.SetActive(true);
        }
        else
        {
            m_generalInfo.SetUpPanel();
        }
        m_generalInfo.SetFirstTime(newChallenge);
    }

    public void OnPressCloseWorldInfo()
    {
        m_state = StateType.NONE;
        SetUpScreen();
    }

    public void OnPressCloseGeneralInfo()
    {
        m_state = StateType.NONE;
        Game.DailyChallengeManager.NotifyHasSeenChallenge();
        SetUpScreen();
    }

    public void OnPressLogin()
    {
        ToLeaderboard();
    }

    public void OnPressServerConnect()
    {
        SetUpScreen();
    }

    private void OnPlayfabLogin()
    {
        if (gameObject.activeInHierarchy)
        {
            m_friendScores = null;
            SetUpScreen(true);
        }
    }

    private void OnFacebookConnected(BackendManager.FacebookLoginResult result)
    {
        if (gameObject.activeInHierarchy)
        {
            if (result == BackendManager.FacebookLoginResult.SUCCESS)
            {
                if (m_friendScores == null && Game.DailyChallengeManager.IsModeReady())
                {
                    CreateLeaderboard();
                }
                if (m_friendScores.NotNull())
                {
                    RefreshLeaderBoard();
                }
                else
                {
                    ToBusy(TermDefines.CONNECTING);
                }
            }
            else if (result == BackendManager.FacebookLoginResult.ERROR)
            {
                ToError("GAME/FACEBOOK_ERROR");
            }
            else
            {
                SetUpScreen();
            }
        }
    }

    public void OnPressFacebookConnect()
    {
        ToBusy(TermDefines.CONNECTING);
    }

    internal static string FormatTime(long rawScore)
    {
        m_timeBuilder.FormatTimer(new TimeSpan(rawScore * TimeSpan.TicksPerMillisecond), ExtensionsStringBuilder.TimerComponent.SPLITS, ExtensionsStringBuilder.TimerComponent.SECONDS);
        return m_timeBuilder.ToString();
    }

    public void OnPressCloseError()
    {
        m_state = StateType.NONE;
        Game.DailyChallengeManager.ClearError();
        if (Game.Player == null)
        {
            Game.State.CurrentState.SpawnPlayer();
        }

        if (m_currentError == "GAME/DAILY_FETCH_ERROR")
        {
            if (!Game.Backend.IsConnected())
            {
                Game.Backend.ConnectToPlayfab();
            }
            else
            {
                Game.Backend.TriggerTitleDataRefresh();
            }

            ToBusy(TermDefines.CONNECTING);
        }
        else
        {
            if (m_currentError == "GAME/DAILY_LB_ERROR_VERSION")
            {
                NativeUtils.LinkToStore();
            }
            if (m_currentError == "GAME/DAILY_OFFLINE")
            {
                LookBusyForASecond();
            }
            else
            {
                SetUpScreen();
            }
        }
    }

    private void LookBusyForASecond()
    {
        HideAllPanels();
        m_loading.gameObject.SetActive(true);
        LeanTween.delayedCall(1f, SetupScreenFromDelay);
        Game.UI.ChallengeTitle.ShowWait();
    }

    private void SetupScreenFromDelay()
    {
        SetUpScreen();
    }

    private void OnFriendListLoaded()
    {
        if (m_state == StateType.LEADERBOARD)
        {
            FillOutLeaderboard(true);
        }
    }

    private void OnFriendPicLoaded(string playerId, Texture2D pic)
    {
        if (m_leaderboardEntries != null)
        {
            for (int i = 0; i < m_leaderboardEntries.Count; i++)
            {
                if (m_leaderboardEntries[i].PlayerId == playerId)
                {
                    m_leaderboardEntries[i].UpdateProfilePic(pic);
                }
            }
        }
    }

    internal void PulseGeneralInfo()
    {
        LeanTween.scale(m_generalInfoButton.transform.parent.gameObject, Vector3.one, 0.3f).setLoopPingPong(1).setEaseInOutSine();
        m_generalInfoButton.EnableButton();
        m_generalInfoPulse.SetActive(true);
    }

    private float m_timeInBusy = 0;
    internal void UpdateLeaderboard()
    {
        if (m_state == StateType.BUSY) //manual timeout
        {
            m_timeInBusy += Time.deltaTime;
            if (m_timeInBusy > 30.0f)
            {
                ToError("GAME/DAILY_LB_ERROR");
            }
        }
        if (Game.Instance.GetTimeSinceLastTouch() < 120.0f)
        {
            m_worldScoreRefreshTicker += Time.deltaTime;
            if (Game.State.IsReady && m_worldScoreRefreshTicker > CHALLENGE_STATS_REFRESH_TIME)
            {
                m_worldScoreRefreshTicker = 0;
                if (Game.Backend.IsLoggedInAndOnFacebook() && Game.Player != null)
                {
                    RefreshLeaderBoard();
                }
                else if (Game.Backend.IsConnected())
                {
                    Game.Backend.FetchChallengeStats();
                }
            }
        }
    }

    public void ResetLeaderboardScroller()
    {
        m_entriesScroller.verticalNormalizedPosition = 1;
    }

    public void OnPrimaryGameServicesChange()
    {
        m_friendScores = null;
    }

    private void OnLeaderboardLoadstateChanged(LeaderboardBase.LoadResult result)
    {
        if (AllowStateChange())
        {
            if (result != LeaderboardBase.LoadResult.LOADING && m_loading.NotNull()) // just to be safe
            {
                m_loading.gameObject.SetActive(false);
            }

            switch (result)
            {
                case LeaderboardBase.LoadResult.NONE:
                    break;
                case LeaderboardBase.LoadResult.LOADED:
                {
                    Game.DailyChallengeManager.UpdateBestScoreFromLeaderboard(m_friendScores);
                    Game.Backend.FetchChallengeStats();
                    ToLeaderboard();
                }
                break;
                case LeaderboardBase.LoadResult.LOADED_CACHED:
                    ToLeaderboard();
                    break;
                case LeaderboardBase.LoadResult.EMPTY:
                    Game.Backend.FetchChallengeStats();
                    ToLeaderboard();
                    break;
                case LeaderboardBase.LoadResult.FAILED:
                    ToError("GAME/DAILY_LB_ERROR");
                    break;
                case LeaderboardBase.LoadResult.OFFLINE:
                    ToLeaderboard();
                    break;
                case LeaderboardBase.LoadResult.UNAUTHORISED:
                    ToError("GAME/DAILY_LB_ERROR");
                    break;
                default:
                    Debug.LogError("RefreshLeaderBoard Unexpected Result " + result.ToString());
                    break;
            }
        }
    }

    private void OnChallengeStatsUpdated()
    {
        m_generalInfo.UpdateStats();
        if (Game.State.IsReady && Game.Player != null)
        {
            if (m_state == StateType.LEADERBOARD)
            {
                ToLeaderboard();
            }
            else if (m_worldInfo.gameObject.activeSelf)
            {
                m_worldInfo.SetUpPanel();
            }
            else if (m_generalInfo.gameObject.activeSelf)
            {
                m_generalInfo.SetUpPanel();
            }
        }
    }

    private void OnChallengeError()
    {
        if (gameObject.activeInHierarchy && AllowStateChange())
        {
            SetUpScreen();
        }
    }
}
