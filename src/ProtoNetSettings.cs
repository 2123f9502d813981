/*
 * Inspector-set options that ProtoNet reads: server URLs, form password, debug logging, the
 * submission switch and the five-minute day span.
 */
using UnityEngine;

public class ProtoNetSettings : MonoBehaviour
{
	public string m_highScoreURL;
	public string m_scoreListURL;
	public bool m_debugMode;
	public bool m_disableScoreSubmit;
	public bool m_debug5MinDays;
	
	public string m_password = "YOUR_SCORE_SERVER_PASSWORD";

	public string m_viewLeaderboardsUrl = "http://leaderboards.example/sling/leaderboard.php";
}
