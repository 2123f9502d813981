/*
 * Drives the title menu screen. Init subscribes handlers to language, offer, theme, live-event,
 * login and currency events, and those handlers refresh the coin tally, power-up counters, event
 * button, collectible count and logos. Show and Hide adjust the camera passage offset.
 * OnTitleSettled sets up the prize and event buttons, then picks at most one interstitial or
 * prompt through the priority chain in HandlePrompts. A frenzy event replaces the normal buttons
 * and runs a Ready, Set, Go countdown chained through LeanTween delayed calls. Flags such as
 * m_countUpCoins, m_buttonsActivated and the previous pachinko states carry decisions from one
 * call to the next.
 */
using UnityEngine;
using UnityEngine.UI;
using ProtoAPIDefines;
using System;
using P31RestKit;

// this is hooked up to all buttons and the static stuff on the menu screen
public class UITitle : UIScreen
{
	[SerializeField] private UIButton m_options;
	[SerializeField] private RectTransform m_charactersHolder;
	[SerializeField] private UIButton m_prizes;
	[SerializeField] private UIButton m_characters;
	[SerializeField] private UIButton m_purchases;
	[SerializeField] private UIButton m_hatCycle;
	[SerializeField] private UIButton m_gameServices;
	[SerializeField] private UIButton m_gameCircle;
	[SerializeField] private UIScreen m_gameServicesScreen;
	[SerializeField] private UIButton m_gameCenter;
	[SerializeField] private UITallyText m_coins;
	[SerializeField] private UIButtonFlash m_prizeGlow;
	[SerializeField] private UIButtonFlash m_characterGlow;
	[SerializeField] private UIButtonFlash m_hatGlow;
	[SerializeField] private GameObject m_buttons;
	[SerializeField] private CanvasGroup m_challengeButton;
	[SerializeField] private Text m_newPrizes;
	[SerializeField] private GameObject m_newPrizesTimer;
	[SerializeField] private GameObject m_tutorial;
	[SerializeField] private GameObject m_charactersDisabled;
	[SerializeField] private GameObject m_prizesDisabled;
	[SerializeField] private Image m_logoMain;
	[SerializeField] private Image m_logoSubtitle;
	[SerializeField] private GameObject m_logoPrizeWheel;
	[SerializeField] private Image m_logoPrizeWheelSprite;
	[SerializeField] private GameObject m_logoSuperSling;
	[SerializeField] private Slider m_headStartToggle;
	[SerializeField] private Text m_superSlingCount;
	[SerializeField] private ParticleSystem m_superSlingParticleEffect;
	[SerializeField] private GameObject m_logoRevive;
	[SerializeField] private Text m_reviveCount;
	[SerializeField] private ParticleSystem m_reviveParticleEffect;
	[SerializeField] private UIButton m_eventButton;
	[SerializeField] private GameObject m_eventNotification;
	[SerializeField] private Image m_collectable;
	[SerializeField] private Image m_collectableShadow;
	[SerializeField] private Text m_collectableCount;
	[SerializeField] private GameObject m_frenzyHolder;
	[SerializeField] private Text m_frenzyCountdown;
	[SerializeField] private Text m_frenzyTitle;
	[SerializeField] private GameObject m_frenzyTimer;
	[SerializeField] private Image m_frenzyIcon;
	[SerializeField] private Image m_frenzyIconShadow;
	[SerializeField] private GameObject m_frenzyInputBlocker;
	/// <summary>
	/// All arrows flash together at a 0.5 second interval in EnableFrenzyArrows(true) and stop
	/// together in EnableFrenzyArrows(false).
	/// </summary>
	[SerializeField] private UIArrows[] m_frenzyArrows;
	[SerializeField] private GameObject m_newsNotification;
	[SerializeField] private UIArrows m_characterSelectArrows;
	[SerializeField] private GameObject m_challengeIndicator;
	[SerializeField] private Image m_challengeIndicatorSprite;
	[SerializeField] private Text m_challengeText;
	[SerializeField] private Sprite m_challengeIndicatorOn;
	[SerializeField] private Sprite m_challengeIndicatorOff;
	[SerializeField] private Texture2D m_seasonalPromptImage;
	[SerializeField] private GameObject m_challengeEffects;
	[SerializeField] private UIAlphaPulse[] m_challengePulses;
	[SerializeField] private UITimeTillPrizeWheel m_prizeWheelTimer;
	[SerializeField] private GameObject m_storeSpecialsRolloverNotification;
	[SerializeField] private Text m_timerText;
	[SerializeField] private UIArrows m_prizeWheelArrows;
	[SerializeField] private GameObject m_pachinkoHint;
	[SerializeField] private GameObject m_nameGroup;
	[SerializeField] private GameObject m_hatButtonHolder;
	[SerializeField] private Text m_characterName;

	/// <summary>
	/// Records whether free pachinko was available on the previous SetUpPrizesButton call. A change
	/// from false to true restarts the prize glow instead of looping it.
	/// </summary>
	private bool m_hadFreePachinkoPrev;
	/// <summary>
	/// Holds affordability from the last time the afford branch of SetUpPrizesButton ran, and is
	/// seeded in Init. Like m_hadFreePachinkoPrev, it decides between StartGlow and LoopGlow.
	/// </summary>
	private bool m_canAffordPachinkoPrev;
	/// <summary>
	/// Set when coins were gained while away from the title. It makes Show and UpdateTotalCoins
	/// tally up from the previous total. TallyCoins clears it, and so does the end of
	/// OnTitleSettled.
	/// </summary>
	private bool m_countUpCoins;
	/// <summary>
	/// Result of the last SetupEventButtons call. EnableButtons makes the event button interactable
	/// only when this is true.
	/// </summary>
	private bool m_eventButtonActivated;
	/// <summary>
	/// Length in seconds of the Ready/Set/Go intro. Three one-second delayed calls are chained from
	/// DoFrenzyIntro, so the frenzy timer starts 3 s after the intro begins.
	/// </summary>
	private const float m_frenzyIntroTime = 3f;

	[SerializeField] private Text m_coinMultiplierText;

	private int m_titleSettleCounter;
	private const int FEEDBACK_INTERVAL = 50;

	[SerializeField] private string m_newPrizeEffect = "newPrizeEffect";
	[SerializeField] private string m_appearSound = "characterRollover";

	/// <summary>
	/// Starts true so that the first DisableButtons call, made by Init on a zero-session save,
	/// really turns the buttons off. EnableButtons and DisableButtons each act only when the flag
	/// differs from the state they set.
	/// </summary>
	private bool m_buttonsActivated = true;
	/// <summary>
	/// Counts down in Update. The first news check can come after about one second, then roughly
	/// once a second while the check's conditions hold.
	/// </summary>
	private float m_newsCheckTimer = 1f;

	public UIScreen GameServicesScreen                      { get { return m_gameServicesScreen; } }
	public UIArrows CharacterSelectArrows					{ get { return m_characterSelectArrows; } }
	public UIArrows PrizeWheelArrows                        { get { return m_prizeWheelArrows; } }
	public GameObject PachinkoHint 	                        { get { return m_pachinkoHint; } }
	public GameObject NameGroup 	                        { get { return m_nameGroup; } }
	public Text CharacterName 	                            { get { return m_characterName; } }
					
	/// <summary>
	/// Makes the next coin refresh animate from the previous total rather than jump to the new one.
	/// Used when coins arrive while the screen is inactive.
	/// </summary>
	public void SetCountUpCoins()
	{
		m_countUpCoins = true;
	}

