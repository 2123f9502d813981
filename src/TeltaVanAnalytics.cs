/*
 * Reports gameplay, economy, ad, purchase and settings events to the GameAnalytics SDK through
 * static methods. Init creates the analytics prefab only if a prefab is configured, none exists
 * yet, and the user is either outside the EU or has accepted the server connection; PostInit then
 * initialises the SDK. Each event method first asks IsAnalyticsDisabled and silently drops the
 * event before setup or without consent. Progression events bracket a mode with Start, Complete or
 * Fail under a fixed name. Resource events log coin or consumable flows as Source or Sink. Design
 * events send one string ID, usually built from a prefix plus a value.
 */
using UnityEngine;
using GameAnalyticsSDK;

public static class TeltaVanAnalytics
{
	/// <summary>
	/// Progression names; a Start and its matching Complete or Fail must use the same string to
	/// pair up.
	/// </summary>
	const string NORMAL_MODE = "normalMode";

	const string LIVE_EVENT = "liveEventMode";
	const string LIVE_EVENT_GOT_MAIN_PRIZE = "liveEventGotMainPrize";
	const string LIVE_EVENT_GOT_ALTERNATIVE_PRIZE = "liveEventGotAlternativePrize";
	const string LIVE_EVENT_UPDATE_PROMPT_ACCEPTED = "liveEventUpdatePromptAccepted";
	const string LIVE_EVENT_UPDATE_PROMPT_CANCELLED = "liveEventUpdatePromptCancelled";

	const string PACHINKO_MACHINE = "pachinkoMachine";
	const string DAILY_STAR_MODE = "dailyStarMode";
	const string DAILY_STAR_MODE_TOTAL_STARS_COLLECTED = "dailyStarTotalStarsCollected";

	const string TUTORIAL_STEP_PREFIX = "tutorial_";

	const string COINS = "coins";

	const string NORMAL_GAME_COINS = "gameCoins";
	const string NORMAL_GAME_COINS_EARNED = "gameCoinsEarned";

	const string COINS_OFFER = "offerCoins";
	const string COINS_OFFER_EARNED = "offerCoinsEarned";

	const string PACHINKO_COINS = "pachinkoCoins";
	const string PACHINKO_SPIN_COST = "pachinkoSpinCost";
	const string PACHINKO_COINS_WON = "pachinkoCoinsWon";
	const string PACHINKO_PRIZE_WON = "pachinkoPrizeWon";
	const string PACHINKO_PRIZE_NOT_WON = "pachinkoPrizeNotWon";
	const string PACHINKO_PRIZE_TYPE = "pachinkoPrize_";

	const string LUCKY_SLING_MODE = "luckySlingMode";
	const string LUCKY_SLING_COINS = "luckySlingCoins";
	const string LUCKY_SLING_COINS_WON = "luckySlingCoinsWon";

	const string STORE_SPECIAL = "storeSpecial";

	const string REWARDED_VIDEO = "rewardedVideo";

	const string STATIC_INTERSTITIAL = "staticInterstitial";

	const string BOOSTS = "boosts";
	const string REVIVES = "revives";
	const string CONSUMABLE = "consumable";

	const string GAME_STORE = "gameStore";

	const string IAP_COIN_PACK = "coinPack";
	const string IAP_BUNDLE = "bundle";
	const string IAP_THEME = "theme";
	const string IAP_UNKNOWN = "unknown";

	const string PUSH_NOTIFICATION_REQUESTED = "pushNotificationPermissionRequested";
	const string PUSH_NOTIFICATION_GRANTED = "pushNotificationPermissionGranted";
	const string PUSH_NOTIFICATION_DENIED = "pushNotificationPermissionDenied";

	const string INTERNET_ENABLED = "internetEnabled";
	const string INTERNET_DISABLED = "internetDisabled";

	const string LANGUAGE_START_CODE = "lang_start_";
	const string LANGUAGE_CHANGE_CODE = "lang_change_";

	public const string PACHINKO_PLAY = "PACHINKO_PLAY";
	public const string RESULTS_COIN_REVIVE = "RESULTS_COIN_REVIVE";
	public const string CHALLENGE_COIN_REVIVE = "CHALLENGE_COIN_REVIVE";

	public const string NEWS_POST = "NEWS_POST";

	const string KONG_USED = "kong_used_";

