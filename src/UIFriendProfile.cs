/*
 * Fills a reusable friend profile panel from a friend's id, an encoded score and a ModeType, and
 * picks which info block and which buttons are visible. Show does all the work in one pass: it
 * initialises the three buttons, reads the friend's name and picture from the backend, decodes the
 * score, and puts the friend's character and hat on the shared FriendKongRender. A rawScore of -1
 * means the friend has no score, so the score text shows the unset label and the render is not set
 * up. OnDisable releases that render when the panel is hidden, except while the game is quitting.
 */
using HeavyDutyInspector;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendProfile : MonoBehaviour
{
	/// <summary>
	/// NEW_CHALLENGE and CHALLENGED both use the challenge block, NEW_CHALLENGE_BEATEN uses the
	/// today block with a celebration, and NORMAL is the fallback branch of Show.
	/// </summary>
	public enum ModeType
	{
		NORMAL = 0,
		NEW_CHALLENGE,
		CHALLENGED,
		NEW_CHALLENGE_BEATEN
	}

	[SerializeField]
	private GameObject m_todayInfo;

	[SerializeField]
	private GameObject m_challengeInfo;

	[SerializeField]
	private Text m_profileName;

	[SerializeField]
	private Text m_profileScore;

	[SerializeField]
	private Text m_profileScoreChallenge;

	[SerializeField]
	private Text m_profileStatusChallenge;

	[SerializeField]
	private Text m_profileTotalStars;

	[SerializeField]
	private Text m_profileStatus;

	[SerializeField]
	private RawImage m_profilePic;

	[SerializeField]
	private UIButton m_sendChallengeButton;

	[SerializeField]
	private Text m_sendChallengeButtonText;

	[SerializeField]
	private UIButton m_continueButton;

	[SerializeField]
	private UIButton m_backButton;

	private string m_playerId;

	private long m_rawScore;

	/// <summary>
	/// Localisation term put on the send-challenge button label whenever Show resets it.
	/// </summary>
	private const string CHALLENGE_STRING_DEFAULT = "GAME/SEND_CHALLENGE";

	private const string CHALLENGE_STRING_SENT = "GAME/CHALLENGE_SENT";

	private ModeType m_currentMode;

	internal void Show(string playfabId, long rawScore, ModeType mode)
	{
		// The buttons are initialised on every Show, before any branch below enables, disables or
		// hides them.
		m_backButton.Init();
		m_sendChallengeButton.Init();
		m_continueButton.Init();
		m_currentMode = mode;
		base.gameObject.SetActive(true);
		m_rawScore = rawScore;
		m_playerId = playfabId;
		string playerName = Game.Backend.GetPlayerNameByPlayFabId(playfabId);
		m_profileName.text = playerName;
		m_profilePic.texture = Game.Backend.GetFriendPic(playfabId);
		// These two modes differ only in the cheer animation and the button set chosen further
		// down.
		if (mode == ModeType.NEW_CHALLENGE || mode == ModeType.CHALLENGED)
		{
			m_todayInfo.SetActive(false);
			m_challengeInfo.SetActive(true);
			if (rawScore != -1)
			{
				int character;
				HatDefines.HatId hat;
				int seconds;
				// One long holds the finishing time in seconds, a character index and a hat; the
				// index is mapped to a character through the inventory.
				CharacterDefines.DecodeScore(rawScore, out seconds, out character, out hat);
				m_profileScoreChallenge.text = UILeaderboard.FormatTime(seconds);
				Game.Level.FriendKongRender.Show(Game.Inventory.GetCharacterByIndex(character), hat);
				if (mode == ModeType.NEW_CHALLENGE)
				{
					Game.Level.FriendKongRender.CheerKong();
				}
			}
			else
			{
				m_profileScoreChallenge.text = StringTable.Localise("GAME/SCORE_UNSET");
			}
			string statusFormat = StringTable.Localise(TermDefines.CHALLENGE_RECEIVED);
			// The status is only written when the term localises to a non-empty format, otherwise
			// it keeps its earlier text.
			if (statusFormat.NotNullOrEmpty())
			{
				m_profileStatusChallenge.text = string.Format(statusFormat, playerName);
			}
			// A fresh challenge offers only Continue; an existing one offers Back and a disabled
			// send button.
			if (mode == ModeType.NEW_CHALLENGE)
			{
				m_backButton.transform.parent.gameObject.SetActive(false);
				m_sendChallengeButton.transform.parent.gameObject.SetActive(false);
				m_continueButton.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				m_backButton.transform.parent.gameObject.SetActive(true);
				m_sendChallengeButton.transform.parent.gameObject.SetActive(true);
				m_sendChallengeButton.DisableButton();
				m_continueButton.transform.parent.gameObject.SetActive(false);
			}
		}
		else if (mode == ModeType.NEW_CHALLENGE_BEATEN)
		{
			m_todayInfo.SetActive(true);
			m_challengeInfo.SetActive(false);
			if (rawScore != -1)
			{
				int character;
				HatDefines.HatId hat;
				int seconds;
				CharacterDefines.DecodeScore(rawScore, out seconds, out character, out hat);
				m_profileScore.text = UILeaderboard.FormatTime(seconds);
				Game.Level.FriendKongRender.Show(Game.Inventory.GetCharacterByIndex(character), hat);
				Sound.Play(SoundDefines.DAILY_STAR_STING_0);
				Game.Level.FriendKongRender.ExplodeKong();
			}
			else
			{
				m_profileScore.text = StringTable.Localise("GAME/SCORE_UNSET");
			}
			m_profileStatus.text = string.Format(StringTable.Localise(TermDefines.DAILY_FB_CHALLENGE_BEATEN_MSG), playerName);
			// Here the player can only continue or send a challenge back, so the send button is
			// re-enabled and its label reset.
			m_backButton.transform.parent.gameObject.SetActive(false);
			m_sendChallengeButton.transform.parent.gameObject.SetActive(true);
			m_continueButton.transform.parent.gameObject.SetActive(true);
			m_sendChallengeButton.EnableButton();
			m_sendChallengeButtonText.SetLocalisionTerm(CHALLENGE_STRING_DEFAULT);
		}
		else
		{
			m_todayInfo.SetActive(true);
			m_challengeInfo.SetActive(false);
			m_backButton.transform.parent.gameObject.SetActive(true);
			m_sendChallengeButton.transform.parent.gameObject.SetActive(true);
			m_continueButton.transform.parent.gameObject.SetActive(false);
			// A negative star count is shown as "???".
			int friendStars = Game.DailyChallengeManager.GetFriendStars(playfabId);
			if (friendStars >= 0)
			{
				m_profileTotalStars.text = friendStars.ToString();
			}
			else
			{
				m_profileTotalStars.text = "???";
			}
			if (rawScore != -1)
			{
				int character;
				HatDefines.HatId hat;
				int seconds;
				CharacterDefines.DecodeScore(rawScore, out seconds, out character, out hat);
				m_profileScore.text = UILeaderboard.FormatTime(seconds);
				Game.Level.FriendKongRender.Show(Game.Inventory.GetCharacterByIndex(character), hat);
			}
			else
			{
				m_profileScore.text = StringTable.Localise("GAME/SCORE_UNSET");
			}
			// True when the friend has no score or the player's stored best is below the friend's
			// raw encoded value.
			bool playerWinning = rawScore == -1 || Game.DailyChallengeManager.GetBestScore() < rawScore;
			// The send button stays usable only when today's challenge is completed and the player
			// is winning; every other case disables it.
			if (Game.DailyChallengeManager.IsCompleted() && playerWinning)
			{
				string statusFormat = StringTable.Localise("GAME/CHALLENGE_WINNING");
				if (statusFormat.NotNullOrEmpty())
				{
					m_profileStatus.text = string.Format(statusFormat, playerName);
				}
			}
			else
			{
				string statusFormat = StringTable.Localise("GAME/TRY_BEAT_FRIEND");
				if (statusFormat.NotNullOrEmpty())
				{
					m_profileStatus.text = string.Format(statusFormat, playerName);
				}
				m_sendChallengeButtonText.SetLocalisionTerm(CHALLENGE_STRING_DEFAULT);
				m_sendChallengeButton.DisableButton();
			}
		}
	}

	public void OnDisable()
	{
		// The render is released on every disable, but not during quit.
		if (!Game.Instance.IsQuitting)
		{
			Game.Level.FriendKongRender.Release();
		}
	}
}
