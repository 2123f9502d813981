using System;
using UnityEngine;

/// <summary>
/// One mode of play, driven by the GameStateMachine: entered, settled once its camera has arrived,
/// updated each frame, and told about the player's grabs, slings and death.
/// </summary>
[Serializable]
public abstract class GameStateBase
{
    public enum SessionState
    {
        /// <summary>
        /// Waiting in the menus; no player on the start node yet.
        /// </summary>
        MENUS,
        /// <summary>
        /// The player hangs on the start node, ready to go.
        /// </summary>
        READY,
        PLAYING,
        DEAD,
        SUCCESS
    }

    [NonSerialized] protected GameStateMachine m_parent;
    [NonSerialized] protected SessionState m_state = SessionState.MENUS;
    [NonSerialized] protected bool m_hasRevived;
    [NonSerialized] protected int m_numPlays;
    [NonSerialized] protected float m_sessionEndTimer;
    [NonSerialized] private float m_sessionTime;

    internal SessionState State
    {
        get { return m_state; }
    }

    internal bool HasRevived
    {
        get { return m_hasRevived; }
    }

    /// <summary>
    /// Seconds of the current session so far.
    /// </summary>
    internal float SessionTime
    {
        get { return m_sessionTime; }
    }

    public virtual void Init(GameStateMachine parent)
    {
        m_parent = parent;
        m_state = SessionState.MENUS;
    }

    public abstract string GetId();

    public virtual void OnEnter()
    {
        m_state = SessionState.MENUS;
        m_hasRevived = false;
        m_sessionEndTimer = 0f;
        m_sessionTime = 0f;
    }

    public virtual void OnExit()
    {
        m_state = SessionState.MENUS;
    }

    public virtual void UpdateState()
    {
        if (m_state == SessionState.PLAYING)
        {
            m_sessionTime += Time.deltaTime;
        }
    }

    public virtual void UpdateStateFixed()
    {
    }

    internal virtual void OnLoggedIn()
    {
    }

    internal virtual void OnNodeDetach(CharacterBase player)
    {
    }

    /// <summary>
    /// A character has taken hold of a node; false makes it let go again.
    /// </summary>
    internal virtual bool OnNodeAttach(CharacterBase grabber, GrabNode node)
    {
        return true;
    }

    protected virtual void OnStartSession()
    {
    }

    internal virtual void OnPlayerDie(CharacterBase character, bool delayResults)
    {
    }

    /// <summary>
    /// True once the state may be called settled (its camera has arrived, for example).
    /// </summary>
    public virtual bool SettleConditionMet()
    {
        return true;
    }

    internal virtual void OnStateSettled()
    {
    }

    internal virtual void OnNewPrizes()
    {
    }

    public virtual void OnReturnToApp()
    {
    }

    /// <summary>
    /// The common part of arriving at a title (normal or challenge): the camera heads back to the
    /// start node and, unless keepPlayer, the old player goes.
    /// </summary>
    protected void OnEnterTitleCommon(bool keepPlayer)
    {
        if (!keepPlayer && Game.Player.NotNull())
        {
            Game.Player.DespawnPlayer();
        }
        m_state = SessionState.MENUS;
        Game.Camera.SetCollisionMainTitle();
        Game.Camera.ResetMinHeight();
        Game.Camera.SetTarget(Game.Level.GetStartNode().Transform, m_parent.FirstEntry);
    }

    /// <summary>
    /// The session proper begins: the clock starts and the state's own start runs.
    /// </summary>
    protected void StartSession()
    {
        m_state = SessionState.PLAYING;
        m_sessionTime = 0f;
        m_sessionEndTimer = 0f;
        Game.Camera.ResetMinHeight();
        Game.Stats.InitSession();
        if (m_parent.InNormalGameState)
        {
            Game.Scoreboard.InitSession();
        }
        Game.UI.OnSessionStarted();
        Replays.StartRecording(true);
        OnStartSession();
    }

    /// <summary>
    /// Spawns the selected character for a session at the node. At NODE it takes hold at once; from
    /// the other spawn locations it moves in first. Either way the state hears of the attach.
    /// </summary>
    protected void SpawnPlayerForSession(GrabNode node, CharacterDefines.SpawnLocations location, bool revive)
    {
        if (node.IsNull())
        {
            Debug.LogError("SpawnPlayerForSession: no node");
            return;
        }

        if (Game.Player.NotNull())
        {
            Game.Player.DespawnPlayer();
        }

        Vector2 position = node.Position + CharacterBase.SpawnOffset(location);
        CharacterBase player = Game.SpawnCharacter(Game.Instance.GetSelectedCharacter(), position);
        if (player.IsNull())
        {
            Debug.LogError("SpawnPlayerForSession: could not spawn " + Game.Instance.GetSelectedCharacter());
            return;
        }

        player.SetUpHatForLocal();
        Game.Instance.SetPlayer(player);
        player.InitSessionPlayer(node, location);
        if (revive)
        {
            m_hasRevived = true;
        }

        if (location == CharacterDefines.SpawnLocations.NODE)
        {
            OnNodeAttach(player, node);
        }
        else
        {
            player.SetArrivalCallback(() => OnNodeAttach(player, node));
        }
    }

    /// <summary>
    /// Puts the selected character on the start node, coming up from below when the last
    /// transition asked for it.
    /// </summary>
    public void SpawnPlayer()
    {
        CharacterDefines.SpawnLocations location = m_parent.Transisioning == GameStateMachine.Transition.UP ? CharacterDefines.SpawnLocations.BELOW : CharacterDefines.SpawnLocations.NODE;
        m_parent.Transisioning = GameStateMachine.Transition.NONE;
        SpawnPlayerForSession(Game.Level.GetStartNode(), location, false);
    }

    /// <summary>
    /// Resets the per-session counters without entering the state again.
    /// </summary>
    protected void InitSessionCommon()
    {
        m_state = SessionState.MENUS;
        m_hasRevived = false;
        m_sessionTime = 0f;
        m_sessionEndTimer = 0f;
        Game.Camera.ResetMinHeight();
    }
}
