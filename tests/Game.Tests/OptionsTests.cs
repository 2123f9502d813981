/*
 * Tests the options screen and the news feed by pressing buttons, restarting, and feeding news
 * JSON straight into the news manager. Settings changed on one boot are checked again after
 * `Restart`. News updates are applied in order, and each is kept or dropped according to its
 * `seq`, its language entries and whether it parses. Server-backed cases serve files from a local
 * folder through `LocalServer`, whose address is handed to the game in an environment variable
 * before the request. They then run frames until an image arrives or an error is logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;
using Debug = UnityEngine.Debug;

public class OptionsTests : EngineTest
{
    /// <summary>
    /// Sequence 3 with an English entry that has a link and a Japanese entry without one; the
    /// fallback test needs this pair.
    /// </summary>
    const string NEWS_EN = "{\"seq\":3,\"options\":0,\"local\":[{\"lang\":\"en\",\"txt\":\"Hello\",\"url\":\"https://news.example/a\"},{\"lang\":\"ja\",\"txt\":\"Konnichiwa\"}]}";

    /// <summary>
    /// Builds a one-language news update; the values are pasted in unescaped, so they must hold no
    /// quotes.
    /// </summary>
    static string News(int seq, int options, string lang, string txt, string url)
    {
        return "{\"seq\":" + seq + ",\"options\":" + options + ",\"local\":[{\"lang\":\"" + lang + "\",\"txt\":\"" + txt + "\",\"url\":\"" + url + "\"}]}";
    }

    /// <summary>
    /// Boots a returning player's save and runs 2 s, which leaves the title showing.
    /// </summary>
    static void Start()
    {
        ReturningPlayer();
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(2f);
    }

    static void OpenOptions()
    {
        Program.Press("UITitle.OnOptions", null);
        EngineLoop.Run(1f);
    }

    /// <summary>Runs frames until the condition holds or the clock has passed the limit.</summary>
    static void FramesUntil(Func<bool> done)
    {
        // The limit is 10 s of wall-clock time, not game time. If it runs out the loop stops
        // without failing, and the caller's next assert reports the miss.
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 10000)
        {
            EngineLoop.Frame();
        }
    }

    [Fact]
    public void OptionsAndLanguageChangedByThePlayerAreKeptAfterARestart()
    {
        Start();
        OpenOptions();
        Assert.Contains("musicToggle = 1", Program.ScreenText());
        // Turning both music and sound effects off mutes all audio at once.
        Program.Press("UIOptions.MusicToggle", "0");
        Program.Press("UIOptions.SfxToggle", "0");
        Assert.True(MasterAudio.IsEverythingMuted);
        Program.Press("UIOptions.OnClickLanguageSelect", null);
        EngineLoop.Run(1f);
        Program.Press("UILanguageSelect.SetLanguage", "ja");
        // Changing the language logs an analytics design event named with the new code.
        Assert.Contains(Debug.Recent, l => l == "GameAnalytics: Design lang_change_ja");
        Program.Press("UILanguageSelect.OnClickedBack", null);
        EngineLoop.Run(1f);
        Program.Press("UIOptions.OnBack", null);
        EngineLoop.Run(1f);
        Assert.Contains("logoSubtitle: <japaneseSubtitle>", Program.ScreenText());

        // The muted audio, the turned-off music setting and the chosen language are all loaded
        // back on the next boot.
        Restart();
        Assert.Equal("ja", StringTable.GetLanguageCode());
        Assert.Contains("logoSubtitle: <japaneseSubtitle>", Program.ScreenText());
        Assert.True(MasterAudio.IsEverythingMuted);
        OpenOptions();
        Assert.Contains("musicToggle = 0", Program.ScreenText());
        Assert.Contains("sfxToggle = 0", Program.ScreenText());
        Assert.False(Game.MusicManager.MusicEnabled);
    }

    [Fact]
    public void TheFirstStartTakesTheDeviceLanguageAndOtherLanguagesHideTheSubtitle()
    {
        // The device language is read only when the save holds no language, so it is set before
        // the first boot.
        Environment.SetEnvironmentVariable("PLAYER_DEVICE_LANGUAGE", "zh-TW");
        Start();
        Assert.Equal("zh-TW", StringTable.GetLanguageCode());
        Assert.Contains("logoSubtitle: <chineseTSubtitle>", Program.ScreenText());
        // English has no logo subtitle, so switching to it removes the line from the screen.
        StringTable.SetLanguage("en");
        Assert.DoesNotContain("logoSubtitle", Program.ScreenText());
    }

    [Fact]
    public void NotificationsSwitchedOnAreSavedAndRegisteredAndOffUnregisters()
    {
        UnityEngine.Random.InitState(7);
        Start();
        // The title asks for notifications after the second lucky sling; the player answers no.
        Game.Stats.SetStat("luckySessions", 1, true);
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.SEEN_PACHINKO);
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.DONE_CUSTOMIZE);
        PlayUntilDeath();
        Program.Press("UIResults.OnContinue", null);
        EngineLoop.Run(3f);
        Assert.Contains("body: GAME/NOTIFICATION_REQ_MSG", Program.ScreenText());
        EngineLoop.Run(1f);
        // Button1 declines, so the state is anything but accepted.
        Program.Press("UIDialog.Button1", null);
        Assert.NotEqual(GameSave.NotificationState.ACCEPTED, Game.Save.GetNotificationState());
        EngineLoop.Run(1f);
        OpenOptions();
        // Turning the toggle on later accepts, and registers with the push service.
        Program.Press("UIOptions.NotificationsToggle", "1");
        EngineLoop.Run(0.5f);
        Assert.Equal(GameSave.NotificationState.ACCEPTED, Game.Save.GetNotificationState());
        Assert.Contains(Debug.Recent, l => l == "ProtoPush: registered for notifications");

        Restart();
        OpenOptions();
        Assert.Contains("notificationsToggle = 1", Program.ScreenText());
        Program.Press("UIOptions.NotificationsToggle", "0");
        // Switching off after a restart gives the declined-by-request state.
        Assert.Equal(GameSave.NotificationState.DECLINED_REQUESTED, Game.Save.GetNotificationState());
    }

    [Fact]
    public void TheReplaysOptionIsSavedAndTheScreensComeBackToOptions()
    {
        Start();
        OpenOptions();
        Program.Press("UIOptions.ReplaysToggle", "1");
        Assert.True(Replays.IsGameplayRecordingEnabled());
        foreach (string open in new[] { "OnReminders", "OnClickCredits" })
        {
            Program.Press("UIOptions." + open, null);
            EngineLoop.Run(1f);
            // Each screen opened from options hides options. Switching back stands in for the
            // prefab's back button, and options must show again.
            UIScreen shown = open == "OnReminders" ? Game.UI.Reminders : Game.UI.Credits;
            Assert.True(shown.IsShowing());
            Assert.DoesNotContain("[UIOptions]", Program.ScreenText());
            // Their prefabs' back buttons.
            Game.UI.SwitchScreen(shown, Game.UI.Options);
            EngineLoop.Run(1f);
            Assert.Contains("[UIOptions]", Program.ScreenText());
        }
        // Support and privacy links open through the app's URL call, which writes a log line.
        Program.Press("UIOptions.OnClickSupport", null);
        Assert.Contains(Debug.Recent, l => l.StartsWith("Application.OpenURL: http://support.example/support"));
        Program.Press("UIOptions.OnClickPrivacyButton", null);
        Assert.Contains(Debug.Recent, l => l == "Application.OpenURL: http://studio.example/legal/privacy.html");
        Restart();
        Assert.True(Replays.IsGameplayRecordingEnabled());
        OpenOptions();
        Assert.Contains("replaysToggle = 1", Program.ScreenText());
    }

    [Fact]
    public void NewsIsAppliedKeptShownAndAcknowledgedButAnotherLanguageOrABadItemIsIgnored()
    {
        Start();
        Game.Instance.News.ApplyNewsUpdate(NEWS_EN);
        // Ignored: seq 9 with only a Japanese entry, seq 0, and a line that is not JSON. The
        // English text and seq 3 stay.
        Game.Instance.News.ApplyNewsUpdate(News(9, 2, "ja", "Only ja", ""));
        Game.Instance.News.ApplyNewsUpdate(News(0, 0, "en", "No seq", ""));
        Game.Instance.News.ApplyNewsUpdate("{not json");
        Assert.Equal("Hello", Game.Instance.News.GetNews().txt);

        Restart();
        OpenOptions();
        Assert.Contains("newsText: Hello", Program.ScreenText());
        // After the restart the kept news shows under options and the saved sequence is 3.
        Assert.Equal(3, Game.Save.GetIntValue(GameSave.KeyInt.NEWS_SEQ));
        Program.Press("UIOptions.OnClickedNews", null);
        Assert.Contains(Debug.Recent, l => l == "Application.OpenURL: https://news.example/a");

        // A language without its own entry falls back to English, and its missing url to English's.
        StringTable.SetLanguage("ja");
        Assert.Equal("Konnichiwa", Game.Instance.News.GetNews().txt);
        Assert.Equal("https://news.example/a", Game.Instance.News.GetNews().url);
    }

    [Fact]
    public void NewsIsNewOnlyAfterFiveSessionsAndWithAHigherSeq()
    {
        Start();
        Game.Instance.News.ApplyNewsUpdate(News(2, 1, "en", "Big", "sling:openPurchases"));
        // Seq 2 with options 1 is not new yet, because fewer than five sessions are counted;
        // adding five makes it important news.
        Assert.False(Game.Instance.News.IsNewNews());
        Game.Stats.AdjustStat("sessions", 5f);
        Assert.True(Game.Instance.News.IsImportantNewNews());
        Game.Instance.News.Acknowledge();
        Assert.False(Game.Instance.News.IsNewNews());
        // A repeated seq after an acknowledgement is not new. A higher seq with options 0 is new
        // but not important.
        Game.Instance.News.ApplyNewsUpdate(News(2, 1, "en", "Same seq", ""));
        Assert.False(Game.Instance.News.IsNewNews());
        Game.Instance.News.ApplyNewsUpdate(News(3, 0, "en", "Minor", ""));
        Assert.True(Game.Instance.News.IsNewNews());
        Assert.False(Game.Instance.News.IsImportantNewNews());

        // An important update that replaces one whose image is still on its way brings its own image.
        string folder = Path.Combine(DataDir, "server");
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("PLAYER_LOCAL_SERVER", LocalServer.Start(folder));
        // Seq 4 points at a 2-pixel-wide image and seq 5 at a 3-pixel-wide one. The second arrives
        // while the first image may still be loading, and the final width of 3 shows that the
        // later image wins.
        foreach (int width in new[] { 2, 3 })
        {
            File.WriteAllBytes(Path.Combine(folder, width + ".png"), new Texture2D(width, 1).EncodeToPNG());
            Game.Instance.News.ApplyNewsUpdate("{\"seq\":" + (width + 2) + ",\"options\":1,\"imageUrl\":\"https://news.example/" + width + ".png\",\"local\":[{\"lang\":\"en\",\"txt\":\"Pictured\"}]}");
        }
        FramesUntil(() => Game.Instance.News.NewsImage != null);
        Assert.Equal(3, Game.Instance.News.NewsImage.width);
    }

    [Fact]
    public void ImportantNewsShowsOnTheTitleAfterFiveSessionsAndItsLinkRuns()
    {
        UnityEngine.Random.InitState(7);
        Start();
        // Five sessions make important news show on the title as a dialog.
        Game.Stats.AdjustStat("sessions", 5f);
        EngineLoop.Run(2f);
        // The lucky sling that is due first: a run that plays out, then back to the title.
        PlayUntilDeath();
        Program.Press("UIResults.OnContinue", null);
        EngineLoop.Run(3f);
        // The lucky sling due first is played off before news arrives, so the title is back in
        // normal mode.
        Assert.True(Game.State.NormalMode);

        int seq = 10;
        // Seqs 11, 12 and 13. A web link and the bare text "x" are both passed to the URL opener
        // as they are, while the sling scheme opens the purchases screen instead.
        foreach (string url in new[] { "https://news.example/b", "x", "sling:openPurchases" })
        {
            Game.Instance.News.ApplyNewsUpdate(News(++seq, 1, "en", "Big news", url));
            EngineLoop.Run(2f);
            Assert.True(Game.UI.Dialog.IsShowingDialog());
            Program.Press("UIDialog.Button0", null);
            EngineLoop.Run(1f);
            // Dismissing each dialog saves its seq, so the next higher seq counts as new.
            Assert.Equal(seq, Game.Save.GetIntValue(GameSave.KeyInt.NEWS_SEQ));
        }
        Assert.Contains(Debug.Recent, l => l == "Application.OpenURL: https://news.example/b");
        Assert.Contains(Debug.Recent, l => l == "Application.OpenURL: x");
        Assert.Contains("[UIPurchases]", Program.ScreenText());
    }

    [Fact]
    public void ABadReplyFromTheNewsServerChangesNothing()
    {
        string folder = Path.Combine(DataDir, "server");
        Directory.CreateDirectory(folder);
        // The served reply has a number where the news content belongs.
        File.WriteAllText(Path.Combine(folder, "fetch.json"), "{\"news\": 5}");
        Environment.SetEnvironmentVariable("PLAYER_LOCAL_SERVER", LocalServer.Start(folder));
        Start();
        Game.Instance.News.ApplyNewsUpdate(News(5, 0, "en", "Kept", ""));
        Game.Instance.News.RequestServerUpdateFromTorlavan();
        // Waits for the first engine error, then checks it is the bad-JSON one and the news
        // applied before it is untouched.
        FramesUntil(() => EngineLoop.Errors.Count > 0);
        Assert.Contains(EngineLoop.Errors, l => l.Contains("ApplyServerUpdate: bad json"));
        Assert.Equal("Kept", Game.Instance.News.GetNews().txt);
        // Clears the expected error so it is not left in `EngineLoop.Errors` after the test.
        EngineLoop.Errors.Clear();
    }
}
