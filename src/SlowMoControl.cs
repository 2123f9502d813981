using UnityEngine;

/// <summary>
/// Owns Time.timeScale: 0 while the game is paused, otherwise 1 unless a slow-motion preset is
/// running, which drops the scale and eases it back to 1 over the preset's duration (measured in
/// real time, so the slow motion does not stretch itself).
/// </summary>
public class SlowMoControl : MonoBehaviour
{
    [SerializeField] float m_prizeTimeScale = 0.2f;
    [SerializeField] float m_prizeDuration = 1.2f;

    float m_slowScale = 1f;
    float m_duration = 0f;
    float m_elapsed = 0f;
    bool m_active = false;

    public void Init()
    {
        m_active = false;
        Time.timeScale = 1f;
    }

    public void UpdateTimeScale(bool paused)
    {
        if (paused)
        {
            Time.timeScale = 0f;
            return;
        }
        if (!m_active)
        {
            Time.timeScale = 1f;
            return;
        }
        m_elapsed += Time.unscaledDeltaTime;
        if (m_elapsed >= m_duration)
        {
            m_active = false;
            Time.timeScale = 1f;
            return;
        }
        // Eases in: the scale stays low at first and returns to normal speed towards the end.
        float t = m_elapsed / m_duration;
        Time.timeScale = Mathf.Lerp(m_slowScale, 1f, t * t);
    }

    public void DoSloMo(SlowMoDefines.Type preset)
    {
        switch (preset)
        {
            case SlowMoDefines.Type.PRIZE:
                Begin(m_prizeTimeScale, m_prizeDuration);
                break;
        }
    }

    void Begin(float timeScale, float duration)
    {
        m_slowScale = Mathf.Clamp01(timeScale);
        m_duration = Mathf.Max(duration, 0.01f);
        m_elapsed = 0f;
        m_active = true;
        Time.timeScale = m_slowScale;
    }
}
