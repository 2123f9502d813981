/*
 * Tests the daily challenge as a player meets it: the title button, the board, a timed run that
 * submits a score and wins a star, a coin retry, the version error and the character requirement.
 * StartGame builds the state each test needs. It writes title data holding today's challenge and
 * the next one, and a save with the owned characters, finished tutorials, the lives left and one
 * session played. It then boots with a fixed random seed. ToChallengeBoard and PlayRun drive the
 * screens and the run with presses and taps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class ChallengeTests : EngineTest
{
    /// <summary>
    /// Five ordinary characters, the number the challenge needs; the last test owns one fewer to
    /// show the limit.
    /// </summary>
    static readonly string[] OWNED = { "monkey", "dean", "matt", "placeholder1", "placeholder2" };

    /// <summary>
    /// A returning player owning five ordinary characters, with today's challenge in title data and the lives
    /// left today in the save; boots to the title, where the first login fetches the challenge.
    /// </summary>
    void StartGame(int lives = 3, int version = 1, string[] owned = null)
    {
        DateTime day = DateTime.UtcNow.Date;
        // Today's UTC midnight in milliseconds. The challenge lasts 86400000 ms, one day, so it
        // stays open for the whole test day.
        long start = new DateTimeOffset(day).ToUnixTimeMilliseconds();
        // version is 1 by default; 2 marks the challenge as needing a newer game, as in the
        // version error test.
        string today = JsonSerializer.Serialize(new { id = "dc-test", name = "Test Climb", start, end = start + 86400000L, version });
        string next = JsonSerializer.Serialize(new { id = "dc-next", name = "Next Climb", start = start + 86400000L, end = start + 2 * 86400000L, version = 1 });
        Directory.CreateDirectory(DataDir);
        string titleData = Path.Combine(DataDir, "title-data.json");
        // Each title data value is itself a JSON string, so the challenges are encoded twice.
        File.WriteAllText(titleData, JsonSerializer.Serialize(new Dictionary<string, string> { { "dailyChallenge", today }, { "dailyChallengeNext", next } }));
        Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA", titleData);
        string inventory = JsonSerializer.Serialize(new { characters = owned ?? OWNED, themes = new[] { "themeWildWest" } });
        string events = JsonSerializer.Serialize(new { m_events = new[] { "firstStartup", "mainTutorial", "doneCustomize" } });
        // The lives are stored with the challenge id dc-test, the same id as today's challenge.
        string challenge = JsonSerializer.Serialize(new { challengeId = "dc-test", lives });
        File.WriteAllText(Path.Combine(DataDir, "prefs.json"), JsonSerializer.Serialize(new Dictionary<string, string> { { "inventory", inventory }, { "FIRST_TIME_EVENTS", events }, { "dailyChallenge", challenge }, { "STATS", "{\"" + StatDefines.SESSIONS_PLAYED + "\":1}" } }));

        // A fixed seed, so each test plays the same way every time.
        UnityEngine.Random.InitState(3);
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(4f);
    }

    static void ToChallengeBoard()
    {
        // Opens the challenge board and closes its general info panel, giving each screen time to
        // open.
        Program.Press("UITitle.OnChallengeMode", null);
        EngineLoop.Run(4f);
        Program.Press("UILeaderboard.OnPressShowGeneralInfo", null);
        EngineLoop.Run(1f);
        Program.Press("UILeaderboard.OnPressCloseGeneralInfo", null);
        EngineLoop.Run(3f);
    }

    /// <summary>Slings at the given interval until the run ends.</summary>
    static void PlayRun(float interval)
    {
        Program.Run("tap");
        // At most 40 taps, so a run that never ends cannot hang the test; the ten seconds
        // afterwards let the end of the run play out.
        for (int i = 0; i < 40 && Game.State.IsPlaying; i++)
        {
            EngineLoop.Run(interval);
            Program.Run("tap");
        }
        EngineLoop.Run(10f);
    }

    [Fact]
    public void AFinishedRunIsTimedSubmittedAndWinsTheStar()
    {
        StartGame();
        // The challenge fetched while the title shows lights its challenge button.
        Assert.Contains("challengeIndicatorSprite: <challengeIndicatorOn>", Program.ScreenText());
        ToChallengeBoard();
        Assert.Contains("challengeName: Test Climb", Program.ScreenText());
        Assert.DoesNotContain("lockedRequirementText", Program.ScreenText());
        Assert.Contains("name: GAME/WORLD_AVERAGE", Program.ScreenText());

        PlayRun(1f);
        Assert.True(Game.DailyChallengeManager.IsCompleted());
        // The best score decodes to the run time in milliseconds, which both the log line and the
        // board must show.
        int time = CharacterDefines.DecodeScore(Game.DailyChallengeManager.GetBestScore());
        Assert.Contains("Daily challenge complete in " + time + " ms", Debug.Recent);
        // The leaderboard submission is logged as JSON carrying the raw, undecoded score.
        Assert.Contains(Debug.Recent, l => l.StartsWith("{\"score\":" + Game.DailyChallengeManager.GetBestScore() + ",\"leaderboard\":\"dailyChallenge\",\"updated\":true}"));
        Assert.Equal(1, Game.Save.GetIntValue(GameSave.KeyInt.DAILY_TOTAL_STARS));
        Assert.Contains("stars: 1", Program.ScreenText());
        Assert.Contains("bestTime: " + UILeaderboard.FormatTime(time), Program.ScreenText());
        Assert.Equal(3, Game.DailyChallengeManager.NumberOfLives);

        // Done today, it can still be played, and a better time is a new best.
        PlayRun(0.7f);
        // A tap every 0.7 seconds instead of every second gives the faster time.
        int better = CharacterDefines.DecodeScore(Game.DailyChallengeManager.GetBestScore());
        Assert.True(better < time);
        Assert.True(Game.DailyChallengeManager.WasLastSubmittedScoreNewBest);
        Assert.Contains("score: " + UILeaderboard.FormatTime(better), Program.ScreenText());
        // The star total stays 1: a second completion on the same day wins no more.
        Assert.Equal(1, Game.Save.GetIntValue(GameSave.KeyInt.DAILY_TOTAL_STARS));
    }

    [Fact]
    public void ARetryCostsTwentyFiveCoinsAndIsRefusedWhenShort()
    {
        // The coin retry shows when an ad is ready only to a player owning every ordinary character.
        StartGame(0, 1, new[] { "monkey", "dean", "matt", "magicOrb", "earth", "starfish", "placeholder1", "placeholder2" });
        ToChallengeBoard();
        Assert.Equal(0, Game.DailyChallengeManager.NumberOfLives);
        Assert.Contains("livesText: GAME/CHALLENGE_REFILL", Program.ScreenText());

        // With no coins the retry does not happen: the lives stay 0 and the purchase screen opens.
        Program.Press("UIChallenge.OnRetryCoins", null);
        EngineLoop.Run(2f);
        Assert.Equal(0, Game.DailyChallengeManager.NumberOfLives);
        Assert.Contains(EngineLoop.FindAll<UIScreen>(), s => s is UIPurchases);

        // With 30 coins, back on the challenge, the retry takes 25 and leaves 5.
        Game.Inventory.AddCoins(30, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        Program.Press("UIPurchases.OnBack", null);
        EngineLoop.Run(2f);
        Program.Press("UIChallenge.OnRetryCoins", null);
        Assert.Equal(5, Game.Inventory.TotalCoins);
        // The lives refill only after the retry has run a while: 0 at once, 3 five seconds later,
        // with the player back on the start node.
        Assert.Equal(0, Game.DailyChallengeManager.NumberOfLives);
        EngineLoop.Run(5f);
        Assert.Equal(3, Game.DailyChallengeManager.NumberOfLives);
        Assert.Contains("livesText: GAME/CHALLENGE_LIVES", Program.ScreenText());
        Assert.True(Game.Player.IsOnStartNode());
    }

    [Fact]
    public void AChallengeForANewerGameShowsTheVersionErrorWhoseCloseLinksToTheStore()
    {
        // version 2: the challenge is for a newer game than this one.
        StartGame(3, 2);
        Program.Press("UITitle.OnChallengeMode", null);
        EngineLoop.Run(4f);
        Assert.Contains("errorText: GAME/DAILY_LB_ERROR_VERSION", Program.ScreenText());
        // A tap while the error shows does not start a run.
        Program.Run("tap");
        EngineLoop.Run(1f);
        Assert.False(Game.State.IsPlaying);

        // Closing the error opens a URL, and two seconds later the error still shows.
        Program.Press("UILeaderboard.OnPressCloseError", null);
        Assert.Contains(Debug.Recent, l => l.StartsWith("Application.OpenURL: "));
        EngineLoop.Run(2f);
        Assert.Contains("errorText: GAME/DAILY_LB_ERROR_VERSION", Program.ScreenText());
    }

    [Fact]
    public void TheChallengeNeedsFiveOrdinaryCharactersAndTheCustomPackDoesNotCount()
    {
        // Four ordinary characters plus four custom ones. The custom pack adds nothing, so the
        // mode stays off until placeholder2 makes five.
        StartGame(3, 1, new[] { "monkey", "dean", "matt", "placeholder1", "custom0", "custom1", "custom2", "custom3" });
        Assert.False(Game.DailyChallengeManager.IsModeEnabled());
        Assert.Contains("challengeIndicatorSprite: <challengeIndicatorOff>", Program.ScreenText());
        Game.Inventory.UnlockCharacter("placeholder2", false, 1);
        Assert.True(Game.DailyChallengeManager.IsModeEnabled());
    }
}
