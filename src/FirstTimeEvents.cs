/*
 * Keeps a set of one-shot event keys that survives restarts: Load rebuilds it from JSON, AddEvent
 * adds each key at most once and marks the set dirty, and the owner writes GetSaveString back and
 * clears IsDirty. RegisterTutorialEvent also reports each newly added key to analytics, while the
 * Skip methods mark whole groups of keys as seen without reporting them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-shot tutorial and hint flags keyed by the HintDefines strings. Once registered a key stays
/// registered; GameSave.SaveFirstTimeEvents stores the set.
/// </summary>
[Serializable]
public class FirstTimeEvents
{
    /// <summary>
    /// Only this list is serialized by JsonUtility; Contains is a linear scan over it.
    /// </summary>
    [SerializeField] List<string> m_events = new List<string>();

    /// <summary>
    /// Not serialized, so a freshly loaded set always starts clean.
    /// </summary>
    [NonSerialized] bool m_dirty = false;

    internal bool IsDirty
    {
        get { return m_dirty; }
        set { m_dirty = value; }
    }

    internal static FirstTimeEvents Load(string saved)
    {
        FirstTimeEvents events = null;
        if (saved.NotNullOrEmpty())
        {
            // A save that fails to parse is logged and treated as no save, so a corrupt value
            // resets every hint rather than stopping start-up.
            try
            {
                events = JsonUtility.FromJson<FirstTimeEvents>(saved);
            }
            catch (Exception e)
            {
                Debug.LogError("FirstTimeEvents: unreadable save, starting empty. " + e.Message);
            }
        }
        if (events.IsNull())
        {
            events = new FirstTimeEvents();
        }
        // Guards against a null list so later Contains and Add calls need no checks.
        if (events.m_events.IsNull())
        {
            events.m_events = new List<string>();
        }
        return events;
    }

    internal string GetSaveString()
    {
        return JsonUtility.ToJson(this);
    }

    public bool IsTutorialEventRegistered(string eventKey)
    {
        return eventKey.NotNullOrEmpty() && m_events.Contains(eventKey);
    }

    public void RegisterTutorialEvent(string eventKey)
    {
        // Analytics hears of a key only the first time it is added.
        if (AddEvent(eventKey))
        {
            TeltaVanAnalytics.RegisterTutorialEvent(eventKey);
        }
    }

    /// <summary>
    /// A restored account already knows the game, so the first-run tutorials are marked as seen.
    /// </summary>
    public void SkipInitialTutorials()
    {
        AddEvent(HintDefines.MAIN_TUTORIAL);
        AddEvent(HintDefines.FIRST_PRIZE_WHEEL);
        AddEvent(HintDefines.SEEN_PACHINKO);
        AddEvent(HintDefines.SEEN_CHARACTER_SELECT);
        AddEvent(HintDefines.SEEN_OPTIONS);
    }

    public void SkipCustomCharacterTutorials()
    {
        AddEvent(HintDefines.CUSTOMIZE_FACE_TUTORIAL);
        AddEvent(HintDefines.CUSTOMIZE_SOUND_TUTORIAL);
        AddEvent(HintDefines.CUSTOMIZE_GENERAL_TUTORIAL);
        AddEvent(HintDefines.CUSTOMIZE_NAME_TUTORIAL);
        AddEvent(HintDefines.CUSTOMIZE_PHOTO_TUTORIAL);
        AddEvent(HintDefines.CUSTOMIZE_FINAL_TUTORIAL);
        AddEvent(HintDefines.CUSTOMIZE_FACE_INSIDE_HINT);
    }

    bool AddEvent(string eventKey)
    {
        if (eventKey.IsNullOrEmpty() || m_events.Contains(eventKey))
        {
            return false;
        }
        m_events.Add(eventKey);
        m_dirty = true;
        return true;
    }
}
