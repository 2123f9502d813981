/*
 * Runs the shared side of one sign-in, leaderboard and achievement provider. Leaderboard loads go
 * through RequestScores. It answers some at once: logged out, already loading, or throttled.
 * Others it starts, or puts in a first-in, first-out queue that UpdateService drains one load at a
 * time. A load left unanswered too long is failed. Each board's best score is kept in a
 * per-provider save entry until the service confirms it. It is resubmitted on login and checked
 * against server scores in ValidateRecentScore. The static Combined methods send scores and
 * achievements to each distinct active service.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// A provider of sign-in, leaderboards and achievements. Each provider loads one leaderboard at a
/// time: further loads wait in a queue until the current one completes (or times out). The player's
/// enabled preference is kept in the save per provider.
/// </summary>
public abstract class GameServices
{
    public enum GameServicesProvider
    {
        GOOGLE_PLAY,
        GAME_CIRCLE,
        PLAYFAB,
        PROTONET
    }

    public enum GameServicesPreference
    {
        UNSET,
        ENABLED,
        DISABLED
    }

    #region Leaderboards

    /// <summary>
    /// A cached view of one board: rows from the last load, plus the player's own score injected
    /// when the service does not have it yet.
    /// </summary>
    public abstract class LeaderboardBase
    {
        /// <summary>
        /// NONE follows Init or ClearScores, and LOADING covers both queued and in-flight loads.
        /// FAILED is set by the request timeout. OFFLINE and UNAUTHORISED are the two logged-out
        /// answers, told apart by internet reachability.
        /// </summary>
        public enum LoadResult
        {
            NONE,
            LOADING,
            LOADED,
            LOADED_CACHED,
            EMPTY,
            FAILED,
            OFFLINE,
            UNAUTHORISED
        }

        public class GameServicesLeaderboardRow
        {
            private int m_rank;
            private string m_playerId;
            private string m_name;
            private long m_score;
            private Texture2D m_pic;

            /// <summary>
            /// Rank is 1-based for real rows; a score of -1 means the player has no score.
            /// </summary>
            public GameServicesLeaderboardRow(int rank, string playerId, string name, long score, Texture2D pic)
            {
                m_rank = rank;
                m_playerId = playerId;
                m_name = name;
                m_score = score;
                m_pic = pic;
            }

            public string PlayerId { get { return m_playerId; } }
            public long Score { get { return m_score; } }

            internal string Name { get { return m_name; } }
            internal Texture2D Pic { get { return m_pic; } }
        }

        protected GameServicesDefines.Leaderboards m_leaderboardId = GameServicesDefines.Leaderboards.DISTANCE;
        protected UserScope m_collectionType = UserScope.Global;
        protected TimeScope m_timeSpan = TimeScope.AllTime;
        protected LoadResult m_loadState = LoadResult.NONE;

        /// <summary>
        /// Receives the board's current state whenever a non-silent SetLoadState or BaseSetLoaded
        /// runs.
        /// </summary>
        public Action<LoadResult> OnRefreshResult = null;

        public GameServicesDefines.Leaderboards LeaderboardId { get { return m_leaderboardId; } }
        public UserScope CollectionType { get { return m_collectionType; } }
        public TimeScope TimeSpan { get { return m_timeSpan; } }
        public LoadResult Loadstate { get { return m_loadState; } }

        public abstract string PlatformLeaderboardId { get; }

        /// <summary>
        /// Stores the board's identity before OnInit, so a board object set up again for another
        /// board starts from cleared rows.
        /// </summary>
        public void Init(GameServicesDefines.Leaderboards id, UserScope collection, TimeScope timeSpan)
        {
            m_leaderboardId = id;
            m_collectionType = collection;
            m_timeSpan = timeSpan;
            OnInit();
        }

        protected abstract void OnInit();

        /// <summary>
        /// Asks the service for fresh rows (throttled) and returns the state the board is now in.
        /// </summary>
        public abstract LoadResult RefreshScores();

        public abstract int GetNumRows();

        public abstract GameServicesLeaderboardRow GetRow(int index);

        /// <summary>
        /// The player's row in the view, or -1.
        /// </summary>
        public abstract int GetPlayerIndex();

        public abstract void SetFloatingPlayerScore(long score, string playerId, string displayName, Texture2D pic);

        protected void RaiseRefreshResult()
        {
            if (OnRefreshResult != null)
            {
                OnRefreshResult(m_loadState);
            }
        }
    }

    /// <summary>
    /// The part every provider's board shares; a provider supplies the rows it loaded.
    /// </summary>
    public abstract class LeaderboardInternal : LeaderboardBase
    {
        protected GameServices m_parentService;

        /// <summary>
        /// A floating row is built with rank 0 as a placeholder; GetView gives every row its real
        /// rank.
        /// </summary>
        private GameServicesLeaderboardRow m_floatingRow = null;
        /// <summary>
        /// Merged rows cached by GetView. They are dropped whenever the floating score or the
        /// loaded rows change, so the next read rebuilds them.
        /// </summary>
        private List<GameServicesLeaderboardRow> m_view = null;
        private bool m_hasLoaded = false;
        /// <summary>
        /// Real time of the last StartLoad for this board, or -1 before any load. It is internal so
        /// the outer class can set it and read it for throttling.
        /// </summary>
        internal float m_lastRequestTime = -1f;

        protected LeaderboardInternal(GameServices parent)
        {
            m_parentService = parent;
        }

        public override string PlatformLeaderboardId
        {
            get { return m_parentService.GetPlatformLeaderboardId(m_leaderboardId); }
        }

        internal bool HasLoaded
        {
            get { return m_hasLoaded; }
        }

        protected abstract GameServicesLeaderboardRow GetRowInternal(int index);

        protected abstract int GetNumRowsInternal();

        protected abstract int GetPlayerIndexInternal();

        /// <summary>
        /// Clears the throttle timestamp as well as the rows, so the first refresh after Init
        /// always asks the service.
        /// </summary>
        protected override void OnInit()
        {
            ClearScores();
            m_lastRequestTime = -1f;
        }

        public override LoadResult RefreshScores()
        {
            return m_parentService.RequestScores(this);
        }

        /// <summary>
        /// With a floating row this counts the merged rows. That is one more than the provider's
        /// count when the player had no row to replace.
        /// </summary>
        public override int GetNumRows()
        {
            List<GameServicesLeaderboardRow> view = GetView();
            return view != null ? view.Count : GetNumRowsInternal();
        }

        public override GameServicesLeaderboardRow GetRow(int index)
        {
            List<GameServicesLeaderboardRow> view = GetView();
            if (view != null && view.Count > 0)
            {
                // Clamps the index into the view, so an out-of-range index gives the first or last
                // row instead of throwing.
                return view[Mathf.Clamp(index, 0, view.Count - 1)];
            }
            // Without a floating score, range handling is left to the provider's own rows.
            return GetRowInternal(index);
        }

        public override int GetPlayerIndex()
        {
            List<GameServicesLeaderboardRow> view = GetView();
            if (view == null)
            {
                return GetPlayerIndexInternal();
            }
            // A non-null view implies m_floatingRow is set, so reading its PlayerId here cannot
            // fail. The match is either the kept server row or the injected one.
            for (int i = 0; i < view.Count; i++)
            {
                if (view[i].PlayerId == m_floatingRow.PlayerId)
                {
                    return i;
                }
            }
            return -1;
        }

        public override void SetFloatingPlayerScore(long score, string playerId, string displayName, Texture2D pic)
        {
            // A negative score or an empty player id clears the injection. Either way the cached
            // view is dropped.
            if (score < 0 || playerId.IsNullOrEmpty())
            {
                m_floatingRow = null;
            }
            else
            {
                m_floatingRow = new GameServicesLeaderboardRow(0, playerId, displayName, score, pic);
            }
            m_view = null;
        }

        /// <summary>
        /// Marks the rows just handed over by the provider as loaded and tells the listeners.
        /// </summary>
        protected void BaseSetLoaded(bool cached)
        {
            m_hasLoaded = true;
            // Drops the cached view so the merged rows are rebuilt from the rows just loaded.
            m_view = null;
            m_loadState = cached ? LoadResult.LOADED_CACHED : LoadResult.LOADED;
            RaiseRefreshResult();
        }

        /// <summary>
        /// A silent change does not notify the listeners.
        /// </summary>
        public void SetLoadState(LoadResult result, bool silent)
        {
            m_loadState = result;
            if (!silent)
            {
                RaiseRefreshResult();
            }
        }

        /// <summary>
        /// Leaves the floating score and the throttle timestamp in place; only the loaded rows and
        /// state are forgotten.
        /// </summary>
        internal virtual void ClearScores()
        {
            m_hasLoaded = false;
            m_view = null;
            m_loadState = LoadResult.NONE;
        }

        /// <summary>
        /// Null while no floating score applies, so the provider's rows are read as they are.
        /// Otherwise the provider's rows with the player's row replaced by the floating score when
        /// that is better, re-ranked.
        /// </summary>
        private List<GameServicesLeaderboardRow> GetView()
        {
            if (m_floatingRow == null)
            {
                return null;
            }
            if (m_view != null)
            {
                return m_view;
            }

            // Boards that compare with LESS rank lower scores first, and everything in the merge
            // follows that direction.
            bool lowerIsBetter = GameServicesDefines.GetLeaderboardComparison(m_leaderboardId) == ComparisonType.LESS;
            List<GameServicesLeaderboardRow> rows = new List<GameServicesLeaderboardRow>();
            int numRows = GetNumRowsInternal();
            bool keepServerRow = false;
            for (int i = 0; i < numRows; i++)
            {
                GameServicesLeaderboardRow row = GetRowInternal(i);
                // The player's own server row is kept only when it holds a real score and the
                // floating score is not strictly better. Otherwise it is dropped and the floating
                // row takes its place. Example, higher is better: server 500 with floating 450
                // keeps the server row; floating 600 drops it.
                if (row.PlayerId == m_floatingRow.PlayerId)
                {
                    if (row.Score >= 0 && !IsBetter(m_floatingRow.Score, row.Score, lowerIsBetter))
                    {
                        keepServerRow = true;
                        rows.Add(row);
                    }
                    continue;
                }
                rows.Add(row);
            }

            if (!keepServerRow)
            {
                // Inserts before the first row that has no score or that the floating score
                // strictly beats, so ties go after equal rows. Example: rows 900, 700, 500 with
                // floating 700 give insertAt 2, so the order is 900, 700, 700, 500.
                int insertAt = rows.Count;
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i].Score < 0 || IsBetter(m_floatingRow.Score, rows[i].Score, lowerIsBetter))
                    {
                        insertAt = i;
                        break;
                    }
                }
                rows.Insert(insertAt, m_floatingRow);
            }

            // Copies every row with its position as its rank, starting at 1, so the provider's own
            // row objects keep their ranks.
            m_view = new List<GameServicesLeaderboardRow>(rows.Count);
            for (int i = 0; i < rows.Count; i++)
            {
                GameServicesLeaderboardRow row = rows[i];
                m_view.Add(new GameServicesLeaderboardRow(i + 1, row.PlayerId, row.Name, row.Score, row.Pic));
            }
            return m_view;
        }

        private static bool IsBetter(long score, long other, bool lowerIsBetter)
        {
            return lowerIsBetter ? score < other : score > other;
        }
    }

    #endregion

    /// <summary>
    /// A load that has not answered after this many seconds frees the request slot and fails.
    /// </summary>
    private const float REQUEST_TIMEOUT = 30f;
    /// <summary>
    /// Save keys are the prefix, the provider's enum name and a suffix, for example
    /// gameServices.PLAYFAB.recent. Each provider therefore keeps its own preference and scores.
    /// </summary>
    private const string SAVE_KEY_PREFIX = "gameServices.";

    protected GameServicesProvider m_provider;
    protected List<LeaderboardBase> m_allocatedLeaderboards = new List<LeaderboardBase>();

    public Action<GameServices> OnLoginChanged = null;
    public Action<string> OnLoginError = null;

    /// <summary>
    /// The single load in flight, or null when the slot is free. m_requestStartTime below times it
    /// for REQUEST_TIMEOUT.
    /// </summary>
    private LeaderboardInternal m_requestingLeaderboard = null;
    private float m_requestStartTime = 0f;
    /// <summary>
    /// Boards waiting for the slot, started in arrival order by UpdateService.
    /// </summary>
    private readonly List<LeaderboardInternal> m_pendingLoads = new List<LeaderboardInternal>();

    /// <summary>
    /// The login state last seen by UpdateService. It starts false, so the first update that finds
    /// the player logged in counts as a login.
    /// </summary>
    private bool m_wasLoggedIn = false;
    private bool m_preferenceLoaded = false;
    private GameServicesPreference m_enabledPreference = GameServicesPreference.UNSET;

    /// <summary>
    /// The best score the player made on each board, kept until the service confirms it.
    /// </summary>
    private readonly Dictionary<GameServicesDefines.Leaderboards, long> m_recentScores = new Dictionary<GameServicesDefines.Leaderboards, long>();
    /// <summary>
    /// Boards whose recent score the service has not accepted yet. They are written with a '*' in
    /// the save.
    /// </summary>
    private readonly List<GameServicesDefines.Leaderboards> m_unconfirmedScores = new List<GameServicesDefines.Leaderboards>();

    public GameServicesProvider Provider
    {
        get { return m_provider; }
    }

    public GameServicesPreference EnabledPreference
    {
        get
        {
            // LoadPreference gives up while the game or its save is missing, so the value stays
            // UNSET and is read again on the next access.
            LoadPreference();
            return m_enabledPreference;
        }
        set
        {
            // Marks the preference as loaded so a later read does not replace the chosen value
            // with the saved one. The value is saved as its integer.
            m_preferenceLoaded = true;
            m_enabledPreference = value;
            Game.Save.SetStringValue(SAVE_KEY_PREFIX + m_provider + ".preference", ((int)value).ToString());
            // DISABLED logs out only when logged in, and ENABLED logs in only when logged out.
            // UNSET changes nothing.
            if (value == GameServicesPreference.DISABLED && IsLoggedIn())
            {
                LogOut();
            }
            else if (value == GameServicesPreference.ENABLED && !IsLoggedIn())
            {
                LogIn();
            }
        }
    }

    public virtual void Init()
    {
        // Forces a fresh read of the saved preference. Any load in flight or queued is forgotten
        // along with the login state.
        m_preferenceLoaded = false;
        LoadPreference();
        LoadRecentScores();
        m_wasLoggedIn = false;
        m_requestingLeaderboard = null;
        m_pendingLoads.Clear();
    }

    public abstract void LogIn();
    public abstract void LogInSilently();
    public abstract void LogOut();
    public abstract Texture2D GetCurrentPlayerAvatar();
    public abstract string Username { get; }
    public abstract string PlayerDisplayName { get; }
    public abstract string PlayerId { get; }
    public abstract bool IsLoggedIn();
    public abstract LeaderboardBase CreateLeaderboard();

    protected abstract void PlatformLoadScores(LeaderboardBase leaderboard);
    protected abstract bool SubmitScoreInternal(long score, string boardId, ulong playerData = 0);

    /// <summary>
    /// Watches the login state, resubmits scores the service has not confirmed once logged in, and
    /// moves the leaderboard request queue on.
    /// </summary>
    public virtual void UpdateService(bool inGame)
    {
        bool loggedIn = IsLoggedIn();
        if (loggedIn != m_wasLoggedIn)
        {
            m_wasLoggedIn = loggedIn;
            // On login, scores that waited while logged out are resubmitted. On logout, every
            // board is cleared, so rows from the old session are not shown.
            if (loggedIn)
            {
                SubmitUnconfirmedScores();
            }
            else
            {
                for (int i = 0; i < m_allocatedLeaderboards.Count; i++)
                {
                    LeaderboardInternal board = m_allocatedLeaderboards[i] as LeaderboardInternal;
                    if (board != null)
                    {
                        board.ClearScores();
                    }
                }
            }
            if (OnLoginChanged != null)
            {
                OnLoginChanged(this);
            }
        }

        // Real time since startup is used, so a paused game or a changed time scale does not
        // stretch the timeout. The board hears FAILED through a non-silent state change.
        if (m_requestingLeaderboard != null && Time.realtimeSinceStartup - m_requestStartTime > REQUEST_TIMEOUT)
        {
            LeaderboardInternal timedOut = m_requestingLeaderboard;
            m_requestingLeaderboard = null;
            Debug.Log("GameServices " + m_provider + ": leaderboard load timed out " + timedOut.LeaderboardId);
            timedOut.SetLoadState(LeaderboardBase.LoadResult.FAILED, false);
        }

        // Loads are started from here rather than inside LoadScoresComplete, so a provider
        // finishing one load is never re-entered by the next.
        if (m_requestingLeaderboard == null && m_pendingLoads.Count > 0 && !inGame)
        {
            LeaderboardInternal next = m_pendingLoads[0];
            m_pendingLoads.RemoveAt(0);
            StartLoad(next);
        }
    }

    public virtual void ShowNativeLeaderboardUI(string boardId)
    {
        Debug.Log("GameServices " + m_provider + ": no native leaderboard UI for " + boardId);
    }

    public virtual void ShowNativeLeaderboardUI()
    {
        ShowNativeLeaderboardUI(null);
    }

    public virtual void ShowNativeAchievementUI()
    {
        Debug.Log("GameServices " + m_provider + ": no native achievement UI");
    }

    protected virtual void ReportAchievement(string achievementId)
    {
        Debug.Log("GameServices " + m_provider + ": achievements not supported, " + achievementId);
    }

    /// <summary>
    /// Busy while a leaderboard load is in flight or waiting.
    /// </summary>
    public virtual bool IsBusy()
    {
        return m_requestingLeaderboard != null || m_pendingLoads.Count > 0;
    }

    /// <summary>
    /// Seconds a board waits after a load before it asks the service again; until then a refresh
    /// answers from the rows it has.
    /// </summary>
    protected virtual float GetMinRequestInterval()
    {
        // Zero never throttles, since the time since the last request is never negative.
        return 0f;
    }

    protected LeaderboardBase AllocateLeaderboard(LeaderboardInternal leaderboard)
    {
        m_allocatedLeaderboards.Add(leaderboard);
        return leaderboard;
    }

    protected LeaderboardInternal GetRequestingLeaderboard()
    {
        return m_requestingLeaderboard;
    }

    /// <summary>
    /// Frees the slot only. The next queued board is started by the following UpdateService call.
    /// </summary>
    protected void LoadScoresComplete()
    {
        m_requestingLeaderboard = null;
    }

    protected string GetPlatformLeaderboardId(GameServicesDefines.Leaderboards board)
    {
        return GameServicesDefines.GetPlatformLeaderboardId(board, m_provider);
    }

    public void SubmitScore(long score, GameServicesDefines.Leaderboards board)
    {
        // A plain submit that neither records a recent best nor marks the board unconfirmed; its
        // result is discarded.
        SubmitScoreInternal(score, GetPlatformLeaderboardId(board));
    }

    /// <summary>
    /// Submits and remembers the score as the board's recent best until the service confirms it.
    /// resultCode is 0 when the score went out, 1 when the service is logged out and the score waits
    /// for the next login, -1 when the service refused it.
    /// </summary>
    public void SubmitRecentScore(GameServicesDefines.Leaderboards board, int score, out long resultCode)
    {
        long recent;
        // The stored best changes only when there is none or the new score is strictly better. The
        // best, not this score, is what gets submitted. Example, higher is better: best 800 and
        // score 600 submit 800.
        if (!m_recentScores.TryGetValue(board, out recent) || IsBetter(board, score, recent))
        {
            m_recentScores[board] = score;
        }
        if (!m_unconfirmedScores.Contains(board))
        {
            m_unconfirmedScores.Add(board);
        }
        // Saved before the login check, so a score made while logged out survives a restart and
        // goes out at the next login.
        SaveRecentScores();

        if (!IsLoggedIn())
        {
            resultCode = 1;
            return;
        }
        // A successful submit still leaves the board marked unconfirmed; only ValidateRecentScore
        // or the login resubmit clears that mark.
        resultCode = SubmitScoreInternal(m_recentScores[board], GetPlatformLeaderboardId(board)) ? 0 : -1;
    }

    /// <summary>
    /// Compares what the service holds with the recent best. A better server score is taken over;
    /// a worse or missing one is corrected by resubmitting, but only when syncing at login, so a
    /// submit reply cannot start another submit.
    /// </summary>
    protected void ValidateRecentScore(GameServicesDefines.Leaderboards board, int? score, bool fromLogin)
    {
        long recent;
        bool hasRecent = m_recentScores.TryGetValue(board, out recent);
        // A null score means the service holds none. A server score is taken when there is no
        // recent best or the recent best is not strictly better, so a tie counts as confirmed.
        // Example, higher is better: recent 800 and server 900 make the best 900.
        if (score.HasValue && (!hasRecent || !IsBetter(board, recent, score.Value)))
        {
            m_recentScores[board] = score.Value;
            m_unconfirmedScores.Remove(board);
        }
        else if (hasRecent && fromLogin && IsLoggedIn())
        {
            if (SubmitScoreInternal(recent, GetPlatformLeaderboardId(board)))
            {
                m_unconfirmedScores.Remove(board);
            }
        }
        SaveRecentScores();
    }

    public static void SubmitScoreCombined(int score, GameServicesDefines.Leaderboards board)
    {
        // Goes to every active service whether or not it is logged in.
        foreach (GameServices service in GetActiveServices())
        {
            service.SubmitScore(score, board);
        }
    }

    public static void ReportAchievementCombined(string achievementId)
    {
        foreach (GameServices service in GetActiveServices())
        {
            if (service.IsLoggedIn())
            {
                service.ReportAchievement(achievementId);
            }
        }
    }

    /// <summary>
    /// The services only know unlocked achievements, so progress is reported once it reaches 100.
    /// </summary>
    public static void ReportAchievementProgressCombined(string achievementId, float percent)
    {
        // Below 100 percent nothing is sent, and no partial progress is reported.
        if (percent >= 100f)
        {
            ReportAchievementCombined(achievementId);
        }
    }

    #region Private

    private static List<GameServices> GetActiveServices()
    {
        List<GameServices> services = new List<GameServices>();
        // Without a game instance no service is active and the list is empty.
        if (Game.Instance.IsNull())
        {
            return services;
        }
        if (Game.GameServicesNative.NotNull())
        {
            services.Add(Game.GameServicesNative);
        }
        // The Contains checks keep a service referenced by more than one slot from being called
        // twice. The order is native, Playfab, then the general service.
        if (Game.GameServicesPlayfab.NotNull() && !services.Contains(Game.GameServicesPlayfab))
        {
            services.Add(Game.GameServicesPlayfab);
        }
        if (Game.GameServices.NotNull() && !services.Contains(Game.GameServices))
        {
            services.Add(Game.GameServices);
        }
        return services;
    }

    private LeaderboardBase.LoadResult RequestScores(LeaderboardInternal board)
    {
        if (!IsLoggedIn())
        {
            LeaderboardBase.LoadResult result = Application.internetReachability == NetworkReachability.NotReachable ? LeaderboardBase.LoadResult.OFFLINE : LeaderboardBase.LoadResult.UNAUTHORISED;
            board.SetLoadState(result, false);
            return result;
        }

        // A board already in flight or queued is not queued twice.
        if (board == m_requestingLeaderboard || m_pendingLoads.Contains(board))
        {
            return LeaderboardBase.LoadResult.LOADING;
        }

        // A board that has loaded and asked within the minimum interval answers from its rows as
        // LOADED_CACHED, without a request.
        if (board.HasLoaded && board.m_lastRequestTime >= 0f && Time.realtimeSinceStartup - board.m_lastRequestTime < GetMinRequestInterval())
        {
            board.SetLoadState(LeaderboardBase.LoadResult.LOADED_CACHED, false);
            return board.Loadstate;
        }

        if (m_requestingLeaderboard != null)
        {
            m_pendingLoads.Add(board);
            // A queued board is marked LOADING silently, so listeners hear only from a later state
            // change.
            board.SetLoadState(LeaderboardBase.LoadResult.LOADING, true);
            return LeaderboardBase.LoadResult.LOADING;
        }

        StartLoad(board);
        // Returns the board's state after the start, which is already loaded if the provider
        // answered during PlatformLoadScores.
        return board.Loadstate;
    }

    private void StartLoad(LeaderboardInternal board)
    {
        m_requestingLeaderboard = board;
        m_requestStartTime = Time.realtimeSinceStartup;
        // The throttle interval counts from when the request starts, not from when it completes.
        board.m_lastRequestTime = Time.realtimeSinceStartup;
        board.SetLoadState(LeaderboardBase.LoadResult.LOADING, true);
        // The provider may answer at once, in which case the board is already loaded on return.
        PlatformLoadScores(board);
    }

    private void SubmitUnconfirmedScores()
    {
        // Walks backwards so RemoveAt does not skip the next entry. Boards without a recorded
        // best, or whose submit fails, stay unconfirmed.
        for (int i = m_unconfirmedScores.Count - 1; i >= 0; i--)
        {
            GameServicesDefines.Leaderboards board = m_unconfirmedScores[i];
            long recent;
            if (m_recentScores.TryGetValue(board, out recent) && SubmitScoreInternal(recent, GetPlatformLeaderboardId(board)))
            {
                m_unconfirmedScores.RemoveAt(i);
            }
        }
        SaveRecentScores();
    }

    /// <summary>
    /// A strict comparison, so equal scores are never better than each other.
    /// </summary>
    private static bool IsBetter(GameServicesDefines.Leaderboards board, long score, long other)
    {
        if (GameServicesDefines.GetLeaderboardComparison(board) == ComparisonType.LESS)
        {
            return score < other;
        }
        return score > other;
    }

    private void LoadPreference()
    {
        if (m_preferenceLoaded || Game.Instance.IsNull() || Game.Save.IsNull())
        {
            return;
        }
        m_preferenceLoaded = true;
        int value;
        string saved = Game.Save.GetStringValue(SAVE_KEY_PREFIX + m_provider + ".preference");
        // A missing, non-numeric or out-of-range saved value falls back to UNSET.
        if (saved.NotNullOrEmpty() && int.TryParse(saved, out value) && Enum.IsDefined(typeof(GameServicesPreference), value))
        {
            m_enabledPreference = (GameServicesPreference)value;
        }
        else
        {
            m_enabledPreference = GameServicesPreference.UNSET;
        }
    }

    /// <summary>
    /// Saved as "board=score" pairs, a '*' marking a score the service has not confirmed.
    /// </summary>
    private void LoadRecentScores()
    {
        // Example: "0=1200*;2=340" gives board 0 the score 1200, unconfirmed, and board 2 the
        // score 340, confirmed. Entries that are malformed or name no defined board are skipped.
        m_recentScores.Clear();
        m_unconfirmedScores.Clear();
        if (Game.Instance.IsNull() || Game.Save.IsNull())
        {
            return;
        }
        string saved = Game.Save.GetStringValue(SAVE_KEY_PREFIX + m_provider + ".recent");
        if (saved.IsNullOrEmpty())
        {
            return;
        }
        foreach (string entry in saved.Split(';'))
        {
            string[] pair = entry.Split('=');
            int boardIndex;
            long score;
            // The '*' is trimmed before parsing, so marked and unmarked scores both parse. The
            // marker itself is checked on the untrimmed text.
            if (pair.Length == 2 && int.TryParse(pair[0], out boardIndex) && long.TryParse(pair[1].TrimEnd('*'), out score)
                && Enum.IsDefined(typeof(GameServicesDefines.Leaderboards), boardIndex))
            {
                GameServicesDefines.Leaderboards board = (GameServicesDefines.Leaderboards)boardIndex;
                m_recentScores[board] = score;
                if (pair[1].EndsWith("*"))
                {
                    m_unconfirmedScores.Add(board);
                }
            }
        }
    }

    private void SaveRecentScores()
    {
        if (Game.Instance.IsNull() || Game.Save.IsNull())
        {
            return;
        }
        // Rewrites the whole entry from the dictionary each time, with no fixed order. Nothing is
        // written while the game or its save is missing.
        List<string> entries = new List<string>();
        foreach (KeyValuePair<GameServicesDefines.Leaderboards, long> pair in m_recentScores)
        {
            entries.Add((int)pair.Key + "=" + pair.Value + (m_unconfirmedScores.Contains(pair.Key) ? "*" : ""));
        }
        Game.Save.SetStringValue(SAVE_KEY_PREFIX + m_provider + ".recent", string.Join(";", entries.ToArray()));
    }

    #endregion
}
