/*
 * Shows the next score to beat during a normal run. Each frame while playing, it steps past every
 * score the current distance has beaten. InitSessionNormal must run first to fetch the first row;
 * Update then asks Game.Scoreboard for the following row after each pass, and Refresh rewrites
 * both labels.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The friends ticker: during a normal run it shows the next friend's distance to beat, and tells
/// the scoreboard each time one is passed.
/// </summary>
public class UIScoreboard : UIScreen
{
    [SerializeField] private Text m_nextName;
    [SerializeField] private Text m_nextScore;

    private GameServices.LeaderboardBase.GameServicesLeaderboardRow m_next;
    private bool m_hasNext;

    public void InitSessionNormal()
    {
        m_next = null;
        // The bool from GetNextScore, not m_next itself, says whether there is a target, and
        // Update and Refresh read m_next only while it is true.
        m_hasNext = Game.Scoreboard.GetNextScore(ref m_next);
        Refresh();
    }

    private void Update()
    {
        if (!m_hasNext || !Game.State.InNormalGameState || !Game.State.IsPlaying)
        {
            return;
        }

        int distance = Game.State.Score.Distance;
        bool passed = false;
        // This is a loop because one frame can pass several scores. With rows of 100 then 120 and
        // a distance of 130, both are reported in the same frame. A distance equal to a score does
        // not pass it.
        while (m_hasNext && distance > m_next.Score)
        {
            Game.Scoreboard.OnPassedFriend(m_next.PlayerId, Game.Backend.GetPlayerNameByPlayFabId(m_next.PlayerId));
            m_hasNext = Game.Scoreboard.GetNextScore(ref m_next);
            passed = true;
        }
        // The sound and the label refresh happen once per frame, however many scores were passed.
        if (passed)
        {
            Sound.Play(SoundDefines.BEAT_WORLD_TIME);
            Refresh();
        }
    }

    private void Refresh()
    {
        if (m_nextName.NotNull())
        {
            m_nextName.SetTextNonLocalised(m_hasNext ? Game.Backend.GetPlayerNameByPlayFabId(m_next.PlayerId) : "");
        }
        if (m_nextScore.NotNull())
        {
            m_nextScore.SetTextNonLocalised(m_hasNext ? m_next.Score.ToString() : "");
        }
    }
}
