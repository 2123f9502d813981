using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A clean scene and data folder for each test that runs the frame loop.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataDir;

    protected EngineTest()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PLAYER_DATA_DIR", DataDir);
        Environment.SetEnvironmentVariable("PLAYER_QUIET", "1");
        EngineLoop.Reset();
    }

    /// <summary>
    /// A player who has played a run before: the title's buttons are not locked as on a first session
    /// the main tutorial and the first lucky sling are done, and the further events given.
    /// </summary>
    protected static void ReturningPlayer(params string[] events)
    {
        PlayerPrefs.SetString("STATS", "{\"" + StatDefines.SESSIONS_PLAYED + "\":1}");
        string[] done = new[] { HintDefines.MAIN_TUTORIAL, HintDefines.FIRST_PRIZE_WHEEL }.Concat(events).ToArray();
        PlayerPrefs.SetString("FIRST_TIME_EVENTS", "{\"m_events\":[\"" + string.Join("\",\"", done) + "\"]}");
    }

    /// <summary>Taps (or gives the touch) until the run ends on the results; gives the furthest distance the run reached.</summary>
    protected static int PlayUntilDeath(string touch = "tap")
    {
        int best = 0;
        for (int i = 0; i < 300 && EngineLoop.FindAll<UIResults>().Count == 0; i++)
        {
            Program.Run(touch);
            EngineLoop.Run(1.5f);
            best = Mathf.Max(best, Game.State.Score.Distance);
        }
        return best;
    }

    /// <summary>Quits the game and starts it again on the same data folder.</summary>
    protected static void Restart()
    {
        Program.Run("quit");
        EngineLoop.Reset();
        Scene.Load();
        Program.Boot();
        EngineLoop.Run(3f);
    }

    public virtual void Dispose()
    {
        foreach (string setting in new[] { "GOOGLE_PLAY_CATALOG", "PLAYFAB_TITLE_DATA", "PLAYFAB_STATE_FILE", "PLAYER_OFFLINE", "PLAYER_LOCAL_SERVER", "PLAYER_DEVICE_LANGUAGE", "PLAY_GAMES_SIGN_IN_ERROR" })
        {
            Environment.SetEnvironmentVariable(setting, null);
        }
        LocalServer.Stop();
        // The cloud save and the backend's promo flag outlive a game start; the next test is another device.
        foreach (string field in new[] { "s_savedRecords", "s_pendingRecords" })
        {
            typeof(GoogleSaveManager).GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }
        BackendManager.ShouldShowStarfishKong = false;
        EngineLoop.Reset();
        try
        {
            Directory.Delete(DataDir, true);
        }
        catch (IOException)
        {
        }
    }
}
