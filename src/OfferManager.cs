using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Offers (store coin packs, bundles, themes), the prize machine (pachinko) and the lucky sling,
/// and the daily store specials. Store purchases are made through Game.StoreManager and rewarded
/// when the store reports them.
///
/// Prize strings (a prize-machine slot, a live-event prize): "coins:N" for N coins, or an item id:
/// a character id, a theme id, "hat.&lt;character&gt;.&lt;HatId&gt;" or "acc.&lt;accessory&gt;".
/// </summary>
public class OfferManager : MonoBehaviour
{
    public enum OfferRewardType
    {
        GET_COINS,
        THEME_UNLOCK,
        BUNDLE
    }

    public enum PachinkoPrizeType
    {
        NONE,
        COINS,
        CHARACTER,
        HAT,
        THEME,
        ACCESSORY
    }

    /// <summary>
    /// One offer: coins and/or items, paid for with a store product or with coins.
    /// </summary>
    [Serializable]
    public class OfferBase
    {
        [SerializeField] protected string m_id;
        [SerializeField] protected string m_productId;
        [SerializeField] protected OfferRewardType m_reward;
        [SerializeField] protected int m_rewardAmount;
        [SerializeField] protected int m_coinCost;
        [SerializeField] protected int m_purchaseTier;
        [SerializeField] protected string[] m_items = new string[0];

        protected OfferBase()
        {
        }

        internal OfferBase(string id, string productId, OfferRewardType reward, int rewardAmount, int coinCost, int purchaseTier, params string[] items)
        {
            m_id = id;
            m_productId = productId;
            m_reward = reward;
            m_rewardAmount = rewardAmount;
            m_coinCost = coinCost;
            m_purchaseTier = purchaseTier;
            m_items = items ?? new string[0];
        }

        public string Id
        {
            get { return m_id; }
        }

        public OfferRewardType Reward
        {
            get { return m_reward; }
        }

        /// <summary>
        /// The store's price for a product offer ("---" while unknown), or the coin cost.
        /// </summary>
        public string DisplayedPurchaseCost
        {
            get
            {
                if (IsStoreProduct)
                {
                    return Game.StoreManager.NotNull() ? Game.StoreManager.GetProductPriceById(m_productId) : StoreManager.UNKNOWN_PRICE;
                }
                return m_coinCost.ToString();
            }
        }

        /// <summary>
        /// Coins granted, with a live event's coin bonus on store coin packs.
        /// </summary>
        public int RewardAmount
        {
            get
            {
                float multiplier;
                if (IsStoreProduct && m_rewardAmount > 0 && Game.LiveEvents.NotNull()
                    && Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.IAP_COIN_BONUS, out multiplier) && multiplier > 1f)
                {
                    return Mathf.RoundToInt(m_rewardAmount * multiplier);
                }
                return m_rewardAmount;
            }
        }

        internal string ProductId
        {
            get { return m_productId; }
        }

        internal int CoinCost
        {
            get { return m_coinCost; }
        }

        internal int PurchaseTier
        {
            get { return m_purchaseTier; }
        }

        internal bool IsStoreProduct
        {
            get { return m_productId.NotNullOrEmpty(); }
        }

