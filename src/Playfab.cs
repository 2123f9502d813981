/*
 * Backs the game's services layer with PlayFab, with sign-in owned by Game.Backend; LogIn,
 * LogInSilently and LogOut do nothing here. A load stores the requested platform id on the
 * PlayfabLeaderboard, then RetrieveScores sends a friends or global leaderboard request tagged
 * with the board's enum index. OnRetrieveScores uses that tag to pick the sort direction, drops
 * results if the board's platform id changed meanwhile, stores the rows and calls
 * LoadScoresComplete. Scores are posted through the "PostScore" CloudScript function, whose reply
 * feeds ValidateRecentScore when it reports an update. SetUpRecentScores seeds recent scores for
 * the first four boards from the user's statistics.
 */
using PlayFab;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using PlayFab.ClientModels;


/// <summary>
/// Holds the last fetched PlayFab entries for one leaderboard and serves them as rows to the base
/// class.
/// </summary>
public class PlayfabLeaderboard : GameServices.LeaderboardInternal
{
    // All we need is the playfabId from the leaderboard
    private List<PlayerLeaderboardEntry> m_lastScoresGot = null;
    /// <summary>
    /// The platform id at the time of the last request. OnRetrieveScores compares it with the
    /// current id to detect stale replies.
    /// </summary>
    private string m_platformId = null;
    

    public PlayfabLeaderboard(GameServices parent) : base(parent)
    {
    }

    public string RequestedPlatformId
    {
        get
        {
            return m_platformId;
        }
    }

    public void SetRequestedPlatformLeaderboardId(string id)
    {
        m_platformId = id;
    }

    /// <summary>
    /// Row rank is index + 1. Out-of-range indices are clamped, e.g. index 30 with 25 rows reads
    /// row 24 and reports rank 25. With no data, a placeholder row with "error" strings and score 0
    /// is returned.
    /// </summary>
    protected override GameServicesLeaderboardRow GetRowInternal(int index)
    {
        if (m_lastScoresGot != null && m_lastScoresGot.Count > 0)
        {
            index = Mathf.Clamp(index, 0, GetNumRowsInternal() - 1);
            PlayerLeaderboardEntry row = m_lastScoresGot[index];
            // Player name and picture are looked up on Game.Backend by PlayFab id, not taken from
            // the entry.
            return new GameServicesLeaderboardRow(index + 1, row.PlayFabId, Game.Backend.GetPlayerNameByPlayFabId(row.PlayFabId), row.StatValue, Game.Backend.GetFriendPic(row.PlayFabId));
        }
        return new GameServicesLeaderboardRow(index, "error", "error", 0, null);
    }

    /// <summary>
    /// data may be null, which makes the board report zero rows and no player index.
    /// </summary>
    public void SetLoadedData(List<PlayerLeaderboardEntry> data, bool cached)
    {
        m_lastScoresGot = data;
        BaseSetLoaded(cached);
    }

    /// <summary>
    /// Drops the stored rows as well as setting FAILED, so no stale rows are shown after a failure.
    /// </summary>
    public void SetFailed()
    {
        m_lastScoresGot = null;
        SetLoadState(GameServices.LeaderboardBase.LoadResult.FAILED, false);
    }

    protected override int GetNumRowsInternal()
    {
        if (m_lastScoresGot != null)
        {
            return m_lastScoresGot.Count;
        }
        return 0;
    }

