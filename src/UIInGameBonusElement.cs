/*
 * Drives one in-game bonus icon through a small state machine that Update advances each frame.
 * InitSession shows or hides the element and starts an endless idle scale pulse. OnConsume queues
 * a consume that waits m_scaleConsumeDelay seconds, then plays a one-shot scale curve with start
 * and end sounds and particles. When that curve ends, the label takes the count passed to
 * OnConsume and the group dims. The element then stays still until InitSession is called again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInGameBonusElement : MonoBehaviour
{
    [SerializeField]
    private Image m_icon;
    [SerializeField]
    private Text m_count;
    [SerializeField]
    private CanvasGroup m_canvas;
    [SerializeField]
    private AnimationCurve m_scaleIdleAnimation;
    [SerializeField]
    private float m_scaleIdleTime = 1f;
    [SerializeField]
    private AnimationCurve m_scaleConsumeAnimation;
    [SerializeField]
    private float m_scaleConsumeDelay = 1f;
    [SerializeField]
    private float m_scaleConsumeTime = 1f;
    [SerializeField]
    private string m_consumeParticleStart;
    [SerializeField]
    private string m_consumeParticleEnd;
    [SerializeField]
    private string m_consumeStartSound;
    [SerializeField]
    private string m_consumeEndSound;
    /// <summary>
    /// Holds the value passed to OnConsume, which reaches the label only when the consume animation
    /// finishes, not when OnConsume is called.
    /// </summary>
    private int m_countNumber;
	
    private AnimationState m_animationState;
    /// <summary>
    /// Counts the seconds spent in the current state; every state change resets it to zero, so
    /// idle, delay and consume each time from their own start.
    /// </summary>
    private float m_timer;

    /// <summary>
    /// Calling this during a pending or running consume restarts the delay from zero and replaces
    /// the stored count.
    /// </summary>
    public void OnConsume(int count)
    {
        m_animationState = AnimationState.DELAY;
        m_countNumber = count;
        m_timer = 0.0f;
    }

    /// <summary>
    /// Moves from DELAY to CONSUME; the start particle spawns at the icon's position and is
    /// reparented under the in-game UI object.
    /// </summary>
    private void StartConsume()
    {
        m_animationState = AnimationState.CONSUME;
        m_timer = 0.0f;
        
        if (m_consumeStartSound != null)
            Sound.Play(m_consumeStartSound);

        if (m_icon != null && m_consumeParticleStart != null)
        {
            var particle = Game.Entities.SpawnParticle(m_consumeParticleStart, m_icon.transform.position);
            if (particle.NotNull())
                particle.transform.parent = Game.UI.InGame.gameObject.transform;
        }
    }

    /// <summary>
    /// A count of zero or less hides the whole element and leaves the label text unchanged; a
    /// positive count writes the label, restores full opacity and restarts the idle pulse.
    /// </summary>
    public void InitSession(int count)
    {
        if(count > 0 && m_count.NotNull())
            m_count.text = count.ToString();

        if (m_canvas.NotNull())
            m_canvas.alpha = 1f;

        m_animationState = AnimationState.IDLE;
        gameObject.SetActive(count > 0);
        m_timer = 0f;
    }

    private void Update()
    {
        if (m_animationState == AnimationState.DELAY)
        {
            // The check runs before the increment, so StartConsume fires on the first frame after
            // the accumulated time reaches the delay; the early return skips the scale code, so
            // the icon keeps the scale the idle pulse last set.
            if (m_timer >= m_scaleConsumeDelay)
            {
                StartConsume();
            }
            else
            {
                m_timer += Time.deltaTime;
            }

            return;
        }

        // Both animated states need the icon: without one, m_timer never advances here and a
        // consume never reaches its end step.
        if (m_icon != null)
        {
            switch (m_animationState)
            {
                case AnimationState.IDLE:
                    if (m_scaleIdleAnimation != null)
                    {
                        // The modulo makes the curve loop every m_scaleIdleTime seconds, e.g. with
                        // a time of 1 and m_timer at 2.5 it is sampled at 0.5; only x and y scale
                        // change.
                        float scale = m_scaleIdleAnimation.Evaluate((m_timer / m_scaleIdleTime) % 1f);
                        m_icon.transform.localScale = new Vector3(scale, scale, 1f);
                    }

                    m_timer += Time.deltaTime;
                    break;

                case AnimationState.CONSUME:

                    // Inside this branch m_timer is below m_scaleConsumeTime, so the ratio stays
                    // under 1 and the curve plays once from 0 toward 1.
                    if (m_timer < m_scaleConsumeTime)
                    {
                        if (m_scaleConsumeAnimation != null)
                        {
                            float scale = m_scaleConsumeAnimation.Evaluate((m_timer / m_scaleConsumeTime) % 1f);
                            m_icon.transform.localScale = new Vector3(scale, scale, 1f);
                        }

                        m_timer += Time.deltaTime;
                    }
                    else
                    {

                        if (m_consumeParticleEnd != null)
                        {
                            var particle = Game.Entities.SpawnParticle(m_consumeParticleEnd, m_icon.transform.position);
                            if (particle.NotNull())
                                particle.transform.parent = Game.UI.InGame.gameObject.transform;
                        }

                        if (m_count.NotNull())
                            m_count.text = m_countNumber.ToString();

                        if (m_canvas.NotNull())
                            m_canvas.alpha = 0.3f;

                        if (m_consumeEndSound != null)
                            Sound.Play(m_consumeEndSound);

                        // NONE falls to the default case, so nothing animates until InitSession;
                        // the scale resets to one while the 0.3 alpha stays.
                        m_animationState = AnimationState.NONE;
                        m_icon.transform.localScale = Vector3.one;
                    }

                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// IDLE loops, DELAY then CONSUME run once in that order, and NONE is the resting state after a
    /// consume.
    /// </summary>
    private enum AnimationState
    {
        IDLE,
        DELAY,
        CONSUME,
        NONE,
    }
}
