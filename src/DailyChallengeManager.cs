using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// The daily challenge: one timed run a day, the same for everyone, with three lives. Finishing it
/// wins the day's star; the best time counts on the friends' board. The challenge comes from the
/// title data ('dailyChallenge', 'dailyChallengeNext'), each a JSON string:
/// {"id":"…","name":"term or text","start":jsMillis,"end":jsMillis,"version":n}
/// (version: the lowest daily-challenge version of the game that can play it). World stats come
/// from the 'stats' JSON of FetchChallengeStats: {"entries":N,"top":best,"average":avg,"difficulty":x}
/// with top and average as encoded scores. Scores are encoded with CharacterDefines (time in ms,
/// character, hat); a lower time is better.
/// </summary>
public class DailyChallengeManager
{
    /// <summary>
    /// World stats of today's challenge.
    /// </summary>
    public class DailyChallengeStats
    {
        private int m_entries;
        private int m_top;
        private float? m_difficulty;

        internal DailyChallengeStats(int entries, int top, float? difficulty)
        {
            m_entries = entries;
            m_top = top;
            m_difficulty = difficulty;
        }

        public int entries { get { return m_entries; } }

        /// <summary>
        /// The best time in the world, encoded.
        /// </summary>
        public int top { get { return m_top; } }

        /// <summary>
        /// 0..1; null while nobody has a time.
        /// </summary>
        public float? difficulty { get { return m_difficulty; } }
    }

    [Serializable]
    private class ChallengeDefinition
    {
        public string id = "";
        public string name = "";
        public long start = 0;
        public long end = 0;
        public int version = 0;

        internal static ChallengeDefinition Parse(string json)
        {
            if (json.IsNullOrEmpty())
            {
                return null;
            }
            try
            {
                ChallengeDefinition definition = JsonUtility.FromJson<ChallengeDefinition>(json);
                if (definition != null && definition.id.NotNullOrEmpty() && definition.end > definition.start)
                {
                    return definition;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("DailyChallengeManager: unreadable challenge. " + e.Message);
            }
            return null;
        }

        internal bool IsLiveAt(DateTime nowUtc)
        {
            return nowUtc >= Utils.GetDateTimeFromJSMillis(start) && nowUtc < Utils.GetDateTimeFromJSMillis(end);
        }
    }

    [Serializable]
    private class RawStats
    {
        public int entries = 0;
        public long top = 0;
        public long average = 0;
        public float difficulty = -1f;
    }

    [Serializable]
    private class SaveState
    {
        public string todayJson = "";
        public string nextJson = "";
        public string challengeId = "";
        public int lives = MAX_LIVES;
        public bool completed = false;
        public long bestScore = -1;
        public string seenId = "";
        public bool needToAwardStar = false;
        public string beatWorldAwardedId = "";
        public string statsJson = "";
    }

    private const string SAVE_KEY = "dailyChallenge";
    internal const int MAX_LIVES = 3;
    /// <summary>
    /// The number of owned characters that opens the daily challenge.
    /// </summary>
    internal const int CHARACTERS_TO_UNLOCK = 5;
    /// <summary>
    /// Seconds the challenge screen shows the star being awarded after a winning run.
    /// </summary>
    private const float STAR_AWARD_TIME = 6f;
    private const float TITLE_DATA_RETRY_INTERVAL = 60f;

    public Action OnChallengeError = null;

    private SaveState m_state = new SaveState();
    private ChallengeDefinition m_today = null;
    private ChallengeDefinition m_next = null;
    private DailyChallengeStats m_stats = null;
    private int m_worldScore = 0;

    private bool m_errorGettingChallenge = false;
    private bool m_needToAwardBeatWorldBest = false;
    private bool m_lastSubmittedNewBest = false;
    private bool m_wasPlaying = false;
    private float m_starAwardTimer = 0f;
    private float m_titleDataRetryTimer = 0f;
    private GameServices.LeaderboardBase m_friendStars = null;

    #region Properties

    public bool NeedToAwardStar
    {
        get { return m_state.needToAwardStar; }
    }

