using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : EngineTest
{
    [Fact]
    public void TheSceneBootsToTheTitleAndASecondStartIsNotAFirstPlay()
    {
        Scene.Load();
        Program.Boot();
        Assert.True(Game.HasGameInitialised);
        Assert.Empty(EngineLoop.FindAll<UISplashScreen>(true));
        Assert.Contains("[UITitle]", Program.ScreenText());
        EngineLoop.Run(1.2f);
        Assert.Contains(DarkTonic.MasterAudio.MasterAudio.Played, p => p.Name == "songAmbient");
        Assert.True(Game.Save.FirstTimeEvents.IsTutorialEventRegistered("firstStartup"));

        Program.Run("quit");
        Assert.True(EngineLoop.HasQuit);
        EngineLoop.Reset();

        Scene.Load();
        Program.Boot();
        Assert.True(Game.HasGameInitialised);
        Assert.DoesNotContain(Debug.Recent, l => l.StartsWith("Application First Start"));
    }
}
