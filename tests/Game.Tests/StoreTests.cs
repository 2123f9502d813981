/*
 * Drives the store end to end on a booted game. Each test writes a catalogue in a chosen currency,
 * points GOOGLE_PLAY_CATALOG at it, and boots a returning player with a fixed random seed. The
 * tests then check prices, the daily store specials, billing buys, cancels, restores and what
 * survives restarts. Billing is a static GoogleIAB and GoogleIABManager pair shared by the whole
 * process, so ResetBilling runs before and after every test and on each restart. Restart keeps
 * owned purchases and lets a callback edit PlayerPrefs between sessions. Without
 * TestApprovesPurchases the buys here fail with an OnPurchaseFail log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using Prime31;
using UnityEngine;
using Xunit;
using SlotType = OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType;

public class StoreTests : EngineTest
{
    /// <summary>
    /// This is the PlayerPrefs key holding the saved specials, including rolloverTime, which the
    /// day-passing test edits while the game is away.
    /// </summary>
    const string SPECIALS_KEY = "storeSpecials";

    public StoreTests()
    {
        // Each test starts with no subscribed handlers, no approval and nothing owned, whatever an
        // earlier test left.
        ResetBilling(false);
    }

    public override void Dispose()
    {
        ResetBilling(false);
        base.Dispose();
    }

    /// <summary>
    /// One billing service per process: the stores earlier games subscribed are dropped, and what
    /// billing owns and its approval too unless a restart keeps them.
    /// </summary>
    static void ResetBilling(bool keepOwned)
    {
        const BindingFlags STATICS = BindingFlags.Static | BindingFlags.NonPublic;
        // Each static delegate field of GoogleIABManager is nulled, dropping every handler an
        // earlier boot attached. Non-delegate statics are left alone.
        foreach (FieldInfo f in typeof(GoogleIABManager).GetFields(STATICS))
        {
            if (typeof(Delegate).IsAssignableFrom(f.FieldType))
            {
                f.SetValue(null, null);
            }
        }
        // A restart passes true, so the approval setting and what billing holds in s_owned carry
        // over to the next session.
        if (!keepOwned)
        {
            GoogleIAB.TestApprovesPurchases = false;
            ((System.Collections.IList)typeof(GoogleIAB).GetField("s_owned", STATICS).GetValue(null)).Clear();
        }
    }

    /// <summary>A catalogue in the currency.</summary>
    void Start(string currency)
    {
        // The catalogue carries three products with price strings and micros. The coin tests read
        // 0.99 and the 2500 coins title from it.
        string path = Path.Combine(DataDir, "catalog.json");
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(path, "{\"priceCurrencyCode\":\"" + currency + "\",\"products\":["
            + "{\"productId\":\"" + OfferDefines.COIN_PURCHASE_SPECIAL_0 + "\",\"title\":\"1000 coins\",\"price\":\"0.99\",\"priceAmountMicros\":990000},"
            + "{\"productId\":\"" + OfferDefines.COIN_PURCHASE_SPECIAL_1 + "\",\"title\":\"2500 coins\",\"price\":\"1.99\",\"priceAmountMicros\":1990000},"
            + "{\"productId\":\"" + OfferDefines.PRODUCT_ID_EARTH_CHARACTER + "\",\"title\":\"Earth\",\"price\":\"2.99\",\"priceAmountMicros\":2990000}]}");
        // The path is set before the boot, so the store's first query sees this catalogue.
        Environment.SetEnvironmentVariable("GOOGLE_PLAY_CATALOG", path);
        // A returning player gets the unlocked title buttons that OpenShop needs; a first session
        // locks Purchases.
        ReturningPlayer();
        // A fixed seed makes the specials drawn at boot and on each rollover repeat, which the
        // exact item ids asserted below depend on.
        UnityEngine.Random.InitState(3);
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(1f);
    }

    void Restart(Action whileAway = null)
    {
        Program.Run("quit");
        // The callback runs after the quit and before Reset, so its PlayerPrefs edits land between
        // the two sessions.
        if (whileAway != null)
        {
            whileAway();
        }
        EngineLoop.Reset();
        // Owned purchases are kept, so the next boot's inventory query can still report them.
        ResetBilling(true);
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(1f);
    }

    static OfferManagerStoreSpecials.StoreSpecials Specials
    {
        get { return Game.Offers.StoreSpecials; }
    }

    static void OpenShop()
    {
        // Presses the title's Purchases button as a finger would, then waits three seconds for the
        // shop to show.
        Program.Press("UITitle.Purchases", null);
        EngineLoop.Run(3f);
    }

    [Fact]
    public void TheStoreIsReadyWithTheQueriedPricesAndTheFreeSpecialIsClaimedOnceAndStaysClaimed()
    {
        Start("EUR");
        Assert.True(Game.StoreManager.IsReady());
        Assert.Equal("0.99", Game.StoreManager.GetProductPriceById(OfferDefines.COIN_PURCHASE_SPECIAL_0));
        Assert.Equal("2500 coins", Game.StoreManager.GetProductTitleById(OfferDefines.COIN_PURCHASE_SPECIAL_1));
        // The value getter gives a number, compared here to three decimal places, where the price
        // getter gives the string.
        Assert.Equal(2.99f, Game.StoreManager.GetProductValueById(OfferDefines.PRODUCT_ID_EARTH_CHARACTER), 3);
        // With the EUR catalogue, the GDPR check reports the user as in the EU.
        Assert.True(Game.GDPRManager.IsUserInEU());

        OpenShop();
        Assert.Contains("smallSpecialCost: GAME/FREE", Program.ScreenText());
        Assert.Contains("specialsRefreshTimer: GAME/SHOP_SPECIALS_DESC_TIME", Program.ScreenText());
        Assert.Equal("offerRevive", Specials.GetSlot(SlotType.DAILY_SMALL).ItemId);
        Program.Press("UIStoreSpecials.OnSmallSpecialPurchase", null);
        // The button locks right after the first press, so a second tap cannot claim the free
        // special again.
        Assert.Contains("not interactable", Assert.Throws<InvalidOperationException>(() => Program.Press("UIStoreSpecials.OnSmallSpecialPurchase", null)).Message);
        EngineLoop.Run(2f);
        // The free offerRevive special grants one auto-revive bonus.
        Assert.Equal(1, Game.Inventory.GetBonusCount(GameBonus.AUTO_REVIVE));
        Assert.True(Specials.IsOfferClaimed(SlotType.DAILY_SMALL));

        Restart();
        // The claim is saved, so after the restart it still holds and the shop shows the slot as
        // purchased.
        Assert.True(Specials.IsOfferClaimed(SlotType.DAILY_SMALL));
        Assert.Equal(1, Game.Inventory.GetBonusCount(GameBonus.AUTO_REVIVE));
        OpenShop();
        Assert.Contains("smallSpecialCost: GAME/SHOP_PURCHASED", Program.ScreenText());
    }

    [Fact]
    public void ABillingCancelGrantsNothingAndARestoreWithNothingOwnedGrantsNothing()
    {
        Start("USD");
        int coins = Game.Inventory.TotalCoins;
        bool? reported = null;
        Game.StoreManager.OnProductPurchased += (ok, id) => reported = ok;

        // The buy waits on the store at once. Unapproved, it then fails, raising no
        // OnProductPurchased and granting no coins.
        Game.StoreManager.BuyItem(OfferDefines.COIN_PURCHASE_SPECIAL_0);
        Assert.True(Game.StoreManager.IsWaitingForStore);
        EngineLoop.Run(0.5f);
        Assert.False(Game.StoreManager.IsWaitingForStore);
        Assert.Null(reported);
        Assert.Equal(coins, Game.Inventory.TotalCoins);
        Assert.Contains(Debug.Recent, l => l.Contains("OnPurchaseFail") && l.Contains("-1005"));

        Program.Press("UITitle.OnOptions", null);
        EngineLoop.Run(1f);
        // A restore with nothing owned still reports success, yet grants neither coins nor the
        // Earth character.
        Program.Press("UIOptions.OnClickedRestorePurchases", null);
        EngineLoop.Run(0.5f);
        Assert.Contains(Debug.Recent, l => l.Contains("GAME/RESTORE_OK_TITLE"));
        Assert.Equal(coins, Game.Inventory.TotalCoins);
        Assert.False(Game.Inventory.IsCharacterUnlocked(CharacterDefines.CHARACTER_TEMPLATE_EARTH, true));
    }

    [Fact]
    public void AnApprovedCoinPackIsConsumedAndGrantedOnceAndACharacterIsGrantedAndKept()
    {
        Start("USD");
        GoogleIAB.TestApprovesPurchases = true;
        int coins = Game.Inventory.TotalCoins;

        Game.StoreManager.BuyItem(OfferDefines.COIN_PURCHASE_SPECIAL_0);
        EngineLoop.Run(1f);
        // The pack adds its 1000 coins and lifts the highest purchased tier stat to 1.
        Assert.Equal(coins + 1000, Game.Inventory.TotalCoins);
        Assert.Equal(1, (int)Game.Stats.GetStatPersistent(StatDefines.HIGHEST_PURCHASED_TIER));
        Assert.Contains(Debug.Recent, l => l.StartsWith("GameAnalytics: Business USD") && l.Contains(OfferDefines.COIN_PURCHASE_SPECIAL_0));
        Assert.False(Game.StoreManager.IsWaitingForStore);

        Game.StoreManager.BuyItem(OfferDefines.PRODUCT_ID_EARTH_CHARACTER);
        EngineLoop.Run(1f);
        Assert.True(Game.Inventory.IsCharacterUnlocked(CharacterDefines.CHARACTER_TEMPLATE_EARTH, true));
        // Buying the character leaves the coin total unchanged.
        Assert.Equal(coins + 1000, Game.Inventory.TotalCoins);

        // Billing still reports the character and no longer the consumed pack: nothing is paid twice.
        Restart();
        EngineLoop.Run(1f);
        // After the restart, the inventory query reports one purchase: the kept character, not the
        // consumed pack.
        Assert.Contains(Debug.Recent, l => l.StartsWith("OnQueryInventorySuccess") && l.EndsWith("purchases 1"));
        Assert.True(Game.Inventory.IsCharacterUnlocked(CharacterDefines.CHARACTER_TEMPLATE_EARTH, true));
        Assert.Equal(coins + 1000, Game.Inventory.TotalCoins);
    }

    [Fact]
    public void RolloversPickTheFreeBoostsThePaidPackEveryThirdAndItsPriceFromTheStore()
    {
        Start("USD");
        // The boot already did the first refresh, so the count starts at 1.
        Assert.Equal(1, (int)Game.Stats.GetStatPersistent("storeSpecialsRefreshCount"));
        // With the fixed seed, the next two forced rollovers give offerSuperSling and then
        // offerRevive, with no paid pack.
        Specials.ForceRollover();
        Assert.Equal("offerSuperSling", Specials.GetSlot(SlotType.DAILY_SMALL).ItemId);
        Assert.False(Specials.GetSlot(SlotType.DAILY_SMALL_PAID).HasItem());
        Specials.ForceRollover();
        Assert.Equal("offerRevive", Specials.GetSlot(SlotType.DAILY_SMALL).ItemId);

        // The third forced rollover empties the free small slot and fills the paid slot with the
        // 0.99 coin pack.
        Specials.ForceRollover();
        Assert.False(Specials.GetSlot(SlotType.DAILY_SMALL).HasItem());
        Assert.Equal(OfferDefines.COIN_PURCHASE_SPECIAL_0, Specials.GetSlot(SlotType.DAILY_SMALL_PAID).ItemId);
        OpenShop();
        string screen = Program.ScreenText();
        Assert.Contains("smallSpecialPaidCost: 0.99", screen);
        Assert.Contains("smallPaidCoinAmount: +1000", screen);
        Assert.True(EngineLoop.FindAll<UIStoreSpecials>()[0].m_smallSpecialPaidButton.interactable);
        // The paid button is live, but the buy is not approved, so billing fails and the coins
        // stay at 0.
        Program.Press("UIStoreSpecials.OnSmallPaidPurchase", null);
        EngineLoop.Run(0.5f);
        Assert.Contains(Debug.Recent, l => l.Contains("OnPurchaseFail") && l.Contains("-1005"));
        Assert.Equal(0, Game.Inventory.TotalCoins);

        // At purchase tier 2, three more rollovers bring the paid slot round again holding the
        // larger COIN_PURCHASE_SPECIAL_1.
        Game.Offers.UpdatePurchaseTier(2, true);
        for (int i = 0; i < 3; i++)
        {
            Specials.ForceRollover();
        }
        Assert.Equal(OfferDefines.COIN_PURCHASE_SPECIAL_1, Specials.GetSlot(SlotType.DAILY_SMALL_PAID).ItemId);
    }

    [Fact]
    public void AfterTheCustomizeTutorialTheSpecialsAreACharacterAndAHatOrAccessoryBoughtForCoins()
    {
        Start("USD");
        // Once DONE_CUSTOMIZE is registered, the next rollover fills the large slot with a hat or
        // accessory and the rare slot with a non-rare character.
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.DONE_CUSTOMIZE);
        Specials.ForceRollover();
        string large = Specials.GetSlot(SlotType.DAILY_LARGE).ItemId;
        Assert.True(large.StartsWith("hat.") || large.StartsWith("acc."));
        string character = Specials.GetSlot(SlotType.DAILY_RARE).ItemId;
        Assert.False(Game.Inventory.GetCharacterById(character).IsRare);

        // Worked numbers: 2200 minus the 1000 character leaves 1200. The large item then costs 500
        // for a hat, leaving 700, or 1000 otherwise, leaving 200.
        Game.Inventory.AddCoins(2200, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        OpenShop();
        Program.Press("UIStoreSpecials.OnRareSpecialPurchase", null);
        EngineLoop.Run(2f);
        Assert.Equal(1200, Game.Inventory.TotalCoins);
        Assert.True(Game.Inventory.IsCharacterUnlocked(character, true));
        // Buying a character also selects it.
        Assert.Equal(character, Game.Instance.GetSelectedCharacter());

        OpenShop();
        Program.Press("UIStoreSpecials.OnLargeSpecialPurchase", null);
        EngineLoop.Run(2f);
        Assert.True(Game.Inventory.IsItemOwned(large));
        Assert.Equal(large.StartsWith("hat.") ? 700 : 200, Game.Inventory.TotalCoins);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheRareSpecialIsRefusedWithoutTheCoinsThenBoughtAndADayLaterNewSlotsCome()
    {
        Start("USD");
        string theme = Specials.GetSlot(SlotType.DAILY_RARE).ItemId;
        // Before the customise tutorial the rare slot holds a theme priced at 10000 coins.
        Assert.True(Game.Inventory.IsValidTheme(theme));
        OpenShop();
        Assert.Contains("rareSpecialCost: 10000", Program.ScreenText());

        // 9999 is one short: the press plays uiGank, takes no coins and leaves the slot unclaimed.
        Game.Inventory.AddCoins(9999, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        Program.Press("UIStoreSpecials.OnRareSpecialPurchase", null);
        EngineLoop.Run(1.5f);
        Assert.Contains(MasterAudio.Played, p => p.Name == "uiGank");
        Assert.Equal(9999, Game.Inventory.TotalCoins);
        Assert.False(Specials.IsOfferClaimed(SlotType.DAILY_RARE));

        Game.Inventory.AddCoins(1, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        Program.Press("UIStoreSpecials.OnRareSpecialPurchase", null);
        // The claim is set at the press itself, while the coin deduction and theme unlock are
        // checked after the wait.
        Assert.True(Specials.IsOfferClaimed(SlotType.DAILY_RARE));
        EngineLoop.Run(1.5f);
        Assert.Equal(0, Game.Inventory.TotalCoins);
        Assert.True(Game.Inventory.IsThemeUnlocked(theme, true));

        // A day passes while the game is away: the next start rolls over to new, unclaimed slots.
        Restart(() =>
        {
            string saved = PlayerPrefs.GetString(SPECIALS_KEY);
            string rollover = Regex.Match(saved, "\"rolloverTime\":(\\d+)").Groups[1].Value;
            // The saved rolloverTime is found by regex and lowered by 86401000, then flushed so
            // the next boot reads the edited value.
            PlayerPrefs.SetString(SPECIALS_KEY, saved.Replace(rollover, (long.Parse(rollover) - 86401000L).ToString()));
            PlayerPrefs.Save();
        });
        EngineLoop.Run(1.5f);
        // The boot after the edit does the second refresh, which draws a new rare item and
        // offerSuperSling again.
        Assert.Equal(2, (int)Game.Stats.GetStatPersistent("storeSpecialsRefreshCount"));
        Assert.NotEqual(theme, Specials.GetSlot(SlotType.DAILY_RARE).ItemId);
        Assert.False(Specials.IsOfferClaimed(SlotType.DAILY_RARE));
        Assert.Equal("offerSuperSling", Specials.GetSlot(SlotType.DAILY_SMALL).ItemId);
        TimeSpan left = Specials.GetTimeTillRollover();
        // The new rollover lies over 23 hours ahead, and two seconds of engine time shorten it by
        // about two seconds.
        Assert.True(left.TotalHours > 23d);
        EngineLoop.Run(2f);
        Assert.InRange((left - Specials.GetTimeTillRollover()).TotalSeconds, 1.9d, 2.1d);
    }
}
