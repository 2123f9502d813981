/*
 * Hint arrows that show, blink or fade out by driving the alpha of their CanvasGroup.
 * StartFlashing sets the blink state and Update toggles the alpha on each interval. StopFlashing,
 * FadeOut and Hide all clear the flashing flag, so Update stops touching the alpha. Show resets
 * the alpha to 1, which undoes a completed fade.
 */
using UnityEngine;

/// <summary>
/// Hint arrows that can blink on and off, and fade away.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIArrows : MonoBehaviour
{
    [SerializeField] private float m_dimAlpha = 0.2f;
    [SerializeField] private float m_fadeTime = 0.3f;

    private bool m_flashing;
    private float m_interval;
    private float m_timer;

    private CanvasGroup Group
    {
        get { return GetComponent<CanvasGroup>(); }
    }

    /// <summary>
    /// Blinks, bright and dim, every interval seconds.
    /// </summary>
    public void StartFlashing(float interval)
    {
        Show();
        m_flashing = true;
        // The interval is clamped to at least 0.05 seconds. With an interval of zero, subtracting
        // it in Update would never bring the timer below it, and the alpha would toggle on every
        // frame.
        m_interval = Mathf.Max(interval, 0.05f);
        m_timer = 0f;
    }

    public void StopFlashing()
    {
        m_flashing = false;
        Group.alpha = 1f;
    }

    public void FadeOut()
    {
        m_flashing = false;
        // On an inactive object no fade is shown, and it is hidden at once.
        if (gameObject.activeInHierarchy)
        {
            LeanTween.alphaCanvas(Group, 0f, m_fadeTime).setOnComplete(Hide);
        }
        else
        {
            Hide();
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Group.alpha = 1f;
    }

    public void Hide()
    {
        m_flashing = false;
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!m_flashing)
        {
            return;
        }
        // Unscaled time keeps the blink running while the game's time scale is zero.
        m_timer += Time.unscaledDeltaTime;
        if (m_timer >= m_interval)
        {
            // Subtracting the interval keeps the overshoot. With an interval of 0.5, a timer of
            // 0.53 becomes 0.03, so the blink period does not drift.
            m_timer -= m_interval;
            // The alpha toggles between the dim value and 1. After Show sets it to 1, the first
            // toggle goes dim.
            Group.alpha = Group.alpha > m_dimAlpha ? m_dimAlpha : 1f;
        }
    }
}
