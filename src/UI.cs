/*
 * Holds serialized references to every screen, render, coin-tally setting and piece of art, and
 * hands them out through read-only properties. Awake deactivates all screens and renders. Init
 * then initialises the dialog, title, challenge and in-game screens and sets the group's alpha to
 * 0 until DoInitialFade tweens it back. The navigation methods hide and show screens, keep
 * m_inMenus in step with whether a menu covers the level, and switch game states for the title,
 * pachinko and runs. Challenge results run as a chain of delayed calls that ends by invoking a
 * stored callback once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The root of the game's UI, loaded from Resources/ui. It holds every screen, starts them, and
/// moves between them. Screens start hidden (as the prefab keeps them); the title is shown by
/// ToTitle. Only the dialog's queue needs a per-frame update from here.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UI : MonoBehaviour
{
    /// <summary>
    /// Init and most navigation methods use these without null checks, so they must be assigned in
    /// the prefab.
    /// </summary>
    [Header("Screens")]
    [SerializeField] private UITitle m_title;
    [SerializeField] private UIChallenge m_challengeTitle;
    [SerializeField] private UIChallengeResults m_challengeResults;
    [SerializeField] private UIOptions m_options;
    [SerializeField] private UIInGame m_inGame;
    [SerializeField] private UIInGameChallenge m_inGameChallenge;
    [SerializeField] private UIScreen m_reminders;
    [SerializeField] private UIScreen m_credits;
    [SerializeField] private UIGDPRConsentOptionsScreen m_consentScreen;
    [SerializeField] private UILanguageSelect m_languageSelect;
    [SerializeField] private UIPachinko m_pachinko;
    [SerializeField] private UIPurchases m_purchases;
    [SerializeField] private UICharacterSelect m_characterSelect;
    [SerializeField] private UICustomize m_customize;
    [SerializeField] private UIScoreboard m_scoreboard;
    [SerializeField] private UIResults m_results;
    [SerializeField] private UIPause m_pause;
    [SerializeField] private UIDialog m_dialog;

    [Header("Renders")]
    [SerializeField] private SingleKongRender m_singleKongRender;
    [SerializeField] private SingleKongRender m_shopKongRender;
    [SerializeField] private SingleKongRender m_shopHatsRender;
    [SerializeField] private SingleKongRender m_shopCustomKongRender;
    [SerializeField] private RenderTexture m_screenieRenderTex;

    [Header("Coin tallies")]
    [SerializeField] private CoinTallyProps m_coinSpendProps;
    [SerializeField] private CoinTallyProps m_coinPurchaseTiming;
    [SerializeField] private CoinTallyProps m_coinTallyProps;

    [Header("Art")]
    [SerializeField] private Texture2D m_defaultPlayerPic;
    [SerializeField] private Sprite m_defaultEventIcon;
    [SerializeField] private Sprite m_customBacking;
    /// <summary>
    /// A full-screen overlay, active only while DoReviveFlash's fade runs.
    /// </summary>
    [SerializeField] private CanvasGroup m_reviveFlash;

    /// <summary>
    /// Seconds for the fade from 0 to 1 started by DoInitialFade.
    /// </summary>
    [SerializeField] private float m_initialFadeTime = 0.5f;
    [SerializeField] private float m_reviveFlashTime = 0.5f;
    /// <summary>
    /// Seconds from the results appearing to the new-best and star effects.
    /// </summary>
    [SerializeField] private float m_challengeAwardDelay = 0.5f;
    /// <summary>
    /// How long results stay after the awards when no star is awarded. With the defaults, onDone
    /// runs 0.5 + 2.5 = 3 seconds after ShowChallengeResults, or 0.5 + 7 = 7.5 with a star.
    /// </summary>
    [SerializeField] private float m_challengeResultsTime = 2.5f;
    /// <summary>
    /// Long enough for the star to fly down to the challenge screen.
    /// </summary>
    [SerializeField] private float m_challengeStarTime = 7f;

    private CanvasGroup m_group;
    private bool m_inMenus;
    /// <summary>
    /// Held from ShowChallengeResults until ChallengeResultsDone; a second ShowChallengeResults
    /// before then replaces it.
    /// </summary>
    private Action m_challengeResultsDone;
    /// <summary>
    /// The value m_inMenus had when the shop first opened, restored by OnPurchasesClosed.
    /// </summary>
    private bool m_inMenusBeforePurchases;

    #region Properties

    public UIDialog Dialog { get { return m_dialog; } }
    public UITitle Title { get { return m_title; } }
    public UIChallenge ChallengeTitle { get { return m_challengeTitle; } }
    public UIOptions Options { get { return m_options; } }
    public UIInGame InGame { get { return m_inGame; } }
    public UIInGameChallenge InGameChallenge { get { return m_inGameChallenge; } }
    public UIScreen Reminders { get { return m_reminders; } }
    public UIScreen Credits { get { return m_credits; } }
    public UIGDPRConsentOptionsScreen ConsentScreen { get { return m_consentScreen; } }
    public UILanguageSelect LanguageSelect { get { return m_languageSelect; } }
    public UIPachinko Pachinko { get { return m_pachinko; } }
    public UIPurchases Purchases { get { return m_purchases; } }
    public UICharacterSelect CharacterSelect { get { return m_characterSelect; } }
    public UIScoreboard Scoreboard { get { return m_scoreboard; } }
    public UICustomize Customize { get { return m_customize; } }
    public SingleKongRender SingleKongRender { get { return m_singleKongRender; } }
    public SingleKongRender ShopKongRender { get { return m_shopKongRender; } }
    public SingleKongRender ShopHatsRender { get { return m_shopHatsRender; } }
    public SingleKongRender ShopCustomKongRender { get { return m_shopCustomKongRender; } }
    public Texture2D DefaultPlayerPic { get { return m_defaultPlayerPic; } }
    public Sprite DefaultEventIcon { get { return m_defaultEventIcon; } }
    public RenderTexture ScreenieRenderTex { get { return m_screenieRenderTex; } }
    public CoinTallyProps CoinSpendProps { get { return m_coinSpendProps; } }
    public CoinTallyProps CoinPurchaseTiming { get { return m_coinPurchaseTiming; } }
    public CoinTallyProps CoinTallyProps { get { return m_coinTallyProps; } }

    /// <summary>
    /// A menu covers the level: the game state does not update and the player can't sling.
    /// </summary>
    public bool InMenus
    {
        get { return m_inMenus; }
        set { m_inMenus = value; }
    }

    public bool IsDialogBlocking
    {
        // False when no dialog is assigned.
        get { return m_dialog.NotNull() && m_dialog.IsShowingDialog(); }
    }

    #endregion

    #region Start-up

    private void Awake()
    {
        m_group = GetComponent<CanvasGroup>();
        // Everything starts hidden, so nothing inside wakes before it is first shown.
        foreach (UIScreen screen in GetComponentsInChildren<UIScreen>(true))
        {
            screen.gameObject.SetActive(false);
        }
        // SetActive skips unassigned references, so any of these may be left empty in the prefab.
        SetActive(m_dialog, false);
        SetActive(m_singleKongRender, false);
        SetActive(m_shopKongRender, false);
        SetActive(m_shopHatsRender, false);
        SetActive(m_shopCustomKongRender, false);
        SetActive(m_reviveFlash, false);
    }

    public void Init()
    {
        m_inMenus = false;
        m_dialog.Init();
        m_title.Init();
        m_challengeTitle.Init();
        m_inGame.Init();
        // Only the alpha changes; interactable and blocksRaycasts keep their values.
        if (m_group.NotNull())
        {
            m_group.alpha = 0f;
        }
        Debug.Log("UI: initialised");
    }

    /// <summary>
    /// Fades the UI in once the splash screen has gone.
    /// </summary>
    public void DoInitialFade()
    {
        if (m_group.NotNull())
        {
            // Tweens from the current alpha, 0 after Init, to 1.
            LeanTween.alphaCanvas(m_group, 1f, m_initialFadeTime);
        }
    }

    private static void SetActive(Component component, bool active)
    {
        if (component.NotNull())
        {
            component.gameObject.SetActive(active);
        }
    }

    #endregion

    private void Update()
    {
        if (m_dialog.NotNull())
        {
            m_dialog.UpdateDialogs();
            // Unity also reports the Android back key as Escape, so that key closes dialogs too.
            if (Input.GetKeyDown(KeyCode.Escape) && m_dialog.IsShowingDialog())
            {
                PressDialogBackButton();
            }
        }
    }

    private void PressDialogBackButton()
    {
        // Only active children are searched, and the first interactable back button in hierarchy
        // order is clicked.
        foreach (UIButton button in m_dialog.GetComponentsInChildren<UIButton>())
        {
            if (button.IsBackButton && button.interactable)
            {
                button.onClick.Invoke();
                return;
            }
        }
    }

    #region Screens

    /// <summary>
    /// Hides from, calls onComplete, then shows to unless onComplete has shown it (the title, after
    /// its heading-to-title set-up).
    /// </summary>
    public void SwitchScreen(UIScreen from, UIScreen to, Action onComplete = null)
    {
        // When from and to are the same screen, it is neither hidden nor shown again.
        if (from.NotNull() && from != to)
        {
            from.Hide();
        }
        PlayWhooshSound();
        if (onComplete != null)
        {
            onComplete();
        }
        // Skipped when to is already showing, for example because onComplete showed it.
        if (to.NotNull() && !to.IsShowing())
        {
            to.Show();
        }
    }

    public void ToTitle()
    {
        ToTitle(false);
    }

    /// <summary>
    /// Back to the title: every other screen goes, and the normal game starts over on the title,
    /// as the lucky sling's title when one is due.
    /// </summary>
    internal void ToTitle(bool fromCharacterSelect)
    {
        HideAllScreensBut(m_title);
        m_inMenus = false;
        Game.State.SetCustomMode(false);

        // Character select keeps the lucky sling's title it was opened from.
        bool luckySling = Game.HasGameInitialised && ((fromCharacterSelect && Game.State.PrizeWheelMode) || Game.Offers.IsPrizeWheelTime()) && !Game.LiveEvents.IsFrenzyActive();

        // luckySling is worked out before the state switch, so it reads the prize-wheel mode of
        // the state being left. For example, returning from character select while already in
        // prize-wheel mode keeps the lucky sling's title even after the offer's time has ended. A
        // running frenzy always prevents it.
        Game.State.SwitchState(GameStateNormalGame.ID);
        if (luckySling)
        {
            Game.State.SetPrizeWheelMode(true);
            Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.FIRST_PRIZE_WHEEL);
            Sound.Play(SoundDefines.PRIZE_WHEEL_SPAWN);
        }
        if (fromCharacterSelect)
        {
            Game.State.SetComingFromCharacterSelect();
        }

        // The mode is set before OnHeadingToTitle and Show, so the title sets itself up and
        // appears in the right mode.
        m_title.SetPrizeWheelMode(luckySling);
        m_title.OnHeadingToTitle();
        m_title.Show();
        m_title.SetupChallengeLight();
        // The tutorial shows until the main tutorial event has been registered.
        m_title.ShowTutorial(!Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.MAIN_TUTORIAL));
    }

    private void HideAllScreensBut(UIScreen keep)
    {
        // Includes inactive and nested screens; only active ones are hidden, through their own
        // Hide.
        foreach (UIScreen screen in GetComponentsInChildren<UIScreen>(true))
        {
            if (screen != keep && screen.gameObject.activeSelf)
            {
                screen.Hide();
            }
        }
        // Screens nested inside the kept title are deactivated directly instead of through Hide,
        // since the title itself stays up.
        if (m_title.NotNull())
        {
            foreach (UIScreen inner in m_title.GetComponentsInChildren<UIScreen>(true))
            {
                if (inner != m_title && inner.gameObject.activeSelf)
                {
                    inner.gameObject.SetActive(false);
                }
            }
        }
    }

    public void ToCharacterSelect()
    {
        // Set before the switch, so the level stops updating and slinging stops while characters
        // are browsed.
        m_inMenus = true;
        SwitchScreen(m_title, m_characterSelect);
        m_scoreboard.Hide();
        // The camera moves only when the level provides a character-select target.
        if (Game.Level.CamTargetCharSelect.NotNull())
        {
            Game.Camera.SetTarget(Game.Level.CamTargetCharSelect, false);
        }
    }

    /// <summary>
    /// Leaves character select for the title, where the selected character is brought on.
    /// </summary>
    internal void CloseCharacterSelect()
    {
        m_characterSelect.Hide();
        // The level's character-select session is released before ToTitle runs with
        // fromCharacterSelect set.
        Game.Level.CharSelect.ReleaseSession();
        PlayWhooshOutSound();
        ToTitle(true);
    }

    internal void ShowCustomize(CharacterTemplate character)
    {
        // This bypasses SwitchScreen, so character select is hidden and the whoosh played here
        // directly.
        m_characterSelect.Hide();
        m_customize.Open(character);
        Game.State.SetCustomMode(true);
        PlayWhooshSound();
    }

    internal void CloseCustomize()
    {
        Game.State.SetCustomMode(false);
        SwitchScreen(m_customize, m_characterSelect);
    }

    /// <summary>
    /// After the title has switched to the pachinko screen: into the prize machine.
    /// </summary>
    public void ToPachinkoChangeover()
    {
        // Hides the scoreboard, marks pachinko as seen, then switches the game state.
        m_inMenus = false;
        m_scoreboard.Hide();
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.SEEN_PACHINKO);
        Game.State.SwitchState(GameStatePachinko.ID);
    }

    public void ShowPurchases(bool instant, UIScreen returnTo)
    {
        // Saved only on the first open, so reopening the shop while it shows does not overwrite
        // the saved value with true.
        if (!m_purchases.IsShowing())
        {
            m_inMenusBeforePurchases = m_inMenus;
        }
        m_inMenus = true;
        // A null returnTo falls back to the title.
        m_purchases.Open(returnTo.NotNull() ? returnTo : m_title, instant);
    }

    public void ShowPurchasesFromChallengeScreen(bool instant)
    {
        ShowPurchases(instant, m_challengeTitle);
    }

    /// <summary>
    /// The shop has gone: back to the screen it was opened over.
    /// </summary>
    internal void OnPurchasesClosed(UIScreen returnTo)
    {
        m_inMenus = m_inMenusBeforePurchases;
        if (returnTo == m_challengeTitle)
        {
            // The challenge screen's items are restored before it is shown again.
            m_challengeTitle.ShowItemsAfterIAPScreen();
        }
        if (returnTo.NotNull() && !returnTo.IsShowing())
        {
            returnTo.Show();
        }
        if (returnTo == m_title)
        {
            // Tallies the title's coins after the shop, so any coins bought are counted up.
            m_title.TallyCoins(Game.Inventory.TotalCoins);
        }
    }

    public void EnableTitleButtons()
    {
        m_title.EnableButtons();
    }

    #endregion

    #region Runs

    /// <summary>
    /// A session has started: the HUD of its mode replaces the title screens.
    /// </summary>
    internal void OnSessionStarted()
    {
        // Both normal and daily-challenge runs use the normal camera offset.
        if (Game.State.InNormalGameState || Game.State.DailyChallengeMode)
        {
            Game.Camera.SetupPassageOffset(GameCamera.OffsetType.NORMAL, false);
        }
        if (Game.State.InNormalGameState)
        {
            m_title.Hide();
            m_inGame.InitSession();
            m_scoreboard.InitSessionNormal();
            ShowInGame();
        }
        else if (Game.State.DailyChallengeMode)
        {
            m_challengeTitle.Hide();
            m_challengeResults.Hide();
            m_inGameChallenge.Show();
        }
    }

    public void ShowInGame()
    {
        m_title.Hide();
        m_results.Hide();
        m_pause.Hide();
        m_inGame.Show();
    }

    public void ShowResults()
    {
        m_title.Hide();
        m_inGame.Hide();
        m_pause.Hide();
        m_scoreboard.Hide();
        m_results.Show();
    }

    public void ShowPachinkoResults()
    {
        // The run is ended before the pachinko results appear.
        Game.State.OnRunEnded();
        m_pachinko.ShowResults();
    }

    /// <summary>
    /// The daily challenge's finish: its results, then the star and new best once the challenge
    /// has counted the time; onDone runs when the results are over.
    /// </summary>
    internal void ShowChallengeResults(Action onDone)
    {
        m_inGameChallenge.Hide();
        m_challengeResults.Show();
        m_challengeResults.PulseTimer();
        m_challengeResultsDone = onDone;
        LeanTween.delayedCall(m_challengeAwardDelay, ShowChallengeAwards);
    }

    private void ShowChallengeAwards()
    {
        // If the results were hidden in the meantime, for example by ShowChallengeScreen, nothing
        // more happens and onDone is not called.
        if (!m_challengeResults.IsShowing())
        {
            return;
        }
        if (Game.DailyChallengeManager.WasLastSubmittedScoreNewBest)
        {
            m_challengeResults.DoNewBest();
        }
        float showTime = m_challengeResultsTime;
        if (Game.DailyChallengeManager.NeedToAwardStar)
        {
            m_challengeResults.DoStarCollect();
            showTime = m_challengeStarTime;
        }
        LeanTween.delayedCall(showTime, ChallengeResultsDone);
    }

    private void ChallengeResultsDone()
    {
        Action onDone = m_challengeResultsDone;
        // Cleared before the call, so the callback runs once even if it starts a new results
        // sequence.
        m_challengeResultsDone = null;
        if (onDone != null)
        {
            onDone();
        }
    }

    /// <summary>
    /// Back to the daily challenge screen after a challenge run.
    /// </summary>
    internal void ShowChallengeScreen()
    {
        m_inGameChallenge.Hide();
        m_challengeResults.Hide();
        if (!m_challengeTitle.IsShowing())
        {
            m_challengeTitle.Show();
        }
    }

    public void ShowPauseScreen()
    {
        // Only asks the game to pause; the pause screen itself appears when SetPaused(true) is
        // called.
        Game.Instance.SetGamePaused(true);
    }

    public void SetPaused(bool paused)
    {
        if (paused)
        {
            m_pause.Show();
        }
        else
        {
            m_pause.Hide();
        }
    }

    public void DoReviveFlash()
    {
        if (m_reviveFlash.NotNull())
        {
            // Alpha is reset to 1 before the tween, so a flash started during another one begins
            // again from full.
            m_reviveFlash.gameObject.SetActive(true);
            m_reviveFlash.alpha = 1f;
            LeanTween.alphaCanvas(m_reviveFlash, 0f, m_reviveFlashTime).setOnComplete(HideReviveFlash);
        }
        Sound.Play(SoundDefines.CAMERA_FLASH);
    }

    private void HideReviveFlash()
    {
        // Called when the fade completes, so the overlay is inactive between flashes.
        if (m_reviveFlash.NotNull())
        {
            m_reviveFlash.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Sounds and art

    public void PlayWhooshSound()
    {
        Sound.Play(SoundDefines.MENU_WHOOSH);
    }

    public void PlayWhooshOutSound()
    {
        Sound.Play(SoundDefines.MENU_WHOOSH_OUT);
    }

    public void PlayBounceSound()
    {
        Sound.Play(SoundDefines.MENU_BOUNCE);
    }

    /// <summary>
    /// The backing sprite behind custom characters.
    /// </summary>
    public Sprite GetCustomBacking()
    {
        return m_customBacking;
    }

    #endregion
}
