using UnityEngine;

/// <summary>
/// The leaderboard's panel that invites the player to log in to see friends' times.
/// </summary>
public class UILoginIncentive : MonoBehaviour
{
}
