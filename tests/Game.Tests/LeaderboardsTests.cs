/*
 * Covers the leaderboard and sign-in paths of the native Google Play service, the Playfab backend
 * and the ProtoNet score server. Most tests boot the full game with a fixed random seed and drive
 * the UI through Program.Run and Program.Press commands. They play runs with PlayUntilDeath, then
 * inspect the fake PlayGameServices tables, saved values, screen text and the Debug.Recent log.
 * Each leaderboard is created from a service, initialised with an id and scope, and refreshed.
 * LoadBoard waits half a second of engine time for this, while Poll sleeps between frames so that
 * ProtoNet's real-time requests can finish.
 */
using System;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;

public class LeaderboardsTests : EngineTest
{
    /// <summary>
    /// Platform id of the distance board on Google Play; the fake service keys its best scores and
    /// rows by it.
    /// </summary>
    static readonly string DISTANCE_ID = GameServicesDefines.GetPlatformLeaderboardId(GameServicesDefines.Leaderboards.DISTANCE, GameServices.GameServicesProvider.GOOGLE_PLAY);

    static void StartGame()
    {
        // Seed 7 fixes every random choice in the game, so runs in these tests repeat identically.
        UnityEngine.Random.InitState(7);
        Scene.Load();
        Program.Boot();
        // Three seconds of engine time let boot and any automatic sign-in finish before a test
        // acts.
        EngineLoop.Run(3f);
    }

    static GameServices.LeaderboardBase LoadBoard(GameServices service, GameServicesDefines.Leaderboards id)
    {
        GameServices.LeaderboardBase board = service.CreateLeaderboard();
        board.Init(id, UserScope.FriendsOnly, TimeScope.AllTime);
        // The refresh is asynchronous. Half a second is enough for the native service, but the
        // board can still be LOADING afterwards, as the Playfab test shows.
        board.RefreshScores();
        EngineLoop.Run(0.5f);
        return board;
    }

    [Fact]
    public void SignInOpenTheSheetAndARunsScoreComesBackOnTheBoard()
    {
        ReturningPlayer();
        StartGame();
        Assert.True(Game.GameServicesNative.IsLoggedIn());
        string charactersId = GameServicesDefines.GetPlatformLeaderboardId(GameServicesDefines.Leaderboards.TOTAL_CHARACTERS, GameServices.GameServicesProvider.GOOGLE_PLAY);
        // Signing in at boot pushes the count of unlocked non-premium characters to its board.
        Assert.Equal(Game.Inventory.GetNumUnlockedNonPremium(), PlayGameServices.BestScores[charactersId]);

        Program.Run("press UITitle.OnShowGameServices");
        Assert.Contains("[UIGameServices]", Program.ScreenText());
        Program.Run("press UIGameServices.ShowLeaderboards");
        Program.Run("press UIGameServices.ShowAchievements");
        // Both sheets are opened through the native plugin, which shows up as its log lines.
        Assert.Contains("PlayGameServices.showLeaderboards", Debug.Recent);
        Assert.Contains(Debug.Recent, l => l.StartsWith("PlayGameServices.showAchievements"));
        Program.Run("press UIGameServices.Dismiss");
        EngineLoop.Run(1f);

        int distance = PlayUntilDeath();
        Assert.True(distance > 0);
        // The run's distance is submitted as the best score and also counted as an event.
        Assert.Equal(distance, PlayGameServices.BestScores[DISTANCE_ID]);
        Assert.Equal(distance, PlayGameServices.EventCounts["<EVENT_ID_NORMAL_GAME_DISTANCE>"]);

        GameServices.LeaderboardBase board = LoadBoard(Game.GameServicesNative, GameServicesDefines.Leaderboards.DISTANCE);
        Assert.Equal(GameServices.LeaderboardBase.LoadResult.LOADED, board.Loadstate);
        // The player is the only entry on this friends board, so they sit at index 0 with the
        // run's distance.
        Assert.Equal(0, board.GetPlayerIndex());
        Assert.Equal(distance, board.GetRow(0).Score);
    }

