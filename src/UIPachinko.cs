/*
 * Drives the prize machine screen around GameStatePachinko. OnPlay checks the mode and the coins,
 * hides both panels and starts the drop. ShowResults then shows the won or lost panel and puts the
 * prize into the character render. OnPlayAgain resets the state and returns to the play panel. The
 * remembered drumroll sound is stopped on every path that leaves the drop: results, play again and
 * hide.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prize machine screen: play (free or for coins), the drumroll during the drop, and the result
/// afterwards with play again or back to the title.
/// </summary>
public class UIPachinko : UIScreen
{
    [SerializeField] private GameObject m_playPanel;
    [SerializeField] private GameObject m_resultsPanel;
    [SerializeField] private GameObject m_wonPanel;
    [SerializeField] private GameObject m_lostPanel;
    [SerializeField] private Text m_cost;
    [SerializeField] private Text m_prizeName;
    [SerializeField] private Text m_coinsWon;

    private PlaySoundResult m_drumroll;

    public override void Show()
    {
        base.Show();
        ShowPlayPanel();
    }

    public override void Hide()
    {
        // The drumroll and the character render are stopped before the base Hide, so neither
        // carries on after the screen is gone.
        StopDrumroll();
        Game.UI.SingleKongRender.Hide(true);
        base.Hide();
    }

    public void StartDrumroll()
    {
        // Any earlier drumroll is stopped first, so only one plays at a time.
        StopDrumroll();
        m_drumroll = Sound.PlayAndRemember(SoundDefines.PACHINKO_DRUMROLL);
    }

    public void StopDrumroll()
    {
        // When the remembered sound has no acting variation, there is nothing to stop and the
        // reference is simply dropped.
        if (m_drumroll != null && m_drumroll.ActingVariation.NotNull())
        {
            m_drumroll.ActingVariation.Stop();
        }
        m_drumroll = null;
    }

    public void PlayLoseSounds()
    {
        Sound.Play(SoundDefines.PACHINKO_NOPRIZE);
    }

    /// <summary>
    /// Starts a drop when the player can pay for it; otherwise offers more coins.
    /// </summary>
    public void OnPlay()
    {
        // Nothing happens outside pachinko mode, or while Game.Player.NotNullOrDespawned() is
        // true.
        if (!Game.State.PachinkoMode || Game.Player.NotNullOrDespawned())
        {
            return;
        }
        // When the player cannot pay, the refusal sound plays and the purchases screen opens with
        // this screen passed to it.
        if (!Game.Offers.CanAffordPachinko())
        {
            Sound.Play(SoundDefines.UI_GANK);
            TeltaVanAnalytics.TrackIAPEntryPoint("PACHINKO");
            Game.UI.ShowPurchases(false, this);
            return;
        }
        // Both panels stay hidden for the whole drop, until ShowResults or OnPlayAgain shows one
        // again.
        SetPanel(m_playPanel, false);
        SetPanel(m_resultsPanel, false);
        Game.State.GetState<GameStatePachinko>().StartPachinko();
    }

    public void OnPlayAgain()
    {
        if (!Game.State.PachinkoMode)
        {
            return;
        }
        StopDrumroll();
        Game.State.GetState<GameStatePachinko>().ResetPachinko();
        ShowPlayPanel();
    }

    public void OnBack()
    {
        Game.UI.SwitchScreen(this, Game.UI.Title, Game.UI.ToTitle);
    }

    /// <summary>
    /// The drop is over: what was won, and the coins collected on the way.
    /// </summary>
    internal void ShowResults()
    {
        StopDrumroll();
        // A null prize means nothing was won. It selects the lost panel and skips the prize
        // render.
        object prize = Game.Offers.RecentPrizeUnlock;
        SetPanel(m_playPanel, false);
        SetPanel(m_resultsPanel, true);
        SetPanel(m_wonPanel, prize != null);
        SetPanel(m_lostPanel, prize == null);

        if (m_prizeName.NotNull())
        {
            // A character prize shows its localised name. Any other prize shows its ToString text
            // unlocalised.
            CharacterTemplate character = prize as CharacterTemplate;
            if (character.NotNull())
            {
                m_prizeName.SetLocalisionTerm(character.DisplayName);
            }
            else
            {
                m_prizeName.SetTextNonLocalised(prize != null ? prize.ToString() : "");
            }
        }
        if (m_coinsWon.NotNull())
        {
            m_coinsWon.SetTextNonLocalised(Game.Inventory.SessionCoins.ToString());
        }
        if (prize != null)
        {
            Sound.Play(SoundDefines.PACHINKO_PRIZE);
            // The prize sound and the render only happen when something was won.
            ShowPrize(prize);
        }
    }

    /// <summary>
    /// The prize in the character box: a character drops in, an accessory is revealed on its node.
    /// </summary>
    private static void ShowPrize(object prize)
    {
        SingleKongRender render = Game.UI.SingleKongRender;
        render.Show();
        // The render is shown and switched to its pachinko mode before anything is dropped into
        // it.
        render.SetMode(SingleKongRender.MenuScreen.PACHINKO);
        CharacterTemplate character = prize as CharacterTemplate;
        if (character.NotNull())
        {
            render.Drop(character.Id);
        }
        else if (Game.Offers.RecentPrizeType == OfferManager.PachinkoPrizeType.ACCESSORY)
        {
            render.RevealAccessoryPrize(prize.ToString());
        }
    }

    private void ShowPlayPanel()
    {
        SetPanel(m_playPanel, true);
        SetPanel(m_resultsPanel, false);
        if (m_cost.NotNull())
        {
            // A free play shows a cost of "0" instead of the usual price.
            m_cost.SetTextNonLocalised(Game.Offers.HasFreePachinko ? "0" : Game.Offers.PachinkoCost.ToString());
        }
    }

    private static void SetPanel(GameObject panel, bool active)
    {
        if (panel.NotNull())
        {
            panel.SetActive(active);
        }
    }
}
