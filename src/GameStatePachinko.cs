/*
 * Runs the pachinko prize mode. Entering clears the player and entities and builds the board.
 * StartPachinko spawns the player on the start node and sets READY, and the first detach starts
 * the session. The first node grabbed picks the prize, and a player still attached while PLAYING
 * is forced off after 0.4 s. The player's death completes the session with results, stats and
 * camera placement.
 */
using UnityEngine;

public class GameStatePachinko : GameStateBase
{
	public const string ID = "PACHINKO";
	/// <summary>
	/// Set once a node yields a non-empty prize or a win is forced; after that, only the prize-won
	/// node accepts grabs.
	/// </summary>
	private bool m_hasWonPrize;
	public override string GetId()
	{
		return "PACHINKO";
	}
	public override void Init(GameStateMachine parent)
	{
		base.Init(parent);
	}
	internal override void OnStateSettled()
	{
		this.m_state = GameStateBase.SessionState.MENUS;
		Game.State.AllowBlur = false;
	}
	/// <summary>
	/// Returns the mode to its pre-start state: the player and its particles are despawned, the
	/// recent prize is cleared, every entity is despawned and the board is rebuilt.
	/// </summary>
	private void InitPachinko()
	{
		this.InitSessionCommon();
		Game.MusicManager.PlayMusic("songPachinko");
		if (Game.Player.NotNullOrDespawned())
		{
			Game.Player.DespawnPersistentParticles();
			Game.Player.DespawnPlayer();
		}
		Game.Offers.ClearRecentPrize();
		this.m_state = GameStateBase.SessionState.MENUS;
		Game.UI.SingleKongRender.Hide(false);
		Game.Entities.DespawnAll();
		Game.Level.InitSessionPachinko();
		this.m_hasWonPrize = false;
	}
	internal void ResetPachinko()
	{
		this.InitPachinko();
		Game.Camera.SetTarget(Game.Level.CamTargetPachinkoStart, false, null, false);
	}
	public override void OnEnter()
	{
		base.OnEnter();
		this.InitPachinko();
		Game.Camera.SetCollisionGame();
		Game.Camera.SetTarget(Game.Level.CamTargetPachinkoStart, true, null, false);
	}
	public override void OnExit()
	{
		Game.Level.ClearLevel();
	}
	public override void UpdateState()
	{
		base.UpdateState();
		// The timer counts only attached time while PLAYING and is reset to zero when a prize is
		// decided. Past 0.4 s, the player is pushed off.
		if (Game.Player.NotNull() && Game.Player.IsAttached && this.m_state == GameStateBase.SessionState.PLAYING)
		{
			this.m_sessionEndTimer += Time.deltaTime;
			if (this.m_sessionEndTimer > 0.4f)
			{
				Game.Player.ForceDetach(true);
			}
		}
	}
	public override void UpdateStateFixed()
	{
		base.UpdateStateFixed();
	}
	public override bool SettleConditionMet()
	{
		return true;
	}
	internal override void OnNodeDetach(CharacterBase player)
	{
		if (this.m_state == GameStateBase.SessionState.READY)
		{
			player.OnStartingSling();
			this.StartSession();
			Game.Offers.OnPachinkoStart();
		}
		Game.Camera.SetTarget(player.Transform, false, null, false);
	}
	internal override bool OnNodeAttach(CharacterBase grabber, GrabNode node)
	{
		// After a win, only the prize-won node accepts. A hat prize darkens the node and moves it
		// to the Player sorting layer; other prizes light it.
		if (this.m_hasWonPrize)
		{
			if (node.Template.Id == "tplPrizeWon")
			{
				grabber.OnWonInPachinko();
				if (Game.Offers.RecentPrizeIsHat)
				{
					node.TurnOffLight();
					node.SetNodeSortingLayer("Player");
				}
				else
				{
					node.TurnOnLight();
				}
				return true;
			}
			return false;
		}
		else
		{
			// Before a win, any grab asks the prize rack for a prize. An empty result still goes
			// to the offers code but leaves the win flag off, and the grabber is forced off either
			// way.
			Game.Instance.SlowMoEffect.DoSloMo(SlowMoDefines.PRIZE);
			int slotIndex;
			string prize = Game.Level.PrizeRack.WinPrizeSlot(node, out slotIndex);
			this.m_hasWonPrize = prize.NotNullOrEmpty();
			Game.Offers.WinPrize(prize, slotIndex);
			CharacterBase currentGrabber = node.Grabber;
			if (currentGrabber.NotNull())
			{
				currentGrabber.ForceDetach(false);
			}
			Game.Camera.SetTarget(null, false, null, false);
			this.m_sessionEndTimer = 0f;
			return true;
		}
	}
	internal void ForcePachinkoWin()
	{
		this.m_hasWonPrize = true;
		Game.Offers.WinSpecialPachinkoPrize();
		Game.Camera.SetTarget(null, false, null, false);
		this.m_sessionEndTimer = 0f;
	}
	private void PachinkoComplete()
	{
		Replays.StopRecording(false);
		TeltaVanAnalytics.PachinkoComplete(Game.Inventory.SessionCoins, Game.Offers.RecentPrizeUnlock != null, Game.Offers.RecentPrizeType);
		Game.UI.ShowPachinkoResults();
		// A non-null unlock chooses the win camera; otherwise the lose camera, lose sounds and
		// lose achievement apply.
		if (Game.Offers.RecentPrizeUnlock != null)
		{
			Game.Camera.SetTarget(Game.Level.CamTargetPachinkoWin, false, null, false);
		}
		else
		{
			Game.Camera.SetTarget(Game.Level.CamTargetPachinkoLose, false, null, false);
			Game.UI.Pachinko.StopDrumroll();
			Game.UI.Pachinko.PlayLoseSounds();
			GameServices.ReportAchievementCombined("<ACHIEVEMENT_ID_PACHINKO_LOSE>");
		}
		Game.Stats.AdjustStat("pachinkoSessions", 1f, true);
		PlayEvents.SubmitEvent("<EVENT_ID_PACHINKO_SESSION>", 1);
		this.m_state = GameStateBase.SessionState.SUCCESS;
	}
	internal override void OnPlayerDie(CharacterBase character, bool withEffects)
	{
		if (character.IsPlayer)
		{
			this.PachinkoComplete();
		}
	}
	protected override void OnStartSession()
	{
		TeltaVanAnalytics.PachinkoStart(Game.Offers.PachinkoCost);
	}
	/// <summary>
	/// The board is rebuilt for new prizes only when no session is READY or PLAYING, so a running
	/// drop keeps its board.
	/// </summary>
	internal override void OnNewPrizes()
	{
		if (this.m_state != GameStateBase.SessionState.PLAYING && this.m_state != GameStateBase.SessionState.READY)
		{
			Game.Entities.DespawnAll();
			Game.Level.InitSessionPachinko();
		}
	}
	public void StartPachinko()
	{
		Game.Level.PrizeRack.OnStartPachinko();
		Game.Level.StartSessionPachinko();
		Game.UI.Pachinko.StartDrumroll();
		GrabNode startNode = Game.Level.GetStartNode();
		// Subtracting (0, -1) places the character one unit above the node: a node at (3, 5) gives
		// (3, 6).
		CharacterBase chara = Game.SpawnCharacter(Game.Instance.GetSelectedCharacter(), startNode.Transform.position.ToVector2() - new Vector2(0f, -1f));
        chara.SetUpHatForLocal();
		Game.Instance.SetPlayer(chara);
		Game.Player.InitSessionPlayer(startNode, CharacterDefines.SpawnLocations.NODE);
		if (Game.Player.NotNullOrDespawned())
		{
			Game.Entities.SpawnParticle(ParticleDefines.NEW_PRIZE_EFFECT, Game.Player.transform.position, null, null);
		}
		Sound.Play(SoundDefines.CHARACTER_ROLLOVER, 1f, null, 0f, null, false, false);
		// READY lets the next detach start the session.
		this.m_state = GameStateBase.SessionState.READY;
	}
}
