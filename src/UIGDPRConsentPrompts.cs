/*
 * Forwards prompt button presses to GDPRManager. The age prompt handlers pass true, while
 * OnServerConnectDailyChallenge reports an age acceptance with false, the same call the options
 * screen makes.
 */
using HeavyDutyInspector;
using UnityEngine;

public class UIGDPRConsentPrompts : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public void OnAdvertisingPromptAccepted()
	{
		Game.GDPRManager.OnAdvertisingPromptAccepted();
	}

	public void OnAdvertisingPromptRejected()
	{
		Game.GDPRManager.OnAdvertisingPromptRejected();
	}

	public void OnAgeConsentPromptAccepted()
	{
		Game.GDPRManager.OnAgeConsentPromptAccepted(true);
	}

	public void OnAgeConsentPromptRejected()
	{
		Game.GDPRManager.OnAgeConsentPromptRejected(true);
	}

	public void OnServerConnectDailyChallenge()
	{
		Game.GDPRManager.OnAgeConsentPromptAccepted(false);
	}
}
