/*
 * SendInvitation only logs that invites are unsupported, GetNumInvites returns 1, and the
 * completion callback defaults to doing nothing.
 */
using Prime31;
using System;
using UnityEngine;

public class PlayInvites
{
	public static Action<bool> OnAppInviteComplete = (bool success) => {

	};

	internal static int GetNumInvites()
	{
		return 1;
	}

	public static void SendInvitation(string title, string action, string message, string deepLink)
	{
		Debug.Log("PlayInvites:SendInvitation Not Supported on this platform");
	}
}