    /// <summary>
    /// Matches entries by PlayFabId against the parent's Username, which for GameServicesPlayfab is
    /// Game.Backend.UserId. Returns -1 when there is no data or no match.
    /// </summary>
    protected override int GetPlayerIndexInternal()
    {
        if (m_lastScoresGot != null)
        {
            for (int i = 0; i < m_lastScoresGot.Count; ++i)
            {
                if (m_lastScoresGot[i].PlayFabId == m_parentService.Username)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Also clears the entry list so the row counts drop to zero.
    /// </summary>
    internal override void ClearScores()
    {
        base.ClearScores();
        m_lastScoresGot = null;
    }

    private enum LBRowIndicies
    {
        NAME, // PlayerProfileModels.DisplayName
        SCORE, // PlayerLeaderboardEntry.StatValue

    }
}

public class GameServicesPlayfab : GameServices
{
    #region Constants
    private const string TIME_ALL_TIME = "alltime";
    private const string TIME_24H = "day";
    private const string TIME_WEEKLY = "week";
    private const string TIME_5MIN = "5min";
    #endregion

    #region field names
    private const string PASS = "pass";
    private const string FAIL = "fail";
    private const string DATAFIELD_VERSION = "version";
    private const string DATAFIELD_PASSWORD = "password";
    private const string DATAFIELD_CHALLENGEID = "challengeId";
    private const string DATAFIELD_PLAYTIME = "playtime";
    private const string DATAFIELD_SCORE = "score";
    private const string DATAFIELD_SUCCESS = "success";
    private const string DATAFIELD_NAME = "name";
    private const string DATAFIELD_TIMESPAN = "timeSpan";
    #endregion

    private const string PLAYERNAME_DEFAULT = "unnamed";
    
    #region Field
    private string m_username = string.Empty;
    #endregion

   

    #region public functions

    public class PostScoreResult
    {
        
    }

    
    public GameServicesPlayfab() 
    {
        m_provider = GameServices.GameServicesProvider.PLAYFAB;
    }

    public override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// Sign-in is handled by Game.Backend, and IsLoggedIn reflects its connection state.
    /// </summary>
    public override void LogIn()
    {
        return; // we dont do it this way yet
    }

    public override void LogInSilently()
    {
        return; // we dont do it this way yet
    }

    public override void LogOut()
    {
        
    }

    /// <summary>
    /// Returns null while Game.Backend is not connected.
    /// </summary>
    public override Texture2D GetCurrentPlayerAvatar()
    {
        if (IsLoggedIn())
        {
            return Game.Backend.PlayerPic();
        }
        return null;
    }

    public override string Username 
    {
        get
        {
            return Game.Backend.UserId;
        }
    }

    public override string PlayerDisplayName
    {
        get
        {
            return Game.Backend.PlayerDisplayName;
        }
    }

    public override string PlayerId
    {
        get
        {
            return Game.Backend.UserId;
        }
    }
        
    /// <summary>
    /// Stores the name in memory and also persists it under the USERNAME save key.
    /// </summary>
    public void UISetUsername(string name)
    {
        m_username = name;
        Game.Save.SetStringValue(GameSave.KeyString.USERNAME, name);
    }

    public override bool IsLoggedIn()
    {
        return Game.Backend.IsConnected();
    }

    /// <summary>
    /// Reports 60 seconds to the base class as this provider's minimum request interval.
    /// </summary>
    protected override float GetMinRequestInterval()
    {
        return 60.0f;
    }

    /// <summary>
    /// The cast holds for boards made by CreateLeaderboard. Recording the id before the request
    /// lets OnRetrieveScores notice if the board's id changes before the reply.
    /// </summary>
    protected override void PlatformLoadScores(GameServices.LeaderboardBase leaderboard)
    {
        string lbId = leaderboard.PlatformLeaderboardId;
        ((PlayfabLeaderboard)leaderboard).SetRequestedPlatformLeaderboardId(lbId);
        RetrieveScores(lbId, leaderboard.LeaderboardId, leaderboard.TimeSpan, leaderboard.CollectionType);

    }

    public override void UpdateService(bool inGame)
    {
        base.UpdateService(inGame);
    }

    public override GameServices.LeaderboardBase CreateLeaderboard()
    {
        return AllocateLeaderboard(new PlayfabLeaderboard(this));
    }
        
    /// <summary>
    /// Returns true once the CloudScript call is sent. Failures go to Game.Backend.OnApiCallError,
    /// and a disconnected backend returns false without sending anything.
    /// </summary>
    protected override bool SubmitScoreInternal(long score, string boardId, ulong playerData = 0)
    {
        if (Game.Backend.IsConnected())
        {
            Debug.Log("SubmitScore " + score);
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
            request.FunctionName = "PostScore";
            request.RevisionSelection = BackendManager.GetCloudRevisionOption();

            BackendManager.ScoreSubmitCloudScriptParams tempParams = Game.Backend.GetCloudscriptFunctionParamsScoreSubmit();
            tempParams.score = score;
            tempParams.leaderboard = boardId;
            tempParams.playerData = playerData;
            request.FunctionParameter = tempParams;
            PlayFabClientAPI.ExecuteCloudScript(request, OnScoreSubmitSuccess, Game.Backend.OnApiCallError);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Acts only when the function result is a JSON object with score, leaderboard and updated all
    /// present. Only updated == true passes the score to ValidateRecentScore, with the platform
    /// board id mapped back to the game's leaderboard id.
    /// </summary>
    private void OnScoreSubmitSuccess(ExecuteCloudScriptResult result)
    {
        if (result.FunctionResult.NotNull())
        {
            Debug.Log(result.FunctionResult.ToString() + " " + result.FunctionResult.GetType());
            PlayFab.Json.JsonObject jsonResult = result.FunctionResult as PlayFab.Json.JsonObject;
            if (jsonResult.NotNull())
            {
                int score;
                string boardId;
                bool updated;
                if (jsonResult.TryGetValue(DATAFIELD_SCORE, out score) &&
                    jsonResult.TryGetValue("leaderboard", out boardId) &&
                    jsonResult.TryGetValue("updated", out updated))
                {
                    if (updated)
                    {
                        ValidateRecentScore(GameServicesDefines.GetIdFromPlatformLeaderboard(boardId, m_provider), score, false);
                    }
                }
            }

            Debug.Log("OnScoreSubmitSuccess");           
        }
    }

    /// <summary>
    /// Sends nothing unless Game.Backend is logged in on Facebook. The custom data is the enum
    /// index as text, e.g. board 2 is sent as "2", and it comes back on both the result and the
    /// error.
    /// </summary>
    private void RetrieveScores(string statisticName, GameServicesDefines.Leaderboards id, TimeScope timeSpan, UserScope scope)
    {
        if (Game.Backend.IsLoggedInAndOnFacebook())
        {
            if (scope == UserScope.FriendsOnly)
            {
                GetFriendLeaderboardRequest request = new GetFriendLeaderboardRequest();
                request.StatisticName = statisticName;
                request.MaxResultsCount = 100;
                PlayFabClientAPI.GetFriendLeaderboard(request, OnRetrieveScores, OnRetrieveScoresError, ((int)id).ToString()); // We use the index as the custom data so we can find which board it comes from
            }
            else
            {
                GetLeaderboardRequest request = new GetLeaderboardRequest();
                request.StatisticName = statisticName;
                request.MaxResultsCount = 100;
                PlayFabClientAPI.GetLeaderboard(request, OnRetrieveScores, OnRetrieveScoresError, ((int)id).ToString()); // We use the index as the custom data so we can find which board it comes from            
            }
            Debug.Log("Playfab: Retrieving " + statisticName);
        }       
    }

    /// <summary>
    /// Every allocated PlayfabLeaderboard with the tagged id is marked FAILED. A tag that does not
    /// parse, or one of 4 or more, is ignored after the error is passed to the backend.
    /// </summary>
    void OnRetrieveScoresError(PlayFab.PlayFabError error)
    {
        Game.Backend.OnApiCallError(error);
        // Parse data object to find what kind of leaderboard we have    
        int requestingLeaderboardIndex = 0;
        if (int.TryParse(error.CustomData as string, out requestingLeaderboardIndex) && requestingLeaderboardIndex < 4)
        {
            // Find the leaderboard
            GameServicesDefines.Leaderboards id = (GameServicesDefines.Leaderboards)requestingLeaderboardIndex;
            for (int i = 0; i < m_allocatedLeaderboards.Count; ++i)
            {
                PlayfabLeaderboard pbLb = m_allocatedLeaderboards[i] as PlayfabLeaderboard;
                if (pbLb.NotNull() && pbLb.LeaderboardId == id)
                {
                    pbLb.SetLoadState(GameServices.LeaderboardBase.LoadResult.FAILED, false);
                }
            }
        }
    }

    /// <summary>
    /// Rows are stored on the requesting board, and the custom data only picks the sort direction.
    /// If the tag fails to parse, nothing is stored but LoadScoresComplete still runs.
    /// </summary>
    void OnRetrieveScores(GetLeaderboardResult result)
    {
        Debug.Log("OnRetrieveScores Ok " + result.Leaderboard.Count + " Scores");

        PlayfabLeaderboard lb = GetRequestingLeaderboard() as PlayfabLeaderboard;
        // Parse data object to find what kind of leaderboard we have    
        int requestingLeaderboardIndex = 0;
        if (int.TryParse(result.CustomData as string, out requestingLeaderboardIndex) && requestingLeaderboardIndex < 4)
        {
            GameServicesDefines.Leaderboards id = (GameServicesDefines.Leaderboards)requestingLeaderboardIndex;
            if (GameServicesDefines.GetLeaderboardComparison(id) == ComparisonType.LESS)
            {
                // Boards compared with LESS have their entries reversed in place from the order
                // PlayFab returned.
                result.Leaderboard.Reverse();
            }
            if (lb != null)
            {
                // If the board's platform id changed after the request, the reply belongs to
                // another board, so the rows are cleared instead of shown.
                if (lb.RequestedPlatformId != lb.PlatformLeaderboardId)
                {
                    // This lb result is no longer the one we're after, likely the profile has changed that alters leaderboards, clear
                    lb.SetLoadedData(null, false);
                }
                else
                {
                    lb.SetLoadedData(result.Leaderboard, false);
                }
            }            
        }

        LoadScoresComplete();
    }

    public override void ShowNativeLeaderboardUI(string boardId = null)
    {
        Debug.Log("ShowNativeLeaderboardUI Not Implemented");
    }

    /// <summary>
    /// For each of the first four boards, takes the first statistic whose name equals the board's
    /// platform id. A board with no statistic gets a null score, and every call marks the scores
    /// with the true flag.
    /// </summary>
    internal void SetUpRecentScores(List<StatisticValue> userStatistics)
    {
        for (int i = 0; i < 4; i++)
        {
            GameServicesDefines.Leaderboards lb = (GameServicesDefines.Leaderboards)i;
            string boardId = GetPlatformLeaderboardId(lb);
            StatisticValue platformBoard = null;
            for (int j = 0; j < userStatistics.Count; ++j)
            {
                if (userStatistics[j].StatisticName == boardId)
                {
                    platformBoard = userStatistics[j];
                    break;
                }
            }
            if (platformBoard.NotNull())
            {
                ValidateRecentScore(lb, platformBoard.Value, true);
            }
            else
            {
                ValidateRecentScore(lb, null, true);
            }
        }
    }

    #endregion
}