	const string STARFISH_CROSS_PROMO_LINK = "starfishMoreInfo_";

	/// <summary>
	/// Single analytics instance; while it is null, every event is dropped.
	/// </summary>
	static GameObject m_gameAnalyticsObject;

	public static void Init()
	{
		// Calling Init again after a successful load does nothing. For an EU user without accepted
		// consent nothing loads, so Init must be called again once consent is given.
		if ( Game.GameAnalyticsPrefab.NotNull() )
		{
			if ( m_gameAnalyticsObject.IsNull() )
			{
				if ( Game.GDPRManager.IsUserInEU() )
				{
					if ( Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.ACCEPTED )
						LoadAnalyticsPrefab();
				}
				else
				{
					LoadAnalyticsPrefab();
				}
			}
		}
	}

	public static void PostInit()
	{
		// If Init loaded nothing, or consent is missing, the SDK is never initialised.
		if (!IsAnalyticsDisabled())
		{
			Debug.Log("Analytics : Initialising the GameAnalytics SDK");
			GameAnalytics.Initialize();
		}
	}

	static void LoadAnalyticsPrefab()
	{
		m_gameAnalyticsObject = GameObject.Instantiate( Game.GameAnalyticsPrefab );
	}

	public static void UnloadGameAnalytics()
	{
		if ( m_gameAnalyticsObject.NotNull() )
		{
			GameObject.Destroy( m_gameAnalyticsObject );
		}
	}

	/// <summary>
	/// Consent is checked again on every event, so an EU user who withdraws consent stops reporting
	/// without the object being unloaded. UNREQUESTED counts as refusal.
	/// </summary>
	static bool IsAnalyticsDisabled()
	{
		if ( m_gameAnalyticsObject.IsNull() )
			return true;

		// Outside the EU, having the instance is enough to report.
		if ( Game.GDPRManager.IsUserInEU() )
		{
			if ( Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.DECLINED
				|| Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.UNREQUESTED )
			{
				return true;
			}
		}

		return false;
	}

