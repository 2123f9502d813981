/*
 * Tests the account backend through the running game: consent on the privacy screen logs in and
 * applies title data, coins sync to the server file and survive a failed request, a second device
 * restores the first account, and title data is fetched again at most once a minute. The
 * constructor writes a euro store catalog and a title data file under DataDir, and points the game
 * at them through environment variables. Tests call WriteTitleData between steps to see whether
 * the game fetched again. StartAndConsent is the shared path from a cold boot to a logged-in
 * player.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class AccountTests : EngineTest
{
    readonly string m_titleData;
    /// <summary>
    /// Raised on each write, so the first title data carries news seq 1 and a rewrite carries seq
    /// 2, which reads as newer news.
    /// </summary>
    int m_newsSeq;

    public AccountTests()
    {
        string catalog = Path.Combine(DataDir, "catalog.json");
        m_titleData = Path.Combine(DataDir, "title.json");
        Directory.CreateDirectory(DataDir);
        // One product priced in euros, matching the EU player whose consent StartAndConsent gives.
        File.WriteAllText(catalog, "{\"priceCurrencyCode\":\"EUR\",\"products\":[{\"productId\":\"" + OfferDefines.COIN_PURCHASE_SPECIAL_0 + "\",\"price\":\"0,99 €\"}]}");
        WriteTitleData("first news");
        Environment.SetEnvironmentVariable("GOOGLE_PLAY_CATALOG", catalog);
        Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA", m_titleData);
    }

    void WriteTitleData(string news)
    {
        // dc-2 starts exactly where dc-1 ends, and after login the save is expected to hold dc-1.
        // The gameParams carry the liveOps boost and the starfish values that are checked after
        // consent.
        File.WriteAllText(m_titleData, "{\"news\":{\"seq\":" + (++m_newsSeq) + ",\"local\":[{\"lang\":\"en\",\"txt\":\"" + news + "\",\"url\":\"\"}]},"
            + "\"dailyChallenge\":{\"id\":\"dc-1\",\"name\":\"One\",\"start\":1700000000000,\"end\":4102444800000,\"version\":1},"
            + "\"dailyChallengeNext\":{\"id\":\"dc-2\",\"name\":\"Two\",\"start\":4102444800000,\"end\":4102531200000,\"version\":1},"
            + "\"gameParams\":{\"ads.int.rewarded\":120,\"kong.starfish.available\":1,\"kong.starfish.minversion\":1,\"liveOps\":{\"boost\":2}}}");
    }

    static string News()
    {
        return Game.Save.GetStringValue("NEWS");
    }

    /// <summary>An EU player accepts the server connection on the privacy screen of the options.</summary>
    static void StartAndConsent()
    {
        // Each press is followed by a one-second run, so the screen it opens is active before the
        // next press is sent.
        ReturningPlayer();
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(1f);
        Program.Run("press UITitle.OnOptions");
        EngineLoop.Run(1f);
        Program.Run("press UIOptions.OnClickPrivacyButton");
        EngineLoop.Run(1f);
        Program.Run("press UIGDPRConsentOptionsScreen.OnAgeConsentAccepted");
        EngineLoop.Run(1f);
        // Then the advertising prompt, once.
        Program.Run("press UIGDPRConsentPrompts.OnAdvertisingPromptAccepted");
        EngineLoop.Run(1f);
    }

    [Fact]
    public void ConsentLogsInAppliesTitleDataAndARestartLogsInToTheSameAccount()
    {
        StartAndConsent();
        Assert.True(Game.Backend.IsConnected());
        string id = Game.Backend.UserId;
        Assert.NotEmpty(id);
        // The server state file holds the id, so the login reached the server and not only the
        // local save.
        Assert.Contains(id, File.ReadAllText(Path.Combine(DataDir, "playfab-server.json")));
        Assert.Contains("first news", News());
        Assert.Contains("\"boost\":2", Game.Save.GetStringValue("liveOps"));
        Assert.True(BackendManager.ShouldShowStarfishKong);
        Assert.Contains("dc-1", Game.Save.GetStringValue("dailyChallenge"));
        Assert.Contains(id, Game.Save.GetStringValue(GameSave.KeyString.ACCOUNTS));

        WriteTitleData("second news");
        // The same id after a restart means the stored login was reused, and the second news shows
        // that title data is fetched again at startup.
        Restart();
        EngineLoop.Run(1.5f);
        Assert.Equal(id, Game.Backend.UserId);
        Assert.Contains("second news", News());
        // Exactly one playFabId in the server file: the restart made no second account.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(Path.Combine(DataDir, "playfab-server.json")), "\"playFabId\""));
    }

    [Fact]
    public void CoinsChangeAtOnceSyncToTheServerAndAFailedSyncIsSentAgain()
    {
        StartAndConsent();
        Game.Inventory.AddCoins(50, ServerCurrency.TRANSACTION_SOURCE_GIFT);
        Assert.Equal(50, Game.Inventory.TotalCoins);
        // Eleven seconds lets a sync run; the save then has all 50 in serverBal, with none left
        // local or in flight.
        EngineLoop.Run(11f);
        Assert.Contains("\"cn\": 50", File.ReadAllText(Path.Combine(DataDir, "playfab-server.json")));
        Assert.Contains("\"serverBal\":50,\"localBal\":0,\"syncBal\":0", Game.Save.GetStringValue("cn"));

        // Offline the request fails: the spend stays local and the balance keeps working.
        Environment.SetEnvironmentVariable("PLAYER_OFFLINE", "1");
        // Requests now fail, so the spend stays in localBal: serverBal 50 plus localBal -20 gives
        // the 30.
        Game.Inventory.SpendCoins(20);
        Assert.Equal(30, Game.Inventory.TotalCoins);
        EngineLoop.Run(11f);
        Assert.Equal(30, Game.Inventory.TotalCoins);
        Assert.Contains("\"serverBal\":50,\"localBal\":-20,\"syncBal\":0", Game.Save.GetStringValue("cn"));

        Environment.SetEnvironmentVariable("PLAYER_OFFLINE", null);
        Restart();
        // Right after the restart the 30 comes from the saved parts; within twelve seconds the
        // queued -20 reaches the server.
        Assert.Equal(30, Game.Inventory.TotalCoins);
        EngineLoop.Run(12f);
        Assert.Contains("\"cn\": 30", File.ReadAllText(Path.Combine(DataDir, "playfab-server.json")));
        Assert.Contains("\"serverBal\":30,\"localBal\":0,\"syncBal\":0", Game.Save.GetStringValue("cn"));
    }

    [Fact]
    public void ANewDeviceRestoresTheAccountFromTheCloudRecords()
    {
        string server = Path.Combine(DataDir, "server.json");
        // Set before the data directory changes, so both devices share one server state file.
        Environment.SetEnvironmentVariable("PLAYFAB_STATE_FILE", server);
        StartAndConsent();
        string first = Game.Backend.UserId;
        Game.Inventory.AddCoins(40, ServerCurrency.TRANSACTION_SOURCE_GIFT);
        Game.Inventory.GrantItem("earth");
        Game.Backend.ReportLuckySling(7);
        EngineLoop.Run(11f);
        // Saves to the cloud before quitting, so the second device has records to restore.
        GoogleSaveManager.SaveIfNeccessary();
        Program.Run("quit");
        EngineLoop.Reset();

        // A new data directory stands for a new device: there is no local save, but the server
        // state is the same.
        Environment.SetEnvironmentVariable("PLAYER_DATA_DIR", Path.Combine(DataDir, "second-device"));
        StartAndConsent();
        string second = Game.Backend.UserId;
        Assert.NotEqual(first, second);
        Assert.Equal(0, Game.Inventory.TotalCoins);
        Assert.False(Game.Inventory.IsCharacterUnlocked("earth", true));

        // Back to the options, where the restore button is. It asks for confirmation first, and
        // button0 accepts.
        Program.Run("press UIGDPRConsentOptionsScreen.OnClickedBack");
        Program.Run("press UIOptions.OnRestoreAccountsButton");
        Assert.True(Game.UI.Dialog.IsShowingDialog());
        EngineLoop.Run(1f);
        Program.Run("press UIDialog.button0");
        EngineLoop.Run(1f);
        Assert.Equal(first, Game.Backend.UserId);
        Assert.Equal(40, Game.Inventory.TotalCoins);
        Assert.True(Game.Inventory.IsCharacterUnlocked("earth", true));
        // The reported 7 comes back as the luckySessions stat, and the second device's account
        // stays in the account list.
        Assert.Equal(7, (int)Game.Stats.GetStatPersistent("luckySessions"));
        Assert.Contains(second, Game.Save.GetStringValue(GameSave.KeyString.ACCOUNTS));
    }

    [Fact]
    public void ServerCurrencyMovesLocalToSyncToServer()
    {
        Scene.Load();
        Program.Boot();
        // Starts at 100 because nothing is saved under gm. After -30 and +10 the local part is
        // -20, so Balance is 80 and a sync is due.
        ServerCurrency gems = ServerCurrency.Load("gm", 100);
        gems.ModifyBalance(-30, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        gems.ModifyBalance(10, ServerCurrency.TRANSACTION_SOURCE_GIFT);
        Assert.Equal(80, gems.Balance);
        Assert.True(gems.NeedsToSync());

        // The request returns the whole local -20 and moves it in flight, where it no longer
        // counts as unsynced.
        Assert.Equal(-20, gems.OnBalanceSyncRequest());
        Assert.False(gems.HasUnsynced());
        gems.ModifyBalance(-5, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        // Balance adds all three parts: 100 on the server, -5 local and -20 in flight give 75.
        Assert.Equal(75, gems.Balance);

        // A failed sync hands the amount in flight back to the local balance.
        gems.OnBalanceSyncResponse(null);
        // The -20 in flight rejoins the local -5, giving -25, and Balance stays 75.
        Assert.Equal(-25, gems.GetUnsynced());
        Assert.Equal(75, gems.Balance);

        // The server's answer wins, even when it applied less than was sent.
        gems.OnBalanceSyncRequest();
        // -25 is sent, but the server applied -20 and reports 80; that balance replaces 75 and
        // nothing stays pending.
        gems.OnBalanceSyncResponse(new BackendManager.TransactionResult { VirtualCurrency = "gm", BalanceChange = -20, Balance = 80 });
        Assert.Equal(80, gems.Balance);
        Assert.False(gems.HasUnsynced());

        // The saved state wins over the starting value: 0 is passed, yet 80 comes back.
        ServerCurrency reloaded = ServerCurrency.Load("gm", 0);
        Assert.Equal(80, reloaded.Balance);
        Assert.Equal("gm", reloaded.Code);

        // A login: an amount left in flight counts as applied when the server shows it, else is queued again.
        reloaded.ModifyBalance(-10, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        reloaded.OnBalanceSyncRequest();
        // With -10 in flight the server shows 70, which is 80 - 10, so the amount counts as
        // applied.
        reloaded.OnInitialSync(70, false);
        Assert.Equal(70, reloaded.Balance);
        Assert.False(reloaded.HasUnsynced());
        reloaded.ModifyBalance(-10, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        reloaded.OnBalanceSyncRequest();
        // The server still shows 70, so this -10 was not applied: it goes back to the local part,
        // and Balance is 70 - 10 = 60.
        reloaded.OnInitialSync(70, false);
        Assert.Equal(-10, reloaded.GetUnsynced());
        Assert.Equal(60, reloaded.Balance);
        // With true as the second argument, the pending -10 is dropped and the server's 90 is
        // taken.
        reloaded.OnInitialSync(90, true);
        Assert.Equal(90, reloaded.Balance);
        Assert.False(reloaded.HasUnsynced());
    }

    [Fact]
    public void TitleDataIsFetchedAtMostOnceAMinuteAndAPurchaseTierReportDoesNotBlockIt()
    {
        StartAndConsent();
        Restart();
        EngineLoop.Run(1.5f);
        Assert.Contains("first news", News());
        WriteTitleData("second news");
        // Less than a minute has passed since the startup fetch, so this refresh is skipped and
        // the first news stays.
        Game.Backend.TriggerTitleDataRefresh();
        EngineLoop.Run(1f);
        Assert.Contains("first news", News());

        // The tier report reaches the server within 60 seconds, and the refresh after it still
        // fetches, so the report did not hold it back.
        Game.Offers.UpdatePurchaseTier(2, false);
        EngineLoop.Run(60f);
        Assert.Contains("\"purchaseTier\": \"2\"", File.ReadAllText(Path.Combine(DataDir, "playfab-server.json")));
        Game.Backend.TriggerTitleDataRefresh();
        EngineLoop.Run(1f);
        Assert.Contains("second news", News());

        // Back after an hour away, once a minute has passed since the last fetch.
        WriteTitleData("third news");
        // 61 seconds since the last fetch is not enough for a focus return to fetch. Once the
        // stored fetch time is moved two hours back, the next focus return does fetch.
        EngineLoop.Run(61f);
        Program.Run("focus off");
        Program.Run("focus on");
        EngineLoop.Run(1f);
        Assert.Contains("second news", News());
        Game.Save.SetStringValue(GameSave.KeyString.LAST_TITLE_DATA_FETCH, Game.Backend.GetNow().AddHours(-2).ToString());
        Program.Run("focus off");
        Program.Run("focus on");
        EngineLoop.Run(1f);
        Assert.Contains("third news", News());
    }
}