    [Fact]
    public void ARunWalksTheFriendsScoresFromTheLowestAndKeepsTheTopOneBeaten()
    {
        // Friends at 2, 3 and 100000: a short run passes the first two but not the third.
        PlayGameServices.TestAddScore(DISTANCE_ID, "far", "Far", 100000);
        PlayGameServices.TestAddScore(DISTANCE_ID, "near", "Near", 2);
        PlayGameServices.TestAddScore(DISTANCE_ID, "next", "Next", 3);
        StartGame();
        PlayUntilDeath();
        Program.Press("UIResults.OnContinue", null);
        // The first session ends back on the title; the second run below is played with the
        // scoreboard ticker up.
        EngineLoop.Run(3f);

        // From the second session on, the ticker is up during a run.
        Assert.Null(Game.Scoreboard.TopFriendBeatenId);
        // Single also asserts that exactly one ticker exists.
        UIScoreboard ticker = EngineLoop.FindAll<UIScoreboard>().Single();
        PlayUntilDeath();
        // Scores are walked from the lowest, so the last one passed, "next" at 3, is kept as the
        // top friend beaten. "far" stays ahead and its 100000 is what the ticker shows.
        Assert.Equal("next", Game.Scoreboard.TopFriendBeatenId);
        Assert.Contains("100000", ticker.GetComponentsInChildren<Text>(true).Select(t => t.text));
    }

    [Fact]
    public void TheSheetsSwitchSignsOutAndStaysOffAcrossARestartAndSignsInWhenOn()
    {
        ReturningPlayer();
        StartGame();
        Program.Run("press UITitle.GameServices");
        // Toggle value 0 records DISABLED and signs out at once.
        Program.Run("press UIGameServices.GameServiceToggle 0");
        Assert.Equal(GameServices.GameServicesPreference.DISABLED, Game.GameServicesNative.EnabledPreference);
        Assert.False(Game.GameServicesNative.IsLoggedIn());
        EngineLoop.Run(2f);
        // The sheet redraws within two seconds with the switch shown off.
        Assert.Contains("gameServiceToggle = 0", Program.ScreenText());

        // The preference is saved, so after a restart no authenticate call is made.
        Restart();
        Assert.Equal(GameServices.GameServicesPreference.DISABLED, Game.GameServicesNative.EnabledPreference);
        Assert.DoesNotContain("PlayGameServices.authenticate", Debug.Recent);
        Assert.False(Game.GameServicesNative.IsLoggedIn());

        Program.Run("press UITitle.GameServices");
        // Switching back on signs in within half a second and stores ENABLED.
        Program.Run("press UIGameServices.GameServiceToggle 1");
        EngineLoop.Run(0.5f);
        Assert.True(Game.GameServicesNative.IsLoggedIn());
        Assert.Equal(GameServices.GameServicesPreference.ENABLED, Game.GameServicesNative.EnabledPreference);

        // Switched on while the sign-in does not get through: the sheet's refresh shows it off but
        // keeps the player's choice.
        Program.Run("press UIGameServices.GameServiceToggle 0");
        // PLAYER_OFFLINE makes the next sign-in attempt fail.
        Environment.SetEnvironmentVariable("PLAYER_OFFLINE", "1");
        Program.Run("press UIGameServices.GameServiceToggle 1");
        EngineLoop.Run(2f);
        Assert.Contains("gameServiceToggle = 0", Program.ScreenText());
        Assert.Equal(GameServices.GameServicesPreference.ENABLED, Game.GameServicesNative.EnabledPreference);
    }

    [Fact]
    public void AFailedSignInDisablesAutoLoginAndShowsTheErrorOnlyWhenOnline()
    {
        // Booting offline leaves the preference UNSET and shows no error dialog, so an unreachable
        // service is not taken as a refusal.
        Environment.SetEnvironmentVariable("PLAYER_OFFLINE", "1");
        StartGame();
        Assert.False(Game.GameServicesNative.IsLoggedIn());
        Assert.Equal(GameServices.GameServicesPreference.UNSET, Game.GameServicesNative.EnabledPreference);
        Assert.DoesNotContain(EngineLoop.FindAll<UIDialog>().SelectMany(d => d.GetComponentsInChildren<Text>()), t => t.text == "GAME/ERROR_LOGGING_IN_TITLE");

        Environment.SetEnvironmentVariable("PLAYER_OFFLINE", null);
        // When the boot is online but sign-in reports a service error, auto sign-in is turned off
        // by storing DISABLED and the error dialog is shown.
        Environment.SetEnvironmentVariable("PLAY_GAMES_SIGN_IN_ERROR", "SERVICE_DISABLED");
        Restart();
        Assert.False(Game.GameServicesNative.IsLoggedIn());
        Assert.Equal(GameServices.GameServicesPreference.DISABLED, Game.GameServicesNative.EnabledPreference);
        Assert.Contains(EngineLoop.FindAll<UIDialog>().SelectMany(d => d.GetComponentsInChildren<Text>()), t => t.text == "GAME/ERROR_LOGGING_IN_TITLE");
    }

