/*
 * Keeps the player's best distance, loaded from the save and updated after each run, submits
 * scores to the game services and wraps a friends-only, all-time distance leaderboard. Init loads
 * the best, builds the leaderboard and refreshes it. Later refreshes are throttled by
 * m_refreshInterval, and OnScoresUpdated fires only after a usable load. Each session, InitSession
 * resets a cursor that GetNextScore moves from the last leaderboard row upward.
 */
using UnityEngine;

public class Scoreboard : MonoBehaviour
{
    const string BOARD_ID_PROGRESS = "progress";

    GameServices.LeaderboardBase m_scores = null;
    [SerializeField] float  m_refreshInterval   = 0f;
    
    /// <summary>
    /// m_myBestPrev holds the best as it was before the latest OnScored, so the pair gives the
    /// improvement from one run.
    /// </summary>
    int     m_myBestPrev    = 0;
    int     m_myBest        = 0;
    int     m_lastScoreSupplied = 0;

    [System.NonSerialized]
    float   m_lastRefreshTime   = -1f;

    public System.Action OnScoresUpdated    = null;

    string m_topBeatenFriendId  = null;
    string m_topBeatenFriendDisplayName = null;

    public void OnPrimaryGameServicesChange()
    {
        // The old leaderboard is dropped, and a new one is built and subscribed for the new
        // primary service.
        m_scores = null;
        CreateLeaderboard();
    }

    public void Init()
    {
        // Both values start equal, so IsNewBest stays false until a run beats the saved best.
        m_myBestPrev = m_myBest  = Game.Save.GetIntValue(GameSave.KeyInt.BEST_SCORE);

        Game.Instance.OnPrimaryGameServicesChange += OnPrimaryGameServicesChange;
        CreateLeaderboard();

        if(m_myBest > 0)
        {
            long resultCode;
            Game.GameServices.SubmitRecentScore(GameServicesDefines.Leaderboards.DISTANCE, m_myBest, out resultCode);
        }

        Game.GameServices.OnLoginChanged += GameServices_OnLoginChanged;
        // This first refresh bypasses the throttle in RefreshScores.
        m_scores.RefreshScores();
    }

    void CreateLeaderboard()
    {
        // Create new leaderboard each time we connect
        m_scores = Game.GameServices.CreateLeaderboard();
        m_scores.Init(GameServicesDefines.Leaderboards.DISTANCE, UnityEngine.SocialPlatforms.UserScope.FriendsOnly, UnityEngine.SocialPlatforms.TimeScope.AllTime);
        m_scores.OnRefreshResult += OnLoadStateChanged;
    }

    void GameServices_OnLoginChanged(GameServices service)
    {
        if(gameObject.activeInHierarchy)
        {
            RefreshScores();
        }
    }

    public void RefreshScores()
    {
        // A value of -1 means no load has succeeded yet. Otherwise, with an interval of 30 and the
        // last load at 100, a refresh is allowed only once Time.time passes 130; the time is set
        // only on a successful load, so a failed load does not start the wait.
        if(m_lastRefreshTime == -1f || Time.time > m_lastRefreshTime + m_refreshInterval)
        {
            m_scores.RefreshScores();
        }
    }
    
    void OnLoadStateChanged(GameServices.LeaderboardBase.LoadResult newState)
    {
        // Reads the leaderboard's own Loadstate rather than the argument, and a cached result
        // counts only when it has at least one row.
        if(m_scores.Loadstate == GameServices.LeaderboardBase.LoadResult.LOADED || 
           (m_scores.Loadstate == GameServices.LeaderboardBase.LoadResult.LOADED_CACHED && m_scores.GetNumRows() > 0))
        {
            m_lastRefreshTime = Time.time;

            if(OnScoresUpdated != null)
            {
                OnScoresUpdated();
            }
        }
    }
    
    public bool IsNewBest()
    {
        return m_myBest > m_myBestPrev;
    }

    public int GetNewBestBonus()
    {
        return m_myBest - m_myBestPrev;
    }

    public int GetMyBest()
    {
        return m_myBest;
    }

    public int GetMyBestPrevious()
    {
        return m_myBestPrev;
    }

    internal void OnScored(int distance)
    {
        if(Game.GameServicesNative.NotNull())
        {
            Game.GameServicesNative.SubmitScore(distance, GameServicesDefines.Leaderboards.DISTANCE);
        }

        // Every score goes to the native service, but only a new best goes to Playfab and the
        // save. With a best of 500, a run of 620 leaves prev 500, best 620 and a bonus of 120,
        // while a run of 400 leaves both at 500.
        m_myBestPrev = m_myBest;
        if(distance > m_myBest)
        {
            if(Game.GameServicesPlayfab.NotNull())
            {
                Game.GameServicesPlayfab.SubmitScore(distance, GameServicesDefines.Leaderboards.DISTANCE);
            }

            Game.Save.SetIntValue(GameSave.KeyInt.BEST_SCORE, distance);
            m_myBest = distance;
        }
    }

    internal void OnPassedFriend(string friendId, string display)
    {
        Game.Offers.OnBeatFriend();

        // Each call overwrites these, so the last friend passed is the one kept.
        m_topBeatenFriendId = friendId;
        m_topBeatenFriendDisplayName = display;
    }

    internal void InitSession()
    {
        m_topBeatenFriendId = null;
        m_topBeatenFriendDisplayName = null;
        // -1 makes the first GetNextScore return the last row.
        m_lastScoreSupplied = -1;
    }

    /// <summary>
    /// Get the next score, if none left return false
    /// Skips current player
    /// </summary>
    public bool GetNextScore(ref GameServices.LeaderboardBase.GameServicesLeaderboardRow row)
    {
        if(m_scores != null)
        {
            // Cursor c maps to row count − c − 1, so with 5 rows the calls hand out rows 4, 3, 2,
            // 1 and 0, then return false. Rows with the signed-in player's id are skipped by
            // recursing to the next one.
            if(m_lastScoreSupplied+1 < m_scores.GetNumRows()) 
            {
                m_lastScoreSupplied++;
                row = m_scores.GetRow(m_scores.GetNumRows() - m_lastScoreSupplied - 1);

                // Ignore current player scores
                if(row.PlayerId == Game.GameServices.PlayerId)
                {
                    return GetNextScore(ref row);
                }

                return true;
            }
        }
        
        return false;
    }

    public string TopFriendBeatenId                 { get { return m_topBeatenFriendId; } }
    public string TopFriendBeatenDisplay            { get { return m_topBeatenFriendDisplayName; } }

    internal void ServerUpdateBestScore(int score)
    {
        // Setting both values makes IsNewBest false and the bonus 0 after a server update.
        m_myBest = m_myBestPrev = score;
        GameServices.SubmitScoreCombined(m_myBest, GameServicesDefines.Leaderboards.DISTANCE);
        Game.Save.SetIntValue(GameSave.KeyInt.BEST_SCORE, score);
    }
}
