using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end of a normal run: distance, best and coins. With an auto revive to use, the run
/// carries on from the nearest node instead, once, after a short pause.
/// </summary>
public class UIResults : UIScreen
{
    [SerializeField] private Text m_distance;
    [SerializeField] private Text m_best;
    [SerializeField] private Text m_coins;
    [SerializeField] private GameObject m_newBest;
    [SerializeField] private GameObject m_reviving;
    [SerializeField] private float m_autoReviveDelay = 1f;

    public override void Show()
    {
        base.Show();
        int distance = Game.State.Score.Distance;
        SetText(m_distance, distance.ToString());
        SetText(m_best, Game.Scoreboard.GetMyBest().ToString());
        SetText(m_coins, Game.Inventory.SessionCoins.ToString());
        if (m_newBest.NotNull())
        {
            m_newBest.SetActive(Game.Scoreboard.IsNewBest());
        }

        bool revive = CanAutoRevive();
        if (m_reviving.NotNull())
        {
            m_reviving.SetActive(revive);
        }
        if (revive)
        {
            LeanTween.delayedCall(m_autoReviveDelay, AutoRevive);
        }
    }

    /// <summary>
    /// Back to the title for another run.
    /// </summary>
    public void OnContinue()
    {
        Game.UI.SwitchScreen(this, Game.UI.Title, Game.UI.ToTitle);
    }

    private static bool CanAutoRevive()
    {
        GameStateNormalGame normal = Game.State.GetState<GameStateNormalGame>();
        return Game.State.CurrentState == normal && !normal.HasRevived
            && Game.Inventory.IsBonusActive(GameBonus.AUTO_REVIVE) && normal.HasReviveNode();
    }

    private void AutoRevive()
    {
        if (IsShowing() && CanAutoRevive())
        {
            Hide();
            Sound.Play(SoundDefines.REVIVE_PRESS);
            Game.State.GetState<GameStateNormalGame>().BonusRevivePlayer();
        }
    }

    private static void SetText(Text text, string value)
    {
        if (text.NotNull())
        {
            text.SetTextNonLocalised(value);
        }
    }
}
