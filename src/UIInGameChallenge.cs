/*
 * Shows the daily challenge state's score time every frame through a UIScore that Awake
 * initialises once.
 */
using UnityEngine;

public class UIInGameChallenge : UIScreen
{
    [SerializeField]
    private UIScore m_score;

    public UIScore Score
    {
        get { return m_score; }
    }

    void Awake()
    {
        m_score.Init();
    }

    private void Update()
    {
		GameStateDailyChallenge gs = Game.State.GetState<GameStateDailyChallenge>();
		m_score.SetScore( gs.Score.Time, false );
    }
}
