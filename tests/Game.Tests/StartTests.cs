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

    [Fact]
    public void APressReachesOnlyTheShownAndUnlockedControlsAsAFingerWould()
    {
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(2f);
        Assert.Contains("no OfferManager on the screen", Assert.Throws<InvalidOperationException>(() => Program.Run("press OfferManager.OnProductRestored customCharacters")).Message);
        Assert.Throws<InvalidOperationException>(() => Program.Run("press OfferManager.WinPrize earth"));
        Assert.Throws<InvalidOperationException>(() => Program.Run("press UIDialog.OnClick BUTTON_0"));
        Assert.False(Game.Inventory.IsItemOwned(OfferDefines.CUSTOM_CHARACTERS_BASE_PACK));
        Assert.False(Game.Inventory.IsCharacterUnlocked("earth", true));

        // The first session locks the title's buttons, and the handlers they are wired to.
        Assert.Contains("not interactable", Assert.Throws<InvalidOperationException>(() => Program.Run("press UITitle.Purchases")).Message);
        Assert.Throws<InvalidOperationException>(() => Program.Run("press UITitle.OnPachinko"));
        Assert.DoesNotContain("[UIPurchases]", Program.ScreenText());

        // A dialog's buttons answer once it has slid in.
        Game.UI.Dialog.ShowDialogOk("A", "body", null);
        Assert.Throws<InvalidOperationException>(() => Program.Run("press UIDialog.Button0"));
        EngineLoop.Run(1f);
        Program.Run("press UIDialog.Button0");
        EngineLoop.Run(1f);
        Assert.False(Game.UI.Dialog.IsShowingDialog());
    }
}
