using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's clock. NowAntiTamper runs from an anchor taken at start-up (device clock corrected by
/// the saved server offset) on the player's own running time, so moving the device clock while
/// the game runs does not move it; a new server offset re-anchors it. Also calls back once a
/// second.
/// </summary>
public class TimeManager
{
    DateTime m_anchorUtc;
    float m_anchorRealtime;
    int m_anchorOffset;
    bool m_inited = false;

    float m_secondTimer = 0f;
    readonly List<Action> m_onSecond = new List<Action>();

    public void Init()
    {
        Anchor(Game.Save.GetIntValue(GameSave.KeyInt.BACKEND_TIME_OFFSET));
        m_secondTimer = 0f;
        m_inited = true;
    }

    public void UpdateTime()
    {
        m_secondTimer += Time.unscaledDeltaTime;
        if (m_secondTimer < 1f)
        {
            return;
        }
        m_secondTimer -= 1f;
        if (m_secondTimer >= 1f)
        {
            m_secondTimer = 0f;
        }

        // The backend stores a new offset whenever it hears the server time.
        int offset = Game.Save.GetIntValue(GameSave.KeyInt.BACKEND_TIME_OFFSET);
        if (offset != m_anchorOffset)
        {
            Anchor(offset);
        }

        foreach (Action onSecond in m_onSecond.ToArray())
        {
            // A destroyed screen that registered a callback is dropped.
            if (onSecond.Target is UnityEngine.Object owner && owner == null)
            {
                m_onSecond.Remove(onSecond);
                continue;
            }
            onSecond();
        }
    }

    /// <summary>
    /// Now in UTC.
    /// </summary>
    public DateTime NowAntiTamper()
    {
        if (!m_inited)
        {
            Init();
        }
        return m_anchorUtc.AddSeconds(Time.realtimeSinceStartup - m_anchorRealtime);
    }

    public void RegisterOnSecond(Action onSecond)
    {
        if (onSecond.NotNull() && !m_onSecond.Contains(onSecond))
        {
            m_onSecond.Add(onSecond);
        }
    }

    void Anchor(int serverOffsetSeconds)
    {
        m_anchorOffset = serverOffsetSeconds;
        m_anchorUtc = DateTime.SpecifyKind(DateTime.UtcNow.AddSeconds(serverOffsetSeconds), DateTimeKind.Utc);
        m_anchorRealtime = Time.realtimeSinceStartup;
    }
}
