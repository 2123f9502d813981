using UnityEngine;

/// <summary>
/// Pulses its object's alpha while enabled; disabling it leaves the object fully visible.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIAlphaPulse : MonoBehaviour
{
    [SerializeField] private float m_period = 1f;
    [SerializeField] private float m_minAlpha = 0.3f;

    private float m_timer;

    private CanvasGroup Group
    {
        get { return GetComponent<CanvasGroup>(); }
    }

    private void OnEnable()
    {
        m_timer = 0f;
    }

    private void OnDisable()
    {
        Group.alpha = 1f;
    }

    private void Update()
    {
        m_timer += Time.unscaledDeltaTime;
        float t = 0.5f + 0.5f * Mathf.Cos(m_timer / Mathf.Max(m_period, 0.01f) * 2f * Mathf.PI);
        Group.alpha = Mathf.Lerp(m_minAlpha, 1f, t);
    }
}
