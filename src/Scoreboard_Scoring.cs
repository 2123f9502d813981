/*
 * Scoring keeps the greatest height reached in a session as a whole distance and passes it to the
 * scoreboard on Submit. ScoringTimed adds up seconds and reports them as capped milliseconds.
 */
using UnityEngine;

//----------------------------------------------------------
//----------------------Distance Scoring--------------------

public class Scoring
{
    #region Member Variables

    private int m_distance = 0;

    #endregion Member Variables

    #region Properties

    public int   Distance                { get { return m_distance; } }

    #endregion Properties

    #region Functions

    public void Init()
	{
	}

    internal void InitSession()
    {
        SetScore(0);
    }

    private void SetScore(int distance)
    {
        m_distance = distance;
    }

    internal void SetHeight(float height)
    {
        // The distance only ever rises. The float is compared before truncation, so from 12 a
        // height of 12.7 stores 12 and a height of 13.2 stores 13.
        if(height > m_distance)
        {
            m_distance = (int)height;
        }
    }

    internal void Submit()
    {
        Game.Scoreboard.OnScored(m_distance);
    }

    #endregion Functions
}

//----------------------Timed Scoring--------------------

public class ScoringTimed
{
    #region Member Variables

    private float m_time    = 0;

    #endregion Member Variables

    #region Properties

    public int   Time                
    {
        get 
        {
            // Converts seconds to milliseconds, truncated and capped at 59999, so 12.3456 s gives
            // 12345 and 75 s gives 59999.
            return (int)Mathf.Min(m_time * 1000, 59999);
        }
    }

    #endregion Properties

    #region Functions

    public void Init()
    {
        m_time = 0f;
    }

    internal void InitSession()
    {
        m_time = 0f;
    }

    internal void AddTime(float time)
    {
        m_time += time;
    }

    internal void Submit()
    {
    }

    #endregion Functions
}
