/*
 * Options screen that shows and edits the consent state held by GDPRManager. Each enable, and each
 * accepted age prompt, re-runs SetupScreens, which shows either the age prompt or the server and
 * advertising toggles, with the sliders set from the stored state. The slider handlers write
 * straight back to the manager: a slider at exactly 0 declines, any other value accepts. Rejecting
 * the age prompt swaps to the rejection panel and reports it with the same false argument used on
 * acceptance.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGDPRConsentOptionsScreen : UIScreen
{
	[SerializeField]
	private GameObject m_title;

	[SerializeField]
	private GameObject m_ageConsentObject;

	[SerializeField]
	private GameObject m_ageConsentRejected;

	[SerializeField]
	private GameObject m_serverGameObject;

	[SerializeField]
	private GameObject m_advertisingGameObject;

	[SerializeField]
	private GameObject m_privacyPolicyGameObject;

	[SerializeField]
	private Slider m_serverToggleSlider;

	[SerializeField]
	private Slider m_advertisingToggleSlider;

	[SerializeField]
	private Text m_serverCurrentStatusText;

	[SerializeField]
	private Text m_advertisingStatusText;

	private void OnEnable()
	{
		SetupScreens();
	}

	private void SetupScreens()
	{
		// UNREQUESTED and BELOW_16 both get the age prompt; any state other than these and
		// ABOVE_16 leaves the panels as they were.
		if (Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.UNREQUESTED || Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.BELOW_16)
		{
			m_ageConsentObject.SetActive(true);
			m_serverGameObject.SetActive(false);
			m_advertisingGameObject.SetActive(false);
			m_title.SetActive(false);
			m_ageConsentRejected.SetActive(false);
			m_privacyPolicyGameObject.SetActive(false);
		}
		else if (Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.ABOVE_16)
		{
			m_ageConsentObject.SetActive(false);
			m_serverGameObject.SetActive(true);
			m_advertisingGameObject.SetActive(true);
			m_privacyPolicyGameObject.SetActive(true);
			m_title.SetActive(true);
			m_ageConsentRejected.SetActive(false);
			// Any server state other than ACCEPTED shows the slider at 0 and the "no" description.
			if (Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.ACCEPTED)
			{
				m_serverToggleSlider.value = 1f;
				m_serverCurrentStatusText.SetLocalisionTerm("GAME/GDPR_SERVER_DESCRIPTION_YES");
			}
			else
			{
				m_serverToggleSlider.value = 0f;
				m_serverCurrentStatusText.SetLocalisionTerm("GAME/GDPR_SERVER_DESCRIPTION_NO");
			}
			// Same rule as above: only ACCEPTED puts the slider at 1.
			if (Game.GDPRManager.GetAdvertisingState() == GDPRManager.TargetedAdvertisingState.ACCEPTED)
			{
				m_advertisingToggleSlider.value = 1f;
				m_advertisingStatusText.SetLocalisionTerm("GAME/GDPR_ADVERTISING_DESCRIPTION_YES");
			}
			else
			{
				m_advertisingToggleSlider.value = 0f;
				m_advertisingStatusText.SetLocalisionTerm("GAME/GDPR_ADVERTISING_DESCRIPTION_NO");
			}
		}
	}

	public void OnClickedBack()
	{
		Game.UI.SwitchScreen(this, Game.UI.Options);
	}

	public void OnAgeConsentAccepted()
	{
		Game.GDPRManager.OnAgeConsentPromptAccepted(false);
		// Rebuilding right away shows the toggles if the manager now reports ABOVE_16.
		SetupScreens();
	}

	public void OnAgeConsentRejected()
	{
		m_ageConsentRejected.SetActive(true);
		m_ageConsentObject.SetActive(false);
		m_serverGameObject.SetActive(false);
		m_advertisingGameObject.SetActive(false);
		m_title.SetActive(false);
		// The privacy policy object is left as it was.
		Game.GDPRManager.OnAgeConsentPromptRejected(false);
	}

	public void OnServerToggleChanged()
	{
		// Only exactly 0 declines; a value such as 0.4 counts as accepted.
		if (m_serverToggleSlider.value == 0f)
		{
			m_serverCurrentStatusText.SetLocalisionTerm("GAME/GDPR_SERVER_DESCRIPTION_NO");
			Game.GDPRManager.SetServerConnectState(GDPRManager.ServerConnectState.DECLINED);
		}
		else
		{
			m_serverCurrentStatusText.SetLocalisionTerm("GAME/GDPR_SERVER_DESCRIPTION_YES");
			Game.GDPRManager.SetServerConnectState(GDPRManager.ServerConnectState.ACCEPTED);
		}
	}

	public void OnAdvertisingToggleChanged()
	{
		if (m_advertisingToggleSlider.value == 0f)
		{
			m_advertisingStatusText.SetLocalisionTerm("GAME/GDPR_ADVERTISING_DESCRIPTION_NO");
			Game.GDPRManager.SetAdvertisingState(GDPRManager.TargetedAdvertisingState.DECLINED);
		}
		else
		{
			m_advertisingStatusText.SetLocalisionTerm("GAME/GDPR_ADVERTISING_DESCRIPTION_YES");
			Game.GDPRManager.SetAdvertisingState(GDPRManager.TargetedAdvertisingState.ACCEPTED);
		}
	}
}
