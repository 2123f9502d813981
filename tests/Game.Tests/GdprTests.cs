/*
 * Tests GDPR consent as a player meets it: the age prompt after the early sessions, the server and
 * advertising consents that follow it, the toggles on the options privacy screen, the policy page
 * outside the EU, and the list of euro currency codes. Each test starts a local server for
 * *.example requests; its news file lets tests check that news still arrives after a player
 * declines the server. StartPlayer writes the store catalog and prefs for a player in a given
 * currency, then boots. The helpers press prompt buttons, read dialogs and log lines, and wait in
 * real time for news.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GdprTests : EngineTest
{
    /// <summary>
    /// Log lines that show whether analytics started and whether a run was reported to it.
    /// </summary>
    const string ANALYTICS_STARTED = "Analytics : Initialising the GameAnalytics SDK";
    const string RUN_EVENT = "GameAnalytics: Progression Start normalMode";

    public GdprTests()
    {
        string serverDir = Path.Combine(DataDir, "server");
        Directory.CreateDirectory(serverDir);
        File.WriteAllText(Path.Combine(serverDir, "fetch.json"), "{\"news\":{\"seq\":1,\"local\":[{\"lang\":\"en\",\"txt\":\"Fresh news\",\"url\":\"\"}]}}");
        Environment.SetEnvironmentVariable("PLAYER_LOCAL_SERVER", LocalServer.Start(serverDir));
    }

    /// <summary>
    /// A player past the no-login period (four runs, the four non-premium characters) whose store
    /// prices are in the given currency; an EU player was detected as such by an earlier start.
    /// The age prompt comes after the fourth session.
    /// </summary>
    void StartPlayer(string currency, int sessions = 4, params string[] events)
    {
        string catalog = Path.Combine(DataDir, "catalog.json");
        // priceAmountMicros is the price times a million: 0.99 gives 990000.
        File.WriteAllText(catalog, "{\"priceCurrencyCode\":\"" + currency + "\",\"products\":[{\"productId\":\"" + OfferDefines.COIN_PURCHASE_SPECIAL_0 + "\",\"price\":\"0.99\",\"priceAmountMicros\":990000}]}");
        Environment.SetEnvironmentVariable("GOOGLE_PLAY_CATALOG", catalog);
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\",\"dean\",\"matt\",\"starfish\"]}");
        PlayerPrefs.SetString("STATS", "{\"" + StatDefines.SESSIONS_PLAYED + "\":" + sessions + "}");
        // firstStartup always comes first; the other events follow, joined so that each is its own
        // quoted entry.
        PlayerPrefs.SetString("FIRST_TIME_EVENTS", "{\"m_events\":[\"" + string.Join("\",\"", events.Prepend("firstStartup")) + "\"]}");
        if (currency == "EUR")
        {
            PlayerPrefs.SetInt("GDPR_EURO_USER", (int)GDPRManager.EuroUserState.YES);
        }
        UnityEngine.Random.InitState(3);
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(3f);
    }

    static bool AgePromptShowing()
    {
        return EngineLoop.FindAll<UIGDPRConsentPrompts>().Count > 0;
    }

    static bool DialogShows(string term)
    {
        // True only while a dialog shows and some Text under it reads exactly the given term.
        return Game.UI.Dialog.IsShowingDialog() && Game.UI.Dialog.GetComponentsInChildren<Text>().Any(t => t.text == term);
    }

    static void PressPrompt(string handler)
    {
        Program.Press("UIGDPRConsentPrompts." + handler, null);
        // Three seconds after each press let the next prompt or dialog open.
        EngineLoop.Run(3f);
    }

    /// <summary>The news server answers in real time; runs frames until its reply is applied.</summary>
    static NewsClient.NewsUpdate.LocalNews WaitForNews()
    {
        // Up to 500 frames with 10 ms sleeps, about five seconds of real time, since the reply
        // comes on its own timing and not the engine's; returns null if none came.
        for (int i = 0; i < 500 && Game.Instance.News.GetNews() == null; i++)
        {
            EngineLoop.Frame();
            System.Threading.Thread.Sleep(10);
        }
        return Game.Instance.News.GetNews();
    }

    static bool PlayARunLogsAnalytics()
    {
        // Only log lines from after the tap are searched, so an earlier run's event cannot make
        // this pass.
        int from = Debug.Recent.Count;
        Program.Run("tap");
        EngineLoop.Run(1.5f);
        Assert.True(Game.State.IsPlaying);
        return Debug.Recent.Skip(from).Contains(RUN_EVENT);
    }

    [Fact]
    public void AnEuPlayerAcceptsTheAgePromptConnectsStartsAnalyticsAndIsNotAskedAgain()
    {
        StartPlayer("EUR");
        Assert.True(Game.GDPRManager.IsUserInEU());
        // Four sessions are done, so the age prompt is up at boot, and analytics waits for
        // consent.
        Assert.True(AgePromptShowing());
        Assert.DoesNotContain(ANALYTICS_STARTED, Debug.Recent);

        // Accepting the age also accepts the server: the player logs in and analytics starts.
        PressPrompt("OnAgeConsentPromptAccepted");
        Assert.Equal(GDPRManager.AgeState.ABOVE_16, Game.GDPRManager.GetConsentAge());
        Assert.Equal(GDPRManager.ServerConnectState.ACCEPTED, Game.GDPRManager.GetServerConnectState());
        Assert.True(Game.Backend.HasLoggedInBefore());
        Assert.Contains(ANALYTICS_STARTED, Debug.Recent);
        Assert.True(DialogShows("GAME/GDPR_SERVER_CONNECTED_TITLE"));
        // Dismissing the connected dialog brings up the advertising prompt.
        Program.Press("UIDialog.Button0", null);
        EngineLoop.Run(2f);
        PressPrompt("OnAdvertisingPromptAccepted");
        Assert.True(PlayARunLogsAnalytics());

        Restart();
        Assert.Equal(GDPRManager.AgeState.ABOVE_16, Game.GDPRManager.GetConsentAge());
        Assert.Equal(GDPRManager.ServerConnectState.ACCEPTED, Game.GDPRManager.GetServerConnectState());
        // After a restart the answers are kept and the prompt does not show again.
        Assert.False(AgePromptShowing());
    }

    [Fact]
    public void RejectingTheAgePromptLogsOutStopsAnalyticsClearsTheChallengeAndRequestsNews()
    {
        StartPlayer("EUR");
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // A challenge open from a minute ago (60000 ms) to an hour ahead (3600000 ms), so it is
        // ready before the rejection.
        Game.DailyChallengeManager.ApplyDailyChallengeServerUpdate("{\"id\":\"c1\",\"start\":" + (now - 60000) + ",\"end\":" + (now + 3600000) + ",\"version\":1}", null);
        Assert.True(Game.DailyChallengeManager.IsModeReady());
        PressPrompt("OnAgeConsentPromptRejected");
        Assert.Equal(GDPRManager.AgeState.BELOW_16, Game.GDPRManager.GetConsentAge());
        Assert.Equal(GDPRManager.ServerConnectState.DECLINED, Game.GDPRManager.GetServerConnectState());
        // Rejecting the age declines the server: no login and the challenge is cleared, but news
        // still comes from the local server.
        Assert.False(Game.Backend.HasLoggedInBefore());
        Assert.False(Game.DailyChallengeManager.IsModeReady());
        Assert.Equal("Fresh news", WaitForNews().txt);
        Assert.True(DialogShows("GAME/GDPR_AGE_CONSENT_REJECTED"));
        Program.Press("UIDialog.Button0", null);
        EngineLoop.Run(2f);
        Assert.False(PlayARunLogsAnalytics());

        Restart();
        Assert.Equal(GDPRManager.AgeState.BELOW_16, Game.GDPRManager.GetConsentAge());
        Assert.False(AgePromptShowing());
        Assert.False(Game.Backend.HasLoggedInBefore());
    }

    [Fact]
    public void AnEuPlayerAboveSixteenIsAskedAboutAdvertisingOnceAndTheAnswerIsKept()
    {
        StartPlayer("EUR");
        PressPrompt("OnAgeConsentPromptAccepted");
        Program.Press("UIDialog.Button0", null);
        EngineLoop.Run(3f);
        Assert.True(DialogShows("GAME/GDPR_ADVERTISING_TITLE"));

        int from = Debug.Recent.Count;
        // Only log lines from the rejection onwards are searched: the declined consent is passed
        // on twice, and the dialog closes.
        PressPrompt("OnAdvertisingPromptRejected");
        Assert.Equal(GDPRManager.TargetedAdvertisingState.DECLINED, Game.GDPRManager.GetAdvertisingState());
        Assert.Contains("IronSource: consent False", Debug.Recent.Skip(from));
        Assert.Contains("OfferManager: advertising consent declined", Debug.Recent.Skip(from));
        Assert.False(Game.UI.Dialog.IsShowingDialog());

        Restart();
        Assert.Equal(GDPRManager.TargetedAdvertisingState.DECLINED, Game.GDPRManager.GetAdvertisingState());
        // The advertising question is not asked again after a restart.
        Assert.False(DialogShows("GAME/GDPR_ADVERTISING_TITLE"));
    }

    [Fact]
    public void AnEuPlayersPrivacyScreenAsksTheAgeThenItsTogglesChangeTheStates()
    {
        // Only two sessions, before the age prompt's turn, so the age is asked on the privacy
        // screen instead.
        StartPlayer("EUR", 2, HintDefines.MAIN_TUTORIAL, HintDefines.FIRST_PRIZE_WHEEL);
        Program.Press("UITitle.OnOptions", null);
        EngineLoop.Run(2f);
        Program.Press("UIOptions.OnClickPrivacyButton", null);
        EngineLoop.Run(2f);
        Assert.Contains("[UIGDPRConsentOptionsScreen]", Program.ScreenText());
        // Nothing about the server shows until the age is answered.
        Assert.DoesNotContain("GAME/GDPR_SERVER_DESCRIPTION", Program.ScreenText());

        // Below sixteen: no toggles, and the age is asked again when the screen next opens.
        Program.Press("UIGDPRConsentOptionsScreen.OnAgeConsentRejected", null);
        // Below sixteen, the toggles are hidden and the server is declined.
        Assert.DoesNotContain("serverToggleSlider", Program.ScreenText());
        Assert.Equal(GDPRManager.AgeState.BELOW_16, Game.GDPRManager.GetConsentAge());
        Assert.Equal(GDPRManager.ServerConnectState.DECLINED, Game.GDPRManager.GetServerConnectState());
        Program.Press("UIGDPRConsentOptionsScreen.OnClickedBack", null);
        EngineLoop.Run(2f);
        Assert.Contains("[UIOptions]", Program.ScreenText());
        Assert.DoesNotContain("[UIGDPRConsentOptionsScreen]", Program.ScreenText());
        Program.Press("UIOptions.OnClickPrivacyButton", null);
        EngineLoop.Run(2f);

        // Accepting logs in and shows the server as on; the advertising prompt that follows is
        // rejected.
        Program.Press("UIGDPRConsentOptionsScreen.OnAgeConsentAccepted", null);
        EngineLoop.Run(3f);
        Assert.Equal(GDPRManager.ServerConnectState.ACCEPTED, Game.GDPRManager.GetServerConnectState());
        Assert.True(Game.Backend.HasLoggedInBefore());
        Assert.Contains("GAME/GDPR_SERVER_DESCRIPTION_YES", Program.ScreenText());
        PressPrompt("OnAdvertisingPromptRejected");

        // The toggles take the slider value as a string: 0 turns the server off and logs out, yet
        // news still arrives, and 1 accepts advertising.
        Program.Press("UIGDPRConsentOptionsScreen.ServerToggleSlider", "0");
        Assert.Equal(GDPRManager.ServerConnectState.DECLINED, Game.GDPRManager.GetServerConnectState());
        Assert.False(Game.Backend.HasLoggedInBefore());
        Assert.Equal("Fresh news", WaitForNews().txt);
        Assert.Contains("GAME/GDPR_SERVER_DESCRIPTION_NO", Program.ScreenText());

        Program.Press("UIGDPRConsentOptionsScreen.AdvertisingToggleSlider", "1");
        Assert.Equal(GDPRManager.TargetedAdvertisingState.ACCEPTED, Game.GDPRManager.GetAdvertisingState());
        Assert.Contains("IronSource: consent True", Debug.Recent);
    }

    [Fact]
    public void OutsideTheEuThePrivacyButtonOpensThePolicyPage()
    {
        StartPlayer("USD", 4, HintDefines.MAIN_TUTORIAL, HintDefines.FIRST_PRIZE_WHEEL);
        Assert.False(Game.GDPRManager.IsUserInEU());
        Program.Press("UITitle.OnOptions", null);
        EngineLoop.Run(2f);
        Program.Press("UIOptions.OnClickPrivacyButton", null);
        EngineLoop.Run(1f);
        // Outside the EU the button only opens the policy URL, which shows in the log.
        Assert.Contains("Application.OpenURL: http://studio.example/legal/privacy.html", Debug.Recent);
        Assert.DoesNotContain("[UIGDPRConsentOptionsScreen]", Program.ScreenText());
    }

    [Fact]
    public void EuroCurrencyCodesAreTheListedOnesInAnyCase()
    {
        // A bare GDPRManager on a new object, with no game booted.
        GDPRManager gdpr = new GameObject("gdpr").AddComponent<GDPRManager>();
        // Matching ignores case: EUR, GBP and TRY are listed, while USD, CHF and an empty code are
        // not.
        Assert.True(gdpr.IsEuroCurrencyCode("EUR"));
        Assert.True(gdpr.IsEuroCurrencyCode("gbp"));
        Assert.True(gdpr.IsEuroCurrencyCode("Try"));
        Assert.False(gdpr.IsEuroCurrencyCode("USD"));
        Assert.False(gdpr.IsEuroCurrencyCode("CHF"));
        Assert.False(gdpr.IsEuroCurrencyCode(""));
    }
}
