/*
 * Covers the life cycle around runs and the title screen: rating prompts, the dialog queue, saving
 * across restarts, version-change hooks and the order of title prompts. Each test boots the game
 * with a fixed seed, plays whole runs through PlayOneRun and presses dialog buttons with
 * Program.Run. It then checks screen text, the save, the stats and the log. Restart reloads from
 * the save, so tests can check what survives a reboot. Static flags and environment variables that
 * a test changes are reset in finally blocks so that later tests boot clean.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LifecycleTests : EngineTest
{
    static void StartGame()
    {
        // Seed 7 makes the runs repeat identically.
        Random.InitState(7);
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(2f);
    }

    /// <summary>Plays one run to its end and goes back to the title.</summary>
    static void PlayOneRun()
    {
        PlayUntilDeath();
        Program.Press("UIResults.OnContinue", null);
        // Continuing from results and running four seconds lets the title settle, so the next step
        // starts from a settled title.
        EngineLoop.Run(4f);
    }

    static GameObject DialogScreen(string name)
    {
        // Transform.Find with a plain name looks only at the direct children of the dialog root.
        return Game.UI.Dialog.transform.Find(name).gameObject;
    }

    [Fact]
    public void AfterEnoughRunsTheTitleAsksForARatingAndANoLeadsToFeedback()
    {
        StartGame();
        // Six runs are enough for the title to offer the rating prompt.
        for (int i = 0; i < 6; i++)
        {
            PlayOneRun();
        }
        Assert.Contains("title: GAME/RATE_GAME_TITLE", Program.ScreenText());
        Assert.Contains("button2Text: GAME/RATE_GAME_LATER", Program.ScreenText());

        // Button1 is the "no" answer: it stores DECLINED and follows with the negative dialog.
        Program.Run("press UIDialog.Button1");
        EngineLoop.Run(2f);
        Assert.Contains("title: GAME/RATE_GAME_NEGATIVE_TITLE", Program.ScreenText());
        Assert.Equal((int)DialogResult.DECLINED, Game.Save.GetIntValue(GameSave.KeyInt.RATE_US_STATUS));

        // Accepting the negative dialog opens an email composer for feedback and closes the
        // dialog.
        Program.Run("press UIDialog.Button0");
        EngineLoop.Run(2f);
        Assert.Contains(Debug.Recent, l => l.StartsWith("EtceteraAndroid.showEmailComposer: feedback@game.example"));
        Assert.DoesNotContain("[UIDialog]", Program.ScreenText());

        // After a decline the prompt does not come back on later runs.
        PlayOneRun();
        Assert.DoesNotContain("[UIDialog]", Program.ScreenText());
    }

    [Fact]
    public void QueuedDialogsShowInTurnAndAConsentDialogKeepsItsScreen()
    {
        StartGame();
        List<string> answers = new List<string>();
        // Three dialogs are queued back to back; only the first shows until it is answered.
        Game.UI.Dialog.ShowDialogOk("A", "first", b => answers.Add("A " + b));
        Game.UI.Dialog.ShowDialogYesNo("B", "second", b => answers.Add("B " + b));
        Game.UI.Dialog.ShowFeatureConsentScreen("GAME/GDPR_CONFIRM_AGE", null, b => answers.Add("C " + b), null, null);
        EngineLoop.Run(1f);
        Assert.Contains("title: A", Program.ScreenText());
        Assert.DoesNotContain("title: B", Program.ScreenText());

        Program.Run("press UIDialog.Button0");
        EngineLoop.Run(1.5f);
        // Each callback receives the pressed button, and the callbacks run in queue order.
        Assert.Equal(new[] { "A BUTTON_0" }, answers);
        Assert.Contains("title: B", Program.ScreenText());
        Assert.Contains("button1Text: GAME/NO", Program.ScreenText());

        Program.Run("press UIDialog.Button1");
        EngineLoop.Run(1.5f);
        Assert.Equal(new[] { "A BUTTON_0", "B BUTTON_1" }, answers);
        Assert.Contains("title: GAME/GDPR_CONFIRM_AGE", Program.ScreenText());
        // The consent request uses its own screen inside the dialog, not the plain text layout.
        Assert.True(DialogScreen("featureConsentScreen").activeSelf);

        // Rejecting the age prompt stores the under-16 state, closes the consent screen and shows
        // a rejection notice.
        Program.Run("press UIGDPRConsentPrompts.OnAgeConsentPromptRejected");
        EngineLoop.Run(1.5f);
        Assert.False(DialogScreen("featureConsentScreen").activeSelf);
        Assert.Contains("body: GAME/GDPR_AGE_CONSENT_REJECTED", Program.ScreenText());
        Assert.Equal(GDPRManager.AgeState.BELOW_16, Game.GDPRManager.GetConsentAge());

        Program.Run("press UIDialog.Button0");
        EngineLoop.Run(1.5f);
        Assert.False(Game.UI.Dialog.IsShowingDialog());
    }

    [Fact]
    public void ADialogAskedForOnTheWayBackToTheTitleWaitsUntilItSettlesAndRestoresTheCamera()
    {
        StartGame();
        PlayUntilDeath();
        Program.Press("UIResults.OnContinue", null);
        // The offset is set after leaving results. A dialog asked for right after is held back
        // while the title is still on its way in.
        Game.Camera.SetupPassageOffset(GameCamera.OffsetType.LEFT, false);
        Game.UI.Dialog.ShowDialogOk("LATER", "body", null);
        Assert.False(Game.UI.Dialog.IsShowingDialog());

        // A second dialog asked for while the first shows keeps the offset from before the first.
        EngineLoop.Run(4f);
        Assert.Contains("title: LATER", Program.ScreenText());
        Game.UI.Dialog.ShowDialogOk("NEXT", "body", null);
        // While a dialog shows, the camera sits at NORMAL.
        Assert.Equal(GameCamera.OffsetType.NORMAL, Game.Camera.CurrentOffsetType);
        EngineLoop.Run(1f);
        Program.Run("press UIDialog.Button0");
        EngineLoop.Run(1.5f);
        Assert.Contains("title: NEXT", Program.ScreenText());
        Program.Run("press UIDialog.Button0");
        EngineLoop.Run(1.5f);
        Assert.False(Game.UI.Dialog.IsShowingDialog());
        // Once the queue is empty, the offset from before the first dialog is restored.
        Assert.Equal(GameCamera.OffsetType.LEFT, Game.Camera.CurrentOffsetType);
    }

    [Fact]
    public void RateUsIsDueOnlyPastTheRemindedSessionAfterThreeRunsInARow()
    {
        StartGame();
        Game.Stats.SetStat("sessions", 10, true);
        Game.Stats.SetStat("sessionsContiguous", 3, true);
        // The prompt is due only when sessions exceed the stored prompt session and three runs
        // came in a row: 10 against 10 is not yet due, but 11 is.
        Game.Save.SetIntValue(GameSave.KeyInt.NEXT_RATE_US_PROMPT, 10);
        Assert.False(NativeUtils.IsTimeForRateUs());
        Game.Stats.SetStat("sessions", 11, true);
        Assert.True(NativeUtils.IsTimeForRateUs());

        // Losing and regaining focus breaks the streak of runs in a row, so the prompt is no
        // longer due.
        Program.Run("focus off");
        Program.Run("focus on");
        Assert.False(NativeUtils.IsTimeForRateUs());
        Game.Stats.SetStat("sessionsContiguous", 3, true);

        // BUTTON_2 is "later": it stores REMIND and schedules the next prompt five sessions on, 11
        // + 5 = 16.
        NativeUtils.OnRatePopUpClose(UIDialog.ButtonPressed.BUTTON_2);
        Assert.Equal((int)DialogResult.REMIND, Game.Save.GetIntValue(GameSave.KeyInt.RATE_US_STATUS));
        Assert.Equal(16, Game.Save.GetIntValue(GameSave.KeyInt.NEXT_RATE_US_PROMPT));
        Assert.False(NativeUtils.IsTimeForRateUs());

        // BUTTON_0 rates: the status becomes RATED and the store review page opens.
        NativeUtils.OnRatePopUpClose(UIDialog.ButtonPressed.BUTTON_0);
        Assert.Equal((int)DialogResult.RATED, Game.Save.GetIntValue(GameSave.KeyInt.RATE_US_STATUS));
        Assert.Contains(Debug.Recent, l => l == "EtceteraAndroid.openReviewPageInPlayStore Play Store");
    }

    [Fact]
    public void TheStarfishPromoDialogMutesSoundUntilItCloses()
    {
        StartGame();
        Assert.True(Game.MusicManager.MusicEnabled);
        Game.UI.Dialog.ShowDialogFishPromo(null, null, null, TermDefines.NEWS_CHECK_IT, "GAME/BACK");
        EngineLoop.Run(1f);
        Assert.True(DialogScreen("starFishPromo").activeSelf);
        // Music and sound effects are both muted while the promo shows.
        Assert.False(Game.MusicManager.MusicEnabled);
        Assert.False(Sound.IsSFXEnabled());

        // Button1 closes the promo and both come back on.
        Program.Run("press UIDialog.Button1");
        EngineLoop.Run(1f);
        Assert.False(Game.UI.Dialog.IsShowingDialog());
        Assert.True(Game.MusicManager.MusicEnabled);
        Assert.True(Sound.IsSFXEnabled());
    }

    [Fact]
    public void WhatIsSavedOutlivesARestartAndTheFirstPlayAndVersionHooksRunOnce()
    {
        StartGame();
        // A fresh save starts at REMIND with the first prompt due at session 5.
        Assert.Equal((int)DialogResult.REMIND, Game.Save.GetIntValue(GameSave.KeyInt.RATE_US_STATUS));
        Assert.Equal(5, Game.Save.GetIntValue(GameSave.KeyInt.NEXT_RATE_US_PROMPT));
        Game.Stats.SetStat("sessions", 4, true);
        Game.Save.SetIntValue(GameSave.KeyInt.OPTION_ENABLED_MUSIC, 0);
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.SEEN_OPTIONS);
        Game.Save.SetIntValue(GameSave.KeyInt.RATE_US_STATUS, (int)DialogResult.RATED);
        // Losing focus writes the stats into the save string, which is checked before focus
        // returns.
        Program.Run("focus off");
        Assert.Contains("sessions", Game.Save.GetStringValue(GameSave.KeyString.STATS));
        Program.Run("focus on");

        // After the restart, the options, tutorial events and rated status all come back from the
        // save.
        Restart();
        Assert.Equal(4, (int)Game.Stats.GetStatPersistent("sessions"));
        Assert.Equal(0, Game.Save.GetIntValue(GameSave.KeyInt.OPTION_ENABLED_MUSIC));
        Assert.True(Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.SEEN_OPTIONS));
        Assert.Equal((int)DialogResult.RATED, Game.Save.GetIntValue(GameSave.KeyInt.RATE_US_STATUS));

        // A different app version makes the version hook run on the next boot.
        System.Environment.SetEnvironmentVariable("PLAYER_APP_VERSION", "1.0.1");
        try
        {
            Restart();
            // The hook resets the rating prompt to REMIND with the next prompt at 4 sessions + 5 =
            // 9. It records the new version and leaves options as they were.
            Assert.Equal((int)DialogResult.REMIND, Game.Save.GetIntValue(GameSave.KeyInt.RATE_US_STATUS));
            Assert.Equal(9, Game.Save.GetIntValue(GameSave.KeyInt.NEXT_RATE_US_PROMPT));
            Assert.Equal("1.0.1", Game.Save.GetStringValue(GameSave.KeyString.LAST_PLAYED_VERSION));
            Assert.Equal(0, Game.Save.GetIntValue(GameSave.KeyInt.OPTION_ENABLED_MUSIC));
        }
        finally
        {
            // Cleared so that later tests boot with the default version.
            System.Environment.SetEnvironmentVariable("PLAYER_APP_VERSION", null);
        }
    }

    [Fact]
    public void TheTitleShowsOnePromptPerSettleInPriorityOrder()
    {
        StartGame();
        // These events are marked as seen, so their prompts do not take the first slot.
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.MAIN_TUTORIAL);
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.FIRST_PRIZE_WHEEL);
        Game.Inventory.UnlockCharacter("starfish", false, 1);
        // Static switch for the starfish promo, reset in the finally block so it cannot leak into
        // other tests.
        BackendManager.ShouldShowStarfishKong = true;
        try
        {
            // Each settle shows at most one prompt; the first is the pachinko hint, with no
            // dialog.
            Game.UI.Title.OnTitleSettled();
            EngineLoop.Run(1f);
            Assert.True(FindDeep(Game.UI.Title.transform, "pachinkoHint").gameObject.activeSelf);
            Assert.False(Game.UI.Dialog.IsShowingDialog());

            Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.SEEN_PACHINKO);
            // With pachinko seen, the next settle offers the customize intro, whose button opens
            // character select.
            Game.UI.Title.OnTitleSettled();
            EngineLoop.Run(1f);
            Assert.False(FindDeep(Game.UI.Title.transform, "pachinkoHint").gameObject.activeSelf);
            Assert.Contains("title: GAME/CUSTOMIZE_INTRO_HINT_TITLE", Program.ScreenText());
            Program.Run("press UIDialog.Button0");
            EngineLoop.Run(1f);
            Assert.Contains("[UICharacterSelect]", Program.ScreenText());

            Program.Run("press UICharacterSelect.OnBack");
            EngineLoop.Run(3f);
            // Returning from character select brings up the starfish promo, which mutes the music
            // while it shows.
            Assert.True(Game.State.IsComingFromCharacterSelect());
            Assert.Contains("button0Text: " + TermDefines.NEWS_CHECK_IT, Program.ScreenText());
            Assert.False(Game.MusicManager.MusicEnabled);
            Program.Run("press UIDialog.Button0");
            EngineLoop.Run(1f);
            // Choosing to check it out opens the promo link and restores the music.
            Assert.Contains(Debug.Recent, l => l == "Application.OpenURL: http://promo.example/starfish");
            Assert.True(Game.MusicManager.MusicEnabled);

            // Nothing is left to show on the next settle.
            Game.UI.Title.OnTitleSettled();
            EngineLoop.Run(1f);
            Assert.False(Game.UI.Dialog.IsShowingDialog());
        }
        finally
        {
            BackendManager.ShouldShowStarfishKong = false;
        }
    }

    [Fact]
    public void TheTitlesButtonsAndSpecialsDotWaitUntilTheFirstRunIsPlayed()
    {
        StartGame();
        // m_options is private, so it is read through reflection.
        UIButton options = (UIButton)typeof(UITitle).GetField("m_options", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Game.UI.Title);
        GameObject specialsDot = FindDeep(Game.UI.Title.transform, "storeSpecialsRolloverNotification").gameObject;
        // Before the first run, the options button is locked and the specials dot stays hidden,
        // even though a rollover waits to be acknowledged.
        Assert.False(options.interactable);
        Assert.True(Game.Offers.StoreSpecials.NeedsRolloverAck());
        Assert.False(specialsDot.activeSelf);

        PlayOneRun();
        // After one run both appear, and acknowledging the rollover hides the dot within half a
        // second.
        Assert.True(options.interactable);
        Assert.True(specialsDot.activeSelf);
        Game.Offers.StoreSpecials.AcknowledgeRollover();
        EngineLoop.Run(0.5f);
        Assert.False(specialsDot.activeSelf);
    }

    /// <summary>
    /// Depth-first search that checks the node itself, then each child subtree in order. It returns
    /// the first match, or null if none is found.
    /// </summary>
    static Transform FindDeep(Transform t, string name)
    {
        if (t.name == name)
        {
            return t;
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Transform found = FindDeep(t.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
