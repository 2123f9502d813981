/*
 * Popup for the native game services login toggle and the leaderboard and achievement buttons.
 * Show slides the panel up 200 units and fades the backdrop in, and Dismiss reverses both and
 * hides the screen when the slide ends. Awake registers a per-second callback, so while the screen
 * is active the buttons and toggle are refreshed from the login state every second.
 * m_switchingGameServicesState tells those refreshes apart from the player moving the toggle.
 */
using HeavyDutyInspector;
using UnityEngine;
using UnityEngine.UI;

public class UIGameServices : UIScreen
{
	[SerializeField]
	private RectTransform m_darkness;

	[SerializeField]
	private GameObject m_panel;

	[SerializeField]
	private Slider m_gameServiceToggle;

	[SerializeField]
	private UIButton m_googlePlayLeaderboards;

	[SerializeField]
	private UIButton m_googlePlayAchievements;

	private bool m_switchingGameServicesState;

	/// <summary>
	/// Local y captured in Awake; both slides are measured from it, e.g. with 0 Show starts at -200
	/// and eases to 0.
	/// </summary>
	private float m_originalPos;

	private void Awake()
	{
		m_originalPos = m_panel.transform.localPosition.y;
		// Registered once; the callback fires even while hidden, so OnSecondUpdate checks
		// isActiveAndEnabled.
		Game.TimeManager.RegisterOnSecond(OnSecondUpdate);
	}

	public override void Show()
	{
		base.Show();
		m_panel.transform.SetLocalPosY(m_originalPos - 200f);
		m_darkness.GetComponent<Image>().color = Color.clear;
		LeanTween.moveLocalY(m_panel, m_originalPos, 0.3f).setEase(LeanTweenType.easeOutExpo);
		LeanTween.alpha(m_darkness, 0.5f, 0.2f).setRecursive(false);
		InternalSetGameServicesToggle();
		SetupButtons();
	}

	private void SetupButtons()
	{
		// Both providers apply the same rule; a null service or another provider leaves the
		// buttons as they were, but the toggle is still refreshed.
		if (Game.GameServicesNative.NotNull() && Game.GameServicesNative.Provider == GameServices.GameServicesProvider.GOOGLE_PLAY)
		{
			bool interactable = Game.GameServicesNative.IsLoggedIn();
			m_googlePlayLeaderboards.ButtonEnabled = interactable;
			m_googlePlayAchievements.ButtonEnabled = interactable;
		}
		else if (Game.GameServicesNative.NotNull() && Game.GameServicesNative.Provider == GameServices.GameServicesProvider.GAME_CIRCLE)
		{
			bool interactable = Game.GameServicesNative.IsLoggedIn();
			m_googlePlayLeaderboards.ButtonEnabled = interactable;
			m_googlePlayAchievements.ButtonEnabled = interactable;
		}
		InternalSetGameServicesToggle();
	}

	private void OnSecondUpdate()
	{
		if (isActiveAndEnabled)
		{
			SetupButtons();
		}
	}

	public void Dismiss()
	{
		LeanTween.moveLocalY(m_panel, m_originalPos - 200f, 0.3f).setEase(LeanTweenType.easeInQuad).setOnComplete(Hide);
		LeanTween.alpha(m_darkness, 0f, 0.3f).setRecursive(false);
	}

	private void InternalSetGameServicesToggle()
	{
		m_switchingGameServicesState = true;
		// The flag is raised around this assignment so that OnChangeGameService, if this change
		// triggers it, stores no preference.
		m_gameServiceToggle.value = (Game.GameServicesNative.IsLoggedIn() ? 1 : 0);
		m_switchingGameServicesState = false;
	}

	public void OnChangeGameService()
	{
		// Skipped while the toggle is inactive or set by the refresh, so programmatic value
		// changes do not rewrite the preference.
		if (m_gameServiceToggle.isActiveAndEnabled && !m_switchingGameServicesState)
		{
			// The cast truncates, so only values of 1 or more enable, e.g. 0.6 becomes 0 and
			// disables; the sound plays either way.
			Game.GameServicesNative.EnabledPreference = (((int)m_gameServiceToggle.value <= 0) ? GameServices.GameServicesPreference.DISABLED : GameServices.GameServicesPreference.ENABLED);
		}
		Sound.Play("uiButtonDown");
	}

	public void OnPressedGameCenter()
	{
		// Presses are ignored while the service is busy; the leaderboard and achievement handlers
		// below do not check this.
		if (!Game.GameServicesNative.IsBusy())
		{
			if (!Game.GameServicesNative.IsLoggedIn())
			{
				Game.GameServicesNative.LogIn();
			}
			else
			{
				Game.GameServicesNative.ShowNativeLeaderboardUI();
			}
		}
	}

	public void ShowLeaderboards()
	{
		if (!Game.GameServicesNative.IsLoggedIn())
		{
			Game.GameServicesNative.LogIn();
		}
		else
		{
			Game.GameServicesNative.ShowNativeLeaderboardUI();
		}
	}

	public void ShowAchievements()
	{
		if (!Game.GameServicesNative.IsLoggedIn())
		{
			Game.GameServicesNative.LogIn();
		}
		else
		{
			Game.GameServicesNative.ShowNativeAchievementUI();
		}
	}
}
