using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A number that counts from its current value to a target. StartTally counts with the given
/// timing and sounds. A target set on its own (no current value) is counted to straight away
/// unless a StartTally takes it over in the same frame.
/// </summary>
public class UITallyText : MonoBehaviour
{
    [SerializeField] private Text m_text;
    [SerializeField] private float m_defaultTallyTime = 0.5f;

    private int m_current;
    private int m_target;
    private int m_tallyFrom;
    private float m_tallyTime;
    private float m_timer;
    private bool m_tallying;
    private bool m_pending;
    private CoinTallyProps m_props;
    private Action m_onComplete;
    private int m_lastShown = int.MinValue;

    /// <summary>
    /// Sets the target and the current value: the number shows current until a tally.
    /// </summary>
    public void SetTargetValue(int target, int current)
    {
        m_target = target;
        m_current = current;
        m_tallying = false;
        m_pending = false;
        m_onComplete = null;
        Show(m_current);
    }

    /// <summary>
    /// Sets the target, keeping the current value to count from.
    /// </summary>
    public void SetTargetValue(int target)
    {
        if (target == m_target)
        {
            return;
        }
        m_target = target;
        if (m_tallying)
        {
            // Carry on from where the count has got to.
            m_tallyFrom = m_current;
            m_timer = 0f;
        }
        else
        {
            m_pending = true;
        }
    }

    public bool NeedsToTally()
    {
        return m_current != m_target;
    }

    public void StartTally(CoinTallyProps props, Action onComplete = null)
    {
        m_pending = false;
        m_props = props;
        m_onComplete = onComplete;
        float time = m_defaultTallyTime;
        if (props != null && props.m_coinTallyTiming != null)
        {
            time = props.m_coinTallyTiming.GetOutput(Mathf.Abs(m_target - m_current));
        }
        Begin(time);
    }

    private void Begin(float time)
    {
        m_tallyFrom = m_current;
        m_tallyTime = Mathf.Max(time, 0.01f);
        m_timer = 0f;
        m_tallying = true;
        if (!gameObject.activeInHierarchy)
        {
            // Nothing would run the count while hidden.
            Finish();
        }
    }

    private void Update()
    {
        if (m_pending && !m_tallying)
        {
            m_pending = false;
            m_props = null;
            Begin(m_defaultTallyTime);
        }

        if (!m_tallying)
        {
            return;
        }

        m_timer += Time.unscaledDeltaTime;
        int next = (int)Mathf.Lerp(m_tallyFrom, m_target, m_timer / m_tallyTime);
        if (next != m_current)
        {
            m_current = next;
            Show(m_current);
            if (m_props != null && m_props.m_soundTick.NotNullOrEmpty())
            {
                Sound.Play(m_props.m_soundTick);
            }
        }

        if (m_timer >= m_tallyTime)
        {
            Finish();
        }
    }

    private void Finish()
    {
        m_current = m_target;
        m_tallying = false;
        Show(m_current);
        if (m_props != null && m_props.m_soundComplete.NotNullOrEmpty())
        {
            Sound.Play(m_props.m_soundComplete);
        }
        m_props = null;

        Action onComplete = m_onComplete;
        m_onComplete = null;
        if (onComplete != null)
        {
            onComplete();
        }
    }

    private void Show(int value)
    {
        if (value == m_lastShown)
        {
            return;
        }
        m_lastShown = value;
        if (m_text == null)
        {
            m_text = GetComponent<Text>();
        }
        if (m_text.NotNull())
        {
            m_text.text = value.ToString();
        }
    }
}