    /// <summary>
    /// True once after the player's best beat the world's: reading it marks it as shown.
    /// </summary>
    public bool NeedToAwardBeatWorldBest
    {
        get
        {
            if (!m_needToAwardBeatWorldBest)
            {
                return false;
            }
            m_needToAwardBeatWorldBest = false;
            m_state.beatWorldAwardedId = m_state.challengeId;
            Save();
            return true;
        }
    }

    public bool ErrorGettingChallenge
    {
        get { return m_errorGettingChallenge; }
    }

    public bool WasLastSubmittedScoreNewBest
    {
        get { return m_lastSubmittedNewBest; }
    }

    public string CurrentChallengeName
    {
        get
        {
            if (m_today == null || m_today.name.IsNullOrEmpty())
            {
                return string.Empty;
            }
            return StringTable.Localise(m_today.name);
        }
    }

    public int NumberOfLives
    {
        get { return Mathf.Clamp(m_state.lives, 0, MAX_LIVES); }
    }

    #endregion

    #region Life cycle

    public void Init()
    {
        m_state = Game.Save.GetJsonValue<SaveState>(SAVE_KEY);
        m_today = ChallengeDefinition.Parse(m_state.todayJson);
        m_next = ChallengeDefinition.Parse(m_state.nextJson);
        if (m_today != null && m_today.id != m_state.challengeId)
        {
            StartChallenge(m_today);
        }
        m_stats = ParseStats(m_state.statsJson);
        PromoteNextIfDue();
        UpdateWorldScore();

        if (Game.GameServicesPlayfab.NotNull())
        {
            Game.GameServicesPlayfab.OnLoginChanged += OnPlayfabLoginChanged;
        }
    }

    /// <summary>
    /// Moves on to the next challenge when today's ends, follows the challenge runs, and asks for
    /// new title data while no challenge is running.
    /// </summary>
    public void UpdateManager()
    {
        if (PromoteNextIfDue())
        {
            NotifyRollover();
        }

        if (m_today == null || !m_today.IsLiveAt(NowUtc()))
        {
            m_titleDataRetryTimer -= Time.unscaledDeltaTime;
            if (m_titleDataRetryTimer <= 0f)
            {
                m_titleDataRetryTimer = TITLE_DATA_RETRY_INTERVAL;
                if (Game.Backend.NotNull() && Game.Backend.IsConnected())
                {
                    Game.Backend.TriggerTitleDataRefresh();
                }
            }
        }

        UpdateRuns();

        // The star is awarded on the challenge screen once the run is over.
        if (m_state.needToAwardStar && Game.State.NotNull() && !Game.State.IsPlaying
            && Game.UI.NotNull() && Game.UI.ChallengeTitle.NotNull() && Game.UI.ChallengeTitle.IsShowing())
        {
            m_starAwardTimer += Time.unscaledDeltaTime;
            if (m_starAwardTimer >= STAR_AWARD_TIME)
            {
                m_state.needToAwardStar = false;
                Save();
            }
        }
    }

    /// <summary>
    /// The player withdrew consent: the challenge and its world stats are forgotten.
    /// </summary>
    public void ClearDailyChallenge()
    {
        m_today = null;
        m_next = null;
        m_stats = null;
        m_worldScore = 0;
        m_friendStars = null;
        m_needToAwardBeatWorldBest = false;
        m_state = new SaveState();
        Save();
    }

    public void ApplyDailyChallengeServerUpdate(string challengeTodayJson, string challengeNextJson)
    {
        ChallengeDefinition today = ChallengeDefinition.Parse(challengeTodayJson);
        ChallengeDefinition next = ChallengeDefinition.Parse(challengeNextJson);
        m_errorGettingChallenge = false;

        m_next = next;
        m_state.nextJson = next != null ? challengeNextJson : "";
        bool rollover = false;
        if (today != null)
        {
            m_today = today;
            m_state.todayJson = challengeTodayJson;
            if (today.id != m_state.challengeId)
            {
                StartChallenge(today);
                rollover = true;
            }
        }
        if (PromoteNextIfDue())
        {
            rollover = true;
        }
        Save();
        if (Game.UI.NotNull() && Game.UI.Title.IsShowing())
        {
            Game.UI.Title.SetupChallengeLight();
        }

        if (rollover)
        {
            NotifyRollover();
        }
    }