    [Fact]
    public void PlayfabTakesANewBestThroughPostScoreAndWithoutFacebookItsBoardWaits()
    {
        StartGame();
        // Playfab logs in only after server connection is accepted.
        Game.GDPRManager.SetServerConnectState(GDPRManager.ServerConnectState.ACCEPTED);
        EngineLoop.Run(3f);
        Assert.True(Game.GameServicesPlayfab.IsLoggedIn());

        // 150 is a new best; the 90 that follows is lower and does not replace it.
        Game.Scoreboard.OnScored(150);
        Game.Scoreboard.OnScored(90);
        EngineLoop.Run(1f);
        // Only the session's best score ends up in the saved recent-score record.
        Assert.Equal("0=150", Game.Save.GetStringValue("gameServices.PLAYFAB.recent"));

        // No Facebook session, so the game requests nothing and the board waits.
        GameServices.LeaderboardBase board = LoadBoard(Game.GameServicesPlayfab, GameServicesDefines.Leaderboards.DISTANCE);
        Assert.Equal(GameServices.LeaderboardBase.LoadResult.LOADING, board.Loadstate);
    }

    [Fact]
    public void TheScoreServerListsAPostedScoreBackAndAFailedListFailsTheBoard()
    {
        StartGame();
        string folder = Path.Combine(DataDir, "server");
        Directory.CreateDirectory(folder);
        ProtoNetSettings settings = new GameObject("protonet").AddComponent<ProtoNetSettings>();
        settings.m_highScoreURL = "http://scores.example/submit.php";
        settings.m_scoreListURL = "http://scores.example/list.php";
        settings.m_debugMode = true;
        ProtoNet service = new ProtoNet();
        service.Init(settings);
        // This username is the player id later expected on the board.
        service.UISetUsername("ann");

        // No local server: the list request fails and the waiting board with it.
        GameServices.LeaderboardBase board = service.CreateLeaderboard();
        board.Init(GameServicesDefines.Leaderboards.DISTANCE, UserScope.Global, TimeScope.AllTime);
        board.RefreshScores();
        // Poll pumps frames and the service until the board leaves LOADING; with no server
        // reachable it ends FAILED.
        Poll(service, () => board.Loadstate != GameServices.LeaderboardBase.LoadResult.LOADING);
        Assert.Equal(GameServices.LeaderboardBase.LoadResult.FAILED, board.Loadstate);

        // Starts a local server over the folder and points the player at it before the submit.
        Environment.SetEnvironmentVariable("PLAYER_LOCAL_SERVER", LocalServer.Start(folder));
        service.SubmitScore(321, GameServicesDefines.Leaderboards.DISTANCE);
        // The refresh waits for the submission log line, or the list could be read before the
        // score is stored.
        Poll(service, () => Debug.Recent.Contains("ProtoNet: submission Complete"));
        board.RefreshScores();
        Poll(service, () => board.Loadstate != GameServices.LeaderboardBase.LoadResult.LOADING);
        // After a successful list, the posted score is the player's own row at index 0.
        Assert.Equal(GameServices.LeaderboardBase.LoadResult.LOADED, board.Loadstate);
        Assert.Equal(1, board.GetNumRows());
        Assert.Equal(0, board.GetPlayerIndex());
        Assert.Equal(321, board.GetRow(0).Score);
        Assert.Equal("ann", board.GetRow(1).PlayerId);
    }

    static void Poll(ProtoNet service, Func<bool> done)
    {
        // At most 500 rounds of 10 ms, about five seconds of wall time. On timeout it returns
        // quietly and the caller's assert reports the failure.
        for (int i = 0; i < 500 && !done(); i++)
        {
            // The sleep gives the request real time to progress between frames.
            System.Threading.Thread.Sleep(10);
            EngineLoop.Frame();
            // The service is pumped after each frame so that finished requests reach the board.
            service.UpdateService(false);
        }
    }
}
