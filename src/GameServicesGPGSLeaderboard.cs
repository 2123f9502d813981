using System.Collections.Generic;
using Prime31;
using UnityEngine;

/// <summary>
/// Play Game Services board: rows from the last score list the service returned, ranked as the
/// service ranked them.
/// </summary>
public class GameServicesGPGSLeaderboard : GameServices.LeaderboardInternal
{
    private List<GPGScore> m_lastScoresGot = null;

    public GameServicesGPGSLeaderboard(GameServices parent) : base(parent)
    {
    }

    protected override GameServicesLeaderboardRow GetRowInternal(int index)
    {
        if (m_lastScoresGot != null && m_lastScoresGot.Count > 0)
        {
            index = Mathf.Clamp(index, 0, m_lastScoresGot.Count - 1);
            GPGScore score = m_lastScoresGot[index];
            // The service's own rank is used when it gave one; otherwise the position in the list.
            int rank = score.rank > 0 ? score.rank : index + 1;
            return new GameServicesLeaderboardRow(rank, score.playerId, score.displayName, score.value, null);
        }
        return new GameServicesLeaderboardRow(index, "error", "error", 0, null);
    }

    public void SetLoadedData(List<GPGScore> scores, bool cached)
    {
        m_lastScoresGot = scores;
        BaseSetLoaded(cached);
    }

    protected override int GetNumRowsInternal()
    {
        if (m_lastScoresGot != null)
        {
            return m_lastScoresGot.Count;
        }
        return 0;
    }

    protected override int GetPlayerIndexInternal()
    {
        if (m_lastScoresGot != null)
        {
            string playerId = m_parentService.PlayerId;
            for (int i = 0; i < m_lastScoresGot.Count; i++)
            {
                if (m_lastScoresGot[i].playerId == playerId)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    internal override void ClearScores()
    {
        base.ClearScores();
        m_lastScoresGot = null;
    }
}