    public void RegisterErrorGettingChallenge()
    {
        m_errorGettingChallenge = true;
        if (OnChallengeError != null)
        {
            OnChallengeError();
        }
    }

    public void ClearError()
    {
        m_errorGettingChallenge = false;
    }

    public void ApplyChallengeStats(string statsJson)
    {
        DailyChallengeStats stats = ParseStats(statsJson);
        if (stats == null)
        {
            return;
        }
        m_stats = stats;
        m_state.statsJson = statsJson;
        Save();
        UpdateWorldScore();
    }

    #endregion

    #region Queries

    public bool IsModeEnabled()
    {
        return Game.Inventory.NotNull() && Game.Inventory.GetNumUnlockedNonPremium() >= CHARACTERS_TO_UNLOCK;
    }

    /// <summary>
    /// Shown on the title once the player has finished the first run.
    /// </summary>
    public bool IsModeAccessible()
    {
        return Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.MAIN_TUTORIAL);
    }

    /// <summary>
    /// A challenge is running now.
    /// </summary>
    public bool IsModeReady()
    {
        return m_today != null && m_today.IsLiveAt(NowUtc());
    }

    public bool HasSeenChallenge()
    {
        return m_today != null && m_state.seenId == m_today.id;
    }

    public void NotifyHasSeenChallenge()
    {
        if (m_today != null)
        {
            m_state.seenId = m_today.id;
            Save();
        }
    }

    public bool IsCompleted()
    {
        return m_today != null && m_state.challengeId == m_today.id && m_state.completed;
    }

    /// <summary>
    /// Until today's challenge ends; without one, until the next UTC midnight.
    /// </summary>
    public TimeSpan GetTimeTillRollover()
    {
        DateTime now = NowUtc();
        DateTime end = m_today != null && m_today.IsLiveAt(now) ? Utils.GetDateTimeFromJSMillis(m_today.end) : now.Date.AddDays(1d);
        TimeSpan left = end - now;
        if (left < TimeSpan.Zero)
        {
            return TimeSpan.Zero;
        }
        return left > TimeSpan.FromDays(1d) ? TimeSpan.FromDays(1d) : left;
    }

    /// <summary>
    /// A paid or watched retry: full lives, shown on the challenge screen, and the player back on
    /// the start node.
    /// </summary>
    public void ResetLives()
    {
        m_state.lives = MAX_LIVES;
        Save();
        if (Game.UI.NotNull() && Game.UI.ChallengeTitle.NotNull())
        {
            Game.UI.ChallengeTitle.ResetLives();
        }
        if (Game.State.NotNull() && Game.State.DailyChallengeMode && !Game.State.IsPlaying)
        {
            Game.State.GetState<GameStateDailyChallenge>().RespawnPlayer();
        }
    }

    public bool IsValidVersion()
    {
        return m_today == null || Game.Instance.IsNull() || m_today.version <= Game.Instance.DailyChallengeVersion;
    }

    /// <summary>
    /// The player's best today, encoded; -1 when there is none.
    /// </summary>
    public long GetBestScore()
    {
        return m_today != null && m_state.challengeId == m_today.id ? m_state.bestScore : -1;
    }

    public DailyChallengeStats GetCurrentChallengeStats()
    {
        return m_stats;
    }

    /// <summary>
    /// The world's time for today in ms: the average when known, else the best.
    /// </summary>
    public int GetCurrentWorldScore()
    {
        return m_worldScore;
    }

    public void UpdateWorldScore()
    {
        m_worldScore = 0;
        if (m_stats == null)
        {
            return;
        }
        RawStats raw = ParseRawStats(m_state.statsJson);
        long world = raw != null && raw.average > 0 ? raw.average : m_stats.top;
        m_worldScore = world > 0 ? CharacterDefines.DecodeScore(world) : 0;

        long best = GetBestScore();
        if (best > 0 && m_worldScore > 0 && CharacterDefines.DecodeScore(best) < m_worldScore && m_state.beatWorldAwardedId != m_state.challengeId)
        {
            m_needToAwardBeatWorldBest = true;
        }
    }

