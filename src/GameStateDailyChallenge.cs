using System;
using UnityEngine;

/// <summary>
/// The daily challenge: a timed climb up the day's fixed course from the start node to the finish
/// node. The clock runs from the first sling off the start node; a fall sends the player back to
/// the challenge screen to try again.
/// </summary>
[Serializable]
public class GameStateDailyChallenge : GameStateBase
{
    public const string ID = "CHALLENGE";

    private const float RESPAWN_DELAY = 1f;

    [NonSerialized] private ScoringTimed m_score = new ScoringTimed();

    /// <summary>
    /// The run's time (ms).
    /// </summary>
    public ScoringTimed Score
    {
        get { return m_score; }
    }

    public override string GetId()
    {
        return ID;
    }

    public override void Init(GameStateMachine parent)
    {
        base.Init(parent);
        m_score.Init();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        m_score.InitSession();
        Game.Level.InitSessionChallenge();
        OnEnterTitleCommon(false);
        Game.Camera.SetupPassageOffset(GameCamera.OffsetType.LEFT, false);
    }

    public override void OnExit()
    {
        base.OnExit();
        Game.Level.ClearLevel();
    }

    /// <summary>
    /// The camera is back at its resting height.
    /// </summary>
    public override bool SettleConditionMet()
    {
        return Mathf.Abs(Game.Camera.Position.y - Game.Camera.StartPos) < 1f;
    }

    internal override void OnStateSettled()
    {
        base.OnStateSettled();
        SetUpChallengeScreen();
    }

    public override void UpdateState()
    {
        base.UpdateState();
        if (m_state == SessionState.PLAYING)
        {
            m_score.AddTime(Time.deltaTime);
        }
    }

    internal override void OnNodeDetach(CharacterBase player)
    {
        if (m_state == SessionState.READY && CanPlay())
        {
            player.OnStartingSling();
            StartSession();
        }
        if (m_state == SessionState.PLAYING)
        {
            Game.Camera.SetTarget(player.Transform, false, null, false);
        }
    }

    internal override bool OnNodeAttach(CharacterBase grabber, GrabNode node)
    {
        if (node.Template.Id == "tplStart" && m_state != SessionState.PLAYING)
        {
            m_state = SessionState.READY;
        }
        if (grabber.IsPlayer)
        {
            Game.Camera.SetTarget(node.Transform, false, null, false);
        }
        if (m_state == SessionState.PLAYING && Game.Level.IsChallengeFinish(node))
        {
            ChallengeComplete(grabber);
        }
        return true;
    }

    protected override void OnStartSession()
    {
        m_score.InitSession();
        Game.MusicManager.PlayMusic("songMain");
    }

    /// <summary>
    /// A fall ends the run; the challenge screen comes back after a moment.
    /// </summary>
    internal override void OnPlayerDie(CharacterBase character, bool delayResults)
    {
        bool wasPlaying = m_state == SessionState.PLAYING;
        m_state = SessionState.DEAD;
        m_parent.OnRunEnded();
        Game.Camera.SetTarget(null, false, null, false);
        if (wasPlaying)
        {
            m_score.Submit();
            Game.MusicManager.PlayMusic("songAmbient");
            Replays.StopRecording(false);
        }
        LeanTween.delayedCall(RESPAWN_DELAY, ReturnToChallengeScreen);
    }

    /// <summary>
    /// The finish node is reached with the player holding it, which is how the run's time counts.
    /// </summary>
    private void ChallengeComplete(CharacterBase player)
    {
        m_state = SessionState.SUCCESS;
        m_parent.OnRunEnded();
        m_score.Submit();
        Replays.StopRecording(false);
        Debug.Log("Daily challenge complete in " + m_score.Time + " ms");
        Game.MusicManager.PlayMusic("songAmbient");
        Game.UI.ShowChallengeResults(ReturnToChallengeScreen);
    }

    private void ReturnToChallengeScreen()
    {
        if (!m_parent.DailyChallengeMode)
        {
            return;
        }
        UIChallenge challenge = Game.UI.ChallengeTitle;
        // A lost life plays out on the challenge screen, which brings the player back itself.
        bool lifeLost = challenge.NumLivesDisplayed > Game.DailyChallengeManager.NumberOfLives;
        Game.UI.ShowChallengeScreen();
        if (!lifeLost)
        {
            RespawnPlayer();
        }
        challenge.SetUpScreen();
        challenge.SetupLives();
    }

    /// <summary>
    /// Puts the player back on the start node when the challenge can be played, and the camera back
    /// on the start.
    /// </summary>
    public void RespawnPlayer()
    {
        if (!m_parent.DailyChallengeMode)
        {
            return;
        }
        if (Game.Player.NotNull())
        {
            Game.Player.DespawnPlayer();
        }
        m_state = SessionState.MENUS;
        m_score.InitSession();
        Game.Camera.ResetMinHeight();
        Game.Camera.SetTarget(Game.Level.GetStartNode().Transform, false);
        if (CanPlay())
        {
            SpawnPlayer();
        }
    }

    private void SetUpChallengeScreen()
    {
        UIChallenge challenge = Game.UI.ChallengeTitle;
        if (challenge.IsShowing())
        {
            challenge.SetUpScreen();
            challenge.SetupLives();
        }
        if (Game.Player.IsNull() && CanPlay())
        {
            SpawnPlayer();
        }
    }

    /// <summary>
    /// The challenge is live, this version of the game can play it and it has lives left.
    /// </summary>
    private static bool CanPlay()
    {
        DailyChallengeManager challenge = Game.DailyChallengeManager;
        return challenge.IsModeEnabled() && challenge.IsModeReady() && challenge.IsValidVersion() && challenge.NumberOfLives > 0;
    }
}
