using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Cloud save of the backend account records. No cloud save service exists on this device, so the
/// records handed over are kept in memory for the run: SetCloudAccounts queues them,
/// SaveIfNeccessary commits them, and Init hands the committed ones back as a load would. The setting
/// PLAYER_CLOUD_SAVE names a file that keeps them between runs and devices, as the player's cloud save.
/// </summary>
public static class GoogleSaveManager
{
    public static event Action<CloudAccountRecords> OnCloudAccountsLoaded;

    static string s_savedRecords = null;
    static string s_pendingRecords = null;

    public static void Init()
    {
        // Listeners of an earlier game start would otherwise hear this start's load too.
        OnCloudAccountsLoaded = null;
        string file = Environment.GetEnvironmentVariable("PLAYER_CLOUD_SAVE");
        if (file.NotNullOrEmpty() && File.Exists(file))
        {
            s_savedRecords = File.ReadAllText(file);
        }
        if (s_savedRecords.NotNullOrEmpty())
        {
            string saved = s_savedRecords;
            // Raised on the frame loop, as a cloud load would be, so listeners that subscribe
            // later in the start-up sequence still hear it.
            EngineLoop.Post(() => RaiseLoaded(saved));
        }
    }

    public static void SetCloudAccounts(CloudAccountRecords records)
    {
        if (records.IsNull())
        {
            return;
        }
        s_pendingRecords = JsonUtility.ToJson(records);
    }

    public static void SaveIfNeccessary()
    {
        if (s_pendingRecords.NotNullOrEmpty() && s_pendingRecords != s_savedRecords)
        {
            s_savedRecords = s_pendingRecords;
            string file = Environment.GetEnvironmentVariable("PLAYER_CLOUD_SAVE");
            if (file.NotNullOrEmpty())
            {
                File.WriteAllText(file, s_savedRecords);
            }
            Debug.Log("GoogleSaveManager: account records saved");
        }
        s_pendingRecords = null;
    }

    static void RaiseLoaded(string json)
    {
        CloudAccountRecords loaded = null;
        try
        {
            loaded = JsonUtility.FromJson<CloudAccountRecords>(json);
        }
        catch (Exception e)
        {
            Debug.LogError("GoogleSaveManager: unreadable records. " + e.Message);
        }
        if (loaded.NotNull() && OnCloudAccountsLoaded != null)
        {
            OnCloudAccountsLoaded(loaded);
        }
    }
}
