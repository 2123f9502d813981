/*
 * Drives whole play sessions end to end by scripting input, through `Program.Run` for taps,
 * swipes, focus and quit and `Program.Press` for screen buttons, then advancing game time with
 * `EngineLoop.Run`. Each test reads the outcome from screen text, played sounds, recent log lines
 * and the saved state. `StartGame` seeds the random generator before the scene loads, so level
 * layouts and the timing of deaths repeat from run to run. Quitting, resetting the engine and
 * booting again shows what survives a restart. Frenzy tests share the `Frenzy` event builder and
 * the `AssertFrenzyCountsIn` helper.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class NormalRunTests : EngineTest
{
    /// <summary>
    /// Seeds `Random` first, so every level built during boot and the run is the same for a given
    /// seed; `seconds` is the time run after boot, and passing 0 leaves the title's opening frames
    /// still to be seen.
    /// </summary>
    static void StartGame(int seed = 7, float seconds = 2f)
    {
        Random.InitState(seed);
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(seconds);
    }

    [Fact]
    public void ARunClimbsCollectsCoinsDiesIsSnapshottedAndSharedAndKeepsTheBestAndTheCoins()
    {
        StartGame();
        // Before the first tap the player waits on the start node under the title screen.
        Assert.True(Game.Player.IsOnStartNode());
        Assert.Contains("[UITitle]", Program.ScreenText());

        Program.Run("tap");
        EngineLoop.Run(1.5f);
        Assert.True(Game.State.IsPlaying);
        // The first tap starts the run, which is shown by the main song, the analytics progression
        // start for normal mode, the in-game HUD and a distance above zero.
        Assert.Contains(MasterAudio.Played, p => p.Name == "songMain");
        Assert.Contains(Debug.Recent, l => l == "GameAnalytics: Progression Start normalMode");
        Assert.Contains("[UIInGame]", Program.ScreenText());
        Assert.True(Game.State.Score.Distance > 0);

        // A coin for each node climbed to after the first, counted on the HUD.
        Program.Run("tap");
        EngineLoop.Run(1.5f);
        // The HUD's text must equal both the session count and the saved total, since this is the
        // first run on a fresh save.
        int hudCoins = Game.Inventory.SessionCoins;
        Assert.Contains("text: " + hudCoins, Program.ScreenText());
        Assert.True(hudCoins > 0);
        Assert.Equal(hudCoins, Game.Inventory.TotalCoins);

        // Keeps the reference to the living player so it can be checked after death, when it
        // should be despawned.
        CharacterBase player = Game.Player;
        int distance = PlayUntilDeath();
        Assert.Single(EngineLoop.FindAll<UIResults>());
        Assert.False(Game.State.IsPlaying);
        // Death brings exactly one results screen, logs the snapshot with its layout and despawns
        // the captured player.
        Assert.Contains(Debug.Recent, l => l.StartsWith("Results: snapshot taken, layout "));
        Assert.False(player.IsSpawned);
        Program.Press("UIResults.OnShare", null);
        Assert.Contains(Debug.Recent, l => l.StartsWith("SPAndroidShare: share "));
        Assert.Contains("distance: " + distance, Program.ScreenText());
        int coins = Game.Inventory.SessionCoins;
        Assert.True(coins >= hudCoins);
        Assert.Contains("coins: " + coins, Program.ScreenText());
        Assert.Contains("GameAnalytics: Resource Source coins " + coins + " gameCoins gameCoinsEarned", Debug.Recent);
        // On a fresh save the first run's distance becomes both the best score and the persistent
        // total distance.
        Assert.Equal(distance, Game.Save.GetIntValue(GameSave.KeyInt.BEST_SCORE));
        Assert.Equal(distance, (int)Game.Stats.GetStatPersistent("totalDist"));

        Program.Press("UIResults.OnContinue", null);
        // Continue clears the session coin text at once; after 3 s the title shows the same
        // number, the new total.
        Assert.DoesNotContain("text: " + coins, Program.ScreenText());
        EngineLoop.Run(3f);
        Assert.Contains("[UITitle]", Program.ScreenText());
        Assert.DoesNotContain("[UIResults]", Program.ScreenText());
        Assert.Contains("text: " + coins, Program.ScreenText());

        // Quitting and booting again reloads the best score and the coin total from saved data.
        Program.Run("quit");
        EngineLoop.Reset();
        Scene.Load();
        Program.Boot();
        Assert.Equal(distance, Game.Scoreboard.GetMyBest());
        Assert.Equal(coins, Game.Inventory.TotalCoins);
    }

    [Fact]
    public void LosingFocusMidRunPausesAndRegainingItResumes()
    {
        StartGame();
        Program.Run("tap");
        EngineLoop.Run(1.5f);
        Assert.True(Game.State.IsPlaying);
        // Focus comes back, yet the game stays paused with the pause screen up; only its resume
        // button starts the music and the run again.
        Program.Run("focus off");
        Program.Run("focus on");
        Assert.True(MasterAudio.IsPaused);
        Assert.Contains(EngineLoop.FindAll<UIScreen>(), s => s is UIPause);
        Program.Press("UIPause.OnResume", null);
        EngineLoop.Run(0.5f);
        Assert.False(MasterAudio.IsPaused);
        Assert.True(Game.State.IsPlaying);
    }

    [Fact]
    public void DeanSwipedThroughHisCodeTurnsIntoHisEasterEggForm()
    {
        ReturningPlayer();
        // Inventory and the selected character are written to prefs before boot, so the game
        // starts with that character chosen.
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\",\"dean\"]}");
        PlayerPrefs.SetString(GameSave.KeyString.SELECTED_CHAR.ToString(), "dean");
        StartGame();
        Assert.Equal("dean", Game.Player.Template.Id);
        // Three swipes enter all of the code except its last step; the fourth swipe completes it,
        // plays the rollover sound exactly once more and swaps the body shown for the easter egg
        // form.
        foreach (string direction in new[] { "left", "right", "left" })
        {
            Program.Run("swipe " + direction);
        }
        // A swipe is no tap: the player hangs on its node until the code is complete.
        Assert.True(Game.Player.IsAttached);
        int rollovers = MasterAudio.Played.Count(p => p.Name == "characterRollover");
        Program.Run("swipe right");
        Assert.Equal(rollovers + 1, MasterAudio.Played.Count(p => p.Name == "characterRollover"));
        Assert.Contains("[Player] dean\n    body: <deanEasterEgg>", Program.ScreenText());
    }

    [Fact]
    public void TheLuckySlingsTitleIsKeptAfterCharacterSelect()
    {
        ReturningPlayer();
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\",\"dean\"]}");
        StartGame();
        // A normal title would show a prompt, the customize intro.
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.SEEN_PACHINKO);
        EngineLoop.Run(2f);
        Assert.True(Game.State.PrizeWheelMode);
        Program.Run("press UITitle.OnClickedCharacterSelect");
        EngineLoop.Run(2f);
        Program.Run("press UICharacterSelect.OnBack");
        EngineLoop.Run(3f);
        // After going to character select and back, the title is still in lucky sling mode and has
        // no dialog showing.
        Assert.True(Game.State.PrizeWheelMode);
        Assert.False(Game.UI.Dialog.IsShowingDialog());
    }

    [Fact]
    public void TheCharacterWearsTheHatTheInventoryHasEquippedAndTheHatCycleTakesItOff()
    {
        ReturningPlayer();
        // One owned hat, equipped on monkey, so the player is drawn with a hat part.
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\"],\"hats\":[\"hat.monkey.PLACEHOLDER_2\"],\"equippedHats\":[\"monkey.PLACEHOLDER_2\"]}");
        StartGame();
        Assert.Contains("[Player] monkey\n    body\n    hat\n", Program.ScreenText());
        // With only one hat owned, the cycle moves from it to no hat and then back to it.
        Program.Run("press UITitle.HatCycle");
        Assert.Equal(HatDefines.HatId.NONE, Game.Inventory.GetEquippedHat("monkey"));
        Assert.DoesNotContain("    hat\n", Program.ScreenText());
        Program.Run("press UITitle.HatCycle");
        Assert.Equal(HatDefines.HatId.PLACEHOLDER_2, Game.Inventory.GetEquippedHat("monkey"));
    }

    [Fact]
    public void TheTitlesCountdownRunsToTheNextLuckySlingOrToTheLiveEventsEnd()
    {
        ReturningPlayer();
        long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // The next lucky sling is 2 h 30 s away; after about 2 s of play, 2:00:28 remain, so the
        // text begins with 02:00.
        PlayerPrefs.SetString("offers", "{\"nextLuckySling\":" + (now + 2 * 3600000L + 30000L) + "}");
        StartGame();
        EngineLoop.Run(2f);
        Assert.Contains("timerText: GAME/LUCKY_SLING", Program.ScreenText());
        Assert.Contains("text: 02:00:", Program.ScreenText());

        Program.Run("quit");
        // The event started a second ago and ends in 51 h 30 s; 51 h is 2 days and 3 h, shown as
        // 2d 03h 00m.
        string liveEvent = "{\"id\":\"e1\",\"title\":\"Event\",\"start\":" + (now - 1000L) + ",\"end\":" + (now + (2 * 24 + 3) * 3600000L + 30000L) + "}";
        // The event is stored as a JSON string inside `currentJson`, so its quotes are escaped.
        PlayerPrefs.SetString("liveEvents", "{\"currentJson\":\"" + liveEvent.Replace("\"", "\\\"") + "\"}");
        // The prefs are saved before the engine reset and the second boot reads them.
        PlayerPrefs.Save();
        EngineLoop.Reset();
        StartGame();
        EngineLoop.Run(2f);
        Assert.Contains("timerText: GAME/LIVE_EVENT_ENDS", Program.ScreenText());
        Assert.Contains("text: 2d 03h 00m", Program.ScreenText());
    }

    /// <summary>A live frenzy event of rounds of the given seconds.</summary>
    static string Frenzy(int seconds = 20)
    {
        long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Starts one second before now and ends a day later, so the event is live at boot;
        // `frenzyDuration` sets the round length in seconds.
        return "{\"id\":\"f1\",\"title\":\"Frenzy\",\"start\":" + (now - 1000L) + ",\"end\":" + (now + 86400000L) + ",\"frenzyType\":\"COINS\",\"frenzyDuration\":" + seconds + "}";
    }

    /// <summary>From the intro's start: READY, then SET and GO a second apart.</summary>
    static void AssertFrenzyCountsIn()
    {
        // Waits, for up to 600 frames, until the countdown first appears. The extra half second
        // lands each check midway through its one-second step.
        for (int i = 0; i < 600 && !Program.ScreenText().Contains("frenzyCountdown"); i++)
        {
            EngineLoop.Frame();
        }
        EngineLoop.Run(0.5f);
        Assert.Contains("frenzyCountdown: GAME/READY", Program.ScreenText());
        EngineLoop.Run(1f);
        Assert.Contains("frenzyCountdown: GAME/SET", Program.ScreenText());
        EngineLoop.Run(1f);
        Assert.Contains("frenzyCountdown: GAME/GO", Program.ScreenText());
        EngineLoop.Run(1f);
    }

    /// <summary>Rounds of 20 s, and of 68 s, whose first death comes with a minute and under a second left.</summary>
    [Theory]
    [InlineData(20)]
    [InlineData(68)]
    public void AFrenzyCountsInOnTheTitleRevivesItsDeathsEndsAfterItsTimeAndTheNextCountsInAgain(int seconds)
    {
        ReturningPlayer();
        PlayerPrefs.SetString("liveEvents", "{\"currentJson\":\"" + Frenzy(seconds).Replace("\"", "\\\"") + "\"}");
        // Seed 1 and no time after boot, so the count-in is watched from its start.
        StartGame(1, 0f);
        AssertFrenzyCountsIn();
        // While the frenzy counts in on the title, the options button is not available and
        // pressing it throws.
        Assert.Contains("not shown", Assert.Throws<System.InvalidOperationException>(() => Program.Press("UITitle.OnOptions", null)).Message);

        // Slings every 0.6 s: a death in the round's last 2 s is not revived, and the round's end
        // brings the results.
        float start = Time.timeSinceLevelLoad;
        // Taps every 0.6 s until results appear, for at most 200 taps, or 120 s of game time.
        for (int i = 0; i < 200 && EngineLoop.FindAll<UIResults>().Count == 0; i++)
        {
            Program.Run("tap");
            EngineLoop.Run(0.6f);
        }
        // The results come only after the frenzy's time is over, more than 20 s after the loop
        // began. The revive sound shows that at least one death was revived along the way.
        Assert.True(Game.LiveEvents.IsFrenzyOver());
        Assert.True(Time.timeSinceLevelLoad - start > 20f);
        Assert.Contains(MasterAudio.Played, p => p.Name == "uiRevive");
        Assert.Single(EngineLoop.FindAll<UIResults>());

        // Continuing from the results starts the next round's count-in.
        Program.Press("UIResults.OnContinue", null);
        AssertFrenzyCountsIn();
    }

    [Fact]
    public void AFrenzyInTheFirstLoginsTitleDataCountsInOnTheWaitingTitle()
    {
        // Here the frenzy comes from title data that is read at the first login. That data is
        // written to a file and pointed to by an environment variable before boot.
        ReturningPlayer("firstStartup", HintDefines.SEEN_PACHINKO, HintDefines.DONE_CUSTOMIZE);
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\",\"dean\",\"matt\",\"starfish\"]}");
        string titleData = System.IO.Path.Combine(DataDir, "title.json");
        System.IO.Directory.CreateDirectory(DataDir);
        System.IO.File.WriteAllText(titleData, "{\"liveEvent\":\"" + Frenzy().Replace("\"", "\\\"") + "\"}");
        System.Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA", titleData);
        StartGame(7, 0f);
        AssertFrenzyCountsIn();
        // After boot the backend records that a login has happened.
        Assert.True(Game.Backend.HasLoggedInBefore());
    }

    /// <summary>
    /// A revive carries on its run: the lucky sling or the normal run with its head start is
    /// counted, spent and reported once.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AnAutoReviveIsSpentOnceAndTheRevivedPlayerPlaysOnInTheSameRun(bool luckySling)
    {
        ReturningPlayer();
        // Bonuses start at two head starts and one auto revive: the lucky sling case keeps both
        // head starts (2), and the normal run spends one (1).
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\"],\"bonuses\":[2,1]}");
        if (!luckySling)
        {
            // This prefs entry leaves no lucky sling due, so the title opens in normal mode, as
            // the next assert checks.
            PlayerPrefs.SetString("offers", "{\"nextLuckySling\":4102444800000}");
        }
        // A level whose first death is a fall from high up, far above the revive node's old camera.
        StartGame(11);
        Assert.Equal(luckySling, Game.State.PrizeWheelMode);
        // The auto revive hides the results at once: play until the item is spent.
        for (int i = 0; i < 300 && Game.Inventory.GetBonusCount(GameBonus.AUTO_REVIVE) > 0; i++)
        {
            Program.Run("tap");
            EngineLoop.Run(1.5f);
        }
        EngineLoop.Run(4f);
        Assert.True(Game.State.IsPlaying);
        Assert.Equal(0, Game.Inventory.GetBonusCount(GameBonus.AUTO_REVIVE));
        // The camera has come down to frame the revive node, rather than staying where the run had climbed.
        Assert.True(Game.Player.IsAttached);
        // The camera sits between 0 and 5 units above the attached player.
        Assert.InRange(Game.Camera.Position.y - Game.Player.Position.y, 0f, 5f);

        PlayUntilDeath();
        EngineLoop.Run(4f);
        Assert.Single(EngineLoop.FindAll<UIResults>());
        // Only the normal run spends a head start. Only the lucky sling raises the played count to
        // 1. Exactly one progression complete is logged, so the revive did not end the run.
        Assert.Equal(luckySling ? 2 : 1, Game.Inventory.GetBonusCount(GameBonus.HEAD_START));
        Assert.Equal(luckySling ? 1 : 0, Game.Stats.GetStatPersistent(StatDefines.LUCKY_SLINGS_PLAYED));
        Assert.Single(Debug.Recent, l => l.StartsWith("GameAnalytics: Progression Complete"));
    }

    [Fact]
    public void AnObstacleKillsThePlayerWithItsLayoutSoundAndDebrisAndARevivesClearsIt()
    {
        ReturningPlayer();
        // One auto revive and no head start.
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\"],\"bonuses\":[0,1]}");
        StartGame();
        Program.Run("tap");
        EngineLoop.Run(1.5f);
        Assert.True(Game.State.IsPlaying);

        // A saw spawned on the player kills at once, which gives the SAW snapshot layout, the saw
        // kill sound and debris.
        EntityBase saw = Game.Entities.Spawn(EntityManager.OBSTACLE, nameof(ObstacleSaw), Game.Player.Position);
        EngineLoop.Run(0.5f);
        Assert.Contains("Results: snapshot taken, layout SAW", Debug.Recent);
        Assert.Contains(MasterAudio.Played, p => p.Name == "gameKillSaw");
        Assert.NotEmpty(EngineLoop.FindAll<Gib>());

        // After the auto revive the run goes on and the saw that killed the player is gone.
        EngineLoop.Run(4f);
        Assert.True(Game.State.IsPlaying);
        Assert.False(saw.IsSpawned);
    }

    [Fact]
    public void ATouchLetGoAfterTheDeathDoesNotSlingTheNextTitlesPlayer()
    {
        StartGame();
        Program.Run("tap");
        EngineLoop.Run(1.5f);
        // The player dies under a held touch, which lifts on the results.
        PlayUntilDeath("hold 6");
        Program.Press("UIResults.OnContinue", null);
        EngineLoop.Run(3f);
        Assert.Contains("[UITitle]", Program.ScreenText());
        Assert.False(Game.State.IsPlaying);
        // The title's player still waits on the start node, so releasing the held touch did not
        // sling it.
        Assert.True(Game.Player.IsOnStartNode());
    }

    [Fact]
    public void AHeadStartRocketsPastLevelPiecesWhichKillAgainOnceItCarriesOnAsASling()
    {
        ReturningPlayer();
        // One head start, and no lucky sling due, so the tap starts a normal run that uses it.
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\"],\"bonuses\":[1,0]}");
        PlayerPrefs.SetString("offers", "{\"nextLuckySling\":4102444800000}");
        StartGame();
        Program.Run("tap");
        // By 0.3 s the head start is spent, and a saw placed on the rocketing player makes no
        // debris.
        EngineLoop.Run(0.3f);
        Assert.Equal(0, Game.Inventory.GetBonusCount(GameBonus.HEAD_START));
        Game.Entities.Spawn(EntityManager.OBSTACLE, nameof(ObstacleSaw), Game.Player.Position);
        EngineLoop.Run(0.2f);
        Assert.Empty(EngineLoop.FindAll<Gib>());

        // By 1.7 s the rocket has turned into a normal sling, and a new saw on the player kills,
        // leaving debris.
        EngineLoop.Run(1.2f);
        Game.Entities.Spawn(EntityManager.OBSTACLE, nameof(ObstacleSaw), Game.Player.Position);
        EngineLoop.Run(0.2f);
        Assert.NotEmpty(EngineLoop.FindAll<Gib>());
    }

    [Fact]
    public void ATurnTableSwingsAQuarterTurnAndBack()
    {
        StartGame();
        // The turn table is placed at height 20 and its inner `turnerContainer` child is the part
        // that rotates.
        TurnTable table = (TurnTable)Game.Entities.Spawn(EntityManager.TURN_TABLE, EntityManager.TURN_TABLE_TEMPLATE, new Vector3(0f, 20f, 0f));
        Transform turner = table.transform.Find("turnerContainer");
        Assert.Equal(0f, turner.localEulerAngles.z, 1);
        EngineLoop.Run(1.1f);
        // It reaches 90° by 1.1 s and is back at 0° by 3.1 s, checked to one decimal place.
        Assert.Equal(90f, turner.localEulerAngles.z, 1);
        EngineLoop.Run(2f);
        Assert.Equal(0f, turner.localEulerAngles.z, 1);
    }
}
