/*
 * Keeps the current and upcoming server event, decides from the anti-tamper clock whether one is
 * live, and tracks the player's quest, collectible and prize progress in one saved JSON record.
 * Init restores both definitions from that record and ServerUpdate replaces them from title data.
 * UpdateEvents is polled: it counts finished runs every call and, once a second, calls
 * CheckTransitions to promote the next event and raise start and end callbacks. Progress counters
 * belong to one event id, and the intro, quest, prize and outro markers are compared against the
 * current id, so a new id counts as untouched. TriggerEventPrompts turns pending state into at
 * most one dialog per call, and the prize is granted only when its dialog closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Server-driven live events. The title data's 'liveEvent' (and 'liveEventNext') is one event as
/// JSON; with none, no event is live. An event runs between its start and end times and may carry a
/// distance quest with a prize, a collectible count, a frenzy round, modifiers and characters or
/// themes lent for its duration:
/// {"id":"…","title":"term","intro":"term","outro":"term","prizeText":"term",
///  "start":jsMillis,"end":jsMillis,"color":"#RRGGBB","icon":"Resources path","collectibleIcon":"Resources path",
///  "questType":"DISTANCE_SINGLE_GAME|DISTANCE_TOTAL","questTarget":N,"collectibleTarget":N,"prize":"prize string",
///  "frenzyType":"COINS","frenzyDuration":seconds,"modifiers":[{"type":"IAP_COIN_BONUS","value":2}],"trialItems":["id"]}
/// The prize string is OfferManager's ("coins:N" or an item id).
/// </summary>
public class LiveEventManager
{
    /// <summary>
    /// One event as read by JsonUtility. Enum-valued keys are kept as strings, so an unknown value
    /// falls back to NONE through Quest and Frenzy instead of making the event unreadable.
    /// </summary>
    [Serializable]
    public class EventDefinition
    {
        /// <summary>
        /// IsModifierActive matches these names against Modifier.type with ToString, so the JSON
        /// must spell them exactly, including case.
        /// </summary>
        public enum EventModifierType
        {
            IAP_COIN_BONUS,
            DAILY_CHALLENGE_FREE_REVIVE,
            INFINITE_BOOST,
            REVIVE_AFTER_DEATH,
            PRIZE_WHEEL_TIME
        }

        public enum QuestType
        {
            NONE,
            DISTANCE_SINGLE_GAME,
            DISTANCE_TOTAL
        }

        public enum FrenzyType
        {
            NONE,
            COINS
        }

        /// <summary>
        /// One JSON modifier entry; what value means depends on type.
        /// </summary>
        [Serializable]
        internal class Modifier
        {
            [SerializeField] internal string type = "";
            [SerializeField] internal float value = 0f;
        }

        [SerializeField] internal string id = "";
        [SerializeField] internal string title = "";
        [SerializeField] internal string intro = "";
        [SerializeField] internal string outro = "";
        [SerializeField] internal string prizeText = "";
        /// <summary>
        /// start and end are JavaScript epoch milliseconds; an end of zero or less means the event
        /// has no end time.
        /// </summary>
        [SerializeField] internal long start = 0;
        [SerializeField] internal long end = 0;
        [SerializeField] internal string color = "";
        [SerializeField] internal string icon = "";
        [SerializeField] internal string collectibleIcon = "";
        [SerializeField] internal string questType = "";
        [SerializeField] internal int questTarget = 0;
        [SerializeField] internal int collectibleTarget = 0;
        [SerializeField] internal string prize = "";
        [SerializeField] internal string frenzyType = "";
        [SerializeField] internal float frenzyDuration = 0f;
        [SerializeField] internal List<Modifier> modifiers = new List<Modifier>();
        [SerializeField] internal List<string> trialItems = new List<string>();

        internal QuestType Quest
        {
            get
            {
                QuestType quest;
                // An empty or unrecognised string gives NONE, e.g. "DISTANCE_TOTAL" gives
                // DISTANCE_TOTAL while "distance_total" gives NONE.
                return questType.NotNullOrEmpty() && Enum.TryParse(questType, out quest) ? quest : QuestType.NONE;
            }
        }

        internal FrenzyType Frenzy
        {
            get
            {
                FrenzyType frenzy;
                return frenzyType.NotNullOrEmpty() && Enum.TryParse(frenzyType, out frenzy) ? frenzy : FrenzyType.NONE;
            }
        }

        internal bool IsLiveAt(DateTime nowUtc)
        {
            // Live from start inclusive to end exclusive: with start 1000 and end 2000 ms the
            // event is live at 1000 but not at 2000, and with end 0 it stays live from start
            // onward.
            return nowUtc >= Utils.GetDateTimeFromJSMillis(start) && (end <= 0 || nowUtc < Utils.GetDateTimeFromJSMillis(end));
        }

        internal bool HasEndedAt(DateTime nowUtc)
        {
            // Only an event with a positive end can have ended, so an open-ended event never
            // reports ended here.
            return end > 0 && nowUtc >= Utils.GetDateTimeFromJSMillis(end);
        }

        /// <summary>
        /// Returns null for empty text, JSON that throws, or an event without an id, so callers can
        /// treat null as no event. Errors are logged, not rethrown.
        /// </summary>
        internal static EventDefinition Parse(string json)
        {
            if (json.IsNullOrEmpty())
            {
                return null;
            }
            try
            {
                EventDefinition definition = JsonUtility.FromJson<EventDefinition>(json);
                if (definition != null && definition.id.NotNullOrEmpty())
                {
                    return definition;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("LiveEventManager: unreadable event. " + e.Message);
            }
            return null;
        }
    }

    /// <summary>
    /// Everything stored under SAVE_KEY. The raw JSON of both events lets Init rebuild them without
    /// the server, and each *Id field records which event a one-time step was done for.
    /// </summary>
    [Serializable]
    private class SaveState
    {
        public string currentJson = "";
        public string nextJson = "";
        public string introShownId = "";
        public string questCompleteId = "";
        public string prizeAwardedId = "";
        public string outroPendingId = "";
        /// <summary>
        /// Names the event that distanceProgress and collectiblesGot belong to; ServerUpdate and
        /// PromoteNextIfDue zero both counters when it changes.
        /// </summary>
        public string progressId = "";
        public int distanceProgress = 0;
        public int collectiblesGot = 0;
    }

    private const string SAVE_KEY = "liveEvents";

    /// <summary>
    /// The argument is true only for the call made from PostInit.
    /// </summary>
    public Action<bool> OnLiveEventUpdated = null;
    public Action OnNewLiveEvent = null;
    public Action OnEventOver = null;

    private SaveState m_state = new SaveState();
    private EventDefinition m_current = null;
    private EventDefinition m_next = null;
    /// <summary>
    /// Live state seen at the last check; CheckTransitions and ServerUpdate compare against it to
    /// detect an event starting or ending.
    /// </summary>
    private bool m_wasLive = false;
    /// <summary>
    /// Whether the previous UpdateRuns saw a normal-mode run in progress; its change from true to
    /// false marks a finished run.
    /// </summary>
    private bool m_wasPlayingNormal = false;
    private float m_checkTimer = 0f;

    /// <summary>
    /// Frenzy timing uses realtimeSinceStartup, is not saved, and is cleared whenever the current
    /// event changes.
    /// </summary>
    private bool m_frenzyStarted = false;
    private float m_frenzyEndTime = 0f;

    #region Life cycle

    public void Init()
    {
        // The load must come first because both Parse calls read the restored JSON.
        // PromoteNextIfDue then catches up on a next event that started while the app was closed,
        // and m_wasLive is seeded afterwards so the first CheckTransitions does not raise
        // OnNewLiveEvent for an event already live at launch.
        m_state = Game.Save.GetJsonValue<SaveState>(SAVE_KEY);
        m_current = EventDefinition.Parse(m_state.currentJson);
        m_next = EventDefinition.Parse(m_state.nextJson);
        PromoteNextIfDue();
        m_wasLive = IsEventLive();
    }

    /// <summary>
    /// Lends the live event's characters and themes; called again whenever the event changes.
    /// </summary>
    public void UnlockTrialItems()
    {
        if (Game.Inventory.IsNull())
        {
            return;
        }
        // Passing null when nothing is live takes the lent items back, so calling this after every
        // change keeps the lent set equal to the live event's list.
        Game.Inventory.SetTrialItems(IsEventLive() ? m_current.trialItems : null);
    }

    public void PostInit()
    {
        RaiseUpdated(true);
    }

    public void OnLeavingApp()
    {
        Save();
    }

    /// <summary>
    /// Checks once a second (or at once when forced) whether an event started or ended, and adds
    /// finished runs to a total-distance quest.
    /// </summary>
    public void UpdateEvents(bool force)
    {
        // Runs before the one-second throttle so a finished run is counted on the first update
        // after it ends.
        UpdateRuns();

        // Unscaled time keeps the check at real seconds even when game time is paused or slowed;
        // force skips the wait and restarts the countdown.
        m_checkTimer -= Time.unscaledDeltaTime;
        if (!force && m_checkTimer > 0f)
        {
            return;
        }
        m_checkTimer = 1f;

        if (CheckTransitions())
        {
            RaiseUpdated(false);
        }
    }

    /// <summary>
    /// Title data arrived. A different event id is a new event: its progress starts over.
    /// </summary>
    public void ServerUpdate(string liveEventJson, string nextLiveEventJson)
    {
        // The old id and live flag are captured before the fields are overwritten so the
        // replacement test below can still see the previous event. Unparseable JSON is saved as
        // empty, so a bad payload is not restored on the next launch.
        EventDefinition current = EventDefinition.Parse(liveEventJson);
        EventDefinition next = EventDefinition.Parse(nextLiveEventJson);
        string previousId = m_current != null ? m_current.id : null;
        bool wasLive = m_wasLive;

        m_current = current;
        m_next = next;
        m_state.currentJson = current != null ? liveEventJson : "";
        m_state.nextJson = next != null ? nextLiveEventJson : "";
        // Keyed on progressId rather than previousId, so re-sending the same event keeps its
        // counters while a new id starts from zero.
        if (current != null && current.id != m_state.progressId)
        {
            m_state.progressId = current.id;
            m_state.distanceProgress = 0;
            m_state.collectiblesGot = 0;
        }
        if (current != null && current.id != previousId)
        {
            m_frenzyStarted = false;
        }
        Save();

        // An event replaced by another (or withdrawn) while it ran is over.
        if (wasLive && previousId != null && (current == null || current.id != previousId))
        {
            m_state.outroPendingId = previousId;
            m_wasLive = false;
            Save();
            if (OnEventOver != null)
            {
                OnEventOver();
            }
        }

        // May promote the next event as well; trial items and listeners are refreshed afterwards
        // whatever it returns.
        CheckTransitions();
        UnlockTrialItems();
        RaiseUpdated(false);
    }

    #endregion

    #region Queries

    public bool IsEventLive()
    {
        return m_current != null && m_current.IsLiveAt(NowUtc());
    }

    public TimeSpan GetTimeTillEventEnds()
    {
        // Never negative, because a live event is before its end; zero when nothing is live or the
        // event is open-ended.
        return IsEventLive() && m_current.end > 0 ? Utils.GetDateTimeFromJSMillis(m_current.end) - NowUtc() : TimeSpan.Zero;
    }

    public bool IsModifierActive(EventDefinition.EventModifierType modifier)
    {
        float value;
        return IsModifierActive(modifier, out value);
    }

    /// <summary>
    /// value is the modifier's magnitude (a coin multiplier, a number of revives, hours …).
    /// </summary>
    public bool IsModifierActive(EventDefinition.EventModifierType modifier, out float value)
    {
        // The first matching entry wins and null entries are skipped: with two IAP_COIN_BONUS
        // entries of 2 and 3, value is 2.
        value = 0f;
        if (!IsEventLive() || m_current.modifiers == null)
        {
            return false;
        }
        string name = modifier.ToString();
        for (int i = 0; i < m_current.modifiers.Count; i++)
        {
            if (m_current.modifiers[i] != null && m_current.modifiers[i].type == name)
            {
                value = m_current.modifiers[i].value;
                return true;
            }
        }
        return false;
    }

    public bool IsPlayerReadyForEvents()
    {
        // Events stay hidden until the main tutorial has been registered as seen.
        return Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.MAIN_TUTORIAL);
    }

    public bool NeedToShowAnnounce()
    {
        // True until the intro is recorded for this id, whether or not the tutorial is done;
        // NeedToShowIntro also waits for the tutorial.
        return IsEventLive() && m_state.introShownId != m_current.id;
    }

    public bool NeedToShowIntro()
    {
        return NeedToShowAnnounce() && IsPlayerReadyForEvents();
    }

    public string GetTitle()
    {
        if (m_current == null || m_current.title.IsNullOrEmpty())
        {
            return string.Empty;
        }
        // title holds a string-table term, not display text.
        return StringTable.Localise(m_current.title);
    }

    public Color GetEventColor()
    {
        if (m_current != null)
        {
            Color color;
            if (TryParseColor(m_current.color, out color))
            {
                return color;
            }
        }
        return Color.white;
    }

    public Sprite GetEventIcon()
    {
        if (IsEventLive() && m_current.icon.NotNullOrEmpty())
        {
            return Resources.Load<Sprite>(m_current.icon);
        }
        // Used when nothing is live or the event has no icon; null when there is no UI.
        return Game.UI.NotNull() ? Game.UI.DefaultEventIcon : null;
    }

    public Sprite GetCollectibleLogo()
    {
        if (IsEventLive() && m_current.collectibleIcon.NotNullOrEmpty())
        {
            return Resources.Load<Sprite>(m_current.collectibleIcon);
        }
        // Falls back to the event icon, and from there to the default icon.
        return GetEventIcon();
    }

    #endregion

    #region Quests and collectibles

    public EventDefinition.QuestType GetCurrentEventQuestType()
    {
        return IsEventLive() ? m_current.Quest : EventDefinition.QuestType.NONE;
    }

    /// <summary>
    /// A distance quest still to be finished.
    /// </summary>
    public bool IsCurrentQuestDistanceBased()
    {
        EventDefinition.QuestType quest = GetCurrentEventQuestType();
        // Once questCompleteId matches the current id this turns false, and every distance query
        // below then reports nothing left.
        return (quest == EventDefinition.QuestType.DISTANCE_SINGLE_GAME || quest == EventDefinition.QuestType.DISTANCE_TOTAL)
            && m_current.questTarget > 0
            && m_state.questCompleteId != m_current.id;
    }

    public bool ShouldShowDistanceCount()
    {
        return IsCurrentQuestDistanceBased();
    }

    /// <summary>
    /// The distance still to go: the whole target for a single-run quest, what is left of it for a
    /// total-distance quest.
    /// </summary>
    public int GetNumDistanceRemaining()
    {
        if (!IsCurrentQuestDistanceBased())
        {
            return 0;
        }
        if (m_current.Quest == EventDefinition.QuestType.DISTANCE_TOTAL)
        {
            // Example: target 5000 with 3200 banked leaves 1800; the result never goes below zero.
            return Mathf.Max(0, m_current.questTarget - m_state.distanceProgress);
        }
        // A single-run quest ignores banked progress, so each run must cover the whole target.
        return m_current.questTarget;
    }

    /// <summary>
    /// The current run reached runDistance: the quest is done once it covers what remains.
    /// </summary>
    public void CalculateDistanceRemaining(int runDistance)
    {
        if (!IsCurrentQuestDistanceBased())
        {
            return;
        }
        // With DISTANCE_TOTAL, target 5000 and 3200 banked, a run reaching 1800 completes the
        // quest mid-run; with DISTANCE_SINGLE_GAME the run must reach 5000.
        if (runDistance >= GetNumDistanceRemaining())
        {
            CompleteQuest();
        }
    }

    public bool ShouldShowCollectibleCount()
    {
        return IsEventLive() && m_current.collectibleTarget > 0;
    }

    public int GetNumCollectiblesGot()
    {
        return ShouldShowCollectibleCount() ? m_state.collectiblesGot : 0;
    }

    /// <summary>
    /// "got/target" while the event counts collectibles, otherwise empty.
    /// </summary>
    public string GetCollectibleCounterText()
    {
        if (!ShouldShowCollectibleCount())
        {
            return string.Empty;
        }
        // Example: 3 of 10 gives "3/10". The count is not capped at the target.
        return m_state.collectiblesGot + "/" + m_current.collectibleTarget;
    }

    #endregion

    #region Frenzy

    public bool IsFrenzyEvent()
    {
        return IsEventLive() && m_current.Frenzy != EventDefinition.FrenzyType.NONE;
    }

    public bool IsFrenzyActive()
    {
        return IsFrenzyEvent() && IsPlayerReadyForEvents();
    }

    public EventDefinition.FrenzyType GetFrenzyType()
    {
        return IsEventLive() ? m_current.Frenzy : EventDefinition.FrenzyType.NONE;
    }

    /// <summary>
    /// The frenzy countdown began; the round itself is timed from ResetFrenzyTimer.
    /// </summary>
    public void SetFrenzyStart()
    {
        // Sets the end time to now plus the event's duration; calling it again restarts the full
        // duration.
        m_frenzyStarted = true;
        m_frenzyEndTime = Time.realtimeSinceStartup + GetFrenzyDuration();
    }

    public void ResetFrenzyTimer()
    {
        // Sets the end time to now plus the event's duration, replacing any earlier end time.
        m_frenzyStarted = true;
        m_frenzyEndTime = Time.realtimeSinceStartup + GetFrenzyDuration();
    }

    public bool IsFrenzyOver()
    {
        // False until started; with a zero duration the round is over as soon as it starts.
        return m_frenzyStarted && Time.realtimeSinceStartup >= m_frenzyEndTime;
    }

    public TimeSpan GetTimeTillFrenzyEnds()
    {
        if (!m_frenzyStarted)
        {
            // Before the clock starts, the whole duration is reported.
            return TimeSpan.FromSeconds(GetFrenzyDuration());
        }
        return TimeSpan.FromSeconds(Mathf.Max(0f, m_frenzyEndTime - Time.realtimeSinceStartup));
    }

    #endregion

    #region Prompts

    /// <summary>
    /// Shows at most one waiting event dialog: the end of an event, a quest prize, or the
    /// announcement of a new event (forced: the announcement again). True if one was shown.
    /// </summary>
    public bool TriggerEventPrompts(bool forced)
    {
        // Returns false while another dialog is up, so the caller can simply try again later.
        if (Game.UI.IsNull() || Game.UI.Dialog.IsNull() || Game.UI.Dialog.IsShowingDialog())
        {
            return false;
        }

        // The outro has first priority. The marker is cleared and saved before anything is shown,
        // so it fires once even when no dialog follows. Only an event that ended by time and is
        // still current has its outro shown; a replaced or withdrawn event gets only the analytics
        // call, and false is returned.
        if (m_state.outroPendingId.NotNullOrEmpty() && !IsEventLive())
        {
            string eventId = m_state.outroPendingId;
            bool gotPrize = m_state.prizeAwardedId == eventId;
            m_state.outroPendingId = "";
            Save();
            TeltaVanAnalytics.LiveEventOutro(eventId, gotPrize);
            if (m_current != null && m_current.id == eventId && m_current.outro.NotNullOrEmpty())
            {
                Game.UI.Dialog.ShowDialogOk(m_current.title, m_current.outro, null, UIDialog.LocaliseFlags.ALL, null, true, false);
                return true;
            }
            return false;
        }

        if (!IsEventLive())
        {
            return false;
        }

        // Shown again on every call until the dialog is closed, because only OnPrizeDialogClosed
        // records the award.
        if (m_state.questCompleteId == m_current.id && m_state.prizeAwardedId != m_current.id)
        {
            Game.UI.Dialog.ShowDialogOk(m_current.title, m_current.prizeText, OnPrizeDialogClosed, UIDialog.LocaliseFlags.ALL, null, true, false);
            return true;
        }

        // forced re-shows the intro once the player is ready, but the start analytics are sent
        // only the first time for this id.
        if (NeedToShowIntro() || (forced && IsPlayerReadyForEvents()))
        {
            bool first = m_state.introShownId != m_current.id;
            m_state.introShownId = m_current.id;
            Save();
            if (first)
            {
                TeltaVanAnalytics.LiveEventStart(m_current.id);
            }
            Game.UI.Dialog.ShowDialogOk(m_current.title, m_current.intro, null, UIDialog.LocaliseFlags.ALL, null, true, true);
            return true;
        }
        return false;
    }

    #endregion

    #region Private

    /// <summary>
    /// Moves on to the next event when due and reports an event starting or ending. True when
    /// something changed.
    /// </summary>
    private bool CheckTransitions()
    {
        // The id is taken before promotion so the outro names the event that was replaced. The
        // ending branch runs before the starting branch, so when one event replaces another,
        // listeners get OnEventOver and then OnNewLiveEvent.
        string previousId = m_current != null ? m_current.id : null;
        bool promoted = PromoteNextIfDue();
        bool live = IsEventLive();
        bool changed = promoted;
        // An event ends when it is no longer live or when a promotion replaced it while it was
        // live.
        if (m_wasLive && (!live || promoted))
        {
            if (previousId != null)
            {
                m_state.outroPendingId = previousId;
            }
            m_frenzyStarted = false;
            Save();
            UnlockTrialItems();
            if (OnEventOver != null)
            {
                OnEventOver();
            }
            changed = true;
        }
        if (live && (!m_wasLive || promoted))
        {
            UnlockTrialItems();
            if (OnNewLiveEvent != null)
            {
                OnNewLiveEvent();
            }
            changed = true;
        }
        m_wasLive = live;
        return changed;
    }

    private void OnPrizeDialogClosed(UIDialog.ButtonPressed button)
    {
        // Grants at most once per event id, even if the dialog closes again or the event has
        // changed meanwhile.
        if (m_current == null || m_state.prizeAwardedId == m_current.id)
        {
            return;
        }
        // The award is recorded and saved before the prize is granted.
        m_state.prizeAwardedId = m_current.id;
        Save();

        OfferManager.PachinkoPrizeType type;
        object unlocked;
        // The prize string goes to OfferManager; the analytics call and currency refresh happen
        // even with no prize.
        if (m_current.prize.NotNullOrEmpty() && Game.Offers.NotNull())
        {
            Game.Offers.AwardPrize(m_current.prize, ServerCurrency.TRANSACTION_SOURCE_GIFT, out type, out unlocked);
        }
        TeltaVanAnalytics.LiveEventAwardPrize(true);
        if (Game.Inventory.NotNull() && Game.Inventory.OnCurrenciesUpdated != null)
        {
            Game.Inventory.OnCurrenciesUpdated();
        }
    }

    private void CompleteQuest()
    {
        // Completion is recorded once per event id, and listeners are told so quest displays
        // refresh.
        if (m_current == null || m_state.questCompleteId == m_current.id)
        {
            return;
        }
        m_state.questCompleteId = m_current.id;
        Save();
        RaiseUpdated(false);
    }

    /// <summary>
    /// Adds each finished normal run to a total-distance quest.
    /// </summary>
    private void UpdateRuns()
    {
        if (Game.State.IsNull())
        {
            return;
        }
        bool playingNormal = Game.State.NormalMode && Game.State.IsPlaying;
        // Counts only the frame when a normal run stops, and only while an unfinished
        // total-distance quest is live; the score still holds the finished run's distance.
        if (!playingNormal && m_wasPlayingNormal && GetCurrentEventQuestType() == EventDefinition.QuestType.DISTANCE_TOTAL && IsCurrentQuestDistanceBased())
        {
            int distance = Game.State.Score != null ? Game.State.Score.Distance : 0;
            // Negative distances are ignored: 4000 banked plus a 1200 run gives 5200, which
            // reaches a target of 5000 and completes the quest.
            m_state.distanceProgress += Mathf.Max(0, distance);
            if (m_state.distanceProgress >= m_current.questTarget)
            {
                CompleteQuest();
            }
            Save();
        }
        m_wasPlayingNormal = playingNormal;
    }

    /// <summary>
    /// The next event takes over once it has started and the current one is over (or missing).
    /// </summary>
    private bool PromoteNextIfDue()
    {
        DateTime now = NowUtc();
        // Nothing is due without a next event or before its start time.
        if (m_next == null || now < Utils.GetDateTimeFromJSMillis(m_next.start))
        {
            return false;
        }
        // A current event blocks promotion only while it is live; one that has ended or not yet
        // started is replaced.
        if (m_current != null && !m_current.HasEndedAt(now) && m_current.IsLiveAt(now))
        {
            return false;
        }
        m_current = m_next;
        m_next = null;
        // The saved JSON moves too, so a relaunch restores the promoted event.
        m_state.currentJson = m_state.nextJson;
        m_state.nextJson = "";
        m_state.progressId = m_current.id;
        m_state.distanceProgress = 0;
        m_state.collectiblesGot = 0;
        m_frenzyStarted = false;
        Save();
        return true;
    }

    private float GetFrenzyDuration()
    {
        // Zero or negative durations count as zero.
        return m_current != null && m_current.frenzyDuration > 0f ? m_current.frenzyDuration : 0f;
    }

    private void RaiseUpdated(bool onStartUp)
    {
        if (OnLiveEventUpdated != null)
        {
            OnLiveEventUpdated(onStartUp);
        }
    }

    private void Save()
    {
        if (m_state != null && Game.Save.NotNull())
        {
            Game.Save.SetStringValue(SAVE_KEY, JsonUtility.ToJson(m_state));
        }
    }

    private static bool TryParseColor(string hex, out Color color)
    {
        color = Color.white;
        if (hex.IsNullOrEmpty())
        {
            return false;
        }
        // Accepts RRGGBB or RRGGBBAA with or without a leading '#'; six digits get alpha FF.
        // Example: "#FF8000" becomes 0xFF8000FF, giving red 1, green about 0.502, blue 0 and alpha
        // 1.
        string digits = hex.TrimStart('#');
        uint value;
        if ((digits.Length != 6 && digits.Length != 8) || !uint.TryParse(digits, System.Globalization.NumberStyles.HexNumber, null, out value))
        {
            return false;
        }
        if (digits.Length == 6)
        {
            value = (value << 8) | 0xFF;
        }
        color = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
        return true;
    }

    private static DateTime NowUtc()
    {
        // Local times are converted so every comparison in this class uses UTC.
        DateTime now = Game.TimeManager.NowAntiTamper();
        return now.Kind == DateTimeKind.Local ? now.ToUniversalTime() : now;
    }

    #endregion
}
