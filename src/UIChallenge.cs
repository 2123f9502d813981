/*
 * Drives the daily-challenge screen: it darkens or reveals the challenge according to mode,
 * consent and connectivity, shows a countdown to rollover, keeps the leaderboard updating, and
 * shows lives as hearts. m_displayedNumLives holds the life count last drawn. SetUpScreen and
 * SetupLives compare it with the manager's count to decide between redrawing the hearts directly
 * and running a lost-life animation. That animation is a chain of LeanTween callbacks:
 * InflateHeart, then PopHeart or LiveEventFreeHearts, then MoveHeartsBack, which ends in
 * SetupRefillButtons. Lives are refilled by spending coins or watching a rewarded video, and both
 * paths lead to DailyChallengeManager.ResetLives. Live-event, offer and ad callbacks update the
 * coin-multiplier label, the coin tally and the retry buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class UIChallenge : UIScreen
{
    [SerializeField] private CanvasGroup[] m_interactables;

    [SerializeField] private UILeaderboard m_leaderboard;

    [SerializeField] private ScrollRect m_leaderboardScroller;

    public UILeaderboard Leaderboard
    {
        get { return m_leaderboard; }
    }

    [SerializeField]
    private Image[] m_lives;

    [SerializeField]
    private RectTransform m_lifeHolder;

    [SerializeField]
    private Text m_livesText;

    [SerializeField]
    private Sprite m_heartFull;

    [SerializeField]
    private Sprite m_heartEmpty;

    private static Vector2 m_lifeHolderBigPos = new Vector2(-243, 161);

    private static Vector3 m_bigLifeScale = new Vector3(1.1f, 1.1f, 1);

    private static Vector3 m_originalLifeScale = new Vector3(0.8f, 0.8f, 1);

    [SerializeField]
    private UIButton m_retryCoinsButton;

    [SerializeField]
    private UIButton m_retryAdButton;

    [SerializeField]
    private GameObject m_livesPulse;

    [SerializeField]
    private UITallyText m_coins;

    [SerializeField]
    private AnimationCurve m_coinPulseAnimationCurve;

    [SerializeField]
    private Text m_timer;

    [SerializeField]
    private Text m_challengeName;

    [SerializeField]
    private Image m_starIndicator;

    [SerializeField]
    private CanvasGroup m_darkness;

    [SerializeField]
    private GameObject m_playerBlocker;

    [SerializeField]
    private RectTransform m_lowerDarkness;

    [SerializeField]
    private RectTransform m_noLivesDarkness;

    [SerializeField]
    private GameObject m_uiBlocker;

    [SerializeField]
    private GameObject m_videoIcon;

    [SerializeField]
    private GameObject m_videoLoadingIcon;

    [SerializeField]
    private Text m_coinMultiplierText;

    [SerializeField]
    private GameObject m_backgroundObjects;

    [SerializeField]
    private GameObject m_backButton;
    
    [SerializeField]
    private GameObject m_coinsHolder;
    
    [SerializeField]
    private GameObject m_livesHolder;

    private const float ADVERTISING_TIMEOUT_TIME_ANDROID = 5.0f;
    private const float ADVERTISING_TIMEOUT_TIME_iOS_LONG = 40.0f;
    private const float ADVERTISING_TIMEOUT_TIME_iOS_SHORT = 10.0f;

    private float m_AdvertisingTimeOutTimer;
    private bool m_AdvertisingWasStarted;
    private bool m_countUpCoins;

    /// <summary>
    /// Starts at MAX_LIVES until Init copies the manager's count; a value higher than the manager's
    /// current count means a life was lost since the hearts were last drawn.
    /// </summary>
    private int m_displayedNumLives = DailyChallengeManager.MAX_LIVES;
    /// <summary>
    /// Starting at 1 makes the first Update refresh the countdown at once; Update resets it to 0
    /// after each refresh, giving about one refresh per second.
    /// </summary>
    private float m_secondsTimer = 1.0f;
    /// <summary>
    /// Both builders are cleared and reused on every countdown refresh rather than recreated.
    /// </summary>
    private StringBuilder m_tempTimerText = new StringBuilder(128);
    private StringBuilder m_tempTimer = new StringBuilder(8);

    private void Awake()
    {
        Game.LiveEvents.OnLiveEventUpdated += OnEventUpdated;
        Game.Offers.OnOfferCompleted += OnOfferComplete;
    }

    public int NumLivesDisplayed
    {
        get { return m_displayedNumLives; }
    }

    /// <summary>
    /// The camera counts as settled when it is within 1 unit vertically of its start position; Show
    /// passes the result to SetupPassageOffset.
    /// </summary>
    private bool IsSettled()
    {
        return Mathf.Abs(Game.Camera.Position.y - Game.Camera.StartPos) < 1.0f;
    }

    public override void Show()
    {
        // Resetting to 0 keeps the countdown hidden, by the line below, for about a second after
        // showing, until Update's accumulator reaches 1 again.
        m_secondsTimer = 0.0f;
        base.Show();
        m_timer.gameObject.SetActive(false);
        Game.Level.ShowPassage(true);
        m_videoIcon.SetActive(true);
        m_videoLoadingIcon.SetActive(false);

        // While a run is in progress, only the base reveal and passage setup happen, and the
        // darkness and camera are left as they are.
        if (Game.State.IsPlaying)
        {
            return;
        }
        else if (!Game.DailyChallengeManager.NeedToAwardStar)
        {
            // When a star still has to be awarded, the camera offset is not set here; CollectStar
            // later retargets the camera to the level's start node.
            Game.Camera.SetupPassageOffset(GameCamera.OffsetType.LEFT, IsSettled());
        }

        // TurnOnDarkness(true) darkens the screen but leaves the player free to be grabbed, while
        // TurnOnDarkness() also blocks the player. If the challenge has not been seen, darkness
        // with the player blocked and UI input on is used only when consent allows it and the mode
        // is ready. If it has been seen, the screen is cleared only when the mode is ready and the
        // game is online.
        if (!Game.DailyChallengeManager.IsModeEnabled())
        {
            TurnOnDarkness(true);
        }
        else if (!Game.DailyChallengeManager.HasSeenChallenge())
        {
            if (Game.GDPRManager.IsUserInEU() && (Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.BELOW_16 || Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.UNREQUESTED))
            {
                TurnOnDarkness(true);//Means block them
            }
            else if (Game.DailyChallengeManager.IsModeReady())//Normal things
            {
                TurnOnDarkness();
                EnableUIInput();//Show start anything
            }
            else
            {
                TurnOnDarkness(true);
            }
        }
        else if (!Game.DailyChallengeManager.IsModeReady() || !Game.IsOnline())
        {
            TurnOnDarkness(true);
        }
        else
        {
            TurnOffDarkness();
        }
    }

    public void ShowItemsAfterIAPScreen()
    {
        m_backgroundObjects.SetActive(true);
        m_backButton.SetActive(true);
        m_coinsHolder.SetActive(true);
        m_livesHolder.SetActive(true);
    }

    public void HideItemsForIAPScreen()
    {
        // The items vanish after 0.2 seconds, while ShowItemsAfterIAPScreen restores the same four
        // objects immediately.
        LeanTween.delayedCall(0.2f, DelayedHideItems);
    }

    private void DelayedHideItems()
    {
        m_backgroundObjects.SetActive(false);
        m_backButton.SetActive(false);
        m_coinsHolder.SetActive(false);
        m_livesHolder.SetActive(false);
    }

    public override void Hide()
    {
        base.Hide();
        Game.Level.ShowPassage(false);
        // Re-enabling input here keeps the UI blocker from staying on into the next time the
        // screen is shown.
        EnableUIInput();

        // Drops any count-up that was flagged while the screen was inactive.
        m_countUpCoins = false;
    }

    private void Update()
    {
        //Only setup time remaining text when mode is actually ready
        if (Game.DailyChallengeManager.IsModeEnabled()
                && Game.DailyChallengeManager.IsModeReady()
                && Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.SEEN_DAILY_TUTORIAL))
        {
            // The throttle limits the timer-text formatting to about once per second instead of
            // once per frame.
            if (m_secondsTimer >= 1.0f)
            {
                m_timer.gameObject.SetActive(true);

                m_challengeName.gameObject.SetActive(true);

                m_tempTimer.Clear();
                m_tempTimerText.Clear();

                // Formats the time until rollover using the components from SECONDS up to HOURS,
                // then places it into the localised end-time template.
                ExtensionsStringBuilder.FormatTimer(m_tempTimer, Game.DailyChallengeManager.GetTimeTillRollover(), ExtensionsStringBuilder.TimerComponent.SECONDS, ExtensionsStringBuilder.TimerComponent.HOURS);
                m_tempTimerText.AppendFormat(StringTable.Localise(TermDefines.CHALLENGE_END_TIME), m_tempTimer);

                m_timer.text = m_tempTimerText.ToString();
                m_secondsTimer = 0.0f;
            }
        }
        else
        {
            m_timer.gameObject.SetActive(false);
        }

        // The accumulator keeps running while the mode is not ready, so it is already at 1 or more
        // when the mode becomes ready and the text appears at once.
        m_secondsTimer += Time.deltaTime;

        //Update the leaderboard
        m_leaderboard.UpdateLeaderboard();
    }

    public void ShowChallengeName()
    {
        m_challengeName.gameObject.SetActive(true);
        m_challengeName.text = Game.DailyChallengeManager.CurrentChallengeName;
    }

    public void SetUpScreen()
    {//Tally coins update
        // With no count-up pending, the counter is given the same target and start value, so it
        // shows the current total without animating.
        if (!m_countUpCoins)
        {
            m_coins.SetTargetValue(Game.Inventory.TotalCoins, Game.Inventory.TotalCoins);
        }

        ShowChallengeName();

        // The star indicator appears only when the mode is ready, today's challenge is complete
        // and no star award is still pending.
        m_starIndicator.gameObject.SetActive(Game.DailyChallengeManager.IsModeReady() && Game.DailyChallengeManager.IsCompleted() && !Game.DailyChallengeManager.NeedToAwardStar);
        m_leaderboard.ResetLeaderboardScroller();
        m_leaderboard.SetUpScreen(true);

        int numLives = Game.DailyChallengeManager.NumberOfLives;
        // Example: 3 hearts were shown and the manager now reports 2. The holder jumps to the big
        // position at double scale, and heart index 2, the one just lost, is moved to the end of
        // its siblings so it draws on top. A shown count of 0 never triggers this.
        if (m_displayedNumLives > 0 && m_displayedNumLives > numLives)//was alive last time. Crappy way of doing it. if user was at 3 lives left then died again
        {
            m_lifeHolder.anchoredPosition = m_lifeHolderBigPos;
            m_lifeHolder.localScale = new Vector3(2.0f, 2.0f, 1.0f);
            m_lives[numLives].transform.SetAsLastSibling();
        }
        else
        {
            m_lifeHolder.anchoredPosition = Vector3.zero;
            m_lifeHolder.localScale = Vector3.one;
        }
    }

    public void Init()
    {
        // Sets the baseline for lost-life detection, so the first SetupLives after Init draws the
        // hearts directly.
        m_displayedNumLives = Game.DailyChallengeManager.NumberOfLives;

        m_leaderboard.Init();

        m_retryCoinsButton.Init();

        m_retryAdButton.Init();

        // OnAdComplete is subscribed here, so rewarded-video results reach this screen only after
        // Init has run.
        Game.AdManager.OnRewardedVideoComplete += OnAdComplete;

        m_timer.gameObject.SetActive(false);
    }

    public void OnEnable()
    {
        // The ad state is cleared on each enable, because OnAdComplete ignores results that arrive
        // while the screen is inactive.
        m_AdvertisingWasStarted = false;
        m_AdvertisingTimeOutTimer = 0.0f;

        SetupCoinMultiplierIcon();
    }

    private void OnEventUpdated(bool onStartUp)
    {
        SetupCoinMultiplierIcon();
    }

    private void OnOfferComplete(bool success, OfferManager.OfferBase offer)
    {
        // Only successful offers during the "CHALLENGE" state matter. If the screen is visible,
        // the coins tally up now; otherwise the count-up is flagged, which makes SetUpScreen skip
        // snapping the counter.
        if (success && Game.State.CurrentStateID == "CHALLENGE")
        {
            if (gameObject.activeInHierarchy)
            {
                TallyCoins(Game.Inventory.TotalCoins);
            }
            else
            {
                m_countUpCoins = true;
            }
        }
    }

    /// <summary>
    /// For example, an active IAP_COIN_BONUS modifier of 2 shows "x2". The label is hidden when no
    /// event is live or the modifier is inactive.
    /// </summary>
    public void SetupCoinMultiplierIcon()
    {
        if (Game.LiveEvents.IsEventLive())
        {
            float modifierValue = 0;
            if (Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.IAP_COIN_BONUS, out modifierValue))
            {
                m_coinMultiplierText.gameObject.SetActive(true);
                m_coinMultiplierText.text = "x" + modifierValue.ToString();
            }
            else
            {
                m_coinMultiplierText.gameObject.SetActive(false);
            }
        }
        else
        {
            m_coinMultiplierText.gameObject.SetActive(false);
        }
    }

    public void SetupLives()
    {
        int numLives = Game.DailyChallengeManager.NumberOfLives;
        // The same lost-life test as SetUpScreen, which has already enlarged the holder, chooses
        // the animated path here; otherwise the hearts are drawn directly.
        if (m_displayedNumLives > 0 && m_displayedNumLives > numLives)//was alive last time. Crappy way of doing it. if user was at 3 lives left then died again
        {
            //Slight wait before bounced animation
            LeanTween.delayedCall(0.05f, InflateHeart);
        }
        else
        {
            // Hearts below the count are full and moved to the end of the sibling list, and the
            // rest are empty and moved to the front. Example with 3 hearts and 1 life: heart 0 is
            // full, and hearts 1 and 2 are empty and placed first.
            for (int i = 0; i < m_lives.Length; i++)
            {
                if (i < numLives)
                {
                    m_lives[i].sprite = m_heartFull;
                    m_lives[i].transform.SetAsLastSibling();
                }
                else
                {
                    m_lives[i].sprite = m_heartEmpty;
                    m_lives[i].transform.SetAsFirstSibling();
                }

                // Syncs the shown count to the manager's, so the next SetupLives or SetUpScreen
                // sees no loss.
                m_displayedNumLives = Game.DailyChallengeManager.NumberOfLives;
            }

            // The buttons are rebuilt at once on the direct path; the animated path reaches
            // SetupRefillButtons when MoveHeartsBack's tween completes.
            SetupRefillButtons();
        }
    }

    private void InflateHeart()
    {
        // The heart that inflates sits at the index equal to the current life count (after losing
        // 1 of 3, index 2), limited through ClampToCeiling(2).
        int lifeCount = Game.DailyChallengeManager.NumberOfLives.ClampToCeiling(2);
        Sound.Play(SoundDefines.CHALLENGE_LIFE_INFLATE);

        // Under the free-revive modifier, the inflated heart is kept and lives are refilled
        // instead of the heart popping.
        if (Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.DAILY_CHALLENGE_FREE_REVIVE))
        {
            LeanTween.scale(m_lives[lifeCount].gameObject, m_bigLifeScale, 0.6f).setOnComplete(LiveEventFreeHearts).setEase(LeanTweenType.easeOutQuart);
        }
        else
        {
            LeanTween.scale(m_lives[lifeCount].gameObject, m_bigLifeScale, 0.6f).setOnComplete(PopHeart).setEase(LeanTweenType.easeOutQuart);
        }
    }

    private void PopHeart()
    {
        int lifeCount = Game.DailyChallengeManager.NumberOfLives.ClampToCeiling(2);
        // The lost heart is emptied and returned to normal scale, and the heart below it is moved
        // to the end of its siblings so it draws on top.
        m_lives[lifeCount].sprite = m_heartEmpty;
        m_lives[lifeCount].gameObject.transform.localScale = m_originalLifeScale;
        m_lives[(lifeCount - 1).ClampToFloor(0)].transform.SetAsLastSibling();
        Sound.Play(SoundDefines.CHALLENGE_LIFE_POP);

        Game.Entities.SpawnParticle(ParticleDefines.CHALLENGE_LIFE_POP, m_lives[lifeCount].transform.position);

        // Recording the new count makes the next comparison see no further loss.
        m_displayedNumLives = lifeCount;

        //Slight wait before starting to move things back down
        LeanTween.delayedCall(0.3f, MoveHeartsBack);
    }

    /// <summary>
    /// A free-revive version of PopHeart: the heart keeps its sprite, a different sound plays, and
    /// after the move-back is scheduled the manager's lives are reset.
    /// </summary>
    private void LiveEventFreeHearts()
    {
        int lifeCount = Game.DailyChallengeManager.NumberOfLives.ClampToCeiling(2);
        m_lives[lifeCount].gameObject.transform.localScale = m_originalLifeScale;
        m_lives[(lifeCount - 1).ClampToFloor(0)].transform.SetAsLastSibling();
        Sound.Play("revivePress");

        //Add extra particles
        Game.Entities.SpawnParticle(ParticleDefines.CHALLENGE_LIFE_POP, m_lives[lifeCount].transform.position);

        m_displayedNumLives = lifeCount;

        //Slight wait before starting to move things back down
        LeanTween.delayedCall(0.3f, MoveHeartsBack);

        Game.DailyChallengeManager.ResetLives();
    }

    private void MoveHeartsBack()
    {
        // The holder tweens back to the origin and to scale 1 over 0.6 seconds, and
        // SetupRefillButtons runs when the move finishes. The player respawns after 0.3 seconds,
        // while the holder is still moving.
        float timeToTake = 0.6f;
        LeanTween.move(m_lifeHolder, Vector2.zero, timeToTake).setOnComplete(SetupRefillButtons).setEase(LeanTweenType.easeInOutCubic);
        LeanTween.scale(m_lifeHolder, Vector2.one, timeToTake).setEase(LeanTweenType.easeInOutCubic);
        Sound.Play("menuWhooshOut");
        //HIde player now hidden off screen so we can resurrect
        LeanTween.delayedCall(timeToTake - 0.3f, Game.State.GetState<GameStateDailyChallenge>().RespawnPlayer);

        // With no lives left, the star-off sound plays just as the move back finishes.
        if (Game.DailyChallengeManager.NumberOfLives == 0)
        {
            LeanTween.delayedCall(timeToTake, PlayStarOffSound);
        }
    }

    private void PlayStarOffSound()
    {
        Sound.Play(SoundDefines.DAILY_STAR_OFF);
    }

    private void SetupRefillButtons()
    {
        // If lives remain or the mode is not ready, the normal label shows and the retry buttons
        // are disabled. If the mode is ready with no lives, the refill label, pulse and no-lives
        // darkness show and the buttons are enabled.
        if (Game.DailyChallengeManager.NumberOfLives > 0 || !Game.DailyChallengeManager.IsModeReady())
        {
            EnableRetryButtons(false);
            m_livesText.SetLocalisionTerm(TermDefines.CHALLENGE_LIVES);
            m_livesPulse.SetActive(false);
            m_noLivesDarkness.gameObject.SetActive(false);
        }
        else
        {
            EnableRetryButtons(true);
            m_livesText.SetLocalisionTerm(TermDefines.CHALLENGE_REFILL);
            m_livesPulse.SetActive(true);
            m_noLivesDarkness.gameObject.SetActive(true);
        }

        // Both flags stay false while lives remain, so both retry holders are hidden. With no
        // lives, the ad holder shows only if a rewarded video is ready. The coin holder shows if
        // no video is ready or if all non-rare characters are unlocked.
        bool hasAdsLeftToday = false;
        bool shouldDisableAds = false;

        //If out of lives, check if out of ads too
        if (Game.DailyChallengeManager.IsModeReady())
        {
            if (Game.DailyChallengeManager.NumberOfLives <= 0)
            {
                if (Game.Inventory.UnlockedCharacters.Count >= Game.Inventory.TotalCharactersNonRare)
                {
                    shouldDisableAds = true;
                }

                if (Game.AdManager.IsReadyToShowRewardedVideo("RewardedVideo_DailyChallenge"))
                {
                    hasAdsLeftToday = true;
                    m_retryAdButton.EnableButton();
                }
                else
                {
                    shouldDisableAds = true;
                }
            }

            // The parent objects are toggled rather than the buttons, and only when the mode is
            // ready; otherwise the holders keep their previous visibility.
            m_retryAdButton.transform.parent.gameObject.SetActive(hasAdsLeftToday);
            m_retryCoinsButton.transform.parent.gameObject.SetActive(shouldDisableAds);
        }
    }

    private void EnableRetryButtons(bool value = true)
    {
        if (value)
        {
            m_retryCoinsButton.EnableButton();
            m_retryAdButton.EnableButton();
            // Enabling the buttons also swaps the loading spinner back to the video icon.
            m_videoLoadingIcon.SetActive(false);
            m_videoIcon.SetActive(true);
        }
        else
        {
            m_retryCoinsButton.DisableButton();
            m_retryAdButton.DisableButton();
        }
    }

    public void OnRetryCoins()
    {
        // A revive costs 25 coins. The counter counts down from the pre-spend total, and
        // ResetLives is passed as the tally's callback, so the refill is tied to a tally actually
        // starting.
        if (Game.Inventory.TotalCoins >= 25)
        {
            Game.Inventory.SpendCoins(25);

            m_coins.SetTargetValue(Game.Inventory.TotalCoins, Game.Inventory.TotalCoinsPrev);
            if (m_coins.NeedsToTally())
            {
                m_coins.StartTally(Game.UI.CoinSpendProps, Game.DailyChallengeManager.ResetLives);
            }

            // The buttons stay disabled until SetupRefillButtons enables them again.
            EnableRetryButtons(false);
        }
        else
        {
            InsufficientFunds();
        }
    }

    private void InsufficientFunds()
    {
        // With too few coins, the entry point is tracked, the purchases screen opens, and this
        // screen's items are hidden 0.2 seconds later.
        TeltaVanAnalytics.TrackIAPEntryPoint("CHALLENGE_COIN_REVIVE");
        
        Sound.Play("uiGank");
        Game.UI.ShowPurchasesFromChallengeScreen(false);

        HideItemsForIAPScreen();
    }

    public void OnRetryAd()
    {
        // Nothing happens unless a video is ready. Otherwise the icon switches to loading, and the
        // outcome arrives later through OnAdComplete.
        if (Game.AdManager.IsReadyToShowRewardedVideo("RewardedVideo_DailyChallenge"))
        {
            m_videoIcon.SetActive(false);
            m_videoLoadingIcon.SetActive(true);
            EnableRetryButtons(false);//Don't flash button
            m_AdvertisingWasStarted = true;
            Game.AdManager.ShowRewardedVideo("RewardedVideo_DailyChallenge");
        }
    }

    private void OnAdComplete(bool success)
    {
        // Results that arrive while the screen is inactive are dropped, and
        // m_AdvertisingWasStarted then stays set until OnEnable clears it.
        if (gameObject.activeInHierarchy)
        {
            if (success)
            {
                Game.DailyChallengeManager.ResetLives();
                if (gameObject.activeInHierarchy)
                {//Reset loading icon back if ui screen is still active
                    m_videoLoadingIcon.SetActive(false);
                    m_videoIcon.SetActive(true);
                }
            }
            else
            {
                // When the video fails, rebuilding the buttons re-enables them and restores the
                // video icon if the player is still out of lives.
                SetupRefillButtons();
            }
            m_AdvertisingWasStarted = false;
        }
    }

    public void ResetLives()
    {
        // Syncing before SetupLives means its comparison sees no loss and takes the direct path,
        // which redraws the hearts and refill buttons.
        m_displayedNumLives = Game.DailyChallengeManager.NumberOfLives;

        if (gameObject.activeInHierarchy)
        {
            SetupLives();
            Sound.Play(SoundDefines.DAILY_STAR_ON);
        }
    }

    public void OnBack()
    {
        Game.UI.SwitchScreen(this, Game.UI.Title, Game.UI.ToTitle);
    }

    internal void OnChallengeRollover()
    {
        // On rollover while the screen is visible, the lives are resynced, the screen and buttons
        // are rebuilt, and Show reruns to pick the darkness again. A flash particle is then
        // spawned at the camera's x and y with z set to 1.
        if (gameObject.activeInHierarchy)
        {
            m_displayedNumLives = Game.DailyChallengeManager.NumberOfLives;
            SetUpScreen();
            SetupRefillButtons();
            Show();
            Game.Entities.SpawnParticle(ParticleDefines.ROLLOVER_FLASH, new Vector3(Game.Camera.Position.x, Game.Camera.Position.y, 1));
        }
    }

    public Vector3 GetStarIndicatorPosition()
    {
        return m_starIndicator.transform.position;
    }

    internal void CollectStar()
    {
        m_starIndicator.gameObject.SetActive(true);
        Game.Entities.SpawnParticle(ParticleDefines.DAILY_STAR_SMALL, m_starIndicator.transform.position);
        // The profile's star is awarded half a second after the indicator appears, and the camera
        // is returned to the level's start node.
        LeanTween.delayedCall(0.5f, Leaderboard.PlayerProfile.AwardStar);

        Game.Camera.ResetMinHeight();
        Game.Camera.SetTarget(Game.Level.GetStartNode().Transform, false);
    }

    public void ShowDarkness()
    {
        // The fade starts from transparent only when the overlay was hidden; if it is already
        // visible, it fades from its current alpha.
        if (!m_darkness.gameObject.activeSelf)
        {
            m_darkness.alpha = 0;
        }
        m_darkness.gameObject.SetActive(true);
        LeanTween.alphaCanvas(m_darkness, 1.0f, 0.5f);
    }

    public void HideDarkness()
    {
        // Once the fade completes, TurnOffDarkness deactivates the overlay.
        LeanTween.alphaCanvas(m_darkness, 0.0f, 0.5f).setOnComplete(TurnOffDarkness);

        Game.Camera.SetupPassageOffset(GameCamera.OffsetType.LEFT, false);
    }

    /// <summary>
    /// With allowPlayerGrabbing, the player blocker is off and the lower darkness is moved to y
    /// -500. Without it, the blocker is on, the lower darkness sits at y -274, and a player who is
    /// touching is respawned with UI input enabled. In both cases the overlay shows at full alpha
    /// with no fade.
    /// </summary>
    public void TurnOnDarkness(bool allowPlayerGrabbing = false)
    {
        if (allowPlayerGrabbing)
        {
            m_playerBlocker.SetActive(false);
            m_lowerDarkness.anchoredPosition = new Vector2(0, -500);
        }
        else
        {
            m_playerBlocker.SetActive(true);
            //Fix for being dead in same spot but have no lives and current mode is now locked
            if (Game.Player != null && Game.Player.Touching)
            {//Detonate spring we are touching
                EnableUIInput();
                Game.State.GetState<GameStateDailyChallenge>().RespawnPlayer();
            }
            m_lowerDarkness.anchoredPosition = new Vector2(0, -274);
        }
        
        m_darkness.alpha = 1;
        m_darkness.gameObject.SetActive(true);
    }

    public void TurnOffDarkness()
    {
        m_darkness.gameObject.SetActive(false);
    }

    public void TallyCoins(int newTotal)
    {
        // Only the target value is given, unlike OnRetryCoins, which also passes the previous
        // total.
        m_coins.SetTargetValue(newTotal);
        if (m_coins.NeedsToTally())
        {
            m_coins.StartTally(Game.UI.CoinPurchaseTiming);
        }
    }

    /// <summary>
    /// Here the default allows player grabbing, the opposite of TurnOnDarkness's default.
    /// </summary>
    internal void ShowLockedInfo(bool allowPlayerGrabbing = true)
    {
        m_challengeName.text = StringTable.Localise("GAME/LOCKED");
        TurnOnDarkness(allowPlayerGrabbing);
    }

    internal void ShowTutorial()
    {
        m_challengeName.text = StringTable.Localise("GAME/CHALLENGE_HOW_TO_PLAY");
        m_timer.gameObject.SetActive(false);
        // Syncing the shown count keeps a later SetupLives from playing the lost-life animation.
        m_displayedNumLives = Game.DailyChallengeManager.NumberOfLives;
        TurnOnDarkness(false);
    }

    public void EnableUIInput()
    {
        SetInteractable(true);
    }

    public void DisableUIInput()
    {
        SetInteractable(false);
    }

    public void SetInteractable(bool value)
    {
        // The blocker's active state is the inverse of interactability.
        m_uiBlocker.SetActive(!value);
    }

    /// <summary>
    /// The screen counts as not interactable while either the UI blocker or the darkness overlay is
    /// active in the hierarchy.
    /// </summary>
    public bool IsInteractable()
    {
        bool response = true;
        if (m_uiBlocker.activeInHierarchy || m_darkness.gameObject.activeInHierarchy)
        {
            response = false;
        }

        return response;
    }

    internal void ShowError()
    {
        m_challengeName.gameObject.SetActive(true);
        m_challengeName.text = StringTable.Localise("GAME/BUY_FAIL_TITLE");
    }

    internal void ShowWait()
    {
        m_challengeName.gameObject.SetActive(true);
        m_challengeName.text = StringTable.Localise("GAME/PLEASE_WAIT");
    }
}
