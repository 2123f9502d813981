/*
 * Daily challenge info panel with the top time, a difficulty gauge and an entry count. SetUpPanel,
 * run on every enable, reads the current challenge stats; UpdateStats derives a per-frame chance
 * by which the shown entry count grows; Update animates the arrow toward the difficulty and
 * randomly bumps that count. A null difficulty or zero entries shows question marks instead.
 */
using HeavyDutyInspector;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIGeneralInfo : UIScreen
{
	[SerializeField]
	private Transform m_difficultyArrow;

	[SerializeField]
	private GameObject m_difficultyUnknown;

	[SerializeField]
	private Text m_infoText;

	[SerializeField]
	private Text m_topScore;

	[SerializeField]
	private Text m_numberOfEntries;

	[SerializeField]
	private GameObject m_backButton;

	[SerializeField]
	private GameObject m_continueButton;

	private float? m_difficulty;

	private float m_difficultyArrowVelocity;

	/// <summary>
	/// Shown entry count, truncated to int; starts at the real count and rises by one on random
	/// frames.
	/// </summary>
	private float m_fakeEntriesCount;

	/// <summary>
	/// Chance per frame of adding one to the shown count.
	/// </summary>
	private float m_fakeEntriesIncreaseRate;

	private int m_entries;

	/// <summary>
	/// Largest arrow swing in degrees to either side.
	/// </summary>
	private float m_maxDifficultyAngle = 16f;

	private StringBuilder m_timeBuilder = new StringBuilder();

	private const string STRING_QUESTION_MARK = "?";

	private void Update()
	{
		UpdateDifficultyArrow();
		UpdateFakeEntries(force: false);
	}

	private void UpdateFakeEntries(bool force)
	{
		if (m_entries > 0)
		{
			// Random.value lies in 0..1, so a rate of 1 or more adds one on every frame.
			if (UnityEngine.Random.value < m_fakeEntriesIncreaseRate)
			{
				m_fakeEntriesCount += 1f;
				m_numberOfEntries.text = ((int)m_fakeEntriesCount).ToString();
			}
			else if (force)
			{
				m_numberOfEntries.text = ((int)m_fakeEntriesCount).ToString();
			}
		}
		else if (m_numberOfEntries.text != "?")
		{
			m_numberOfEntries.text = "?";
		}
	}

	public void UpdateStats()
	{
		DailyChallengeManager.DailyChallengeStats currentChallengeStats = Game.DailyChallengeManager.GetCurrentChallengeStats();
		if (Game.DailyChallengeManager.IsModeReady() && currentChallengeStats.NotNull() && currentChallengeStats.entries > 0)
		{
			m_entries = currentChallengeStats.entries;
			// Entries per second spread over an assumed 60 frames, e.g. 3600 entries after 3600 s
			// gives 1/60, about one extra entry per second.
			m_fakeEntriesIncreaseRate = m_entries / ElapsedSeconds() / 60f;
			// Rate times elapsed seconds times 60 gives back the entry total, so the count starts
			// at the real number.
			m_fakeEntriesCount = Mathf.Max(m_entries, m_fakeEntriesIncreaseRate * ElapsedSeconds() * 60f);
			if (base.gameObject.activeInHierarchy)
			{
				// OnEnable is called directly to refresh an already visible panel; the check after
				// it sees the difficulty the new stats supplied.
				OnEnable();
				if (!m_difficulty.HasValue)
				{
					Sound.Play(SoundDefines.STAR_TALLY);
				}
			}
		}
		else
		{
			m_entries = 0;
			m_fakeEntriesIncreaseRate = 0f;
			m_fakeEntriesCount = 0f;
		}
	}

	private void UpdateDifficultyArrow()
	{
		if (m_difficulty.HasValue)
		{
			m_difficultyArrow.gameObject.SetActive(true);
			m_difficultyUnknown.SetActive(false);
			// For small rotations the quaternion z is about half the angle in radians, so
			// converting and doubling gives roughly the current angle.
			float angle = m_difficultyArrow.localRotation.z.ToDegrees() * 2f;
			// Difficulty 0..1 maps to +16..-16 degrees, e.g. 0.75 gives -(0.25)*32 = -8.
			float targetAngle = -(m_difficulty.Value - 0.5f) * m_maxDifficultyAngle * 2f;
			// A spring toward the target plus small jitter, then a 4% lerp that damps the swing.
			m_difficultyArrowVelocity += (targetAngle - angle) * 0.06f;
			m_difficultyArrowVelocity += UnityEngine.Random.Range(-0.05f, 0.05f);
			angle += m_difficultyArrowVelocity * 0.5f;
			angle = Mathf.Lerp(angle, targetAngle, 0.04f);
			// Past the limit the velocity reverses at 40%, a bounce; the angle itself is not
			// clamped.
			if (Mathf.Abs(angle) > m_maxDifficultyAngle)
			{
				m_difficultyArrowVelocity = (0f - m_difficultyArrowVelocity) * 0.4f;
			}
			m_difficultyArrow.SetLocalRotZ(angle);
		}
		else
		{
			m_difficultyArrow.gameObject.SetActive(false);
			m_difficultyUnknown.SetActive(true);
		}
	}

	public void SetDifficulty(float? difficulty)
	{
		m_difficulty = difficulty;
	}

	private float ElapsedSeconds()
	{
		// A day is 86400 seconds, so e.g. 6 hours left until rollover gives 64800 seconds elapsed.
		return 86400f - (float)Game.DailyChallengeManager.GetTimeTillRollover().TotalSeconds;
	}

	private void OnEnable()
	{
		SetUpPanel();
	}

	public void SetUpPanel()
	{
		DailyChallengeManager.DailyChallengeStats currentChallengeStats = Game.DailyChallengeManager.GetCurrentChallengeStats();
		if (Game.DailyChallengeManager.IsModeReady() && currentChallengeStats.NotNull() && currentChallengeStats.top > 0 && currentChallengeStats.entries > 0)
		{
			int shownTime = CharacterDefines.DecodeScore(currentChallengeStats.top);
			int playerBest = CharacterDefines.DecodeScore(Game.DailyChallengeManager.GetBestScore());
			m_entries = currentChallengeStats.entries;
			// The player's own decoded best replaces the top time when it is set (not -1) and
			// lower.
			if (playerBest != -1 && playerBest < shownTime)
			{
				shownTime = playerBest;
			}
			// The decoded value is treated as milliseconds.
			TimeSpan elapsedTime = new TimeSpan(shownTime * TimeSpan.TicksPerMillisecond);
			m_timeBuilder.FormatTimer(elapsedTime, ExtensionsStringBuilder.TimerComponent.SPLITS, ExtensionsStringBuilder.TimerComponent.SECONDS);
			m_topScore.text = m_timeBuilder.ToString();
			SetDifficulty(currentChallengeStats.difficulty);
		}
		else
		{
			m_topScore.text = "?";
			m_numberOfEntries.text = "?";
			m_entries = 0;
			SetDifficulty(null);
		}
		// Recomputed here as well; with zero entries UpdateFakeEntries shows "?".
		m_fakeEntriesCount = Mathf.Max(m_entries, m_fakeEntriesIncreaseRate * ElapsedSeconds() * 60f);
		UpdateFakeEntries(force: true);
	}

	internal void SetFirstTime(bool firstTime)
	{
		// First time shows Continue and the new-star text, otherwise Back and the ongoing text.
		m_backButton.SetActive(!firstTime);
		m_continueButton.SetActive(firstTime);
		if (firstTime)
		{
			m_infoText.text = StringTable.Localise(TermDefines.NEW_STAR_INFO);
		}
		else
		{
			m_infoText.text = StringTable.Localise(TermDefines.ONGOING_STAR_INFO);
		}
	}
}
