using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class NormalRunTests : EngineTest
{
    static void StartGame()
    {
        Random.InitState(7);
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(2f);
    }

    /// <summary>Taps until the player falls out of view, or gives up after a number of taps.</summary>
    static int PlayUntilDeath()
    {
        int best = 0;
        for (int i = 0; i < 60 && EngineLoop.FindAll<UIResults>().Count == 0; i++)
        {
            Program.Run("tap");
            EngineLoop.Run(1.5f);
            best = Mathf.Max(best, Game.State.Score.Distance);
        }
        return best;
    }

    [Fact]
    public void ARunClimbsDiesShowsResultsAndKeepsTheBest()
    {
        StartGame();
        Assert.True(Game.Player.IsOnStartNode());
        Assert.Contains("[UITitle]", Program.ScreenText());

        Program.Run("tap");
        EngineLoop.Run(1.5f);
        Assert.True(Game.State.IsPlaying);
        Assert.Contains(MasterAudio.Played, p => p.Name == "songMain");
        Assert.Contains(Debug.Recent, l => l == "GameAnalytics: Progression Start normalMode");
        Assert.Contains("[UIInGame]", Program.ScreenText());
        Assert.True(Game.State.Score.Distance > 0);

        int distance = PlayUntilDeath();
        Assert.Single(EngineLoop.FindAll<UIResults>());
        Assert.False(Game.State.IsPlaying);
        Assert.Contains("distance: " + distance, Program.ScreenText());
        Assert.Equal(distance, Game.Save.GetIntValue(GameSave.KeyInt.BEST_SCORE));
        Assert.Equal(distance, (int)Game.Stats.GetStatPersistent("totalDist"));

        Program.Press("UIResults.OnContinue", null);
        EngineLoop.Run(3f);
        Assert.Contains("[UITitle]", Program.ScreenText());
        Assert.DoesNotContain("[UIResults]", Program.ScreenText());

        Program.Run("quit");
        EngineLoop.Reset();
        Scene.Load();
        Program.Boot();
        Assert.Equal(distance, Game.Scoreboard.GetMyBest());
    }

    [Fact]
    public void LosingFocusMidRunPausesAndRegainingItResumes()
    {
        StartGame();
        Program.Run("tap");
        EngineLoop.Run(1.5f);
        Assert.True(Game.State.IsPlaying);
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
        PlayerPrefs.SetString("inventory", "{\"characters\":[\"monkey\",\"dean\"]}");
        PlayerPrefs.SetString(GameSave.KeyString.SELECTED_CHAR.ToString(), "dean");
        StartGame();
        Assert.Equal("dean", Game.Player.Template.Id);
        foreach (string direction in new[] { "left", "right", "left" })
        {
            Program.Run("swipe " + direction);
        }
        int rollovers = MasterAudio.Played.Count(p => p.Name == "characterRollover");
        Program.Run("swipe right");
        Assert.Equal(rollovers + 1, MasterAudio.Played.Count(p => p.Name == "characterRollover"));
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
        Assert.True(Game.State.PrizeWheelMode);
        Assert.False(Game.UI.Dialog.IsShowingDialog());
    }
}
