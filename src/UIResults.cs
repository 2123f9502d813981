/*
 * Shows the distance, best score and coins at the end of a normal run, and starts a snapshot for
 * sharing. When CanAutoRevive holds, it marks the revive and schedules AutoRevive after a delay.
 * Otherwise it tells the game state that the run has ended. The snapshot arrives through
 * OnScreenieTaken, which stores it and enables the share button. Hide clears the stored snapshot.
 */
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
    [SerializeField] private ResultsRender m_resultsRender;
    [SerializeField] private GameObject m_shareButton;
    [SerializeField] private string m_shareText = "";

    private RenderTexture m_screenie;

    public override void Show()
    {
        base.Show();
        int distance = Game.State.Score.Distance;
        SetText(m_distance, distance.ToString());
        SetText(m_best, Game.Scoreboard.GetMyBest().ToString());
        SetText(m_coins, Game.Inventory.SessionCoins.ToString());
        if (m_newBest.NotNull())
        {
            // Shows the new best marker when the scoreboard reports a new best.
            m_newBest.SetActive(Game.Scoreboard.IsNewBest());
        }

        // The snapshot is taken before the revive decision, so it is requested even when the run
        // is about to continue.
        TakeSnapshot();

        bool revive = CanAutoRevive();
        if (m_reviving.NotNull())
        {
            m_reviving.SetActive(revive);
        }
        if (revive)
        {
            // AutoRevive runs after the delay and checks again, because the screen may have been
            // left or the state changed in the meantime.
            LeanTween.delayedCall(m_autoReviveDelay, AutoRevive);
        }
        else
        {
            // OnRunEnded is only called on the path without a revive.
            Game.State.OnRunEnded();
        }
    }

    public override void Hide()
    {
        if (m_resultsRender.NotNull())
        {
            m_resultsRender.Hide();
        }
        // Dropping the snapshot makes OnShare do nothing until a new one is taken.
        m_screenie = null;
        base.Hide();
    }

    /// <summary>
    /// Shares the snapshot of the run, where the device allows it.
    /// </summary>
    public void OnShare()
    {
        if (m_screenie.IsNull() || !Game.Instance.AndroidAllowSharing())
        {
            return;
        }
        // The render texture is copied into a new Texture2D of the same size before it is handed
        // to the share call.
        Texture2D tex = new Texture2D(m_screenie.width, m_screenie.height);
        NativeUtils.RenderTexToTex(m_screenie, ref tex);
        NativeUtils.ShareScreenie(m_shareText, tex);
    }

    /// <summary>
    /// The dead player and what killed it go into the end-of-run snapshot, which is rendered for
    /// sharing.
    /// </summary>
    private void TakeSnapshot()
    {
        m_screenie = null;
        if (m_shareButton.NotNull())
        {
            // The share button stays hidden until OnScreenieTaken has a snapshot.
            m_shareButton.SetActive(false);
        }
        // Returns when there is no render, or when Game.Player.NotNullOrDespawned() is false.
        if (m_resultsRender.IsNull() || !Game.Player.NotNullOrDespawned())
        {
            return;
        }
        m_resultsRender.SetPlayer(Game.Player, Game.Player.Killer);
        m_resultsRender.Show();
        m_resultsRender.TakeScreenie(OnScreenieTaken);
    }

    private void OnScreenieTaken(RenderTexture tex)
    {
        UIResultsLayout layout = m_resultsRender.GetComponentInChildren<UIResultsLayout>();
        Debug.Log("Results: snapshot taken, layout " + (layout.NotNull() ? layout.transform.parent.name : "none"));
        m_screenie = tex;
        if (m_shareButton.NotNull())
        {
            // The button reappears only when the device allows sharing.
            m_shareButton.SetActive(Game.Instance.AndroidAllowSharing());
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
        // Auto revive needs all four conditions: the normal game is the current state, it has not
        // revived yet, the auto revive bonus is active, and a revive node exists.
        return Game.State.CurrentState == normal && !normal.HasRevived
            && Game.Inventory.IsBonusActive(GameBonus.AUTO_REVIVE) && normal.HasReviveNode();
    }

    private void AutoRevive()
    {
        if (IsShowing() && CanAutoRevive())
        {
            // Hide runs first. Then one auto revive is consumed (an award of -1), its use is
            // reported, and the normal game revives the player.
            Hide();
            Sound.Play(SoundDefines.REVIVE_PRESS);
            Game.Inventory.AwardNonCharacterPrize(NonCharacterPrizes.AUTO_REVIVE, -1);
            TeltaVanAnalytics.ConsumableUsed(GameBonus.AUTO_REVIVE, 1);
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