	/// <summary>
	/// Must run before the screen is used. It subscribes every handler, seeds the pachinko
	/// affordability flag and applies the current theme at once, because OnThemeChanged otherwise
	/// runs only on the next change. A save with zero sessions starts with the menu buttons
	/// disabled. Otherwise EnableButtons is called, which changes nothing while m_buttonsActivated
	/// is still true.
	/// </summary>
	internal void Init()
	{
		StringTable.OnSetLanguage += OnSetLanguage;
		Game.Offers.OnNewPrizes += OnNewPrizes;
		m_canAffordPachinkoPrev = Game.Offers.CanAffordPachinko();
		Game.Offers.OnOfferCompleted += OnOfferComplete;
		m_pachinkoHint.SetActive(false);
		m_nameGroup.SetActive(false);
		Game.Inventory.OnThemeChangedAction += OnThemeChanged;
		OnThemeChanged(Game.Inventory.CurrentTheme);		
		Game.LiveEvents.OnLiveEventUpdated += OnEventUpdated;
		Game.LiveEvents.OnNewLiveEvent += OnNewEvent;
		Game.LiveEvents.OnEventOver += OnEventOver;     
		Game.GameServicesNative.OnLoginError += OnLoginError;
        Game.Inventory.OnCurrenciesUpdated += OnCurrenciesUpdated;
		m_collectable.sprite = Game.UI.DefaultEventIcon;
		m_collectableShadow.gameObject.SetActive(false);

		if((int)Game.Stats.GetStatPersistent("sessions") == 0)
		{
			DisableButtons(true);
		}
		else
		{
			EnableButtons();
		}
	}

