using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs one GameStateBase at a time, by id: "IN_GAME" (the title and normal runs), "PACHINKO"
/// (the prize drop) and "CHALLENGE" (the daily challenge). A state is settled once its settle
/// condition first holds after being entered. When a lucky sling is due, the title is entered in
/// prize-wheel mode: the next run from it is the lucky sling, and it is not normal mode.
/// </summary>
public class GameStateMachine : MonoBehaviour
{
    public enum Transition
    {
        NONE,
        /// <summary>
        /// The next player spawned comes up from below the start node.
        /// </summary>
        UP
    }

    [SerializeField] private GameStateNormalGame m_normalGame = new GameStateNormalGame();
    [SerializeField] private GameStatePachinko m_pachinko = new GameStatePachinko();
    [SerializeField] private GameStateDailyChallenge m_dailyChallenge = new GameStateDailyChallenge();

    private readonly List<GameStateBase> m_states = new List<GameStateBase>();
    private GameStateBase m_currentState;
    private string m_currentStateID = "";
    private string m_prevStateID = "";
    private bool m_settled;
    private bool m_firstEntry = true;
    private bool m_prizeWheelMode;
    private bool m_comingFromLuckySling;
    private bool m_comingFromCharacterSelect;
    private bool m_customMode;
    private bool m_subscribed;

    #region Properties

    public string CurrentStateID
    {
        get { return m_currentStateID; }
    }

    public string PrevStateID
    {
        get { return m_prevStateID; }
    }

    /// <summary>
    /// True until the title has been entered once; the camera snaps to it the first time.
    /// </summary>
    public bool FirstEntry
    {
        get { return m_firstEntry; }
        set { m_firstEntry = value; }
    }

    /// <summary>
    /// Set while the player flies, for the background blur.
    /// </summary>
    public bool AllowBlur { get; set; }

    /// <summary>
    /// (sic) How the next SpawnPlayer brings the player in.
    /// </summary>
    public Transition Transisioning { get; set; }

    public GameStateBase CurrentState
    {
        get { return m_currentState != null ? m_currentState : m_normalGame; }
    }

    /// <summary>A run starts when the player slings off the start node; a revive carries on its run.</summary>
    internal void OnRunStarted()
    {
        Game.Inventory.OnRunStarted();
        Game.Offers.OnRunStarted();
    }

    /// <summary>A run ends at its results: a normal run's after any revive, a drop's, a challenge life's.</summary>
    internal void OnRunEnded()
    {
        Game.Inventory.OnRunEnded();
        Game.Offers.OnRunEnded();
    }

    public bool IsPlaying
    {
        get { return m_currentState != null && m_currentState.State == GameStateBase.SessionState.PLAYING; }
    }

    /// <summary>
    /// The current state has settled.
    /// </summary>
    public bool IsReady
    {
        get { return m_currentState != null && m_settled; }
    }

    public bool NormalMode
    {
        get { return m_currentState == m_normalGame && !m_prizeWheelMode; }
    }

    public bool DailyChallengeMode
    {
        get { return m_currentState == m_dailyChallenge; }
    }

    public bool PachinkoMode
    {
        get { return m_currentState == m_pachinko; }
    }

    /// <summary>
    /// The title, and the run from it, are the lucky sling.
    /// </summary>
    public bool PrizeWheelMode
    {
        get { return m_currentState == m_normalGame && m_prizeWheelMode; }
    }

    /// <summary>
    /// The custom character editor is open.
    /// </summary>
    public bool CustomMode
    {
        get { return m_customMode; }
    }

    public float SessionTime
    {
        get { return CurrentState.SessionTime; }
    }

    public Scoring Score
    {
        get { return m_normalGame.Score; }
    }

    #endregion

    public void Init()
    {
        m_states.Clear();
        m_states.Add(m_normalGame);
        m_states.Add(m_pachinko);
        m_states.Add(m_dailyChallenge);
        for (int i = 0; i < m_states.Count; i++)
        {
            m_states[i].Init(this);
        }
        m_normalGame.Score.Init();
        m_firstEntry = true;
    }

    public T GetState<T>() where T : GameStateBase
    {
        for (int i = 0; i < m_states.Count; i++)
        {
            T state = m_states[i] as T;
            if (state != null)
            {
                return state;
            }
        }
        return null;
    }

    /// <summary>
    /// Leaves the current state and enters the one with the id; switching to the current id enters
    /// it afresh.
    /// </summary>
    public void SwitchState(string stateId)
    {
        GameStateBase next = null;
        for (int i = 0; i < m_states.Count; i++)
        {
            if (m_states[i].GetId() == stateId)
            {
                next = m_states[i];
                break;
            }
        }
        if (next == null)
        {
            Debug.LogError("GameStateMachine.SwitchState: no state " + stateId);
            return;
        }

        Subscribe();

        GameStateBase previous = m_currentState;
        m_comingFromLuckySling = PrizeWheelMode;
        m_comingFromCharacterSelect = false;
        m_prizeWheelMode = false;
        m_prevStateID = m_currentStateID;
        m_currentStateID = stateId;

        Debug.Log("GameState: " + (m_prevStateID.NotNullOrEmpty() ? m_prevStateID : "-") + " -> " + stateId);

        if (previous != null)
        {
            previous.OnExit();
        }
        m_currentState = next;
        m_settled = false;
        AllowBlur = false;
        next.OnEnter();
    }

    public void UpdateFSM()
    {
        if (m_currentState == null)
        {
            return;
        }

        if (!m_settled && m_currentState.SettleConditionMet())
        {
            m_settled = true;
            m_currentState.OnStateSettled();
        }

        m_currentState.UpdateState();
    }

    private void FixedUpdate()
    {
        if (m_currentState != null && Game.HasGameInitialised && !Game.UI.InMenus)
        {
            m_currentState.UpdateStateFixed();
        }
    }

    /// <summary>
    /// Back on the title straight after the free lucky sling.
    /// </summary>
    public bool IsComingFromLuckySling()
    {
        return m_comingFromLuckySling && NormalMode;
    }

    public bool IsComingFromCharacterSelect()
    {
        return m_comingFromCharacterSelect && NormalMode;
    }

    /// <summary>
    /// Marks the title just entered as the lucky sling's.
    /// </summary>
    internal void SetPrizeWheelMode(bool prizeWheel)
    {
        m_prizeWheelMode = prizeWheel && m_currentState == m_normalGame;
    }

    /// <summary>
    /// The title and normal runs, lucky sling or not.
    /// </summary>
    internal bool InNormalGameState
    {
        get { return m_currentState == m_normalGame; }
    }

    internal void SetComingFromCharacterSelect()
    {
        m_comingFromCharacterSelect = true;
    }

    internal void SetCustomMode(bool customMode)
    {
        m_customMode = customMode;
    }

    /// <summary>
    /// The states hear about new prizes and logins through the current state; the sources exist
    /// only once the game has loaded, so this is done on the first switch.
    /// </summary>
    private void Subscribe()
    {
        if (m_subscribed)
        {
            return;
        }
        m_subscribed = true;
        Game.Offers.OnNewPrizes += OnNewPrizes;
        Game.Backend.OnLoggedInSuccessfully += OnLoggedIn;
    }

    private void OnNewPrizes()
    {
        if (m_currentState != null)
        {
            m_currentState.OnNewPrizes();
        }
    }

    private void OnLoggedIn()
    {
        if (m_currentState != null)
        {
            m_currentState.OnLoggedIn();
        }
    }
}
