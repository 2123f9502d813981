/*
 * Runs the normal game from the settled title screen through runs, deaths, revives and results.
 * Settling spawns the player and may play a frenzy intro. Grabbing a node other than the start,
 * shop offer or credits node while READY starts a run. Each death submits the score and stats,
 * then either revives or shows results. Live event modifiers change this flow: infinite boost
 * forces head start mode, revive-after-death grants a counted number of free revives, and a
 * running frenzy revives until it ends.
 */
using UnityEngine;

public class GameStateNormalGame : GameStateBase
{
	/// <summary>
	/// Default seconds before the player reappears in DoRevive; the level revives one second
	/// earlier.
	/// </summary>
	private const float REVIVE_TIME = 2f;
	public const string ID = "IN_GAME";
	private GrabNode m_reviveNode;
    [System.NonSerialized]
    private int m_liveEventRespawnTracker;
	/// <summary>
	/// Set when a frenzy intro plays and cleared once the frenzy is over after a death, so each
	/// frenzy shows its intro once.
	/// </summary>
	private bool m_seenFrenzyIntro;
	public Scoring Score
	{
		get
		{
			return this.m_score;
		}
	}
	public bool SeenFrenzyIntro
	{
		get
		{
			return this.m_seenFrenzyIntro;
		}
		set
		{
			this.m_seenFrenzyIntro = value;
		}
	}
	public override void Init(GameStateMachine parent)
	{
		base.Init(parent);
		Game.LiveEvents.OnLiveEventUpdated += OnEventUpdated;
	}
	public override string GetId()
	{
		return "IN_GAME";
	}
	/// <summary>
	/// The level is kept when leaving for character select, so OnEnter can skip rebuilding it on
	/// the way back.
	/// </summary>
	public override void OnExit()
	{
		base.OnExit();
		if (this.m_parent.CurrentStateID != "CHAR_SELECT")
		{
			Game.Level.ClearLevel();
		}
		Game.Level.HeadStartLevelEffect.StopEffectImmediately();
	}
	public override void OnEnter()
	{
		base.OnEnter();
		this.m_score.InitSession();
		if (Game.Inventory.IsBonusActive(GameBonus.HEAD_START))
		{
			Game.UI.Title.SetHeadStartMode();
		}
		if (this.m_parent.PrevStateID != "CHAR_SELECT")
		{
			Game.Level.InitSession();
		}
		this.OnEnterTitleCommon(false);
		this.m_parent.FirstEntry = false;
		Game.UI.Scoreboard.InitSessionNormal();
	}
	public void OnEventUpdated(bool onStartUp)
	{
		// Infinite boost puts the title into head start mode, the same display a purchased head
		// start bonus gets in OnEnter.
		if (Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.INFINITE_BOOST))
		{
			Game.UI.Title.SetHeadStartMode();
		}
        if (Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.REVIVE_AFTER_DEATH))
        {
            m_liveEventRespawnTracker = 0;
        }
		// A frenzy that arrives while the title waits (title data after the first login) starts too.
		if (this.IsSettledOnTitleScreen())
		{
			this.StartFrenzyIfDue();
		}
	}
	/// <summary>
	/// True only while READY, outside menus, with a player that exists and is attached to a node.
	/// </summary>
	public bool IsSettledOnTitleScreen()
	{
		return this.m_state == GameStateBase.SessionState.READY && !Game.UI.InMenus && Game.Player.NotNull() && Game.Player.IsAttached;
	}
	internal override void OnLoggedIn()
	{
	}
	public override void UpdateState()
	{
		base.UpdateState();
		// The branches are exclusive and checked in priority order. Prize wheel time on a settled
		// title, with no frenzy and no dialog, returns to the title; otherwise a running game
		// updates music and level.
		if (this.IsSettledOnTitleScreen() && Game.Offers.IsPrizeWheelTime() && !Game.LiveEvents.IsFrenzyActive() && !Game.UI.Dialog.IsShowingDialog())
		{
			Game.UI.ToTitle();
		}
		else if (this.m_state == GameStateBase.SessionState.PLAYING)
		{
			// The music level steps up every 75 units of distance; for example, distance 150 gives
			// level 2.
			Game.MusicManager.SwitchLevel(Score.Distance / 75);
			Game.Level.UpdateLevel();
		}
		else if (this.m_state == GameStateBase.SessionState.DEAD && this.m_seenFrenzyIntro && Game.LiveEvents.IsFrenzyOver())
		{
			// The frenzy has ended: the next one has its intro, and a run whose player was left
			// despawned in its last seconds (still on the in-game screen) gets its results.
			this.m_seenFrenzyIntro = false;
			if (Game.UI.InGame.IsShowing())
			{
				Game.UI.ShowResults();
			}
		}
	}
	public override void UpdateStateFixed()
	{
		base.UpdateStateFixed();
	}
	/// <summary>
	/// While READY, a head start bonus starts the run on this detach instead of waiting for a node
	/// grab. The camera then follows the player and the level fill is paused.
	/// </summary>
	internal override void OnNodeDetach(CharacterBase player)
	{
		if (this.m_state == GameStateBase.SessionState.READY)
		{
			player.OnStartingSling();
		    if (Game.Inventory.IsBonusActive(GameBonus.HEAD_START) && player.ShouldTriggerStartGameActions())
            {
                this.StartSession();
                Game.Camera.SetTarget(player.Transform, false, null, false);
			    Game.Camera.OverrideLerpFactor(0.2f);
			    Game.Level.PauseLevelFill();
			    Game.Level.HeadStartLevelEffect.StopEffect();
			    player.DoBonusHeadStart();
			    this.m_parent.AllowBlur = true;
            }
		}
		else if (Game.State.IsPlaying)
		{
			Game.Camera.SetTarget(player.Transform, false, null, false);
		}
	}
	/// <summary>
	/// Level revival begins one second before the player appears, never earlier than zero. The
	/// default 2 s gives 1 s and 2 s, and the bonus 2.75 s gives 1.75 s and 2.75 s.
	/// </summary>
	public void DoRevive(float delay = REVIVE_TIME)
	{
		this.m_state = GameStateBase.SessionState.PLAYING;
		Game.UI.ShowInGame();
		Game.UI.InGame.HidePauseButton();
		Game.Camera.SetTarget(this.m_reviveNode.Transform, false, null, false);
		EntityParticle particle = Game.Entities.SpawnParticle("reviveStartUI", this.m_reviveNode.transform.position, null, null);
		if (particle != null)
		{
			particle.transform.parent = this.m_reviveNode.transform;
		}
		LeanTween.delayedCall(Mathf.Max(0f, delay - 1f), this.ReviveLevel);
		LeanTween.delayedCall(delay, this.RevivePlayer);
		this.m_hasRevived = true;
	}
	private void ReviveLevel()
	{
		Game.Level.OnPlayerRevivedStart(this.m_reviveNode);
	}
	private void RevivePlayer()
	{
		Game.Entities.SpawnParticle("revive", this.m_reviveNode.Transform.position, null, null);
		base.SpawnPlayerForSession(this.m_reviveNode, CharacterDefines.SpawnLocations.NODE, true);
		Game.Camera.SetTarget(this.m_reviveNode.Transform, false, null, false);
		Game.UI.DoReviveFlash();
		Game.Level.OnPlayerRevivedAppear();
		// The pause button stays hidden while a frenzy is running.
		if (!Game.LiveEvents.IsFrenzyActive() || Game.LiveEvents.IsFrenzyOver())
		{
			Game.UI.InGame.ShowPauseButton();
		}
		// Restores the level bus that OnPlayerDie dropped to 0.05.
		Sound.SetBusVolume("Level", 1f);
		Game.MusicManager.PlayMusic("songMain");
		Replays.StartRecording(false);
	}
	internal bool HasReviveNode()
	{
		return this.m_reviveNode.NotNullOrDespawned();
	}
	/// <summary>
	/// Stores the level's revive node for the character's position and reports whether it is
	/// usable. ModeFail calls this on every death.
	/// </summary>
	public bool SetReviveNode(CharacterBase chara)
	{
		this.m_reviveNode = Game.Level.GetReviveNode(chara.Position);
		return this.m_reviveNode.NotNullOrDespawned();
	}
	public void BonusRevivePlayer()
	{
		Game.MusicManager.StopMusic();
		this.DoRevive(2.75f);
	}
	/// <summary>
	/// Grabbing the start node makes the game READY. Grabbing any other node while READY starts a
	/// run, except the shop offer and credits nodes. Every grab clears the level above the start,
	/// turns off blur and is accepted.
	/// </summary>
	internal override bool OnNodeAttach(CharacterBase grabber, GrabNode node)
	{
		if (node.Template.Id == "tplStart")
		{
			Game.UI.EnableTitleButtons();
			this.m_state = GameStateBase.SessionState.READY;
		}
		else if (node.Template.Id != "tplShopOffer" && node.Template.Id != "tplCredits" && this.m_state == GameStateBase.SessionState.READY)
		{
			this.StartSession();
		}
		if (grabber.IsPlayer)
		{
			Game.Camera.SetTarget(node.transform, false, null, false);
		}
		Game.Level.ClearLevelAboveStart();
		this.m_parent.AllowBlur = false;
		if (node.Template.Id == "tplStart")
		{
			Game.Level.CommenceLevelFill();
			Game.UI.EnableTitleButtons();
		}
		return true;
	}
	protected override void OnStartSession()
	{
		Game.MusicManager.PlayMusic("songMain");
		TeltaVanAnalytics.StartNormalGame();
	}
	internal override void OnPlayerDie(CharacterBase character, bool delayResults)
	{
		this.ModeFail(character, delayResults);
		Sound.SetBusVolume("Level", 0.05f);
	}
	public override bool SettleConditionMet()
	{
		// Settles once the camera is within 1 unit of its start height and more than 1.2 s have
		// passed since the level loaded.
		return Mathf.Abs(Game.Camera.Position.y - Game.Camera.StartPos) < 1f && Time.timeSinceLevelLoad > 1.2f;
	}
	internal override void OnStateSettled()
	{
		base.OnStateSettled();
		this.SpawnPlayer();
		Game.UI.Title.OnTitleSettled();
		this.StartFrenzyIfDue();
	}
	/// <summary>
	/// Plays the intro once per frenzy; the flag stops repeats from OnStateSettled and
	/// OnEventUpdated.
	/// </summary>
	private void StartFrenzyIfDue()
	{
		if (Game.LiveEvents.IsFrenzyActive() && !this.m_seenFrenzyIntro)
		{
			this.m_seenFrenzyIntro = true;
			Game.UI.Title.DoFrenzyIntro();
		}
	}
	/// <summary>
	/// Every death submits the score and updates distance, session and achievement stats before
	/// choosing between a revive and results.
	/// </summary>
	private void ModeFail(CharacterBase chara, bool delayResults)
	{
		this.m_state = GameStateBase.SessionState.DEAD;
		this.SetReviveNode(chara);
		this.Score.Submit();
		Game.Stats.AdjustStat("totalDist", this.Score.Distance, true);
		if (Game.Stats.GetStatPersistent("totalDist") > 20000f)
		{
			GameServices.ReportAchievementCombined("<ACHIEVEMENT_ID_TOTAL_DISTANCE>");
		}
		else
		{
			// Equals totalDist / 200. A total of 5000 gives 100 - 15000 / 20000 * 100 = 25
			// percent.
			float percentComplete = 100f - (20000f - Game.Stats.GetStatPersistent("totalDist")) / 20000f * 100f;
			if (percentComplete > 0f)
			{
				GameServices.ReportAchievementProgressCombined("<ACHIEVEMENT_ID_TOTAL_DISTANCE>", percentComplete);
			}
		}
		if (this.Score.Distance > 300)
		{
			GameServices.ReportAchievementCombined("<ACHIEVEMENT_ID_DISTANCE_300>");
		}
		PlayEvents.SubmitEvent("<EVENT_ID_NORMAL_GAME_DISTANCE>", this.Score.Distance);
		Game.Scoreboard.RefreshScores();
		Game.Save.FirstTimeEvents.RegisterTutorialEvent("mainTutorial");
		Game.UI.Title.ShowTutorial(false);
		Game.Camera.SetTarget(null, false, null, false);
		this.m_numPlays++;
		Game.Stats.AdjustStat("sessions", 1f, true);
		Game.Stats.AdjustStat("sessionsContiguous", 1f, true);
		Game.Stats.AdjustStat("sessionsSincePurchaseOffer", 1f, true);
		if (Game.Save.GetIntValue(GameSave.KeyInt.HAS_SEEN_RARE_KONG_OFFER) >= 1)
		{
			Game.Stats.AdjustStat("sessionsSinceRareUnlockOffer", 1f, true);
		}
		if (Game.Inventory.HasUnlockedRares())
		{
			Game.Stats.AdjustStat("sessionsSinceRareUnlocked", 1f, true);
		}
		if (!Game.LiveEvents.IsFrenzyActive())
		{
			Game.MusicManager.PlayMusic("songAmbient");
		}
		LeanTween.delayedCall(1.1f, this.StopRecording);
        float allowedRevives = 0;
        // With two allowed revives, deaths one and two revive,
        // death three shows the results and resets the count.
        if (Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.REVIVE_AFTER_DEATH, out allowedRevives))
        {
            ++m_liveEventRespawnTracker;
            if(m_liveEventRespawnTracker <= allowedRevives)
            {
                EventRespawn(chara);
                Game.UI.InGame.DoFreeRevive();
            }
            else
            {
                m_liveEventRespawnTracker = 0;
                Game.UI.ShowResults();
            }
        } else if (Game.LiveEvents.IsFrenzyEvent() && Game.LiveEvents.IsFrenzyActive() && !Game.LiveEvents.IsFrenzyOver())
        {
            FrenzyEventRespawn(chara);
        }
        else
        {
            Game.UI.ShowResults();
        }
    }
    /// <summary>
    /// The 2-second cut-off equals the default revive delay used by DoRevive.
    /// </summary>
    private void FrenzyEventRespawn(CharacterBase chara)
    {
        chara.DespawnPlayer();
        // No revive happens when 2 or fewer seconds remain, and the despawned player is left in place.
        if (Game.LiveEvents.GetTimeTillFrenzyEnds().TotalSeconds > 2f)
        {
            DoRevive();
            Sound.Play("uiRevive", 1f, null, 0f, null, false, false);
        }
    }
    /// <summary>
    /// Revives unconditionally; the caller has already checked the remaining revive count.
    /// </summary>
    private void EventRespawn(CharacterBase chara)
    {
		chara.DespawnPlayer();
		DoRevive();
		Sound.Play("uiRevive", 1f, null, 0f, null, false, false);
    }
    private void StopRecording()
    {
        Replays.StopRecording(false);
    }
    private Scoring m_score = new Scoring();
    private const string SOUND_SUCCESS = "uiNewBest";
}
