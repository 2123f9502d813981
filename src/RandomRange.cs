using System;
using UnityEngine;

/// <summary>
/// A min..max float range.
/// </summary>
[Serializable]
public class RandomRange
{
    [SerializeField] float m_min = 0f;
    [SerializeField] float m_max = 1f;

    public float Max
    {
        get { return m_max; }
    }

    /// <summary>
    /// The value at t01 between min (0) and max (1).
    /// </summary>
    public float GetValue(float t01)
    {
        return Mathf.Lerp(m_min, m_max, t01);
    }
}