	/// <summary>
	/// Shows a localised logo subtitle only for Japanese, simplified Chinese and traditional
	/// Chinese, accepting either case of the region tag. Every other language code hides it, and
	/// nothing happens when no subtitle image is assigned.
	/// </summary>
	private void OnSetLanguage(string langCode)
	{
		if(m_logoSubtitle != null)
		{
			switch(langCode)
			{
				case "ja":	m_logoSubtitle.gameObject.SetActive(true);
							m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.japaneseSubtitle);
						break;			
						
				case "zh":	m_logoSubtitle.gameObject.SetActive(true);
						m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.chineseSSubtitle);
						break;		
				
				case "zh-TW":
				case "zh-tw":
						m_logoSubtitle.gameObject.SetActive(true);
						m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.chineseTSubtitle);
						break;
				default: m_logoSubtitle.gameObject.SetActive(false);
						break;			
			}
		}
		
		
	}

    /// <summary>
    /// Any currency change refreshes the collectible count, the coin display and the power-up
    /// counters. While the title is showing, it also offers a pending cloud gift once the backend
    /// is connected.
    /// </summary>
    private void OnCurrenciesUpdated()
    {
        UpdateCollectableCount();
        UpdateTotalCoins();
        UpdateBonuses();

		if(IsShowing() && NeedsGiftPrompt())
		{
			ShowGiftPrompt();
		}
    }

	/// <summary>
	/// A prompt may open only when no dialog is up and either no player exists or the player sits
	/// on its start node. A prompt is therefore held back while the player is away from the start
	/// node.
	/// </summary>
	private static bool CanShowDialog()
	{
		return !Game.UI.Dialog.IsShowingDialog() && (Game.Player == null || Game.Player.IsOnStartNode());
	}

	/// <summary>
	/// A newly arriving event triggers its prompts only in normal mode and only when a dialog may
	/// be shown. For a frenzy event, the frenzy layout is then applied according to whether the
	/// frenzy is already active.
	/// </summary>
	private void OnNewEvent()
	{
		if(CanShowDialog() && Game.State.NormalMode)
		{
			Game.LiveEvents.TriggerEventPrompts(false);

			if (Game.LiveEvents.IsFrenzyEvent())
			{
				ShowFrenzy(Game.LiveEvents.IsFrenzyActive());
			}
		}
	}

	/// <summary>
	/// When an event ends, the timer label reverts to the lucky-sling prize wheel countdown, shown
	/// in seconds up to hours. The power-up counters are then refreshed, which replaces the
	/// infinity symbol with the real count if the infinite-boost modifier is no longer active.
	/// </summary>
	private void OnEventOver()
	{
		m_timerText.SetLocalisionTerm("GAME/LUCKY_SLING");
		m_prizeWheelTimer.SetCurrentTimerType(UITimerText.TIMER_TYPE.PRIZE_WHEEL, ExtensionsStringBuilder.TimerComponent.SECONDS, ExtensionsStringBuilder.TimerComponent.HOURS);
		UpdateBonuses();
	}

    /// <summary>
    /// Prompts and button setup happen only while the screen is showing, and prompts are skipped on
    /// the start-up update. The event icon, sticker colour, coin-bonus label and frenzy icon are
    /// updated even while the screen is hidden.
    /// </summary>
    private void OnEventUpdated(bool onStartUp)
    {
		if(IsShowing())
		{
			if(!onStartUp && CanShowDialog())
			{
				Game.LiveEvents.TriggerEventPrompts(false);
			}
			SetupEventButtons();
			UpdateEventNotification();
		}
		
		if(Game.LiveEvents.IsEventLive())
		{
			Sprite eventIcon = Game.LiveEvents.GetEventIcon();
			m_collectable.sprite = eventIcon;
			m_collectableShadow.gameObject.SetActive(true);
			m_collectableShadow.sprite = eventIcon;
			m_eventButton.SetStickerColor(Game.LiveEvents.GetEventColor());

			float coinMultiplier = 0;
			if (Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.IAP_COIN_BONUS, out coinMultiplier))
			{
				m_coinMultiplierText.gameObject.SetActive(true);
				// Shows the IAP coin bonus multiplier as text; a multiplier of 2, for example,
				// reads "x2".
				m_coinMultiplierText.text = "x" + coinMultiplier;
			}
			else
			{
				m_coinMultiplierText.gameObject.SetActive(false);
			}

			if(Game.LiveEvents.IsFrenzyActive())
			{
				m_frenzyIcon.sprite = eventIcon;
				m_frenzyIconShadow.sprite = eventIcon;
				Game.UI.Scoreboard.Hide();
			}
		}
		else
		{
			// Without a live event, this restores the default icon, the theme's subtle button
			// colour and a hidden multiplier label.
			m_collectable.sprite = Game.UI.DefaultEventIcon;
			m_collectableShadow.gameObject.SetActive(false);
			m_eventButton.SetStickerColor(Game.Inventory.CurrentTheme.GetButtonColor(ThemeTemplate.ButtonColorType.SUBTLE));
			m_coinMultiplierText.gameObject.SetActive(false);
		}

		UpdateCollectableCount();

		// The infinite boost modifier guarantees at least one head start in the inventory. It then
		// forces the head-start toggle, its saved setting and the level effect on, and shows the
		// infinity symbol instead of a count.
		if (Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.INFINITE_BOOST))
		{
			if (Game.Inventory.GetBonusCount(GameBonus.HEAD_START) == 0)
			{
				Game.Inventory.AwardNonCharacterPrize(NonCharacterPrizes.HEAD_START, 1);
			}

			m_logoSuperSling.gameObject.SetActive(true);
			m_headStartToggle.value = 1;
			Game.Inventory.SetHeadStartEnabled(true);
			Game.Level.HeadStartLevelEffect.StartEffect();
			m_superSlingCount.text = "GAME/INFINITY_SYMBOL".Localise();
		}
    }

	/// <summary>
	/// The announcement badge shows only when an announcement is pending and the game is in normal
	/// mode.
	/// </summary>
	public void UpdateEventNotification()
	{
		m_eventNotification.SetActive(Game.LiveEvents.NeedToShowAnnounce() && Game.State.NormalMode);
	}

    private void OnLoginError(string error)
    {
        // Inserts the error text into the localised message template with string.Format. The
        // dialog localises only the title and button, because the message is already localised
        // here.
        string errorMsg = string.Format("GAME/ERROR_LOGGING_IN_GPGS_MSG".Localise(), error);
        Game.UI.Dialog.ShowDialog("GAME/ERROR_LOGGING_IN_TITLE", errorMsg, OnLoginErrorButtonPress, "GAME/OK", localize: UIDialog.LocaliseFlags.TITLE | UIDialog.LocaliseFlags.BUTTONS, giftSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyHurt), topImage: UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.googlePlayLoginHelp).texture);
    }

    private void OnLoginErrorButtonPress(UIDialog.ButtonPressed button) { }

	/// <summary>
	/// Outside gameplay, the camera moves to the right-hand passage offset, with the settle flag
	/// taken from the current state. A pending count-up is started, and the frenzy layout is
	/// applied or cleared to match the live event.
	/// </summary>
	public override void Show()
	{
		base.Show();

		if(!Game.State.IsPlaying)
		{
			Game.Camera.SetupPassageOffset(GameCamera.OffsetType.RIGHT, Game.State.CurrentState.SettleConditionMet());
		}

		if(m_countUpCoins)
		{
			TallyCoins(Game.Inventory.TotalCoins);
		}

		ShowFrenzy(Game.LiveEvents.IsFrenzyActive());
	}

	/// <summary>
	/// Hides the passage and, outside gameplay, returns the camera to the normal offset.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		Game.Level.ShowPassage(false);

		if(!Game.State.IsPlaying)
		{
			Game.Camera.SetupPassageOffset(GameCamera.OffsetType.NORMAL, true);
		}
	}

	/// <summary>
	/// Replaces both the main logo and the lucky-sling logo with the new theme's loaded sprites.
	/// </summary>
	void OnThemeChanged(ThemeTemplate theme)
	{
		m_logoMain.sprite = theme.GetLoadedResources().m_logo;
		m_logoPrizeWheelSprite.sprite = theme.GetLoadedResources().m_logoLuckySling;
	}

	/// <summary>
	/// Only successful offers completed in the IN_GAME state count, and the four ad-reward coin
	/// offers are excluded. If the screen is active, the tally starts now; otherwise the count-up
	/// flag defers it to the next Show.
	/// </summary>
	void OnOfferComplete(bool success, OfferManager.OfferBase offer)
	{
		if(Game.State.CurrentStateID == "IN_GAME")
		{
			if(success && offer.Id != "coinsForAd"
				&& offer.Id != "moreCoinsForAd"
				&& offer.Id != "coinDoubleForAd"
				&& offer.Id != "coinTripleForAd")
			{
				if(gameObject.activeInHierarchy)
				{
					TallyCoins(Game.Inventory.TotalCoins);
				}
				else
				{
					SetCountUpCoins();
				}
			}
		}
	}

	/// <summary>
	/// Sets the new target and starts a tally with the purchase timing only when the display still
	/// differs from it. It then clears any pending count-up so the same tally isn't started again.
	/// </summary>
	public void TallyCoins(int newTotal)
	{
		m_coins.SetTargetValue(newTotal);
		if(m_coins.NeedsToTally())
		{
			m_coins.StartTally(Game.UI.CoinPurchaseTiming);
		}

		if(m_countUpCoins)
		{
			m_countUpCoins = false;
		}
	}

	/// <summary>
	/// Prepares the counters before the title settles: coins, prize label, power-ups, the
	/// head-start toggle from the saved setting, and the collectible count.
	/// </summary>
	public void OnHeadingToTitle()
	{
		UpdateTotalCoins();
		SetUpPrizesButtonPreSettle();
		UpdateBonuses();
		m_headStartToggle.value = Game.Inventory.IsHeadStartEnabled() ? 1 : 0;
        UpdateCollectableCount();
	}

    /// <summary>
    /// The counter's parent object is shown only when the event wants a count and the counter text
    /// is neither null nor empty.
    /// </summary>
    public void UpdateCollectableCount()
    {
		if(Game.LiveEvents.ShouldShowCollectibleCount())
		{
	        string count = Game.LiveEvents.GetCollectibleCounterText();
	        m_collectableCount.transform.parent.gameObject.SetActive(count.NotNullOrEmpty());
	        if(count.NotNullOrEmpty() && m_collectableCount != null)
	            m_collectableCount.text = count;
		}
		else
		{
			m_collectableCount.transform.parent.gameObject.SetActive(false);
		}
    }

	/// <summary>
	/// With a pending count-up, the target is paired with TotalCoinsPrev, for example
	/// TotalCoinsPrev 120 and TotalCoins 170 after a 50-coin purchase. Otherwise both values are
	/// TotalCoins, which leaves no difference between them to animate.
	/// </summary>
	private void UpdateTotalCoins()
	{
		
		if(m_countUpCoins)
		{
			m_coins.SetTargetValue(Game.Inventory.TotalCoins, Game.Inventory.TotalCoinsPrev);
		}
		else
		{
			m_coins.SetTargetValue(Game.Inventory.TotalCoins, Game.Inventory.TotalCoins);
		}
	}
	
	/// <summary>
	/// Plays the burst and the sound on the matching counter; any other bonus type does nothing.
	/// </summary>
	public void TriggerPowerupCounterEffect(GameBonus type)
	{
		if(type == GameBonus.AUTO_REVIVE)
		{
			m_reviveParticleEffect.Play();
			Sound.Play(SoundDefines.POWERUP_INCREMENT);
		}
		else if(type == GameBonus.HEAD_START)
		{
			m_superSlingParticleEffect.Play();
			Sound.Play(SoundDefines.POWERUP_INCREMENT);
		}
	}

	/// <summary>
	/// Under the infinite boost modifier, a missing head start is awarded and switched on, and the
	/// count text shows the infinity symbol. Otherwise the count text is rewritten only when it
	/// differs from the current count. The head-start logo follows the count, showing when it is
	/// above zero, except under infinite boost. The revive logo and its count show only when at
	/// least one revive is owned.
	/// </summary>
	private void UpdateBonuses()
	{
		int numHeadStarts = Game.Inventory.GetBonusCount(GameBonus.HEAD_START);
		if(m_superSlingCount.NotNull())
		{
			if (Game.LiveEvents.IsModifierActive( LiveEventManager.EventDefinition.EventModifierType.INFINITE_BOOST ))
			{
				if (Game.Inventory.GetBonusCount(GameBonus.HEAD_START) == 0)
				{
					Game.Inventory.AwardNonCharacterPrize(NonCharacterPrizes.HEAD_START, 1);
					m_logoSuperSling.gameObject.SetActive(true);
					m_headStartToggle.value = 1;
					Game.Inventory.SetHeadStartEnabled(true);
					Game.Level.HeadStartLevelEffect.StartEffect();
				}				
				m_superSlingCount.text =  "GAME/INFINITY_SYMBOL".Localise();
			}
			else if(m_superSlingCount.text != numHeadStarts.ToString())
			{
				m_superSlingCount.text = numHeadStarts.ToString();
			}			
		}

		if(m_logoSuperSling.NotNull() && !Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.INFINITE_BOOST))
		{
			m_logoSuperSling.gameObject.SetActive(numHeadStarts > 0);
		}

		if(m_logoRevive.NotNull())
		{
			if(Game.Inventory.GetBonusCount(GameBonus.AUTO_REVIVE) > 0)
			{
				m_logoRevive.SetActive(true);
				m_reviveCount.text = Game.Inventory.GetBonusCount(GameBonus.AUTO_REVIVE).ToString();
			}
			else
			{
				m_logoRevive.SetActive(false);
			}
		}
	}

	public void OnOptions()
	{
		// HideEntities is passed to the screen switch, so the level and the player are hidden
		// behind the options screen. Setting InMenus then stops OnTitleSettled from restarting the
		// head-start effect.
		Game.UI.SwitchScreen(this, Game.UI.Options, HideEntities);
		Game.UI.InMenus = true;
	}

	public void OnShowEvent()
	{
		Game.LiveEvents.TriggerEventPrompts(true);
	}

	/// <summary>
	/// Counterpart of HideEntities when leaving the menus. It shows the level and the head-start
	/// effect, clears InMenus, and shows the player if one exists.
	/// </summary>
	public void ShowEntities()
	{
		Game.Level.Show();
		Game.Level.HeadStartLevelEffect.StartEffect();
		Game.UI.InMenus = false;
		if(Game.Player.NotNull())
		{
			Game.Player.Show();
		}
	}

	private void HideEntities()
	{
		if(Game.Player)
		{
			Game.Player.Hide();
		}
		Game.Level.Hide();
		// Stops the effect at once instead of through StopEffect as the other paths do.
		Game.Level.HeadStartLevelEffect.StopEffectImmediately();
	}

	/// <summary>
	/// The event button is enabled only when the player is ready for events and the state is
	/// IN_GAME. A live non-frenzy event without the prize wheel time modifier switches the timer to
	/// the event-end countdown, in seconds up to days. Any other case shows the lucky-sling
	/// countdown, in seconds up to hours.
	/// </summary>
	public void SetupEventButtons()
	{
		if(Game.LiveEvents.IsPlayerReadyForEvents() && Game.State.CurrentStateID == "IN_GAME")
		{
			if(Game.LiveEvents.IsEventLive() && !Game.LiveEvents.IsFrenzyEvent() && !Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.PRIZE_WHEEL_TIME))
			{
				m_timerText.SetLocalisionTerm("GAME/LIVE_EVENT_ENDS");
				m_prizeWheelTimer.SetCurrentTimerType(UITimerText.TIMER_TYPE.EVENTS, ExtensionsStringBuilder.TimerComponent.SECONDS, ExtensionsStringBuilder.TimerComponent.DAYS);
			}
			else
			{
				m_timerText.SetLocalisionTerm("GAME/LUCKY_SLING");
				m_prizeWheelTimer.SetCurrentTimerType(UITimerText.TIMER_TYPE.PRIZE_WHEEL, ExtensionsStringBuilder.TimerComponent.SECONDS, ExtensionsStringBuilder.TimerComponent.HOURS);
			}
			m_eventButtonActivated = true;
		}
		else
		{
			m_eventButtonActivated = false;
		}

		if(m_eventButtonActivated)
		{
			m_eventButton.EnableButton();
		}
		else
		{
			m_eventButton.DisableButton();
		}
	}

	/// <summary>
	/// The hat button appears only outside a frenzy, and only when a player is present whose
	/// template has other hats.
	/// </summary>
	void SetupHatButton()
	{
		m_hatButtonHolder.SetActive(!Game.LiveEvents.IsFrenzyActive() && Game.Player != null && Game.Inventory.HasOtherHats(Game.Player.Template));
	}

    /// <summary>
    /// Switches between the normal and frenzy layouts. The countdown and the timer are always
    /// hidden here; DoFrenzyIntro and DoFrenzyStartTimer turn them on. Entering a frenzy moves the
    /// camera to the normal offset, forces the IN_GAME state if needed, flashes the arrows and
    /// stops the head-start effect.
    /// </summary>
    public void ShowFrenzy(bool isFrenzy)
    {
		m_buttons.SetActive(!isFrenzy);
		SetupHatButton();
		m_frenzyHolder.SetActive(isFrenzy);
		m_frenzyCountdown.gameObject.SetActive(false);
		m_frenzyTimer.SetActive(false);
		m_frenzyIcon.sprite = Game.LiveEvents.GetEventIcon();
		m_frenzyTitle.text = Game.LiveEvents.GetTitle();
		m_challengeIndicator.SetActive(!isFrenzy);
		Game.Level.ShowPassage(!isFrenzy);

		if(isFrenzy)
		{
			Game.Camera.SetupPassageOffset(GameCamera.OffsetType.NORMAL, false);

			if(Game.State.CurrentStateID != "IN_GAME")
			{
				Game.State.SwitchState("IN_GAME");
			}
			EnableFrenzyArrows(true);
			Game.Level.HeadStartLevelEffect.StopEffect();
		}
    }

	/// <summary>
	/// Applies the frenzy layout through Game.UI.Title.ShowFrenzy, then hides the service,
	/// challenge and hat controls and stills the arrows. Input stays blocked until Go. Ready runs
	/// at 0 s, Set at 1 s, Go at 2 s and the timer at 3 s, which matches m_frenzyIntroTime.
	/// </summary>
	public void DoFrenzyIntro()
    {
        Game.UI.Title.ShowFrenzy(true);
        m_gameServices.transform.parent.gameObject.SetActive(false);
        m_challengeIndicator.SetActive(false);
		m_hatButtonHolder.SetActive(false);
		EnableFrenzyArrows(false);

		DoFrenzyReady();
        m_frenzyInputBlocker.SetActive(true);

        m_frenzyCountdown.gameObject.SetActive(true);
        m_frenzyCountdown.text = "GAME/READY".Localise();
        Game.LiveEvents.SetFrenzyStart();
    }

    private void DoFrenzyReady()
    {
        // Each step pops the label from a scale of 1.2 back to 1 over one second and schedules the
        // next step one second later.
        LeanTween.scale(m_frenzyCountdown.gameObject, Vector3.one, 1).setFrom(new Vector3(1.2f, 1.2f, 1));
        Sound.Play("uiPachinkoNoPrize");
        LeanTween.delayedCall(1, DoFrenzySet);
    }

    private void DoFrenzySet()
    {
        LeanTween.scale(m_frenzyCountdown.gameObject, Vector3.one, 1).setFrom(new Vector3(1.2f, 1.2f, 1));
        m_frenzyCountdown.text = "GAME/SET".Localise();
        Sound.Play("uiPachinkoNoPrize");
        LeanTween.delayedCall(1, DoFrenzyGo);
    }

    private void DoFrenzyGo()
    {
        LeanTween.scale(m_frenzyCountdown.gameObject, Vector3.one, 1).setFrom(new Vector3(1.2f, 1.2f, 1));
        m_frenzyCountdown.text = "GAME/GO".Localise();
        Sound.Play("whistle");
        // On Go, input is unblocked and the arrows start flashing, one second before the frenzy
        // timer is reset.
        m_frenzyInputBlocker.SetActive(false);
		EnableFrenzyArrows(true);
		Game.MusicManager.PlayMusic("songMain");
        LeanTween.delayedCall(1, DoFrenzyStartTimer);
    }

    /// <summary>
    /// Resets the event's frenzy timer and swaps the countdown label for the timer display.
    /// </summary>
    public void DoFrenzyStartTimer()
    {
        Game.LiveEvents.ResetFrenzyTimer();
        m_frenzyCountdown.gameObject.SetActive(false);
        m_frenzyTimer.SetActive(true);
    }

	private void EnableFrenzyArrows(bool animate)
	{
		if(animate)
		{
			for (int i = 0; i < m_frenzyArrows.Length; ++i)
			{
				m_frenzyArrows[i].StartFlashing(0.5f);
			}
		}
		else
		{
			for(int i = 0; i < m_frenzyArrows.Length; ++i)
			{
				m_frenzyArrows[i].StopFlashing();
			}
		}
	}

    internal float GetFrenzyIntroTime()
    {
        return m_frenzyIntroTime;
    }

	/// <summary>
	/// Does nothing while a frenzy is active. The order matters. Button visibility comes first.
	/// Next comes either the after-lucky-sling interstitial or, in normal mode, one prompt. Then
	/// come the hints, the coin tally, the rate-us dialog, the scoreboard, the character name, the
	/// buttons, ad preparation and a save.
	/// </summary>
	public void OnTitleSettled()
	{
		if(Game.LiveEvents.IsFrenzyActive())
			return;

		SetUpPrizesButton();
		SetupEventButtons();
		
		if(Game.Player.NotNull())
		{
			Game.Player.OverrideDisposition();
		}
		// The characters button needs more than one unlocked character; with exactly one, the
		// disabled placeholder shows instead.
		m_characters.transform.parent.gameObject.SetActive(Game.Inventory.UnlockedCharacters.Count > 1);
		m_charactersDisabled.SetActive(Game.Inventory.UnlockedCharacters.Count == 1);
		// The prizes button stays disabled until the first prize wheel tutorial event is
		// registered.
		bool unlockedPrizes = Game.Save.FirstTimeEvents.IsTutorialEventRegistered("firstPrizeWheel");
		m_prizes.transform.parent.gameObject.SetActive(unlockedPrizes);
		m_prizesDisabled.SetActive(!unlockedPrizes);

		// When the player comes from the lucky sling, static ads are allowed for a non-spender, no
		// event intro is pending and an interstitial is loaded, the ad replaces every prompt for
		// this settle.
		if(Game.State.IsComingFromLuckySling() 
			&& (AdsDefines.ReadyToShowStaticAds() && ShouldShowInterstitials())
			&& !Game.LiveEvents.NeedToShowIntro()
			&& Game.AdManager.IsReadyToShowInterstitial("Interstitial_AfterLuckySling")
			)
		{
			Game.AdManager.ShowInterstitial("Interstitial_AfterLuckySling");
		}
		else if(Game.State.NormalMode)
		{
			HandlePrompts(unlockedPrizes);
		}

		LeanTween.delayedCall(0.2f, m_characterGlow.CheckHint);
		LeanTween.delayedCall(0.2f, m_hatGlow.CheckHint);

		// Starts any coin tally still pending from OnHeadingToTitle. It uses the regular tally
		// timing rather than the purchase timing that TallyCoins uses.
		if(m_coins.NeedsToTally())
		{
			m_coins.StartTally(Game.UI.CoinTallyProps);
		}

		Game.UI.CharacterSelect.Hide();
		Game.Level.CharSelect.ReleaseSession();

		// The rate-us dialog needs no other open dialog, a connection, and a player that is
		// attached but not grabbed. It also needs a saved status of REMIND and a passing native
		// timing check.
		if(!Game.UI.Dialog.IsShowingDialog() && Game.IsOnline() && Game.Player.NotNull() 
			&& Game.Player.IsAttached && !Game.Player.IsGrabbed 
			&& Game.Save.GetIntValue(GameSave.KeyInt.RATE_US_STATUS) == (int)DialogResult.REMIND 
			&& NativeUtils.IsTimeForRateUs())
		{
			NativeUtils.ShowRateAppDialog(Game.Instance.RateUsStrings);
		}

		// The scoreboard stays hidden on a first run with zero sessions.
		if(Game.Stats.GetStatPersistent("sessions") > 0)
		{
			Game.UI.Scoreboard.Show();
		}

		SetCharacterName();

		// The count-up request is used up here, so a deferred tally covers only one return to the
		// title.
		m_countUpCoins = false;

		if(Game.DailyChallengeManager.IsModeAccessible() && !Game.LiveEvents.IsFrenzyActive())
		{
			Game.Camera.SetCollisionMainTitle();
		}

		UpdateEventNotification();
		if(!Game.UI.InMenus)
		{
			Game.Level.HeadStartLevelEffect.StartEffect();
		}

		// The buttons return only when there is no player or the player isn't being grabbed.
		if (  (Game.Player == null) || (Game.Player.IsGrabbed == false) )
		{
			EnableButtons();
		}

		// Prepares an interstitial in advance when the after-lucky-sling ad isn't loaded yet and
		// it is prize wheel time.
		if(ShouldShowInterstitials() && !Game.AdManager.IsReadyToShowInterstitial("Interstitial_AfterLuckySling") && Game.Offers.IsPrizeWheelTime())
		{
			Game.AdManager.PrepareInterstitial();
		}

		GoogleSaveManager.SaveIfNeccessary();

		m_titleSettleCounter++;
	}

	/// <summary>
	/// The indicator shows only when challenge mode is accessible outside a frenzy. Its light, text
	/// colour, effects and pulses show the ready look only when the mode is enabled, ready and not
	/// yet completed.
	/// </summary>
	public void SetupChallengeLight()
	{
		if(Game.DailyChallengeManager.IsModeAccessible() && !Game.LiveEvents.IsFrenzyActive())
		{
			m_challengeIndicator.SetActive(true);
			bool challengeReady = Game.DailyChallengeManager.IsModeEnabled() && Game.DailyChallengeManager.IsModeReady() && !Game.DailyChallengeManager.IsCompleted();
			m_challengeIndicatorSprite.sprite = challengeReady ? m_challengeIndicatorOn : m_challengeIndicatorOff;
			m_challengeText.color = challengeReady ? Color.white : UIDefines.CHALLENGE_DISABLED;
			m_challengeEffects.SetActive(challengeReady);
			for(int i = 0; i < m_challengePulses.Length; ++i)
			{
				m_challengePulses[i].enabled = challengeReady;
			}
		}
		else
		{
			m_challengeIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// Chooses at most one hint or prompt per settle, in priority order. The pachinko hint wins
	/// while the prize button is shown and pachinko hasn't been seen. Otherwise an open dialog
	/// stops everything, and each later branch is tried only when every earlier one fails. An event
	/// prompt call that returns true ends the chain. Several prompts record a tutorial event when
	/// shown or answered, so they appear once.
	/// </summary>
	private void HandlePrompts(bool showPrizeButton)
	{
		if(showPrizeButton && !Game.Save.FirstTimeEvents.IsTutorialEventRegistered("seenPachinko"))
		{
			m_pachinkoHint.SetActive(true);
		}
		else
		{
			m_pachinkoHint.SetActive(false);

			// check if we need to show the event popup
			if (Game.UI.Dialog.IsShowingDialog())
			{
				return;
			}
			else if(NeedsCustomizePrompt())
			{
				ShowCustomizePrompt();
			}
			else if(Game.LiveEvents.TriggerEventPrompts(false))
			{
				return;
			}
			else if(Game.State.IsComingFromLuckySling() && NeedsNotificationsRequest() && Game.Offers.SupportsNotifications())
			{
				ShowNotificationsRequest();
			}
			else if(Game.Backend.IsTimeForAgeConsentPrompt())
			{
				ShowAgeConsentScreen();
			}
			else if(Game.Backend.IsTimeForFirstLoginPrompt() && !Game.GDPRManager.IsUserInEU())
			{
				Game.Backend.DoFirstLogin();
			}
			else if(BackendManager.ShouldShowStarfishKong && NeedsStarfishPromo())
			{
				ShowStarfishPromo();
			}
			else if(NeedsGiftPrompt())
			{
				ShowGiftPrompt();
			}
			else if(NeedsReplayPrompt())
			{
				ShowReplaysPrompt();
			}
			else if(NeedsBundlePrompt())
			{
				ShowBundlePrompt();
			}
			else if(NeedsThemeBundlePrompt())
			{
				ShowThemeBundlePrompt();
			}
			else if(NeedsShareTheMealPrompt())
			{
				ShowShareTheMealPrompt();
			}
			else if(NeedsSharetheMealThankYouPrompt())
			{
				ShowShareTheMealThankYouPrompt();
			}
			else if(Game.Inventory.NeedsPachinkoSpecialPrompt())
			{
				ShowPachinkoSpecialPrompt();
			}
			else if(Game.Instance.News.IsImportantNewNews())
			{
				ShowNews();
			}
			else if(!Game.State.IsComingFromCharacterSelect() 
				&& ShouldShowInterstitials()
				&& NeedsInterstitialAd()
				&& Game.AdManager.IsReadyToShowInterstitial("Interstitial_MainMenu"))
			{
				Game.AdManager.ShowInterstitial("Interstitial_MainMenu");
			}
			else if(!Game.State.IsComingFromCharacterSelect() 
				&& ShouldShowInterstitials()
				&& NeedsInterstitialAd()
				&& !Game.AdManager.IsReadyToShowInterstitial("Interstitial_MainMenu"))
			{
				//Ad is not ready, sorry :)
			}
		}
	}

    /// <summary>
    /// A gift is offered only when one is pending and the backend is connected.
    /// </summary>
    private static bool NeedsGiftPrompt()
    {
        return (Game.Inventory.GetPendingGift() != null && Game.Backend.IsConnected());
    }

	/// <summary>
	/// Once the starfish character is unlocked, the promo appears a single time, because
	/// ShowStarfishPromo registers the event before showing the dialog.
	/// </summary>
	bool NeedsStarfishPromo()
	{
		return Game.Inventory.IsCharacterUnlocked("starfish", false) && !Game.Save.FirstTimeEvents.IsTutorialEventRegistered("starfishPromoPrompt");
	}

	void ShowStarfishPromo()
	{
		Game.Save.FirstTimeEvents.RegisterTutorialEvent("starfishPromoPrompt");
		Game.UI.Dialog.ShowDialogFishPromo(null, null, OnPressFishPromoButton, TermDefines.NEWS_CHECK_IT, "GAME/BACK", UIDialog.LocaliseFlags.ALL);
	}

	void OnPressFishPromoButton(UIDialog.ButtonPressed button)
	{
		Debug.Log("Fish promo Button Pressed : " + button);
		// Only the first button opens the promo page and records the click; the back button just
		// closes the dialog.
		if (button == UIDialog.ButtonPressed.BUTTON_0)
		{
			TeltaVanAnalytics.PostStarfishCrossPromoClick(TeltaVanAnalytics.STARFISH_MOREINFO_LOCATION.unlockPrompt);
			NativeUtils.OpenUrl("http://promo.example/starfish", "http://promo.example/starfish");
		}
	}

    private void ShowGiftPrompt()
    {
        // Reads the pending gift again so its description is current; when no gift is pending,
        // nothing is shown.
        var giftInfo = Game.Inventory.GetPendingGift();
        if (giftInfo != null)
        {
            Game.UI.Dialog.ShowDialogOk("GAME/CLOUD_INV_GIFT_TITLE", giftInfo.GetDescription(), OnAcknowledgeGift, UIDialog.LocaliseFlags.TITLE | UIDialog.LocaliseFlags.BUTTONS);
        }
    }

    /// <summary>
    /// Applies the gift on any button, then refreshes the counters the gift may change.
    /// </summary>
    private void OnAcknowledgeGift(UIDialog.ButtonPressed obj)
    {
        Game.Inventory.ApplyCloudGift();
        UpdateBonuses();
        UpdateTotalCoins();

    }

	private void ShowPachinkoSpecialPrompt()
	{
		Game.UI.Dialog.ShowDialogOk(PachinkoSpecialDefines.SPECIAL_PACHINKO_PROMPT_TITLE, PachinkoSpecialDefines.SPECIAL_PACHINKO_PROMPT_MSG, OnSpecialPachinkoPromptMsgOk, UIDialog.LocaliseFlags.ALL, UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyCurious));
	}

	/// <summary>
	/// News with a url gets a second button that follows the link; news without one shows only OK.
	/// A sticker is added only when the news names one.
	/// </summary>
	private void ShowNews()
	{
		NewsClient.NewsUpdate.LocalNews news = Game.Instance.News.GetNews();

		Sprite sticker = null;
		if(Game.Instance.News.GetSticker().NotNull())
		{
			sticker = UIResourceTextures.GetKongSprite(Game.Instance.News.GetSticker());
		}

		if (news.url.NotNullOrEmpty())
		{
			Game.UI.Dialog.ShowDialog(TermDefines.NEWS_TITLE.Localise(), news.txt, OnNewsPromptWithLink, TermDefines.NEWS_CHECK_IT, "GAME/OK",
				localize: UIDialog.LocaliseFlags.BUTTONS, giftSprite: sticker, topImage: Game.Instance.News.NewsImage);
		}
		else
		{
			Game.UI.Dialog.ShowDialog(TermDefines.NEWS_TITLE.Localise(), news.txt, OnNewsPromptWithNoLink, "GAME/OK",
				localize: UIDialog.LocaliseFlags.BUTTONS, giftSprite: sticker, topImage: Game.Instance.News.NewsImage);
		}
	}

	private void OnNewsPromptWithNoLink(UIDialog.ButtonPressed obj)
	{
		Game.Instance.News.Acknowledge();
	}

	/// <summary>
	/// Only the first button follows the link, while every button calls Acknowledge.
	/// </summary>
	private void OnNewsPromptWithLink(UIDialog.ButtonPressed obj)
	{
		switch(obj)
		{
			case UIDialog.ButtonPressed.BUTTON_0:
			ExecuteNewsLink();
			break;
			
			case UIDialog.ButtonPressed.BUTTON_1:
			break;
			
			case UIDialog.ButtonPressed.BUTTON_2:
			break;
		}
		Game.Instance.News.Acknowledge();
	}

	/// <summary>
	/// Handles "sling:" links inside the game by splitting the rest of the url at dots. For
	/// example, "sling:setTheme.beach" gives ["setTheme", "beach"] and sets that theme if it is
	/// unlocked, and any later segments are ignored. "sling:openPurchases" opens the purchases
	/// screen, and unknown commands do nothing. Every other url goes to the native opener along
	/// with url2.
	/// </summary>
	private static void ExecuteNewsLink()
	{
		NewsClient.NewsUpdate.LocalNews news = Game.Instance.News.GetNews();
		if(news.url.NotNullOrEmpty())
		{
			//Are we doing a special internal sling protocol?
			if(news.url.StartsWith("sling:"))
			{
				string[] info = news.url.Substring("sling:".Length).Split('.');

				if(info.Length > 0)
				{
					switch(info[0])
					{
						case "setTheme":
							if(info.Length > 1 && Game.Inventory.IsThemeUnlocked(info[1], false))
							{
								Game.Inventory.SetTheme(info[1], null);			
							}
							break;

						case "openPurchases":
							TeltaVanAnalytics.TrackIAPEntryPoint("NEWS_POST");
							Game.UI.ShowPurchases(false, Game.UI.Title);
							break;
					}
					
				}

			}
			else
			{
				NativeUtils.OpenUrl(news.url, news.url2);
			}
		}
	}

	private void OnSpecialPachinkoPromptMsgOk(UIDialog.ButtonPressed button)
	{
		Game.Save.FirstTimeEvents.RegisterTutorialEvent("pachinkoSpecial");
	}

	/// <summary>
	/// An interstitial is due only outside prize wheel mode, only after a lucky sling or with a
	/// contiguous session count above zero, and only when more than one minute has passed since the
	/// last ad closed. For example, 45 s gives 0.75 minutes and fails.
	/// </summary>
	private static bool NeedsInterstitialAd()
	{
		return !Game.State.PrizeWheelMode && 
		(Game.State.IsComingFromLuckySling() || (Game.Stats.GetStatPersistent("sessionsContiguous") > 0))
		&& (Game.AdManager.GetTimeSinceLastAdClose().TotalMinutes > 1);
	}

	/// <summary>
	/// Static ads must be ready, and the player must not count as a spender.
	/// </summary>
	private bool ShouldShowInterstitials()
	{
		return AdsDefines.ReadyToShowStaticAds() && AdsDefines.IsNotASpender();
	}

	private void ShowReplaysPrompt()
	{
		Game.UI.Dialog.ShowDialog("GAME/REPLAYS", "GAME/REPLAY_PROMPT_MSG", OnReplayRequestDialog, "GAME/REPLAY_PROMPT_ENABLE", "GAME/NOT_NOW");
	}

	private void OnReplayRequestDialog(UIDialog.ButtonPressed button)
	{
		if(button == UIDialog.ButtonPressed.BUTTON_0)
		{
			Replays.SetReplaysEnabled(true);
		}

        Game.Save.FirstTimeEvents.RegisterTutorialEvent("replaysPrompt");
    }

	/// <summary>
	/// Replays are suggested once, from session 10 onward, when recording is available but switched
	/// off.
	/// </summary>
	private bool NeedsReplayPrompt()
	{
		return Replays.IsRecordingAvailable() && !Replays.IsGameplayRecordingEnabled() && !Game.Save.FirstTimeEvents.IsTutorialEventRegistered("replaysPrompt") && (Game.Stats.GetStatPersistent("sessions") >= 10);
	}

	private bool NeedsCustomizePrompt()
	{
		return Game.CustomCharacters.NeedToDoCustomIntro();
	}

	/// <summary>
	/// The bundle prompt needs the magic orb character locked, the prompt not yet seen, more than
	/// one contiguous session, at least seven unlocked characters and more than one prize refresh.
	/// </summary>
	private bool NeedsBundlePrompt()
	{
		return !Game.Inventory.IsCharacterUnlocked("magicOrb", true)
			&& !Game.Save.FirstTimeEvents.IsTutorialEventRegistered("bundlePrompt")
			&& (Game.Stats.GetStatPersistent("sessionsContiguous") > 1)
			&& Game.Inventory.UnlockedCharacters.Count >= 7
			&& (Game.Stats.GetStatPersistent("prizeRefreshCount") > 1);
	}

	/// <summary>
	/// The earth bundle prompt and its thank-you share the backend flag and differ only in whether
	/// the earth character is unlocked. Each records its own tutorial event when answered, so each
	/// shows once.
	/// </summary>
	private bool NeedsShareTheMealPrompt()
	{
		return BackendManager.ShouldShowEarthKong && !Game.Inventory.IsCharacterUnlocked("earth", true) && !Game.Save.FirstTimeEvents.IsTutorialEventRegistered("shareTheMealPrompt");
	}

	private bool NeedsSharetheMealThankYouPrompt()
	{
		return BackendManager.ShouldShowEarthKong && Game.Inventory.IsCharacterUnlocked("earth", true) && !Game.Save.FirstTimeEvents.IsTutorialEventRegistered("shareTheMealThanksPrompt");
	}

	private bool NeedsThemeBundlePrompt()
	{
		// Needs more than three contiguous sessions and more than three prize refreshes, 25 or
		// more sessions, a valid theme bundle offer, and the prompt not yet seen.
		return !Game.Save.FirstTimeEvents.IsTutorialEventRegistered("themeBundlePrompt")
			&& (Game.Stats.GetStatPersistent("sessionsContiguous") > 3)
			&& (Game.Stats.GetStatPersistent("prizeRefreshCount") > 3)
			&& (Game.Stats.GetStatPersistent("sessions") >= 25)
			&& Game.Offers.GetThemeBundle().IsOfferValid();
	}

	private void ShowCustomizePrompt()
	{
		Game.UI.Dialog.ShowDialog("GAME/CUSTOMIZE_INTRO_HINT_TITLE", "GAME/CUSTOMIZE_INTRO_HINT_1", OnCustomizePromptDialog, "GAME/CHECK_IT_OUT", giftSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyCurious));
	}

	private void ShowBundlePrompt()
	{
		// The prompt shows only when a random bundle exists; the bundle itself isn't used any
		// further here.
		OfferManager.OfferBundle offer = Game.Offers.GetRandomBundle();
		
		if(offer != null)
		{
			Game.UI.Dialog.ShowDialog( "GAME/MAGIC_ORB_COMBO",
									   "GAME/BUNDLE_PROMPT_MSG",
									   OnBundlePromptDialog,
									   "GAME/CHECK_IT_OUT", giftSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly));
		}
	}

	private void ShowShareTheMealPrompt()
	{
		OfferManager.OfferBundle offer = Game.Offers.GetEarthBundle();
		
		if(offer != null)
		{
			Game.UI.Dialog.ShowDialog( "GAME/EARTH_COMBO",
									   "GAME/EARTH_COMBO_MESSAGE_GOOGLE",
									   OnEarthBundlePromptDialog,
									   "GAME/CHECK_IT_OUT", giftSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerShareTheMeal));
		}
	}

	private void ShowShareTheMealThankYouPrompt()
	{
		OfferManager.OfferBundle offer = Game.Offers.GetEarthBundle();
		
		if(offer != null)
		{
			Game.UI.Dialog.ShowDialog( "GAME/EARTH_COMBO",
									   "GAME/EARTH_COMBO_THANKS",
									   OnEarthBundleThankYouPromptDialog,
									   "GAME/OK", giftSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerShareTheMeal));
		}
	}

	private void ShowThemeBundlePrompt()
	{
		OfferManager.ThemeOffer offer = Game.Offers.GetThemeBundle();

		if(offer != null)
		{
			Game.UI.Dialog.ShowDialog("THEME/BUNDLE"
					, "THEME/BUNDLE_PROMPT_MSG"
					, OnThemeBundlePromptDialog
					, "GAME/CHECK_IT_OUT", giftSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly));
		}
	}

	private void ShowAgeConsentScreen()
	{
		Game.UI.Dialog.ShowFeatureConsentScreen("GAME/GDPR_CONFIRM_AGE", null, null, null, null, dialogSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly));
	}

	/// <summary>
	/// The prompt is recorded on any button; only the first button jumps to character select at the
	/// theme bundle.
	/// </summary>
	private void OnThemeBundlePromptDialog(UIDialog.ButtonPressed button)
	{
		Game.Save.FirstTimeEvents.RegisterTutorialEvent("themeBundlePrompt");
		if(button == UIDialog.ButtonPressed.BUTTON_0)
		{
			Game.UI.CharacterSelect.SetSkipToThemeBundle();
			Game.UI.ToCharacterSelect();
		}
	}

	/// <summary>
	/// The prompt is recorded on any answer; the first button opens character select with the
	/// skip-to-premium flag set.
	/// </summary>
	private void OnBundlePromptDialog(UIDialog.ButtonPressed button)
	{
		Game.Save.FirstTimeEvents.RegisterTutorialEvent("bundlePrompt");
		if(button == UIDialog.ButtonPressed.BUTTON_0)
		{
			Game.Level.CharSelect.SetSkipToPremium(true);
			Game.UI.ToCharacterSelect();
		}
	}

	private void OnEarthBundlePromptDialog(UIDialog.ButtonPressed button)
	{
		Game.Save.FirstTimeEvents.RegisterTutorialEvent("shareTheMealPrompt");
		if(button == UIDialog.ButtonPressed.BUTTON_0)
		{
			Game.Level.CharSelect.SetSkipToEarthBundle(true);
			Game.UI.ToCharacterSelect();
		}
	}

	private void OnEarthBundleThankYouPromptDialog(UIDialog.ButtonPressed button)
	{
		Game.Save.FirstTimeEvents.RegisterTutorialEvent("shareTheMealThanksPrompt");
	}

	/// <summary>
	/// This prompt records no tutorial event, so NeedsCustomizePrompt alone decides whether it
	/// comes back.
	/// </summary>
	private void OnCustomizePromptDialog(UIDialog.ButtonPressed button)
	{
		if(button == UIDialog.ButtonPressed.BUTTON_0)
		{
			Game.Level.CharSelect.SetSkipToCustom(true);
			Game.UI.ToCharacterSelect();
		}
	}

	private void OnPressedFeedback(UIDialog.ButtonPressed button)
	{
		if(button == UIDialog.ButtonPressed.BUTTON_0)
		{
			Game.OpenFeedbackPage();
		}
	}

	public void OnShowGameServices()
	{
		m_gameServicesScreen.Show();
	}

	public void OnClickedCharacterSelect()
	{
		Game.UI.ToCharacterSelect();
	}
	
	/// <summary>
	/// Each frame, once the news timer runs out, the news check runs if the game is in normal mode,
	/// ready, and the player is on its start node. Important news then opens a dialog unless one is
	/// already up; otherwise the badge tracks whether any news is new. The timer is reset only when
	/// that check runs. The store specials badge is set every frame once at least one session has
	/// passed.
	/// </summary>
	void Update()
	{
		m_newsCheckTimer -= Time.deltaTime;
		if(m_newsCheckTimer < 0 && Game.State.NormalMode && Game.State.IsReady && Game.Player.NotNull() && Game.Player.IsOnStartNode() && m_newsNotification.NotNull())
		{
			m_newsCheckTimer = 1.0f;

			if(Game.Instance.News.IsImportantNewNews() && !Game.UI.Dialog.IsShowingDialog())
			{
				ShowNews();
			}
			else
			{
				m_newsNotification.SetActive(Game.Instance.News.IsNewNews());
			}
		}

		if(Game.Offers.StoreSpecials.NeedsRolloverAck() && (int)Game.Stats.GetStatPersistent("sessions") >= 1)
		{
			m_storeSpecialsRolloverNotification.SetActive(true);
		}
		else
		{
			m_storeSpecialsRolloverNotification.SetActive(false);
		}
	}

	/// <summary>
	/// A custom character shows its stored name directly; any other character uses the localisation
	/// term of its display name. The hat button is checked again because it depends on the current
	/// player.
	/// </summary>
	public void SetCharacterName()
	{
		if(Game.Player != null)
		{
			m_nameGroup.SetActive(true);
			if(Game.Player.Template.IsCustom)
			{
				m_characterName.text = Game.Player.Template.GetCustomDefinition().name;
			}
			else
			{
				m_characterName.SetLocalisionTerm(Game.Player.Template.DisplayName);
			}
			SetupHatButton();
		}
	}

	public void OnPachinko()
	{
		Game.UI.SwitchScreen(this, Game.UI.Pachinko, Game.UI.ToPachinkoChangeover);
	}

	/// <summary>
	/// Re-enables the menu controls only after at least one session and only while they are
	/// disabled. The event button joins them only when SetupEventButtons last allowed it.
	/// </summary>
	public void EnableButtons()
	{
		if((int)Game.Stats.GetStatPersistent("sessions") >= 1 && !m_buttonsActivated)
		{
			m_options.interactable = true;
			m_prizes.interactable = true;
			m_characters.interactable = true;
			m_purchases.interactable = true;
			m_hatCycle.interactable = true;
			m_gameServices.interactable = true;
			m_headStartToggle.interactable = true;

			m_challengeButton.interactable = true;

			if(m_eventButtonActivated)
			{
				m_eventButton.interactable = true;
			}

			m_buttonsActivated = true;
		}
	}

	/// <summary>
	/// Turns all the menu controls off once; further calls do nothing until EnableButtons runs.
	/// </summary>
	public void DisableButtons(bool withSound = true)
	{
		if(m_buttonsActivated)
		{
			m_options.interactable = false;
			m_prizes.interactable = false;
			m_characters.interactable = false;
			m_purchases.interactable = false;
			m_hatCycle.interactable = false;
			m_gameServices.interactable = false;
			m_headStartToggle.interactable = false;

			m_challengeButton.interactable = false;
			m_eventButton.interactable = false;

			m_buttonsActivated = false;
		}
	}

	/// <summary>
	/// Only while the screen is active in the hierarchy, new prizes refresh the prize label and
	/// glow. They also spawn the effect 0.42 units below the prize button, at z 0.
	/// </summary>
	private void OnNewPrizes()
	{
		if(gameObject.activeInHierarchy)
		{
			SetUpPrizesButtonPreSettle();
			SetUpPrizesButton();
			Game.Entities.SpawnParticle(m_newPrizeEffect, new Vector3(m_prizes.transform.position.x, m_prizes.transform.position.y - 0.42f, 0.0f));
			Sound.Play(m_appearSound);
		}
	}

	/// <summary>
	/// The countdown label shows only when no prizes are available and some characters are still to
	/// be won.
	/// </summary>
	private void SetUpPrizesButtonPreSettle()
	{
		bool prizesAvailable = Game.Offers.NumPrizesAvailable > 0;
		if(prizesAvailable)
		{
			m_newPrizes.gameObject.SetActive(false);
		}
		else if(!Game.Inventory.AllCharactersWon())
		{
			m_newPrizes.SetLocalisionTerm("GAME/NEW_PRIZE_IN");
			m_newPrizes.gameObject.SetActive(true);
		}
		else
		{
			m_newPrizes.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Free pachinko takes precedence; otherwise an affordable spin with prizes left also glows.
	/// The glow restarts when availability changes from false to true and loops otherwise. For
	/// example, a first free spin calls StartGlow and the next call calls LoopGlow. Nothing happens
	/// while the object itself is inactive.
	/// </summary>
	private void SetUpPrizesButton()
	{
		if(!gameObject.activeSelf)
		{
			return;
		}
		if(Game.Offers.HasFreePachinko)
		{
			ShowAttractGlow();
			
			if(!m_hadFreePachinkoPrev)
			{
				m_prizeGlow.StartGlow();
			}
			else
			{
				m_prizeGlow.LoopGlow();
			}
		}
		else if(Game.Offers.CanAffordPachinko() && Game.Offers.NumPrizesAvailable > 0)
		{
			ShowAttractGlow();

			if(!m_canAffordPachinkoPrev)
			{
				m_prizeGlow.StartGlow();
			}
			else
			{
				m_prizeGlow.LoopGlow();
			}

			m_canAffordPachinkoPrev = Game.Offers.CanAffordPachinko();
		}
		else
		{
			HideAttractGlow();
		}

		m_hadFreePachinkoPrev = Game.Offers.HasFreePachinko;
	}

	/// <summary>
	/// Ignored during a frenzy. Otherwise the tutorial replaces the buttons and the game services
	/// group, or the reverse.
	/// </summary>
	public void ShowTutorial(bool show = true)
	{
		if(!Game.LiveEvents.IsFrenzyActive())
		{
			m_tutorial.SetActive(show);
			m_buttons.SetActive(!show);
			m_gameServices.transform.parent.gameObject.SetActive(!show);
		}
	}

	private void ShowAttractGlow()
	{
		if(m_prizeGlow != null)
		{
			m_prizeGlow.gameObject.SetActive(true);
		}
	}

	private void HideAttractGlow()
	{
		if(m_prizeGlow != null)
		{
			m_prizeGlow.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Swaps the main logo for the lucky-sling logo. Leaving prize wheel mode fades the arrows out
	/// before hiding them; entering it stops the head-start effect and shows the arrows.
	/// </summary>
	internal void SetPrizeWheelMode(bool prizeWheel)
	{
		m_logoMain.gameObject.SetActive(!prizeWheel);
		m_logoPrizeWheel.gameObject.SetActive(prizeWheel);
		if(!prizeWheel)
		{
			m_prizeWheelArrows.FadeOut();
		} 
		else
		{
			Game.Level.HeadStartLevelEffect.StopEffect();
		}

		if (prizeWheel) 
		{
			PrizeWheelArrows.Show ();
		} else 
		{
			PrizeWheelArrows.Hide ();
		}
	}

	/// <summary>
	/// Hides the lucky-sling logo and arrows and shows the head-start logo.
	/// </summary>
	internal void SetHeadStartMode()
	{
		m_logoPrizeWheel.gameObject.SetActive (false);
		PrizeWheelArrows.Hide ();
		m_logoSuperSling.gameObject.SetActive (true);
	}

	/// <summary>
	/// True when notifications aren't accepted and the lucky-session count is exactly 2 or a
	/// multiple of 5. For example, 2, 5 and 10 pass and 3 and 7 fail; 0 also passes, since 0 % 5 is
	/// 0.
	/// </summary>
	bool NeedsNotificationsRequest()
	{
		return (Game.Save.GetNotificationState() != GameSave.NotificationState.ACCEPTED &&
			 ((Game.Stats.GetStatPersistent("luckySessions") == 2)
				|| ((Game.Stats.GetStatPersistent("luckySessions") % 5) == 0)));
	}

	private void ShowNotificationsRequest()
	{
        TeltaVanAnalytics.PushNotificationPermissionRequested();
        Game.UI.Dialog.ShowDialog("GAME/NOTIFICATION_REQ_TITLE", "GAME/NOTIFICATION_REQ_MSG", OnNotificationRequestDialogContinue, "GAME/YES", "GAME/NO", null, UIDialog.LocaliseFlags.BUTTONS, true);
	}

	private void OnNotificationRequestDialogContinue(UIDialog.ButtonPressed button)
	{
		SetNotificationPrefs(button);
	}

	/// <summary>
	/// The first button accepts, saves that choice and registers with the OS; any other answer is
	/// saved as declined.
	/// </summary>
	private static void SetNotificationPrefs(UIDialog.ButtonPressed button)
	{
		if(button == UIDialog.ButtonPressed.BUTTON_0)
		{
			Game.Save.SetNotificationState(GameSave.NotificationState.ACCEPTED);
			Game.PushManager.RegisterPushWithOS();
            TeltaVanAnalytics.PushNotificationPermissionGranted();
        }
		else
		{
			Game.Save.SetNotificationState(GameSave.NotificationState.DECLINED_NEVER_REQUESTED);
            TeltaVanAnalytics.PushNotificationPermissionDenied();
        }
	}

	/// <summary>
	/// The slider value is truncated toward zero. Only 1 or more enables the saved head start, and
	/// only exactly 1 starts the level effect.
	/// </summary>
	public void OnChangeHeadStart()
	{
		int value = (int)m_headStartToggle.value;
		Sound.Play("uiButtonDown");
		Game.Inventory.SetHeadStartEnabled(value > 0);
		if(value == 1)
		{
			Game.Level.HeadStartLevelEffect.StartEffect();
		}
		else
		{
			Game.Level.HeadStartLevelEffect.StopEffect();
		}
	}

	/// <summary>
	/// A bundle purchase marks the coins to count up and refreshes the power-up counters.
	/// </summary>
	internal void OnPurchasedBundle()
	{
		SetCountUpCoins();
		UpdateBonuses();			
	}

	void UpdateCountersAfterPremiumPurchase()
	{
		
	}

	/// <summary>
	/// Only a live player can cycle hats; the start node fades out when one exists.
	/// </summary>
	public void OnClickedHatCycle()
	{
		if(EntityExtensions.NotNullOrDespawned(Game.Player))
		{
			Game.Player.EquipNextHat();
			Sound.Play("whooshShort");
			StartNode startNode = Game.Level.GetStartNode();
			if(startNode != null)
			{
				startNode.FadeOut();
			}
		}
	}

	/// <summary>
	/// Skipped while this object is inactive.
	/// </summary>
	internal void UpdateCharacterName()
	{
		if(gameObject.activeSelf)
		{
			SetCharacterName();
		}
	}

	public void OnChallengeMode()
	{
		// SwitchToChallenge is passed as the switch callback, so the state changes to CHALLENGE as
		// part of the screen change.
		Game.UI.SwitchScreen(this, Game.UI.ChallengeTitle, SwitchToChallenge);
	}

	public void SwitchToChallenge()
	{
		Game.State.SwitchState("CHALLENGE");
	}
}
