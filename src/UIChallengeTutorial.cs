using UnityEngine;

/// <summary>
/// The daily challenge's how-to-play panel, shown by the leaderboard the first time.
/// </summary>
public class UIChallengeTutorial : MonoBehaviour
{
}
