/*
 * StartShake stores the magnitude, period and duration and resets the elapsed time. UpdateShake,
 * run once per frame, advances by Time.deltaTime and sets Offset to a horizontal cosine whose
 * amplitude falls linearly to zero.
 */
using UnityEngine;

/// <summary>
/// Per-frame shake offset: a wave of the given period whose magnitude fades to zero over the
/// duration.
/// </summary>
public class CameraShake
{
    public enum ShakeFade
    {
        LINEAR
    }

    public enum ShakeMovement
    {
        COS
    }

    float m_magnitude;
    float m_period;
    float m_duration;
    float m_elapsed;
    Vector2 m_offset = Vector2.zero;

    public Vector2 Offset
    {
        get { return m_offset; }
    }

    public void StartShake(float magnitude, float period, float duration, ShakeFade fade, ShakeMovement movement)
    {
        m_magnitude = magnitude;
        m_period = period;
        m_duration = duration;
        m_elapsed = 0f;
    }

    public void UpdateShake()
    {
        m_elapsed += Time.deltaTime;
        // Past the duration, or with a period of zero or less, the offset is zero. This also means
        // a zero duration never reaches the division below.
        if (m_elapsed >= m_duration || m_period <= 0f)
        {
            m_offset = Vector2.zero;
            return;
        }
        // With magnitude 2, duration 1 and period 0.5, at elapsed 0.25 the amplitude is 1.5 and
        // the cosine is cos(π) = -1, giving an offset of (-1.5, 0).
        float amplitude = m_magnitude * (1f - m_elapsed / m_duration);
        m_offset = new Vector2(Mathf.Cos(m_elapsed / m_period * 2f * Mathf.PI) * amplitude, 0f);
    }
}
