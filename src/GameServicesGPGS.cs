/*
 * Connects the game's generic services layer to Google Play Games through the Prime31
 * PlayGameServices and GPGManager wrappers. Init subscribes to score events and, unless the player
 * has turned the service off, schedules a login two seconds later. LogIn and LogInSilently attach
 * the authentication handlers once, guarded by a flag, and then ask the plugin to sign in. A
 * success caches the local player info that Username and PlayerId read. A failure parses an error
 * code out of the result string and, while online, disables the service and detaches the handlers.
 * Loaded score lists go to the leaderboard the base class marks as requesting, and
 * LoadScoresComplete then runs.
 */
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameServicesGPGS : GameServices
{
    // From Google API\com.google.android.gms\play-services-basement\10.0.1\AndroidManifest.xml
    public enum ConnectionResultCode
    {
        SERVICE_MISSING = 1,// 1
        SERVICE_VERSION_UPDATE_REQUIRED = 2,// 2
        SERVICE_DISABLED = 3,// 3
        SIGN_IN_REQUIRED = 4,// 4
        INVALID_ACCOUNT = 5,// 5
        RESOLUTION_REQUIRED = 6,// 6
        NETWORK_ERROR = 7,// 7
        INTERNAL_ERROR = 8,// 8
        SERVICE_INVALID = 9,// 9
        DEVELOPER_ERROR = 10,// 10
        LICENSE_CHECK_FAILED = 11,// 11
        DATE_INVALID = 12,// 12
        CANCELED = 13,// 13
        TIMEOUT = 14,// 14
        INTERRUPTED = 15,// 15

        DRIVE_EXTERNAL_STORAGE_REQUIRED = 1500,// 1500

        SUCCESS = 0,
    }

    /// <summary>
    /// Set only by OnAuthenticated and cleared by LogOut, so it stays null until the first
    /// authentication succeeds.
    /// </summary>
    private GPGPlayerInfo m_playerInfo;
    
    private const int SCORES_TO_LOAD = 25;
    /// <summary>
    /// Written only by OnAuthenticateFail, and only with a nonzero code, so it holds the last
    /// failure and stays SUCCESS otherwise.
    /// </summary>
    private ConnectionResultCode m_connectionResult = ConnectionResultCode.SUCCESS;
    /// <summary>
    /// True while OnAuthenticated and OnAuthenticateFail are subscribed. Without it, each LogIn
    /// call would add them again and every auth event would run them once per call.
    /// </summary>
    private bool m_addedAuthenticateHandlers = false;
    
    public GameServicesGPGS()
    {
        m_provider = GameServices.GameServicesProvider.GOOGLE_PLAY;
    }

    public override bool IsLoggedIn()
    {
        return (PlayGameServices.isSignedIn());
    }

    /// <summary>
    /// Empty unless signed in and player info has been cached. A session that is signed in before
    /// OnAuthenticated has run still returns an empty string.
    /// </summary>
    public override string Username
    {
        get
        {
            if (IsLoggedIn() && m_playerInfo != null)
            {
                return m_playerInfo.name;            
            }
            return string.Empty;
        }    
    }

    public override string PlayerDisplayName
    {
        get
        {
            return Username;
        }
    }

    /// <summary>
    /// Google Play avatars are not fetched, so this always returns null.
    /// </summary>
    public override Texture2D GetCurrentPlayerAvatar()
    {
        return null;
    }

    public override string PlayerId
    {
        get
        {
            if (IsLoggedIn() && m_playerInfo != null)
            {
                return m_playerInfo.playerId;
            }
            return string.Empty;
        }        
    }

    /// <summary>
    /// base.Init runs first, and the score event subscriptions are added on every call.
    /// </summary>
    public override void Init()
    {
        base.Init();
        GPGManager.loadScoresSucceededEvent += OnScoreListLoaded;
        GPGManager.loadScoresFailedEvent += OnLoadScoresFailed;

        GPGManager.submitScoreSucceededEvent += OnSubmitScoreSucceededEvent;
        GPGManager.submitScoreFailedEvent += OnSubmitScoreFailedEvent;

        if (EnabledPreference == GameServicesPreference.ENABLED || EnabledPreference == GameServicesPreference.UNSET)
        {
            // The two-second delay moves the first sign-in attempt off startup. A DISABLED
            // preference skips the automatic login entirely.
            LeanTween.delayedCall(2.0f, DelayedLogin);
        }
    }

    private void OnSubmitScoreFailedEvent(string lbId, string error)
    {

    }

    private void OnSubmitScoreSucceededEvent(string lbId, Dictionary<string, object> scoreRepore)
    {

    }
    
    /// <summary>
    /// Turns a plugin failure string into a ConnectionResultCode. Only a nonzero service error code
    /// while online has lasting effects: the login error callback, a DISABLED preference and
    /// detached handlers.
    /// </summary>
    private void OnAuthenticateFail(string result)
    {
        Debug.Log("GameServicesGPGS OnAuthenticateFail " + result);
        /* Examples: 
            * result: "CGSStatus(statusCode=DEVELOPER_ERROR,serviceErrorCode:10,serviceErrorResolution:null,activityResultCode:0,isSuccess:false)"
            * result: "CGSStatus(accountName:null,statusCode:SUCCESS,serviceErrorCode:0,serviceErrorResolution:null,activityResultCode:0,serverAuthToken:null,sessionAuthToken:<session-token>,oAuthScope:,isSuccess:true)"
            * result: "CGSStatus(statusCode=INVALID_ACCOUNT,serviceErrorCode:5,serviceErrorResolution:null,activityResultCode:0,isSuccess:false)"
            * result: " CGSStatus(statusCode=SIGN_IN_REQUIRED,serviceErrorCode:4,serviceErrorResolution:Current device is not Android device,activityResultCode:0,isSuccess:false)"
            * result: "SERVICE_DISABLED"
            */

        string[] tokens = result.Split(new[] { '(', ')', ':', ',' });

        // Splitting on '(', ')', ':' and ',' puts each key before its value, e.g.
        // "...,serviceErrorCode:10,..." yields "serviceErrorCode" then "10".
        // "statusCode=DEVELOPER_ERROR" stays one token because '=' is not a separator.
        Debug.Log("GameServicesGPGS Tokens Are:");
        Debug.Log("GameServicesGPGS " + string.Join("\n", tokens));

        ConnectionResultCode serviceErrorCode = ConnectionResultCode.SUCCESS;
        ConnectionResultCode activityResultCode = ConnectionResultCode.SUCCESS;
        // Every key occurrence takes the token after it. A value that fails to parse leaves the
        // earlier value, and a key in the last token is skipped by the bounds check.
        for (int i = 0; i < tokens.Length; i++)
        {
            if (tokens[i].CompareTo("serviceErrorCode") == 0 && i + 1 < tokens.Length)
            {
                try
                {
                    serviceErrorCode = (ConnectionResultCode)System.Enum.Parse(typeof(ConnectionResultCode), tokens[i + 1]);
                }
                catch
                {
                }
            }

            if (tokens[i].CompareTo("activityResultCode") == 0 && i + 1 < tokens.Length)
            {
                try
                {
                    // activityResultCode is only logged below and does not affect the outcome.
                    activityResultCode = (ConnectionResultCode)System.Enum.Parse(typeof(ConnectionResultCode), tokens[i + 1]);
                }
                catch
                {
                }
            }
        }

        // Result isn't returning in a parseable way, in which because it's an enum we'll just try parsing it.
        if (serviceErrorCode == ConnectionResultCode.SUCCESS)
        {
            // Handles bare results such as "SERVICE_DISABLED", which the token scan cannot find. A
            // CGSStatus string whose code was 0 reaches this point too, fails to parse by name,
            // and is only logged, so a successful status causes no error handling.
            try
            {
                serviceErrorCode = (ConnectionResultCode)System.Enum.Parse(typeof(ConnectionResultCode), result.ToUpper());
                Debug.Log("GameServicesGPGS Service Error Code after parse is : " + serviceErrorCode.ToString());
            }
            catch
            {
                Debug.Log("GameServicesGPGS Service Error Code after parse - UNABLE TO PARSE: " + result);
            }
        }

        Debug.Log("GameServicesGPGS serviceErrorCode " + serviceErrorCode.ToString() + " activityResultCode " + activityResultCode.ToString());

        {
            // The switch below does nothing per case, so the handling that follows is the same for
            // every nonzero code.
            if (serviceErrorCode != ConnectionResultCode.SUCCESS)
            {
                m_connectionResult = serviceErrorCode;
                switch (serviceErrorCode)
                {
                    case ConnectionResultCode.SERVICE_MISSING:
                        break;
                    case ConnectionResultCode.SERVICE_VERSION_UPDATE_REQUIRED:
                        break;
                    case ConnectionResultCode.SERVICE_DISABLED:
                        break;
                    case ConnectionResultCode.SIGN_IN_REQUIRED:
                        break;
                    case ConnectionResultCode.INVALID_ACCOUNT:
                        break;
                    case ConnectionResultCode.RESOLUTION_REQUIRED:
                        break;
                    case ConnectionResultCode.NETWORK_ERROR:
                        break;
                    case ConnectionResultCode.INTERNAL_ERROR:
                        break;
                    case ConnectionResultCode.SERVICE_INVALID:
                        break;
                    case ConnectionResultCode.DEVELOPER_ERROR:
                        break;
                    case ConnectionResultCode.LICENSE_CHECK_FAILED:
                        break;
                    case ConnectionResultCode.DATE_INVALID:
                        break;
                    case ConnectionResultCode.CANCELED:
                        break;
                    case ConnectionResultCode.TIMEOUT:
                        break;
                    case ConnectionResultCode.INTERRUPTED:
                        break;
                    case ConnectionResultCode.DRIVE_EXTERNAL_STORAGE_REQUIRED:
                        break;
                }

                // When offline, the code is stored but the preference and handlers stay as they
                // are, so a later LogIn can retry. When reachable, the failure is treated as
                // final.
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    if (OnLoginError.NotNull())
                    {
                        OnLoginError(serviceErrorCode.ToString());
                    }

                    Debug.Log("GameServicesGPGS Setting EnabledPreference to be Disabled");
                    EnabledPreference = GameServicesPreference.DISABLED;

                    // Clearing the flag along with the subscriptions lets a later explicit LogIn
                    // re-subscribe both handlers.
                    GPGManager.authenticationSucceededEvent -= OnAuthenticated;
                    GPGManager.authenticationFailedEvent -= OnAuthenticateFail;
                    m_addedAuthenticateHandlers = false;
                }
            }
        }
    }

    private void OnAuthenticated(string result)
    {
        // Fills m_playerInfo, which Username and PlayerId depend on.
        m_playerInfo = PlayGameServices.getLocalPlayerInfo();
    }

    /// <summary>
    /// The cast holds for boards made by CreateLeaderboard, which allocates
    /// GameServicesGPGSLeaderboard. LoadScoresComplete runs even when no board is requesting.
    /// </summary>
    private void OnScoreListLoaded(List<GPGScore> scores)
    {
        LeaderboardInternal requestingBoard = GetRequestingLeaderboard();
        if (requestingBoard != null)
        {
            GameServicesGPGSLeaderboard leadboardGpgs = (GameServicesGPGSLeaderboard)requestingBoard;
            leadboardGpgs.SetLoadedData(scores, false);
        }

        LoadScoresComplete();
    }

    /// <summary>
    /// Marks the requesting board FAILED and still finishes the load cycle, so the base class is
    /// not left waiting.
    /// </summary>
    void OnLoadScoresFailed(string lbId, string error)
    {
        Debug.Log("GameServicesGPGS OnLoadScoresFailed " + lbId + " " + error);

        LeaderboardInternal requestingBoard = GetRequestingLeaderboard();
        if (requestingBoard != null)
        {
            requestingBoard.SetLoadState(GameServices.LeaderboardBase.LoadResult.FAILED, false);
        }

        LoadScoresComplete();
    }

    private void DelayedLogin()
    {
        LogIn();
    }

    /// <summary>
    /// Does nothing when already signed in. Handlers are attached before authenticate so the result
    /// event is not missed.
    /// </summary>
    public override void LogIn()
    {
        if (!IsLoggedIn())
        {
            if (!m_addedAuthenticateHandlers)
            {
                m_addedAuthenticateHandlers = true;
                GPGManager.authenticationSucceededEvent += OnAuthenticated;
                GPGManager.authenticationFailedEvent += OnAuthenticateFail;
            }
            PlayGameServices.authenticate();
        }
    }

    /// <summary>
    /// Same handler setup as LogIn, but uses the plugin's silent sign-in call.
    /// </summary>
    public override void LogInSilently()
    {
        if (!IsLoggedIn())
        {
            if (!m_addedAuthenticateHandlers)
            {
                m_addedAuthenticateHandlers = true;
                GPGManager.authenticationSucceededEvent += OnAuthenticated;
                GPGManager.authenticationFailedEvent += OnAuthenticateFail;
            }
            
            PlayGameServices.attemptSilentAuthentication();
        }
    }

    /// <summary>
    /// Clears the cached player info first, so Username and PlayerId return empty even before the
    /// plugin reports sign-out.
    /// </summary>
    public override void LogOut()
    {
        m_playerInfo = null;
        PlayGameServices.signOut();
    }

    public override GameServices.LeaderboardBase CreateLeaderboard()
    {
        return AllocateLeaderboard(new GameServicesGPGSLeaderboard(this));
    }

    /// <summary>
    /// Maps Unity time scopes to plugin scopes. Any other value logs an error and falls back to
    /// AllTime.
    /// </summary>
    public static GPGLeaderboardTimeScope TranslateTimeSpan(TimeScope span)
    {
        switch (span)
        {
            case TimeScope.AllTime:
                return GPGLeaderboardTimeScope.AllTime;
            case TimeScope.Week:
                return GPGLeaderboardTimeScope.Weekly;
            case TimeScope.Today:
                return GPGLeaderboardTimeScope.Today;
            default:
                Debug.LogError("GameServicesGPGS Unrecognised enum " + span.ToString());
                return GPGLeaderboardTimeScope.AllTime;
        }
    }

    /// <summary>
    /// Requests the board's scores with a friends-only flag from CollectionType. With an empty id
    /// or when signed out, only an error is logged and no completion is reported from here.
    /// </summary>
    protected override void PlatformLoadScores(GameServices.LeaderboardBase leaderboard)
    {
        string boardId = leaderboard.PlatformLeaderboardId;
        if (boardId.NotNullOrEmpty() && PlayGameServices.isSignedIn())
        {
            PlayGameServices.loadScoresForLeaderboard(boardId, TranslateTimeSpan(leaderboard.TimeSpan), leaderboard.CollectionType == UserScope.FriendsOnly, true);
        }
        else
        {
            Debug.LogError("GameServicesGPGS PlatformLoadScores Trying to fetch null leaderboard id");
        }
    }

    /// <summary>
    /// Returns true once the request is sent, not when it is accepted. The success and failure
    /// events go to the empty handlers above.
    /// </summary>
    protected override bool SubmitScoreInternal(long score, string boardId, ulong playerData = 0)
    {
        if (boardId.NotNullOrEmpty() && PlayGameServices.isSignedIn())
        {
            PlayGameServices.submitScore(boardId, score, string.Empty);
            return true;
        }
        Debug.LogError("GameServicesGPGS SubmitScoreInternal Trying to submit to null leaderboard id");
        return false;
    }

    /// <summary>
    /// A null id opens the list of all leaderboards, and any other value opens that one board.
    /// </summary>
    public override void ShowNativeLeaderboardUI(string boardId = null)
    {
        if (boardId == null)
        {
            PlayGameServices.showLeaderboards();
        }
        else
        {
            PlayGameServices.showLeaderboard(boardId);
        }
    }

    public override void ShowNativeAchievementUI()
    {
        PlayGameServices.showAchievements();
    }

    /// <summary>
    /// The parameterless overload always opens the list of all leaderboards.
    /// </summary>
    public override void ShowNativeLeaderboardUI()
    {
        PlayGameServices.showLeaderboards();
    }

    protected override void ReportAchievement(string achievementId)
    {
        PlayGameServices.unlockAchievement(achievementId, true);
    }

    /// <summary>
    /// Always reports not busy.
    /// </summary>
    public override bool IsBusy()
    {
        return false;
    }
}