        /// <summary>
        /// Coin packs can be bought again and again; an offer of items only while one is missing.
        /// </summary>
        public bool CanRewardBeApplied()
        {
            if (m_items == null || m_items.Length == 0)
            {
                return m_rewardAmount > 0;
            }
            for (int i = 0; i < m_items.Length; i++)
            {
                if (!Game.Inventory.IsItemOwned(m_items[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Worth showing: something left to give, and for a store product, the store is ready.
        /// </summary>
        public bool IsOfferValid()
        {
            if (!CanRewardBeApplied())
            {
                return false;
            }
            return !IsStoreProduct || (Game.StoreManager.NotNull() && Game.StoreManager.IsReady());
        }

        internal virtual void ApplyReward()
        {
            int coins = RewardAmount;
            if (coins > 0)
            {
                Game.Inventory.AddCoins(coins, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
            }
            if (m_items != null)
            {
                for (int i = 0; i < m_items.Length; i++)
                {
                    Game.Inventory.GrantItem(m_items[i]);
                    Game.Offers.ClaimSpecialsSlot(m_items[i]);
                }
            }
        }

        internal string FirstItem
        {
            get { return m_items != null && m_items.Length > 0 ? m_items[0] : null; }
        }
    }

    /// <summary>
    /// A bundle of characters; buying it selects the first of them.
    /// </summary>
    [Serializable]
    public class OfferBundle : OfferBase
    {
        private OfferBundle()
        {
        }

        internal OfferBundle(string id, string productId, int purchaseTier, params string[] characters) : base(id, productId, OfferRewardType.BUNDLE, 0, 0, purchaseTier, characters)
        {
        }

        internal override void ApplyReward()
        {
            base.ApplyReward();
            string first = FirstItem;
            if (first.NotNullOrEmpty() && Game.Inventory.IsCharacterUnlocked(first, false) && Game.Inventory.GetCharacterById(first).NotNull())
            {
                Game.Instance.SetSelectedCharacter(first);
            }
        }
    }

    /// <summary>
    /// One theme or a set of themes; buying it switches to the first of them.
    /// </summary>
    [Serializable]
    public class ThemeOffer : OfferBase
    {
        private ThemeOffer()
        {
        }

        internal ThemeOffer(string id, string productId, int coinCost, params string[] themes) : base(id, productId, OfferRewardType.THEME_UNLOCK, 0, coinCost, 0, themes)
        {
        }

        internal override void ApplyReward()
        {
            base.ApplyReward();
            string first = FirstItem;
            if (first.NotNullOrEmpty() && Game.Inventory.IsThemeUnlocked(first, false))
            {
                Game.Inventory.SetTheme(first, null);
            }
        }
    }

    [Serializable]
    private class SaveState
    {
        public long nextLuckySling = 0;
        public long nextPrizeRefresh = 0;
        public int prizesWonSinceRefresh = 0;
        public int freePachinkos = 0;
        public bool adConsentAnswered = false;
    }

    private const string SAVE_KEY = "offers";
    private const string SAVE_KEY_SPECIALS = "storeSpecials";
    private const string COINS_PRIZE_PREFIX = "coins:";
    private const string RANDOM_BUNDLE_ID = CharacterDefines.CHARACTER_TEMPLATE_RANDOM_PID;

    [SerializeField] private int m_pachinkoCost = 100;
    [SerializeField] private float m_luckySlingIntervalHours = 6f;
    [SerializeField] private float m_prizeRefreshHours = 24f;
    [SerializeField] private int m_prizesPerRefresh = 3;
    /// <summary>
    /// The coin price of one theme bought on its own.
    /// </summary>
    [SerializeField] private int m_themeCoinCost = 10000;

    [SerializeField]
    private List<OfferBase> m_offers = new List<OfferBase>
    {
        new OfferBase(OfferDefines.COIN_PURCHASE_SPECIAL_0, OfferDefines.COIN_PURCHASE_SPECIAL_0, OfferRewardType.GET_COINS, 1000, 0, 1),
        new OfferBase(OfferDefines.COIN_PURCHASE_SPECIAL_1, OfferDefines.COIN_PURCHASE_SPECIAL_1, OfferRewardType.GET_COINS, 2500, 0, 2),
        new OfferBase(OfferDefines.COIN_PURCHASE_SPECIAL_2, OfferDefines.COIN_PURCHASE_SPECIAL_2, OfferRewardType.GET_COINS, 6000, 0, 3),
        new OfferBase(OfferDefines.COIN_PURCHASE_SPECIAL_3, OfferDefines.COIN_PURCHASE_SPECIAL_3, OfferRewardType.GET_COINS, 15000, 0, 4),
        new OfferBundle(RANDOM_BUNDLE_ID, OfferDefines.PRODUCT_ID_RANDOM_CHARACTER, 0, CharacterDefines.CHARACTER_TEMPLATE_RANDOM),
        new OfferBundle(OfferDefines.PRODUCT_ID_EARTH_CHARACTER, OfferDefines.PRODUCT_ID_EARTH_CHARACTER, 0, CharacterDefines.CHARACTER_TEMPLATE_EARTH),
        new OfferBundle(OfferDefines.CUSTOM_CHARACTERS_BASE_PACK, OfferDefines.CUSTOM_CHARACTERS_BASE_PACK, 0,
            CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_0, CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_1, CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_2, CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_3),
        new ThemeOffer(OfferDefines.THEME_BUNDLE_PRODUCT_ID, OfferDefines.THEME_BUNDLE_PRODUCT_ID, 0,
            "themeWildWest", "themeUnderTheSea", "themeWinterWonderland", "themeDreamtime", "themeOuterSpace", "themeCarnival", "themePirateShip", "themeSpookyVillage")
    };

    public Action<bool, OfferBase> OnOfferCompleted = null;
    public Action OnNewPrizes = null;

    private SaveState m_state = null;
    private OfferManagerStoreSpecials.StoreSpecials m_storeSpecials = null;
    private readonly List<OfferBase> m_themeOffers = new List<OfferBase>();
    private bool m_inited = false;
    private bool m_subscribedToStore = false;
    private float m_updateTimer = 0f;
    private int m_friendsBeatenThisRun = 0;

    private object m_recentPrizeUnlock = null;
    private PachinkoPrizeType m_recentPrizeType = PachinkoPrizeType.NONE;

    #region Properties

    public OfferManagerStoreSpecials.StoreSpecials StoreSpecials
    {
        get { return m_storeSpecials; }
    }

    /// <summary>
    /// Prizes the machine can still give before the next refresh: a few a day, and only as many as
    /// there are characters left to win.
    /// </summary>
    public int NumPrizesAvailable
    {
        get
        {
            if (!m_inited)
            {
                return 0;
            }
            int left = m_prizesPerRefresh - m_state.prizesWonSinceRefresh;
            int lockedCharacters = CountLocked();
            return Mathf.Max(0, Mathf.Min(left, lockedCharacters));
        }
    }

    public int PachinkoCost
    {
        get { return HasFreePachinko ? 0 : m_pachinkoCost; }
    }

    /// <summary>
    /// The first play is free, and so is the play a lucky sling earns.
    /// </summary>
    public bool HasFreePachinko
    {
        get
        {
            if (!m_inited)
            {
                return false;
            }
            return m_state.freePachinkos > 0 || Game.Stats.GetStatPersistent(StatDefines.PACHINKOS_PLAYED) <= 0f;
        }
    }

    public bool RecentPrizeIsHat
    {
        get { return m_recentPrizeType == PachinkoPrizeType.HAT; }
    }

    /// <summary>
    /// What the last prize unlocked (a character, theme or item id); null when it unlocked nothing.
    /// </summary>
    public object RecentPrizeUnlock
    {
        get { return m_recentPrizeUnlock; }
    }

    public PachinkoPrizeType RecentPrizeType
    {
        get { return m_recentPrizeType; }
    }

    #endregion

    #region Life cycle

    public void Init()
    {
        LoadState();

        m_themeOffers.Clear();
        List<ThemeTemplate> themes = Game.Inventory.Themes;
        for (int i = 0; i < themes.Count; i++)
        {
            if (themes[i] != null)
            {
                m_themeOffers.Add(new ThemeOffer(themes[i].Id, "", m_themeCoinCost, themes[i].Id));
            }
        }

        m_storeSpecials = null;
        string savedSpecials = Game.Save.GetStringValue(SAVE_KEY_SPECIALS);
        if (savedSpecials.NotNullOrEmpty())
        {
            try
            {
                m_storeSpecials = JsonUtility.FromJson<OfferManagerStoreSpecials.StoreSpecials>(savedSpecials);
            }
            catch (Exception e)
            {
                Debug.LogError("OfferManager: unreadable store specials, starting afresh. " + e.Message);
            }
        }
        if (m_storeSpecials == null)
        {
            m_storeSpecials = new OfferManagerStoreSpecials.StoreSpecials();
        }
        m_storeSpecials.Init(this);
        m_storeSpecials.CheckSpecialsForRequiredUpdate();
        SaveSpecials();

        if (Game.StoreManager.NotNull() && !m_subscribedToStore)
        {
            Game.StoreManager.OnProductPurchased += OnProductPurchased;
            Game.StoreManager.OnProductRestored += OnProductRestored;
            m_subscribedToStore = true;
        }

        m_inited = true;
    }

    /// <summary>
    /// A new version may have changed what can be offered: owned offers are replaced, and specials
    /// left with nothing are rolled over.
    /// </summary>
    public void OnVersionUpdate()
    {
        if (!m_inited)
        {
            return;
        }
        m_storeSpecials.CheckSpecialsForRequiredUpdate();
        if (m_storeSpecials.GetNumSlotOffers() == 0)
        {
            m_storeSpecials.ForceRollover();
        }
        SaveSpecials();
    }

    public void UpdateOffers()
    {
        if (!m_inited)
        {
            return;
        }

        m_updateTimer -= Time.unscaledDeltaTime;
        if (m_updateTimer > 0f)
        {
            return;
        }
        m_updateTimer = 1f;

        if (m_storeSpecials.UpdateRollover())
        {
            m_storeSpecials.CheckSpecialsForRequiredUpdate();
            SaveSpecials();
        }

        if (NowUtc() >= Utils.GetDateTimeFromJSMillis(m_state.nextPrizeRefresh) && !IsMidPachinko())
        {
            TriggerNewPrizes();
        }

        if (NeedsAdvertisingConsent())
        {
            Game.UI.Dialog.ShowAdvertisingConsentScreen("GAME/GDPR_ADVERTISING_TITLE", null, null, null, null);
        }
    }

    /// <summary>
    /// An EU player above 16 is asked once about targeted advertising, when no dialog shows.
    /// </summary>
    private bool NeedsAdvertisingConsent()
    {
        return !m_state.adConsentAnswered && Game.GDPRManager.IsUserInEU()
            && Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.ABOVE_16
            && Game.GDPRManager.GetAdvertisingState() == GDPRManager.TargetedAdvertisingState.UNREQUESTED
            && !Game.UI.Dialog.IsShowingDialog();
    }

    public void OnLeavingApp()
    {
        if (!m_inited)
        {
            return;
        }
        WriteState();
        SaveSpecials();
    }

    public void Destroy()
    {
        if (m_subscribedToStore && Game.StoreManager.NotNull())
        {
            Game.StoreManager.OnProductPurchased -= OnProductPurchased;
            Game.StoreManager.OnProductRestored -= OnProductRestored;
        }
        m_subscribedToStore = false;
        if (m_inited)
        {
            WriteState();
            SaveSpecials();
        }
    }

    public void SaveSpecials()
    {
        if (m_storeSpecials != null)
        {
            Game.Save.SetStringValue(SAVE_KEY_SPECIALS, JsonUtility.ToJson(m_storeSpecials));
        }
    }

    #endregion

    #region Offers

    public OfferBase FindOfferByProductId(string productId)
    {
        if (productId.IsNullOrEmpty())
        {
            return null;
        }
        for (int i = 0; i < m_offers.Count; i++)
        {
            if (m_offers[i] != null && m_offers[i].ProductId == productId)
            {
                return m_offers[i];
            }
        }
        return null;
    }

    public OfferBase GetResultsScreenOffer(string offerOrProductId)
    {
        OfferBase offer = FindOffer(offerOrProductId);
        return offer != null ? offer : FindOfferByProductId(offerOrProductId);
    }

    public void CoinSpecialOfferPurchase(string productId)
    {
        OfferBase offer = FindOfferByProductId(productId);
        if (offer == null || !offer.IsStoreProduct)
        {
            Debug.LogError("OfferManager: no store offer for " + productId);
            return;
        }
        Game.StoreManager.BuyItem(offer.ProductId);
    }

    /// <summary>
    /// A store offer goes to the store and is rewarded when bought; a coin offer is paid here,
    /// unless alreadyPaid says the coins were taken by the caller.
    /// </summary>
    public void CoinScreenOfferPurchase(string offerId, bool alreadyPaid = false)
    {
        OfferBase offer = FindOffer(offerId);
        if (offer == null)
        {
            offer = FindOfferByProductId(offerId);
        }
        if (offer == null)
        {
            Debug.LogError("OfferManager: unknown offer " + offerId);
            return;
        }

        if (!alreadyPaid && offer.IsStoreProduct)
        {
            Game.StoreManager.BuyItem(offer.ProductId);
            return;
        }

        if (!alreadyPaid && offer.CoinCost > 0)
        {
            if (!Game.Inventory.CanAfford("cn", offer.CoinCost))
            {
                TeltaVanAnalytics.AcceptedOffer(offer.Id, false, 0);
                RaiseOfferCompleted(false, offer);
                return;
            }
            Game.Inventory.SpendCoins(offer.CoinCost);
        }

        offer.ApplyReward();
        TeltaVanAnalytics.AcceptedOffer(offer.Id, true, offer.RewardAmount);
        RaiseOfferCompleted(true, offer);
    }

    public OfferBase GetKongMeBundle()
    {
        return FindOffer(OfferDefines.CUSTOM_CHARACTERS_BASE_PACK);
    }

    public ThemeOffer GetThemeBundle()
    {
        return FindOffer(OfferDefines.THEME_BUNDLE_PRODUCT_ID) as ThemeOffer;
    }

    /// <summary>
    /// The random-character bundle, while it still has something to give.
    /// </summary>
    public OfferBundle GetRandomBundle()
    {
        OfferBundle offer = FindOffer(RANDOM_BUNDLE_ID) as OfferBundle;
        return offer != null && offer.CanRewardBeApplied() ? offer : null;
    }

    /// <summary>
    /// Also once owned, for the thank-you prompt.
    /// </summary>
    public OfferBundle GetEarthBundle()
    {
        return FindOffer(OfferDefines.PRODUCT_ID_EARTH_CHARACTER) as OfferBundle;
    }

    /// <summary>
    /// The highest store tier the player bought from; the server is told of a new one.
    /// </summary>
    public void UpdatePurchaseTier(int tier, bool fromServer)
    {
        int current = (int)Game.Stats.GetStatPersistent(StatDefines.HIGHEST_PURCHASED_TIER);
        if (tier > current)
        {
            Game.Stats.SetStat(StatDefines.HIGHEST_PURCHASED_TIER, tier, true);
            if (!fromServer && Game.Backend.NotNull())
            {
                Game.Backend.ReportPurchaseTier(tier);
            }
        }
    }

    public bool SupportsNotifications()
    {
        return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
    }

    public void OnPressAdvertisingConsentScreen(UIDialog.ButtonPressed button)
    {
        if (!m_inited)
        {
            LoadState();
        }
        bool accepted = button == UIDialog.ButtonPressed.BUTTON_0;
        m_state.adConsentAnswered = true;
        WriteState();
        Debug.Log("OfferManager: advertising consent " + (accepted ? "accepted" : "declined"));
    }

    /// <summary>
    /// Counted per run, for the friends passed during a run.
    /// </summary>
    public void OnBeatFriend()
    {
        m_friendsBeatenThisRun++;
        Debug.Log("OfferManager: friends passed this run " + m_friendsBeatenThisRun);
    }

    #endregion

    #region Prize machine and lucky sling

    public bool CanAffordPachinko()
    {
        return HasFreePachinko || (Game.Inventory.NotNull() && Game.Inventory.CanAfford("cn", m_pachinkoCost));
    }

    /// <summary>
    /// A play starts: it uses a free play if there is one, otherwise it costs PachinkoCost coins.
    /// </summary>
    public void OnPachinkoStart()
    {
        if (m_state.freePachinkos > 0)
        {
            m_state.freePachinkos--;
        }
        else if (Game.Stats.GetStatPersistent(StatDefines.PACHINKOS_PLAYED) > 0f)
        {
            if (Game.Inventory.CanAfford("cn", m_pachinkoCost))
            {
                Game.Inventory.SpendCoins(m_pachinkoCost);
            }
            else
            {
                Debug.LogError("OfferManager: prize machine started without the coins for it");
            }
        }
        WriteState();
    }

    public void ClearRecentPrize()
    {
        m_recentPrizeUnlock = null;
        m_recentPrizeType = PachinkoPrizeType.NONE;
    }

    /// <summary>
    /// The prize of the slot the player landed in; a null or empty prize wins nothing.
    /// </summary>
    public void WinPrize(string prize, int slotIndex)
    {
        ClearRecentPrize();
        if (prize.IsNullOrEmpty())
        {
            return;
        }
        object unlocked;
        PachinkoPrizeType type;
        if (AwardPrize(prize, ServerCurrency.TRANSACTION_SOURCE_PACHINKO, out type, out unlocked))
        {
            m_recentPrizeType = type;
            m_recentPrizeUnlock = unlocked;
            if (type == PachinkoPrizeType.CHARACTER)
            {
                m_state.prizesWonSinceRefresh++;
            }
            WriteState();
        }
        Debug.Log("OfferManager: slot " + slotIndex + " prize " + prize + " (" + m_recentPrizeType + ")");
    }

    /// <summary>
    /// The special prize: a rare character while one is left, else an ordinary one.
    /// </summary>
    public void WinSpecialPachinkoPrize()
    {
        CharacterTemplate character = Game.Inventory.GetRandomLockedRare(false);
        if (character.IsNull())
        {
            character = Game.Inventory.GetRandomLockedNormal();
        }
        WinPrize(character.NotNull() ? character.Id : null, -1);
    }

    /// <summary>
    /// Lucky-sling time: the interval has passed since the last one (a live event may shorten it),
    /// and the title is not already in lucky-sling mode.
    /// </summary>
    public bool IsPrizeWheelTime()
    {
        if (!m_inited || Game.Stats.GetStatPersistent(StatDefines.SESSIONS_PLAYED) < 1f)
        {
            return false;
        }
        if (Game.State.NotNull() && Game.State.PrizeWheelMode)
        {
            return false;
        }
        return NowUtc() >= Utils.GetDateTimeFromJSMillis(m_state.nextLuckySling);
    }

    public TimeSpan GetTimeTillLuckySling()
    {
        return m_inited ? Utils.GetDateTimeFromJSMillis(m_state.nextLuckySling) - NowUtc() : TimeSpan.Zero;
    }

    /// <summary>
    /// New prizes for the machine: the day's allowance starts again.
    /// </summary>
    public void TriggerNewPrizes()
    {
        if (!m_inited)
        {
            return;
        }
        m_state.prizesWonSinceRefresh = 0;
        m_state.nextPrizeRefresh = Utils.GetJSMillisFromDateTime(NowUtc().AddHours(m_prizeRefreshHours));
        Game.Stats.AdjustStat(StatDefines.PRIZE_REFRESH_COUNT, 1f, true);
        WriteState();

        if (OnNewPrizes != null)
        {
            OnNewPrizes();
        }
        if (Game.State.NotNull() && Game.State.CurrentState != null)
        {
            Game.State.CurrentState.OnNewPrizes();
        }
    }

    /// <summary>
    /// After a login the next refresh is worked out again: one set further away than a whole
    /// period (a clock moved back) is brought in to one period from now.
    /// </summary>
    public void InvalidateNextDailyWinnables()
    {
        if (!m_inited)
        {
            return;
        }
        DateTime latest = NowUtc().AddHours(m_prizeRefreshHours);
        if (Utils.GetDateTimeFromJSMillis(m_state.nextPrizeRefresh) > latest)
        {
            m_state.nextPrizeRefresh = Utils.GetJSMillisFromDateTime(latest);
            WriteState();
        }
    }

    /// <summary>
    /// A restored account keeps the lucky-sling timing of its last session elsewhere.
    /// </summary>
    public void UpdateLuckySlingTimePostRestore(DateTime lastLoginLocal)
    {
        if (!m_inited)
        {
            return;
        }
        DateTime lastLoginUtc = lastLoginLocal.Kind == DateTimeKind.Utc ? lastLoginLocal : lastLoginLocal.ToUniversalTime();
        m_state.nextLuckySling = Utils.GetJSMillisFromDateTime(lastLoginUtc.AddHours(GetLuckySlingIntervalHours()));
        WriteState();
    }

    /// <summary>
    /// No timer may run further ahead of the server's time than its whole period.
    /// </summary>
    public void SyncNetworkTime(DateTime networkTime)
    {
        if (!m_inited)
        {
            return;
        }
        DateTime serverUtc = networkTime.Kind == DateTimeKind.Local ? networkTime.ToUniversalTime() : networkTime;
        long latestLuckySling = Utils.GetJSMillisFromDateTime(serverUtc.AddHours(GetLuckySlingIntervalHours()));
        long latestRefresh = Utils.GetJSMillisFromDateTime(serverUtc.AddHours(m_prizeRefreshHours));
        m_state.nextLuckySling = Math.Min(m_state.nextLuckySling, latestLuckySling);
        m_state.nextPrizeRefresh = Math.Min(m_state.nextPrizeRefresh, latestRefresh);
        WriteState();
    }

    #endregion

    #region Internal

    /// <summary>
    /// Grants a prize string. type says what it was, unlocked what it unlocked (null for coins).
    /// False when nothing was granted.
    /// </summary>
    internal bool AwardPrize(string prize, string coinSource, out PachinkoPrizeType type, out object unlocked)
    {
        type = PachinkoPrizeType.NONE;
        unlocked = null;
        if (prize.IsNullOrEmpty())
        {
            return false;
        }

        if (prize.StartsWith(COINS_PRIZE_PREFIX))
        {
            int coins;
            if (int.TryParse(prize.Substring(COINS_PRIZE_PREFIX.Length), out coins) && coins > 0)
            {
                Game.Inventory.AddCoins(coins, coinSource);
                type = PachinkoPrizeType.COINS;
                return true;
            }
            return false;
        }

        if (!Game.Inventory.GrantItem(prize))
        {
            return false;
        }
        ClaimSpecialsSlot(prize);

        CharacterTemplate character = Game.Inventory.GetCharacterById(prize);
        if (character.NotNull())
        {
            type = PachinkoPrizeType.CHARACTER;
            unlocked = character;
        }
        else if (Game.Inventory.IsValidTheme(prize))
        {
            type = PachinkoPrizeType.THEME;
            unlocked = prize;
        }
        else if (prize.StartsWith("hat."))
        {
            type = PachinkoPrizeType.HAT;
            unlocked = prize;
        }
        else
        {
            type = PachinkoPrizeType.ACCESSORY;
            unlocked = prize;
        }
        return true;
    }

    /// <summary>
    /// An item the player got elsewhere is no longer on sale in the specials.
    /// </summary>
    internal void ClaimSpecialsSlot(string itemId)
    {
        if (m_storeSpecials != null && itemId.NotNullOrEmpty())
        {
            m_storeSpecials.ClaimPrizeSlot(itemId);
        }
    }

    #endregion

    #region Private

    private OfferBase FindOffer(string offerId)
    {
        if (offerId.IsNullOrEmpty())
        {
            return null;
        }
        for (int i = 0; i < m_offers.Count; i++)
        {
            if (m_offers[i] != null && m_offers[i].Id == offerId)
            {
                return m_offers[i];
            }
        }
        for (int i = 0; i < m_themeOffers.Count; i++)
        {
            if (m_themeOffers[i].Id == offerId)
            {
                return m_themeOffers[i];
            }
        }
        return null;
    }

    private void OnProductPurchased(bool success, string productId)
    {
        OfferBase offer = FindOfferByProductId(productId);
        if (offer == null)
        {
            return;
        }
        if (success)
        {
            offer.ApplyReward();
            if (offer.PurchaseTier > 0)
            {
                UpdatePurchaseTier(offer.PurchaseTier, false);
            }
            TeltaVanAnalytics.AcceptedOffer(offer.Id, true, offer.RewardAmount);
        }
        RaiseOfferCompleted(success, offer);
    }

    /// <summary>
    /// Only offers of items are restored; a coin pack reported again is not paid out twice.
    /// </summary>
    private void OnProductRestored(string productId)
    {
        OfferBase offer = FindOfferByProductId(productId);
        if (offer == null || offer.Reward == OfferRewardType.GET_COINS)
        {
            return;
        }
        if (offer.CanRewardBeApplied())
        {
            offer.ApplyReward();
            RaiseOfferCompleted(true, offer);
        }
    }

    private void RaiseOfferCompleted(bool success, OfferBase offer)
    {
        if (OnOfferCompleted != null)
        {
            OnOfferCompleted(success, offer);
        }
    }

    /// <summary>
    /// A run starts when the player slings off (CharacterBase.OnStartingSling); one in lucky-sling
    /// mode is a lucky sling: the next one is due an interval later, and it earns a free play of the
    /// prize machine.
    /// </summary>
    internal void OnRunStarted()
    {
        m_friendsBeatenThisRun = 0;
        if (!m_inited || !Game.State.PrizeWheelMode)
        {
            return;
        }
        m_state.nextLuckySling = Utils.GetJSMillisFromDateTime(NowUtc().AddHours(GetLuckySlingIntervalHours()));
        m_state.freePachinkos = 1;
        WriteState();
        Game.Stats.AdjustStat(StatDefines.LUCKY_SLINGS_PLAYED, 1f, true);
        if (Game.Backend.NotNull())
        {
            Game.Backend.ReportLuckySling((int)Game.Stats.GetStatPersistent(StatDefines.LUCKY_SLINGS_PLAYED));
        }
        TeltaVanAnalytics.StartLuckySling();
    }

    /// <summary>A run ends at its results, after any revive (UIResults).</summary>
    internal void OnRunEnded()
    {
        if (Game.State.PrizeWheelMode)
        {
            TeltaVanAnalytics.EndLuckySling(Game.Inventory.SessionCoins);
        }
    }

    private float GetLuckySlingIntervalHours()
    {
        float hours;
        if (Game.LiveEvents.NotNull() && Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.PRIZE_WHEEL_TIME, out hours) && hours > 0f)
        {
            return hours;
        }
        return m_luckySlingIntervalHours;
    }

    private static bool IsMidPachinko()
    {
        return Game.State.NotNull() && Game.State.PachinkoMode && Game.State.IsPlaying;
    }

    /// <summary>
    /// Characters the machine can still give: not owned, not paid for, seasonal or custom.
    /// </summary>
    private int CountLocked()
    {
        if (Game.Entities.IsNull() || Game.Entities.CharacterTemplates == null)
        {
            return 0;
        }
        int count = 0;
        for (int i = 0; i < Game.Entities.CharacterTemplates.Count; i++)
        {
            CharacterTemplate t = Game.Entities.CharacterTemplates[i];
            if (t.NotNull() && t.IsPlayable && !t.IsCustom && t.Occurence != CharacterTemplate.OccurenceType.PREMIUM
                && t.Occurence != CharacterTemplate.OccurenceType.SEASONAL && !Game.Inventory.IsCharacterUnlocked(t.Id, true))
            {
                count++;
            }
        }
        return count;
    }

    private static DateTime NowUtc()
    {
        DateTime now = Game.TimeManager.NowAntiTamper();
        return now.Kind == DateTimeKind.Local ? now.ToUniversalTime() : now;
    }

    private void LoadState()
    {
        if (m_state != null)
        {
            return;
        }
        m_state = Game.Save.GetJsonValue<SaveState>(SAVE_KEY);
    }

    private void WriteState()
    {
        if (m_state != null)
        {
            Game.Save.SetStringValue(SAVE_KEY, JsonUtility.ToJson(m_state));
        }
    }

    #endregion
}
