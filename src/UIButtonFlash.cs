using UnityEngine;

/// <summary>
/// The glow behind a title button. StartGlow pops it in and then pulses it; LoopGlow carries on
/// pulsing without the pop. CheckHint glows while the button's hint has not been seen.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIButtonFlash : MonoBehaviour
{
    /// <summary>
    /// The FirstTimeEvents key that, once registered, means the hint has been seen.
    /// </summary>
    [SerializeField] private string m_hintKey = "";
    [SerializeField] private float m_pulsePeriod = 1.2f;
    [SerializeField] private float m_popTime = 0.3f;

    private bool m_glowing;
    private float m_timer;

    private CanvasGroup Group
    {
        get { return GetComponent<CanvasGroup>(); }
    }

    public void CheckHint()
    {
        if (m_hintKey.NotNullOrEmpty() && !Game.Save.FirstTimeEvents.IsTutorialEventRegistered(m_hintKey))
        {
            LoopGlow();
        }
        else
        {
            StopGlow();
        }
    }

    public void StartGlow()
    {
        gameObject.SetActive(true);
        transform.localScale = Vector3.zero;
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, m_popTime).setEaseOutElastic();
        m_timer = 0f;
        m_glowing = true;
    }

    public void LoopGlow()
    {
        if (!m_glowing || !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            transform.localScale = Vector3.one;
            m_glowing = true;
        }
    }

    private void StopGlow()
    {
        m_glowing = false;
        Group.alpha = 0f;
    }

    private void Update()
    {
        if (!m_glowing)
        {
            return;
        }
        m_timer += Time.unscaledDeltaTime;
        Group.alpha = 0.5f + 0.5f * Mathf.Sin(m_timer / m_pulsePeriod * 2f * Mathf.PI);
    }
}
