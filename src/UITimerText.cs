using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A countdown readout, refreshed once a second. What it counts down to is picked with
/// SetCurrentTimerType; the shown components run from the smallest to the largest given.
/// </summary>
public class UITimerText : MonoBehaviour
{
    public enum TIMER_TYPE
    {
        /// <summary>
        /// Time until the next free lucky sling.
        /// </summary>
        PRIZE_WHEEL,
        /// <summary>
        /// Time until the live event ends.
        /// </summary>
        EVENTS
    }

    [SerializeField] private Text m_text;
    [SerializeField] private TIMER_TYPE m_timerType = TIMER_TYPE.PRIZE_WHEEL;
    [SerializeField] private ExtensionsStringBuilder.TimerComponent m_minComponent = ExtensionsStringBuilder.TimerComponent.SECONDS;
    [SerializeField] private ExtensionsStringBuilder.TimerComponent m_maxComponent = ExtensionsStringBuilder.TimerComponent.HOURS;

    private readonly StringBuilder m_builder = new StringBuilder(32);
    private float m_secondsTimer;

    protected TIMER_TYPE TimerType
    {
        get { return m_timerType; }
    }

    public void SetCurrentTimerType(TIMER_TYPE type, ExtensionsStringBuilder.TimerComponent minComponent, ExtensionsStringBuilder.TimerComponent maxComponent)
    {
        m_timerType = type;
        m_minComponent = minComponent;
        m_maxComponent = maxComponent;
        Refresh();
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void Update()
    {
        m_secondsTimer += Time.unscaledDeltaTime;
        if (m_secondsTimer >= 1f)
        {
            Refresh();
        }
    }

    /// <summary>
    /// The time left on what the timer counts down to.
    /// </summary>
    protected virtual TimeSpan GetTimeRemaining()
    {
        if (m_timerType == TIMER_TYPE.EVENTS)
        {
            return Game.LiveEvents.IsFrenzyActive() ? Game.LiveEvents.GetTimeTillFrenzyEnds() : Game.LiveEvents.GetTimeTillEventEnds();
        }
        return Game.Offers.GetTimeTillLuckySling();
    }

    private void Refresh()
    {
        m_secondsTimer = 0f;
        if (!Game.HasGameInitialised)
        {
            return;
        }
        TimeSpan remaining = GetTimeRemaining();
        if (remaining < TimeSpan.Zero)
        {
            remaining = TimeSpan.Zero;
        }

        m_builder.Clear();
        if (m_timerType == TIMER_TYPE.EVENTS)
        {
            m_builder.FormatTimerEvents(remaining, m_minComponent, m_maxComponent);
        }
        else
        {
            m_builder.FormatTimer(remaining, m_minComponent, m_maxComponent);
        }

        if (m_text == null)
        {
            m_text = GetComponent<Text>();
        }
        if (m_text.NotNull())
        {
            m_text.text = m_builder.ToString();
        }
    }
}
