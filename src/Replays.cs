using UnityEngine;

/// <summary>
/// Gameplay recording (replays): keeps whether a run is being recorded, while the player's replays
/// option (kept in the save) allows it. No video is kept on this device.
/// </summary>
public static class Replays
{
    static bool s_recording = false;

    public static bool IsRecordingAvailable()
    {
        return true;
    }

    public static bool IsGameplayRecordingEnabled()
    {
        return Game.Save.GetIntValue(GameSave.KeyInt.OPTION_ENABLED_REPLAYS) > 0;
    }

    public static void SetReplaysEnabled(bool enabled)
    {
        Game.Save.SetIntValue(GameSave.KeyInt.OPTION_ENABLED_REPLAYS, enabled ? 1 : 0);
        if (!enabled)
        {
            StopRecording(true);
        }
    }

    /// <summary>
    /// newRecording false continues the run's recording (after a revive).
    /// </summary>
    public static void StartRecording(bool newRecording)
    {
        if (!IsRecordingAvailable() || !IsGameplayRecordingEnabled() || s_recording)
        {
            return;
        }
        s_recording = true;
        Debug.Log("Replays: recording " + (newRecording ? "started" : "resumed"));
    }

    /// <summary>
    /// discard true drops what was recorded instead of keeping it for viewing.
    /// </summary>
    public static void StopRecording(bool discard)
    {
        if (!s_recording)
        {
            return;
        }
        s_recording = false;
        Debug.Log("Replays: recording " + (discard ? "discarded" : "stopped"));
    }

    public static void Destroy()
    {
        StopRecording(true);
    }
}
