/*
 * In-run HUD: score and best, coins, live event counters, frenzy timer, pause button and
 * short-lived texts. Init shows the score panel, initialises both scores and hides the screen;
 * InitSession resets everything at session start based on live event and frenzy state; Update
 * pushes the score and coins to the tally widgets every frame. DoFreeRevive chains tweens: it pops
 * the banner in, shrinks it after 1.5 s and deactivates it when the shrink ends.
 */
using HeavyDutyInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIInGame : UIScreen
{
	[SerializeField]
	private UIScore m_score;

	[SerializeField]
	private UIScore m_scoreBest;

	[SerializeField]
	private GameObject m_scorePanel;

	[SerializeField]
	private UITallyText m_coins;

	[SerializeField]
	private GameObject m_liveEventCollectableObject;

	[SerializeField]
	private UITallyText m_collectableCount;

	[SerializeField]
	private UITallyText m_distanceCount;

	[SerializeField]
	private GameObject m_liveEventDistanceObject;

	[SerializeField]
	private Image m_collectableIcon;

	[SerializeField]
	private Image m_distanceIcon;

	[SerializeField]
	private GameObject m_megaText;

	[SerializeField]
	private GameObject m_reviveText;

	[SerializeField]
	private GameObject m_bonusSlingText;

	[SerializeField]
	private GameObject m_frenzyTimer;

	[SerializeField]
	private GameObject m_pauseButton;

	[SerializeField]
	private GameObject m_freeRevive;

	public override void Show()
	{
		base.Show();
	}

	public override void Hide()
	{
		base.Hide();
	}

	private void Update()
	{
		if (Game.State.NormalMode)
		{
			// Normal mode scores distance; daily challenge mode scores session time cut to whole
			// units; other modes leave the score alone.
			m_score.SetScore(Game.State.Score.Distance);
			if (Game.LiveEvents.IsCurrentQuestDistanceBased())
			{
				// Event remaining minus this run's distance, e.g. 500 - 320 = 180 shown; at 0 or
				// below the counter is hidden.
				int distanceLeft = Game.LiveEvents.GetNumDistanceRemaining() - Game.State.Score.Distance;
				if (distanceLeft <= 0)
				{
					HideDistanceCounter();
					if (Game.LiveEvents.GetCurrentEventQuestType() == LiveEventManager.EventDefinition.QuestType.DISTANCE_SINGLE_GAME || Game.LiveEvents.GetCurrentEventQuestType() == LiveEventManager.EventDefinition.QuestType.DISTANCE_SINGLE_GAME)
					{
						// For a single-game distance quest the remaining distance is recalculated
						// from this run.
						Game.LiveEvents.CalculateDistanceRemaining(Game.State.Score.Distance);
					}
				}
				else
				{
					UpdateDistanceCount(distanceLeft);
				}
			}
		}
		else if (Game.State.DailyChallengeMode)
		{
			m_score.SetScore((int)Game.State.SessionTime);
		}
		// Coins are updated in every mode.
		m_coins.SetTargetValue(Game.Inventory.SessionCoins);
	}

	public void UpdateCollectibleCount(int count)
	{
		m_collectableCount.SetTargetValue(count);
	}

	public void UpdateDistanceCount(int count)
	{
		m_distanceCount.SetTargetValue(count);
	}

	public void Init()
	{
		m_scorePanel.SetActive(true);
		m_score.Init();
		m_scoreBest.Init();
		Hide();
	}

	public void HideEntireScorePanel()
	{
		m_scorePanel.SetActive(false);
	}

	public void OnPause()
	{
		Game.UI.ShowPauseScreen();
	}

	public void HideCollectableCounter()
	{
		if (m_liveEventCollectableObject.NotNull())
		{
			m_liveEventCollectableObject.SetActive(false);
		}
	}

	public void HideDistanceCounter()
	{
		if (m_liveEventDistanceObject.NotNull())
		{
			m_liveEventDistanceObject.SetActive(false);
		}
	}

	public void InitSession()
	{
		if (!Game.LiveEvents.IsFrenzyActive())
		{
			m_scorePanel.SetActive(true);
			m_score.SetScore(0, skipTally: true);
			m_scoreBest.SetScore(Game.Scoreboard.GetMyBest(), skipTally: true);
		}
		m_coins.SetTargetValue(0, 0);
		if (Game.LiveEvents.ShouldShowCollectibleCount())
		{
			EnableCollectableCounter();
			m_collectableIcon.sprite = Game.LiveEvents.GetCollectibleLogo();
			int numCollectiblesGot = Game.LiveEvents.GetNumCollectiblesGot();
			m_collectableCount.SetTargetValue(numCollectiblesGot, numCollectiblesGot);
		}
		else
		{
			m_liveEventCollectableObject.SetActive(false);
		}
		if (Game.LiveEvents.ShouldShowDistanceCount())
		{
			m_liveEventDistanceObject.SetActive(true);
			m_distanceIcon.sprite = Game.LiveEvents.GetEventIcon();
			int numDistanceRemaining = Game.LiveEvents.GetNumDistanceRemaining();
			m_distanceCount.SetTargetValue(numDistanceRemaining, numDistanceRemaining);
		}
		else
		{
			m_liveEventDistanceObject.SetActive(false);
		}
		bool frenzyActive = Game.LiveEvents.IsFrenzyActive();
		// Non-coin frenzies reuse the collectable counter with the event icon, overriding the hide
		// above, since this runs after it.
		if (frenzyActive && Game.LiveEvents.GetFrenzyType() != LiveEventManager.EventDefinition.FrenzyType.COINS)
		{
			EnableCollectableCounter();
			m_collectableIcon.sprite = Game.LiveEvents.GetEventIcon();
		}
		// A frenzy swaps the score panel and pause button for the frenzy timer.
		m_scorePanel.SetActive(!frenzyActive);
		m_frenzyTimer.SetActive(frenzyActive);
		m_pauseButton.SetActive(!frenzyActive);
	}

	private void EnableCollectableCounter()
	{
		m_liveEventCollectableObject.SetActive(true);
	}

	internal void ShowBonusSlingText(bool show)
	{
		// The null checks let these texts be absent from the scene.
		if (m_bonusSlingText != null)
		{
			m_bonusSlingText.SetActive(show);
		}
	}

	internal void ShowReviveText(bool show)
	{
		if (m_reviveText != null)
		{
			m_reviveText.SetActive(show);
		}
	}

	internal void ShowMegaSling(bool show)
	{
		if (m_megaText != null)
		{
			m_megaText.SetActive(show);
		}
	}

	public void ShowPauseButton()
	{
		m_pauseButton.gameObject.SetActive(true);
	}

	public void HidePauseButton()
	{
		m_pauseButton.gameObject.SetActive(false);
	}

	public void DoFreeRevive()
	{
		// Starts at scale zero, grows elastically over 1 s, then DismissFreeRevive shrinks it over
		// 0.35 s from 1.5 s on.
		m_freeRevive.transform.localScale = Vector3.zero;
		m_freeRevive.SetActive(true);
		LeanTween.scale(m_freeRevive, Vector3.one, 1f).setEaseOutElastic();
		LeanTween.delayedCall(1.5f, DismissFreeRevive);
		Sound.Play(SoundDefines.DAILY_STAR_FINISH);
	}

	private void DismissFreeRevive()
	{
		LeanTween.scale(m_freeRevive, Vector3.zero, 0.35f).setEaseInBack().setOnComplete(HideFreeRevive);
	}

	private void HideFreeRevive()
	{
		m_freeRevive.SetActive(false);
	}
}
