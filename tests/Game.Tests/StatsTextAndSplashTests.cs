/*
 * Checks smaller pieces that the start-up and store paths read. These are Stats round-tripping
 * through its save string, typed TryGetValue reads on a PlayFab JsonObject, term lookup and
 * language change in StringTable, and the splash screen's progress bar and white fade. Most tests
 * build their object directly without booting the scene. The splash test instead instantiates the
 * splashScreen resource and reads its private m_bar and m_fader images by reflection.
 */
using PlayFab.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StatsTextAndSplashTests : EngineTest
{
    [Fact]
    public void StatsSurviveASaveAndKeepSessionOnlyValuesOut()
    {
        Stats stats = new Stats();
        stats.Init(null);
        stats.AdjustStat("totalDist", 120.5f);
        // Adjustments accumulate, so 120.5 + 10 is the 130.5 read back after the round trip.
        stats.AdjustStat("totalDist", 10f);
        // The false flag keeps this stat out of the save string, so the restored copy reads 0 for
        // it.
        stats.SetStat("sessionOnly", 3f, false);
        Stats restored = new Stats();
        restored.Init(stats.GetSaveString());
        Assert.Equal(130.5f, restored.GetStatPersistent("totalDist"));
        Assert.Equal(0f, restored.GetStatPersistent("sessionOnly"));
        // A save string that is not JSON leaves the stats empty instead of throwing, and the
        // earlier total reads back as 0.
        restored.Init("not json");
        Assert.Equal(0f, restored.GetStatPersistent("totalDist"));
    }

    [Fact]
    public void TypedReadsOfCloudResultsTellMissingAndWrongTypes()
    {
        JsonObject result = new JsonObject { { "flag", true }, { "name", "kong" }, { "count", 2.7 }, { "big", 12L } };
        Assert.True(result.TryGetValue("flag", out bool flag) && flag);
        Assert.False(result.TryGetValue("name", out bool notBool));
        Assert.True(result.TryGetValue("name", out string name) && name == "kong");
        Assert.False(result.TryGetValue("missing", out string missing));
        // A failed string read sets the out value to the empty string, not null.
        Assert.Equal(string.Empty, missing);
        // Numeric reads convert, so a long 12 reads as int 12 and a double 2.7 reads as 2.7f.
        Assert.True(result.TryGetValue("big", out int big) && big == 12);
        Assert.True(result.TryGetValue("count", out float count) && count == 2.7f);
        Assert.False(result.TryGetValue("missing", out int none));
        // A string that cannot parse as int throws FormatException instead of returning false,
        // unlike the missing key or the string read as bool.
        Assert.Throws<System.FormatException>(() => result.TryGetValue("name", out int bad));
    }

    [Fact]
    public void TextWithoutATranslationShowsTheTermAndLanguageChangesAreAnnounced()
    {
        StringTable.Init();
        // With no translation loaded, the term itself comes back.
        Assert.Equal("GAME/OK", "GAME/OK".Localise());
        Assert.Equal("x coins 5", "{0} coins {1}".LocaliseWithInsertions("x", 5));
        string announced = null;
        System.Action<string> handler = code => announced = code;
        StringTable.OnSetLanguage += handler;
        StringTable.SetLanguage("ja");
        StringTable.OnSetLanguage -= handler;
        Assert.Equal("ja", announced);
        Assert.Equal("ja", StringTable.GetLanguageCode());
        // The language goes back to en so the change does not carry into other tests.
        StringTable.SetLanguage("en");
    }

    [Fact]
    public void SplashProgressScalesTheBarAndFadesToWhite()
    {
        UISplashScreen splash = Object.Instantiate(Resources.Load<UISplashScreen>("splashScreen"));
        splash.SetProgress(0.5f);
        Image bar = (Image)typeof(UISplashScreen).GetField("m_bar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(splash);
        Image fader = (Image)typeof(UISplashScreen).GetField("m_fader", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(splash);
        // Progress maps straight to the bar's x scale, so 0.5 gives 0.5.
        Assert.Equal(0.5f, bar.rectTransform.localScale.x);
        // The fader starts fully transparent so the fade can be measured from 0 up to 1.
        fader.color = new Color(1f, 1f, 1f, 0f);
        // ToWhite returns the fade's length. Half of it puts alpha between 0.2 and 0.8, and a
        // further full length ends at 1.
        float wait = splash.ToWhite();
        EngineLoop.Run(wait / 2f);
        Assert.InRange(fader.color.a, 0.2f, 0.8f);
        EngineLoop.Run(wait);
        Assert.Equal(1f, fader.color.a);
    }
}