	public static void StartNormalGame()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Start, NORMAL_MODE);
	}

	public static void EndNormalGame( int distance, int coinsEarned )
	{
		if ( IsAnalyticsDisabled() )
			return;

		// Distance is passed as the progression score, and coins are logged as a source only when
		// more than zero.
		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Complete, NORMAL_MODE, distance );
		if ( coinsEarned > 0 )
			GameAnalytics.NewResourceEvent( GAResourceFlowType.Source, COINS, coinsEarned, NORMAL_GAME_COINS, NORMAL_GAME_COINS_EARNED );
	}

	public static void StartLuckySling()
	{
		if ( IsAnalyticsDisabled() )
			return;
		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Start, LUCKY_SLING_MODE );
	}

	public static void EndLuckySling( int coinsWon )
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Complete, LUCKY_SLING_MODE );
		if ( coinsWon > 0 )
			GameAnalytics.NewResourceEvent( GAResourceFlowType.Source, COINS, coinsWon, LUCKY_SLING_COINS, LUCKY_SLING_COINS_WON );
	}

	public static void StartDailyStarMode()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Start, DAILY_STAR_MODE );
	}

	public static void FinishDailyStarMode( bool beatWorldAverage )
	{
		if ( IsAnalyticsDisabled() )
			return;

		// The completion score is 1 when the world average was beaten and 0 otherwise.
		var score = 0;
		if ( beatWorldAverage )
			score = 1;

		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Complete, DAILY_STAR_MODE, score );
	}

	public static void FailDailyStarMode()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Fail, DAILY_STAR_MODE );
	}

	public static void DailyStarModeStarCollected( int totalStarsCollected )
	{
		if ( IsAnalyticsDisabled() )
			return;

		// One design event carrying the running star total as its value.
		GameAnalytics.NewDesignEvent( DAILY_STAR_MODE_TOTAL_STARS_COLLECTED, totalStarsCollected );
	}

	public static void LiveEventStart( string liveEventID )
	{
		if ( IsAnalyticsDisabled() )
			return;

		// The live event ID is the second progression level, so each event is tracked separately.
		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Start, LIVE_EVENT, liveEventID );
	}

	public static void LiveEventOutro(  string liveEventID, bool gotPrize )
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Complete, LIVE_EVENT, liveEventID );
	}

	public static void LiveEventAwardPrize( bool mainPrize )
	{
		if ( IsAnalyticsDisabled() )
			return;

		if ( mainPrize )
			GameAnalytics.NewDesignEvent( LIVE_EVENT_GOT_MAIN_PRIZE );
		else
			GameAnalytics.NewDesignEvent( LIVE_EVENT_GOT_ALTERNATIVE_PRIZE );
	}

	public static void LiveEventUpdatePromptShown( bool updateButtonPressed )
	{
		if ( IsAnalyticsDisabled() )
			return;

		if ( updateButtonPressed )
			GameAnalytics.NewDesignEvent(LIVE_EVENT_UPDATE_PROMPT_ACCEPTED);
		else
			GameAnalytics.NewDesignEvent(LIVE_EVENT_UPDATE_PROMPT_CANCELLED);
	}

	public static void ReportIAPPurchaseGooglePlay( string currencyCode, float amount, string itemID, string receipt, string signature )
	{
		if ( IsAnalyticsDisabled() )
			return;

		// The amount is divided by 10000 and truncated, so 19990000 is sent as 1999 and anything
		// below 10000 is sent as 0.
		int gameCoinAmount = (int)(amount/10000f);
		GameAnalytics.NewBusinessEventGooglePlay( currencyCode, gameCoinAmount,
												  GetIAPPurchaseType(itemID),
												  itemID, GAME_STORE, 
												  receipt, signature );
	}

	/// <summary>
	/// Falls back to the unknown type when no offer has this product ID or its reward type has no
	/// case here.
	/// </summary>
	static string GetIAPPurchaseType( string productID )
	{
		var offerBase = Game.Offers.FindOfferByProductId( productID );

		if ( offerBase.NotNull() )
		{
			switch( offerBase.Reward )
			{
			case OfferManager.OfferRewardType.GET_COINS:
				return IAP_COIN_PACK;
			case OfferManager.OfferRewardType.THEME_UNLOCK:
				return IAP_THEME;
			case OfferManager.OfferRewardType.BUNDLE:
				return IAP_BUNDLE;
			}
		}
		return IAP_UNKNOWN;
	}

	public static void RewardedVideoStart()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, REWARDED_VIDEO);
	}

	public static void RewardedVideoComplete()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, REWARDED_VIDEO);
	}
	
	public static void RewardedVideoFail()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, REWARDED_VIDEO);
	}

	public static void StaticInterstitialStart()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, STATIC_INTERSTITIAL);
	}
	
	public static void StaticInterstitialComplete()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, STATIC_INTERSTITIAL);
	}
	
	public static void StaticInterstitialFail()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, STATIC_INTERSTITIAL);
	}

	public static void AcceptedOffer( string offerID, bool accepted, int coinsGained )
	{
		if ( IsAnalyticsDisabled() )
			return;

		// The event ID is the offer ID plus the bool's text, for example "offer_True" or
		// "offer_False".
		GameAnalytics.NewDesignEvent( offerID + "_" + accepted.ToString() );

		if ( coinsGained > 0 )
			GameAnalytics.NewResourceEvent( GAResourceFlowType.Source, COINS, coinsGained, COINS_OFFER, COINS_OFFER_EARNED );
	}

	public static void PachinkoStart( int pachinkoCost )
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Start, PACHINKO_MACHINE );
		// The spin cost is logged as a coin sink only when more than zero.
		if ( pachinkoCost > 0 )
			GameAnalytics.NewResourceEvent( GAResourceFlowType.Sink, COINS, pachinkoCost, PACHINKO_COINS, PACHINKO_SPIN_COST );
	}

	public static void PostStoreSpecialPurchased( string specialPurchased, int coinCost )
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewDesignEvent( STORE_SPECIAL + "_" + specialPurchased );

		if ( coinCost > 0 )
			GameAnalytics.NewResourceEvent( GAResourceFlowType.Sink, COINS, coinCost, STORE_SPECIAL, STORE_SPECIAL );
	}

	public static void PachinkoComplete( int coinsWon, bool wonPrize, OfferManager.PachinkoPrizeType prizeType )
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewProgressionEvent( GAProgressionStatus.Complete, PACHINKO_MACHINE );
		if ( coinsWon > 0 )
			GameAnalytics.NewResourceEvent( GAResourceFlowType.Source, COINS, coinsWon, PACHINKO_COINS, PACHINKO_COINS_WON );
		// A win sends two events: a generic one and one named after the prize enum member.
		if ( wonPrize )
		{
			GameAnalytics.NewDesignEvent( PACHINKO_PRIZE_WON );
			GameAnalytics.NewDesignEvent( PACHINKO_PRIZE_TYPE + prizeType.ToString() );
		}
		else
			GameAnalytics.NewDesignEvent( PACHINKO_PRIZE_NOT_WON );
	}

	public static void ConsumableEarned( GameBonus consumableType, int amount )
	{
		if ( IsAnalyticsDisabled() )
			return;

		if  ( amount > 0 )
			GameAnalytics.NewResourceEvent( GAResourceFlowType.Source, GetConsumableTypeString(consumableType), amount, CONSUMABLE, GetConsumableTypeString(consumableType) );
	}

	public static void ConsumableUsed( GameBonus consumableType, int amount )
	{
		if ( IsAnalyticsDisabled() )
			return;

		if  ( amount > 0 )
			GameAnalytics.NewResourceEvent( GAResourceFlowType.Sink, GetConsumableTypeString(consumableType), amount, CONSUMABLE, GetConsumableTypeString(consumableType) );
	}

	static string GetConsumableTypeString( GameBonus consumableType )
	{
		switch ( consumableType )
		{
		case GameBonus.HEAD_START :
			return BOOSTS;
		case GameBonus.REVIVE :
			return REVIVES;
		}
		return string.Empty;
	}

	public static void RegisterTutorialEvent( string tutorialEvent )
	{
		if ( IsAnalyticsDisabled() )
			return;

		// A null or empty step name is logged as a warning error event instead of a design event.
		if ( tutorialEvent.NotNullOrEmpty() )
		{
			GameAnalytics.NewDesignEvent(TUTORIAL_STEP_PREFIX + tutorialEvent);
		}
		else
		{
			GameAnalytics.NewErrorEvent( GAErrorSeverity.Warning, "Analytics - Tried to log a tutorial event that was empty");
		}
	}

	public static void PushNotificationPermissionRequested()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewDesignEvent( PUSH_NOTIFICATION_REQUESTED );
	}

	public static void PushNotificationPermissionGranted()
	{
		if ( IsAnalyticsDisabled() )
			return;
		
		GameAnalytics.NewDesignEvent( PUSH_NOTIFICATION_GRANTED );
	}

	public static void PushNotificationPermissionDenied()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewDesignEvent( PUSH_NOTIFICATION_DENIED );
	}

	public static void PostInternetConnectionStatus()
	{
		if ( IsAnalyticsDisabled() )
			return;

		// Reports the connection state at the moment of the call, not whatever state existed at
		// startup.
		if ( Game.IsOnline() )
			GameAnalytics.NewDesignEvent( INTERNET_ENABLED );
		else
			GameAnalytics.NewDesignEvent( INTERNET_DISABLED );
	}

	public static void PostStartingLanguage()
	{
		if ( IsAnalyticsDisabled() )
			return;

		// The current localisation language code is appended to the event ID.
		GameAnalytics.NewDesignEvent( LANGUAGE_START_CODE + I2.Loc.LocalizationManager.CurrentLanguageCode );
	}

	public static void PostChangedLanguage()
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewDesignEvent( LANGUAGE_CHANGE_CODE + I2.Loc.LocalizationManager.CurrentLanguageCode );
	}

	public static void PostKongUsed( string kongName )
	{
		if ( IsAnalyticsDisabled() )
			return;

		// The name is appended as given, so different spellings produce different event IDs.
		GameAnalytics.NewDesignEvent( KONG_USED + kongName );
	}

	const string IAP_ENTRY_POINT = "iapEntryPoint_";
	public static void TrackIAPEntryPoint( string entryPoint )
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewDesignEvent( IAP_ENTRY_POINT + entryPoint );
	}

	/// <summary>
	/// Member names become event suffixes through ToString, so renaming a member changes the
	/// reported event ID.
	/// </summary>
	public enum STARFISH_MOREINFO_LOCATION
	{
		kongSelect,
		unlockPrompt
	}

	public static void PostStarfishCrossPromoClick( STARFISH_MOREINFO_LOCATION location )
	{
		if ( IsAnalyticsDisabled() )
			return;

		GameAnalytics.NewDesignEvent( STARFISH_CROSS_PROMO_LINK + location.ToString() );
	}
}