    /// <summary>
    /// Friends' stars from the stars board; -1 when unknown.
    /// </summary>
    public int GetFriendStars(string playfabId)
    {
        if (m_friendStars == null || playfabId.IsNullOrEmpty())
        {
            return -1;
        }
        for (int i = 0; i < m_friendStars.GetNumRows(); i++)
        {
            GameServices.LeaderboardBase.GameServicesLeaderboardRow row = m_friendStars.GetRow(i);
            if (row.PlayerId == playfabId)
            {
                return (int)row.Score;
            }
        }
        return -1;
    }

    /// <summary>
    /// A score of the player's on today's board (made on another device) counts as today's best,
    /// and the friends' stars are refreshed with it.
    /// </summary>
    public void UpdateBestScoreFromLeaderboard(GameServices.LeaderboardBase leaderboard)
    {
        if (leaderboard == null || m_today == null)
        {
            return;
        }
        int index = leaderboard.GetPlayerIndex();
        if (index >= 0)
        {
            long score = leaderboard.GetRow(index).Score;
            if (score > 0 && (m_state.bestScore < 0 || CharacterDefines.DecodeScore(score) < CharacterDefines.DecodeScore(m_state.bestScore)))
            {
                m_state.bestScore = score;
                m_state.completed = true;
                Save();
                UpdateWorldScore();
            }
        }

        if (m_friendStars == null && Game.GameServicesPlayfab.NotNull())
        {
            m_friendStars = Game.GameServicesPlayfab.CreateLeaderboard();
            m_friendStars.Init(GameServicesDefines.Leaderboards.DAILY_STARS, UserScope.FriendsOnly, TimeScope.AllTime);
        }
        if (m_friendStars != null)
        {
            m_friendStars.RefreshScores();
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// Today's best made while offline reaches the board at the next login.
    /// </summary>
    private void OnPlayfabLoginChanged(GameServices service)
    {
        if (service.IsLoggedIn() && IsCompleted() && m_state.bestScore > 0)
        {
            service.SubmitScore(m_state.bestScore, GameServicesDefines.Leaderboards.DAILY_CHALLENGE);
        }
    }

    /// <summary>
    /// A challenge run ends when play stops in challenge mode. One that ends with the player
    /// holding a node reached the goal and its time counts; any other ending costs a life.
    /// </summary>
    private void UpdateRuns()
    {
        if (Game.State.IsNull())
        {
            return;
        }
        bool playing = Game.State.DailyChallengeMode && Game.State.IsPlaying;
        if (playing && !m_wasPlaying)
        {
            TeltaVanAnalytics.StartDailyStarMode();
        }
        else if (!playing && m_wasPlaying)
        {
            bool reachedGoal = Game.Player.NotNullOrDespawned() && Game.Player.IsAttached;
            if (reachedGoal)
            {
                OnChallengeSucceeded(Game.State.GetState<GameStateDailyChallenge>().Score.Time);
            }
            else
            {
                m_state.lives = Mathf.Max(0, m_state.lives - 1);
                Save();
                TeltaVanAnalytics.FailDailyStarMode();
            }
        }
        m_wasPlaying = playing;
    }

    private void OnChallengeSucceeded(int timeMs)
    {
        if (m_today == null || timeMs <= 0)
        {
            return;
        }
        if (m_state.challengeId != m_today.id)
        {
            StartChallenge(m_today);
        }

        int characterIndex = 0;
        HatDefines.HatId hat = HatDefines.HatId.NONE;
        if (Game.Player.NotNull() && Game.Player.Template.NotNull() && Game.Entities.NotNull())
        {
            characterIndex = Mathf.Max(0, Game.Entities.CharacterTemplates.IndexOf(Game.Player.Template));
            hat = Game.Inventory.GetEquippedHat(Game.Player.Template.Id);
        }
        long encoded = CharacterDefines.EncodeScore(timeMs, characterIndex, hat);

        m_lastSubmittedNewBest = m_state.bestScore < 0 || timeMs < CharacterDefines.DecodeScore(m_state.bestScore);
        if (m_lastSubmittedNewBest)
        {
            m_state.bestScore = encoded;
            // Today's board only: a best of an earlier day must never stand in for today's.
            if (Game.GameServicesPlayfab.NotNull())
            {
                Game.GameServicesPlayfab.SubmitScore(encoded, GameServicesDefines.Leaderboards.DAILY_CHALLENGE);
            }
        }

        if (!m_state.completed)
        {
            m_state.completed = true;
            m_state.needToAwardStar = true;
            m_starAwardTimer = 0f;
            int stars = Game.Save.GetIntValue(GameSave.KeyInt.DAILY_TOTAL_STARS) + 1;
            Game.Save.SetIntValue(GameSave.KeyInt.DAILY_TOTAL_STARS, stars);
            Game.Stats.SetStat(StatDefines.DAILY_STAR_TOTAL, stars, true);
            GameServices.SubmitScoreCombined(stars, GameServicesDefines.Leaderboards.DAILY_STARS);
            TeltaVanAnalytics.DailyStarModeStarCollected(stars);
        }
        Save();

        TeltaVanAnalytics.FinishDailyStarMode(m_worldScore > 0 && timeMs < m_worldScore);
        UpdateWorldScore();
        if (Game.Backend.NotNull())
        {
            Game.Backend.FetchChallengeStats();
        }
    }

    /// <summary>
    /// A new challenge: lives refilled, nothing done yet.
    /// </summary>
    private void StartChallenge(ChallengeDefinition challenge)
    {
        m_state.challengeId = challenge.id;
        m_state.lives = MAX_LIVES;
        m_state.completed = false;
        m_state.bestScore = -1;
        m_state.needToAwardStar = false;
        m_state.statsJson = "";
        m_stats = null;
        m_worldScore = 0;
        m_needToAwardBeatWorldBest = false;
        m_lastSubmittedNewBest = false;
    }

    private bool PromoteNextIfDue()
    {
        DateTime now = NowUtc();
        if (m_next == null || (m_today != null && m_today.IsLiveAt(now)) || !m_next.IsLiveAt(now))
        {
            return false;
        }
        m_today = m_next;
        m_state.todayJson = m_state.nextJson;
        m_next = null;
        m_state.nextJson = "";
        if (m_today.id != m_state.challengeId)
        {
            StartChallenge(m_today);
        }
        Save();
        return true;
    }

    private static void NotifyRollover()
    {
        if (Game.UI.NotNull() && Game.UI.ChallengeTitle.NotNull())
        {
            Game.UI.ChallengeTitle.OnChallengeRollover();
        }
    }

    private static RawStats ParseRawStats(string json)
    {
        if (json.IsNullOrEmpty())
        {
            return null;
        }
        try
        {
            return JsonUtility.FromJson<RawStats>(json);
        }
        catch (Exception e)
        {
            Debug.LogError("DailyChallengeManager: unreadable stats. " + e.Message);
            return null;
        }
    }

    private static DailyChallengeStats ParseStats(string json)
    {
        RawStats raw = ParseRawStats(json);
        if (raw == null)
        {
            return null;
        }
        float? difficulty = null;
        if (raw.entries > 0 && raw.difficulty >= 0f)
        {
            difficulty = Mathf.Clamp01(raw.difficulty);
        }
        return new DailyChallengeStats(raw.entries, (int)Math.Min(raw.top, int.MaxValue), difficulty);
    }

    private void Save()
    {
        if (m_state != null && Game.Save.NotNull())
        {
            Game.Save.SetStringValue(SAVE_KEY, JsonUtility.ToJson(m_state));
        }
    }

    private static DateTime NowUtc()
    {
        DateTime now = Game.TimeManager.NowAntiTamper();
        return now.Kind == DateTimeKind.Local ? now.ToUniversalTime() : now;
    }

    #endregion
}
