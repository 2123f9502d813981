/*
 * Wraps PlayerPrefs with typed keys: enum member names become the stored key strings, strings
 * default to empty, ints to 0, and JSON values fall back to a fresh instance. Enum-typed settings
 * are stored as their int values. It also owns the FirstTimeEvents set, loading it from its key
 * lazily or at Init and writing it back only when dirty.
 */
using UnityEngine;

/// <summary>
/// Key/value save on PlayerPrefs. Values are set in memory and written out by ForceWrite (or by
/// the player at quit). Reads go straight to PlayerPrefs, so they work before Init.
/// </summary>
public class GameSave
{
    /// <summary>
    /// Both key enums store by member name through ToString, so renaming a member orphans its saved
    /// value while reordering members is harmless.
    /// </summary>
    public enum KeyString
    {
        STATS,
        LAST_PLAYED_VERSION,
        SELECTED_CHAR,
        NEWS,
        USERNAME,
        CURRENT_ACCOUNT,
        ACCOUNTS,
        GUEST_USER_ID,
        LAST_TITLE_DATA_FETCH,
        FIRST_TIME_EVENTS
    }

    public enum KeyInt
    {
        RATE_US_STATUS,
        OPTION_ENABLED_MUSIC,
        OPTION_ENABLED_SFX,
        OPTION_ENABLED_HEAD_START,
        OPTION_ENABLED_REPLAYS,
        NEXT_RATE_US_PROMPT,
        NEWS_SEQ,
        BACKEND_TIME_OFFSET,
        HAS_HAD_RESTORE_PROMPT,
        DAILY_TOTAL_STARS,
        BEST_SCORE,
        HAS_SEEN_RARE_KONG_OFFER,
        NOTIFICATION_STATE,
        GDPR_AGE_STATE,
        GDPR_SERVER_CONNECT_STATE,
        GDPR_TARGETED_ADVERTISING_STATE,
        GDPR_EURO_USER
    }

    /// <summary>
    /// Stored as its int, so the member order must not change; an unset key reads 0, NOT_REQUESTED.
    /// </summary>
    public enum NotificationState
    {
        NOT_REQUESTED,
        ACCEPTED,
        DECLINED_NEVER_REQUESTED,
        DECLINED_REQUESTED
    }

    FirstTimeEvents m_firstTimeEvents = null;

    public FirstTimeEvents FirstTimeEvents
    {
        get
        {
            // The lazy load covers reads that come before Init.
            if (m_firstTimeEvents.IsNull())
            {
                m_firstTimeEvents = FirstTimeEvents.Load(GetStringValue(KeyString.FIRST_TIME_EVENTS));
            }
            return m_firstTimeEvents;
        }
    }

    public void Init()
    {
        // Init reloads unconditionally, replacing any set already loaded and dropping keys added
        // to it but not yet saved.
        m_firstTimeEvents = FirstTimeEvents.Load(GetStringValue(KeyString.FIRST_TIME_EVENTS));
    }

    #region Values

    /// <summary>
    /// Empty when the key was never set or was cleared.
    /// </summary>
    public string GetStringValue(KeyString key)
    {
        return GetStringValue(key.ToString());
    }

    public string GetStringValue(string key)
    {
        return PlayerPrefs.GetString(key, "");
    }

    /// <summary>
    /// A state saved as JSON under the key, or a new one when the key is unset or unreadable.
    /// </summary>
    internal T GetJsonValue<T>(string key) where T : new()
    {
        string saved = GetStringValue(key);
        if (saved.NotNullOrEmpty())
        {
            try
            {
                T state = JsonUtility.FromJson<T>(saved);
                // A null result also falls through to a fresh instance.
                if (state != null)
                {
                    return state;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(key + ": unreadable save, starting afresh. " + e.Message);
            }
        }
        return new T();
    }

    /// <summary>
    /// A null value removes the key.
    /// </summary>
    public void SetStringValue(KeyString key, string value)
    {
        SetStringValue(key.ToString(), value);
    }

    public void SetStringValue(string key, string value)
    {
        if (value == null)
        {
            // Deleting rather than storing makes the key read empty again.
            PlayerPrefs.DeleteKey(key);
        }
        else
        {
            PlayerPrefs.SetString(key, value);
        }
    }

    public int GetIntValue(KeyInt key)
    {
        return PlayerPrefs.GetInt(key.ToString(), 0);
    }

    public void SetIntValue(KeyInt key, int value)
    {
        PlayerPrefs.SetInt(key.ToString(), value);
    }

    public void SaveFirstTimeEvents()
    {
        // Events never loaded or unchanged since the last save are not rewritten.
        if (m_firstTimeEvents.NotNull() && m_firstTimeEvents.IsDirty)
        {
            SetStringValue(KeyString.FIRST_TIME_EVENTS, m_firstTimeEvents.GetSaveString());
            // Cleared once the string is set, so a second call writes nothing until another key is
            // added.
            m_firstTimeEvents.IsDirty = false;
        }
    }

    public void ForceWrite()
    {
        PlayerPrefs.Save();
    }

    #endregion

    #region Typed settings

    public NotificationState GetNotificationState()
    {
        // Casts the stored int straight to the enum; an unset key gives the member whose value is
        // 0.
        return (NotificationState)GetIntValue(KeyInt.NOTIFICATION_STATE);
    }

    public void SetNotificationState(NotificationState state)
    {
        SetIntValue(KeyInt.NOTIFICATION_STATE, (int)state);
    }

    public GDPRManager.AgeState GetAgeState()
    {
        // Each GDPR state uses the same int mapping, so a fresh install reads each enum's 0
        // member.
        return (GDPRManager.AgeState)GetIntValue(KeyInt.GDPR_AGE_STATE);
    }

    public void SetAgeState(GDPRManager.AgeState state)
    {
        SetIntValue(KeyInt.GDPR_AGE_STATE, (int)state);
    }

    public GDPRManager.ServerConnectState GetServerConnectState()
    {
        return (GDPRManager.ServerConnectState)GetIntValue(KeyInt.GDPR_SERVER_CONNECT_STATE);
    }

    public void SetServerConnectState(GDPRManager.ServerConnectState state)
    {
        SetIntValue(KeyInt.GDPR_SERVER_CONNECT_STATE, (int)state);
    }

    public GDPRManager.TargetedAdvertisingState GetTargetedAdvertisingState()
    {
        return (GDPRManager.TargetedAdvertisingState)GetIntValue(KeyInt.GDPR_TARGETED_ADVERTISING_STATE);
    }

    public void SetTargetedAdvertisingState(GDPRManager.TargetedAdvertisingState state)
    {
        SetIntValue(KeyInt.GDPR_TARGETED_ADVERTISING_STATE, (int)state);
    }

    public GDPRManager.EuroUserState GetEuroUserState()
    {
        return (GDPRManager.EuroUserState)GetIntValue(KeyInt.GDPR_EURO_USER);
    }

    public void SetEuroUser(GDPRManager.EuroUserState state)
    {
        SetIntValue(KeyInt.GDPR_EURO_USER, (int)state);
    }

    #endregion
}
