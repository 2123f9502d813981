/*
 * Presents the JSON score list that ProtoNet delivers as leaderboard rows. Each entry is an array
 * holding the name at index 0 and the score at index 1. ProtoNet supplies the list through
 * SetLoadedData or marks the load failed, and the row, count and player-index queries then read
 * m_lastScoresGot.
 */
using UnityEngine;

public class ProtoNetLeaderboard : GameServices.LeaderboardInternal
{
	private JSONObjectTorlavan m_lastScoresGot;
	
	/// <summary>
	/// Positions inside each row array, cast to int for indexing.
	/// </summary>
	enum LBRowIndicies
	{
		NAME, SCORE
	}
	
	public ProtoNetLeaderboard(GameServices parent) : base(parent)
	{
	}
	
	protected override GameServices.LeaderboardBase.GameServicesLeaderboardRow GetRowInternal(int index)
	{
		if(m_lastScoresGot != null && m_lastScoresGot.list != null && m_lastScoresGot.list.Count > 0)
		{
			// Out-of-range indices are clamped: with 5 rows, index 9 reads the last row and
			// reports rank 5, since rank is index + 1.
			index = index.Clamp(0, GetNumRowsInternal() - 1);
			
			JSONObjectTorlavan row = m_lastScoresGot.list[index];
			return new GameServices.LeaderboardBase.GameServicesLeaderboardRow(index + 1,
				                                                 row[(int)LBRowIndicies.NAME].str, 
				                                                 row[(int)LBRowIndicies.NAME].str, 
				                                                 (int)row[(int)LBRowIndicies.SCORE].n, 
				                                                 null);
		}
		
		// With no data, a placeholder row is returned that keeps the raw, unclamped index.
		return new GameServices.LeaderboardBase.GameServicesLeaderboardRow(index, "error", "error", 0, null);
	}
	
	public void SetLoadedData(JSONObjectTorlavan data, bool cached)
	{
		m_lastScoresGot = data;

		BaseSetLoaded(cached);
	}
	
	public void SetFailed()
	{
		m_lastScoresGot = null;
		SetLoadState(GameServices.LeaderboardBase.LoadResult.FAILED, false);
	}
	
	protected override int GetNumRowsInternal()
	{
		if(m_lastScoresGot != null && m_lastScoresGot.list != null)
		{
			return m_lastScoresGot.list.Count;
		}
		
		return 0;
	}
	
	protected override int GetPlayerIndexInternal()
	{
		if(m_lastScoresGot != null && m_lastScoresGot.list != null)
		{
			for(int i = 0;i < m_lastScoresGot.list.Count; i++)
			{
				// The first row whose name equals the current username wins; -1 means the player
				// is absent or no data has loaded.
				if(m_lastScoresGot.list[i][(int)LBRowIndicies.NAME].str == m_parentService.Username)
				{
					return i;
				}
			}
		}

		return -1;
	}
}
