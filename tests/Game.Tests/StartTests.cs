/*
 * Boots the scene through the test harness and checks the start-up path. The splash is gone once
 * the title shows, the ambient song plays, and a boot after quitting does not log a first start.
 * The second test drives presses through Program.Run and expects each refused press to throw
 * InvalidOperationException naming the reason: the control is not on screen, no button calls it,
 * it is locked, or a dialog covers it. Every restart quits, calls EngineLoop.Reset, then runs
 * Scene.Load and Program.Boot again in that order.
 */
using System;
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
        // 1.2 seconds of engine time let the title start its music before the check.
        EngineLoop.Run(1.2f);
        Assert.Contains(DarkTonic.MasterAudio.MasterAudio.Played, p => p.Name == "songAmbient");
        // The firstStartup event is registered on the first boot, so the second boot below must
        // not log an application first start.
        Assert.True(Game.Save.FirstTimeEvents.IsTutorialEventRegistered("firstStartup"));

        Program.Run("quit");
        Assert.True(EngineLoop.HasQuit);
        // A quit is always followed by Reset before the scene is loaded again.
        EngineLoop.Reset();

        Scene.Load();
        Program.Boot();
        Assert.True(Game.HasGameInitialised);
        Assert.DoesNotContain(Debug.Recent, l => l.StartsWith("Application First Start"));
    }

    [Fact]
    public void APressReachesOnlyTheShownAndUnlockedControlsAsAFingerWould()
    {
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(2f);
        // A press aimed at an owner that is not on screen fails without side effects, so the
        // custom characters pack stays unowned.
        Assert.Contains("no OfferManager on the screen", Assert.Throws<InvalidOperationException>(() => Program.Run("press OfferManager.OnProductRestored customCharacters")).Message);
        Assert.False(Game.Inventory.IsItemOwned(OfferDefines.CUSTOM_CHARACTERS_BASE_PACK));
        // A public method that no button calls.
        Assert.Contains("no control", Assert.Throws<InvalidOperationException>(() => Program.Run("press UITitle.DoFrenzyIntro")).Message);
        // The refused press leaves no READY text, so nothing of the intro ran.
        Assert.DoesNotContain("GAME/READY", Program.ScreenText());

        // The first session locks the title's buttons, and the challenge button's group.
        Assert.Contains("not interactable", Assert.Throws<InvalidOperationException>(() => Program.Run("press UITitle.Purchases")).Message);
        Assert.Contains("not interactable", Assert.Throws<InvalidOperationException>(() => Program.Run("press UITitle.OnChallengeMode")).Message);
        Assert.DoesNotContain("[UIPurchases]", Program.ScreenText());
        // The refused presses leave the state machine in IN_GAME.
        Assert.Equal("IN_GAME", Game.State.CurrentStateID);

        // A returning player who has seen the prize machine is asked about customising: the dialog
        // covers the title.
        Program.Run("quit");
        EngineLoop.Reset();
        ReturningPlayer("firstStartup", HintDefines.SEEN_PACHINKO);
        Scene.Load();
        Program.Boot();
        // Three seconds give the customise dialog time to appear over the title.
        EngineLoop.Run(3f);
        Assert.Contains("GAME/CUSTOMIZE_INTRO_HINT_TITLE", Program.ScreenText());
        Assert.Contains("behind the dialog", Assert.Throws<InvalidOperationException>(() => Program.Run("press UITitle.OnOptions")).Message);
        Assert.DoesNotContain("[UIOptions]", Program.ScreenText());
    }
}
