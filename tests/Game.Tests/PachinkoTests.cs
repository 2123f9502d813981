/*
 * Plays the pachinko machine reached from the title. Each drop starts with a play press, lets the
 * character swing for a set time, releases it with a tap and then waits 5 s for the outcome. With
 * the seed fixed at 7, the swing time decides the result: 0.43 s wins a character, 0.6 s wins
 * nothing and 0.2 s wins 25 coins. Other tests drive the results snapshot renderer and the single
 * character box directly.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class PachinkoTests : EngineTest
{
    static void StartGame()
    {
        ReturningPlayer();
        // Seeds before the scene loads so each swing time always lands the same prize.
        Random.InitState(7);
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(2f);
        Program.Press("UITitle.OnPachinko", null);
        EngineLoop.Run(3f);
    }

    /// <summary>Starts a drop, lets the character swing for the given time, then drops it and waits for the end.</summary>
    static void Drop(float swing)
    {
        Program.Press("UIPachinko.OnPlay", null);
        EngineLoop.Run(swing);
        Program.Run("tap");
        EngineLoop.Run(5f);
    }

    [Fact]
    public void AFreeDropWinsTheCharacterSlotAndTheCharacterStaysOwned()
    {
        StartGame();
        Assert.True(Game.State.PachinkoMode);
        Assert.Contains(MasterAudio.Played, p => p.Name == "songPachinko");
        Assert.True(Game.Offers.HasFreePachinko);

        Drop(0.43f);
        // The first drop is free, so no coin spend is logged. It still counts a pachinko session
        // and uses up the free drop.
        Assert.DoesNotContain(Debug.Recent, l => l.StartsWith("GameAnalytics: Resource Sink"));
        CharacterTemplate won = Game.Offers.RecentPrizeUnlock as CharacterTemplate;
        Assert.NotNull(won);
        Assert.True(Game.Inventory.IsCharacterUnlocked(won.Id, true));
        Assert.Equal(1, (int)Game.Stats.GetStatPersistent("pachinkoSessions"));
        Assert.Contains("prizeName: " + won.DisplayName, Program.ScreenText());
        Assert.False(Game.Offers.HasFreePachinko);

        Program.Press("UIPachinko.OnBack", null);
        EngineLoop.Run(3f);
        Assert.Contains("[UITitle]", Program.ScreenText());

        // The won character is still unlocked after quitting and booting again.
        Program.Run("quit");
        EngineLoop.Reset();
        Scene.Load();
        Program.Boot();
        Assert.True(Game.Inventory.IsCharacterUnlocked(won.Id, true));
    }

    [Fact]
    public void AMissedDropLosesThenAPaidDropNeedsTheCoinsAndSpendsThem()
    {
        StartGame();
        Drop(0.6f);
        Assert.Null(Game.Offers.RecentPrizeUnlock);
        Assert.Equal(OfferManager.PachinkoPrizeType.NONE, Game.Offers.RecentPrizeType);
        Assert.Contains(MasterAudio.Played, p => p.Name == SoundDefines.PACHINKO_NOPRIZE);
        Assert.Contains("GameAnalytics: Design pachinkoPrizeNotWon", Debug.Recent);
        Assert.Equal(1, (int)Game.Stats.GetStatPersistent("pachinkoSessions"));
        int coins = Game.Inventory.TotalCoins;
        // After the free drop the player cannot afford a paid one, so pressing play opens the
        // purchases screen, spawns no character and leaves the coins as they were.
        Assert.True(coins < Game.Offers.PachinkoCost);

        Program.Press("UIPachinko.OnPlayAgain", null);
        Program.Press("UIPachinko.OnPlay", null);
        EngineLoop.Run(0.5f);
        Assert.True(Game.UI.Purchases.IsShowing());
        Assert.False(Game.Player.NotNullOrDespawned());
        Assert.Equal(coins, Game.Inventory.TotalCoins);

        Program.Press("UIPurchases.OnBack", null);
        EngineLoop.Run(1f);
        // Adds exactly the cost, then drops. The spend is logged with that cost and the total ends
        // at coins + 25, because the cost came back out and 25 coins were won.
        Game.Inventory.AddCoins(Game.Offers.PachinkoCost, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
        int cost = Game.Offers.PachinkoCost;
        Drop(0.2f);
        Assert.Contains(Debug.Recent, l => l.StartsWith("GameAnalytics: Resource Sink") && l.Contains(" " + cost + " "));
        Assert.Equal(coins + 25, Game.Inventory.TotalCoins);
        Assert.Equal(25, Game.Inventory.SessionCoins);
        Assert.Equal(2, (int)Game.Stats.GetStatPersistent("pachinkoSessions"));
    }

    [Fact]
    public void LeavingTheMachineMidDropEndsNoNormalRun()
    {
        // No lucky sling is due, so the title it returns to is the normal game's.
        PlayerPrefs.SetString("offers", "{\"nextLuckySling\":4102444800000}");
        StartGame();
        Program.Press("UIPachinko.OnPlay", null);
        EngineLoop.Run(0.3f);
        Program.Run("tap");
        // After the tap mid-drop the machine counts as playing; leaving it must not log the end of
        // a normal-mode run.
        Assert.True(Game.State.IsPlaying);
        Program.Press("UIPachinko.OnBack", null);
        EngineLoop.Run(3f);
        Assert.Contains("[UITitle]", Program.ScreenText());
        Assert.DoesNotContain(Debug.Recent, l => l.StartsWith("GameAnalytics: Progression Complete normalMode"));
    }

    [Fact]
    public void TheKillerPicksTheSnapshotLayoutAndHideDespawnsTheCharacter()
    {
        StartGame();
        // Finds the first `ResultsRender` under the UI, searching inactive children too.
        ResultsRender render = Game.UI.GetComponentsInChildren<ResultsRender>(true)[0];
        GameObject cull = new GameObject("cull");
        cull.tag = "Cull";
        GameObject saw = new GameObject("saw");
        saw.AddComponent<ObstacleSaw>();
        GameObject sawPart = new GameObject("blade");
        sawPart.transform.SetParent(saw.transform, false);

        CharacterBase character = Game.SpawnCharacter("monkey", Vector3.zero);
        // A killer tagged Cull picks the FALL layout. A child of an object with `ObstacleSaw`
        // picks SAW, which switches FALL off. No killer picks DEFAULT.
        render.SetPlayer(character, cull);
        Assert.True(render.transform.Find("FALL").gameObject.activeSelf);
        render.SetPlayer(character, sawPart);
        Assert.True(render.transform.Find("SAW").gameObject.activeSelf);
        Assert.False(render.transform.Find("FALL").gameObject.activeSelf);
        render.SetPlayer(character, null);
        Assert.True(render.transform.Find("DEFAULT").gameObject.activeSelf);
        Assert.Same(character, render.Character);

        // Hide despawns the character it was given and clears its reference.
        render.Hide();
        Assert.False(character.IsSpawned);
        Assert.Null(render.Character);
    }

    [Fact]
    public void TheCharacterBoxShowsAPrizeAndSurvivesAFailedSpawn()
    {
        StartGame();
        Drop(0.43f);
        SingleKongRender box = Game.UI.SingleKongRender;
        Assert.NotNull(box.Character);
        Assert.Equal(((CharacterTemplate)Game.Offers.RecentPrizeUnlock).Id, box.Character.Template.Id);
        // After 12 s the prize character hangs attached within 3 units of the box's node.
        EngineLoop.Run(12f);
        Assert.True(box.Character.IsAttached);
        Assert.True(Vector2.Distance(box.Character.Position, box.m_nodePos.position) < 3f);

        // An unknown character id leaves the box with no character and no error, and leaving the
        // machine hides the box.
        box.Drop("noSuchCharacter", HatDefines.HatId.NONE, true);
        Assert.Null(box.Character);
        Program.Press("UIPachinko.OnBack", null);
        EngineLoop.Run(3f);
        Assert.False(box.gameObject.activeSelf);
    }
}
