using System;
using UnityEngine;

/// <summary>
/// A secret sequence of swipe directions. Each matching direction advances the code; a wrong one
/// falls back to the longest start of the sequence the latest directions still spell out. The
/// sequence itself is set on the scene.
/// </summary>
[Serializable]
public class EasterEggCode
{
    [SerializeField] MapDirection.Id[] m_sequence = new MapDirection.Id[0];

    [NonSerialized] int m_progress = 0;

    /// <summary>
    /// True when the direction advanced the sequence.
    /// </summary>
    public bool Test(MapDirection.Id direction)
    {
        if (!m_sequence.NotNullOrEmpty() || IsComplete())
        {
            return false;
        }
        if (m_sequence[m_progress] == direction)
        {
            m_progress++;
            return true;
        }
        m_progress = FallbackProgress(direction);
        return false;
    }

    public bool IsComplete()
    {
        return m_sequence.NotNullOrEmpty() && m_progress >= m_sequence.Length;
    }

    public void Reset()
    {
        m_progress = 0;
    }

    /// <summary>
    /// After a wrong direction, the longest start of the sequence that the latest directions still
    /// spell out (the directions before this one matched the sequence up to m_progress).
    /// </summary>
    int FallbackProgress(MapDirection.Id direction)
    {
        for (int length = m_progress; length > 0; length--)
        {
            int offset = m_progress - length + 1;
            bool matches = m_sequence[length - 1] == direction;
            for (int i = 0; matches && i < length - 1; i++)
            {
                matches = m_sequence[i] == m_sequence[offset + i];
            }
            if (matches)
            {
                return length;
            }
        }
        return 0;
    }
}
