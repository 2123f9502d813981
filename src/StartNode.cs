using UnityEngine;

/// <summary>
/// The title screen's node, where each session starts. It carries the "sling me" hint, which fades
/// once the player does something else on the title.
/// </summary>
public class StartNode : GrabNode
{
    [SerializeField] private GameObject m_hint;

    private const float FADE_TIME = 0.3f;

    public override bool InitTemplate()
    {
        if (m_hint.NotNull())
        {
            LeanTween.cancel(m_hint);
            m_hint.transform.localScale = Vector3.one;
            m_hint.SetActive(true);
        }
        return base.InitTemplate();
    }

    public void FadeOut()
    {
        if (m_hint.NotNull() && m_hint.activeSelf)
        {
            LeanTween.cancel(m_hint);
            LeanTween.scale(m_hint, Vector3.zero, FADE_TIME).setEase(LeanTweenType.easeInBack).setOnComplete(HideHint);
        }
    }

    private void HideHint()
    {
        if (m_hint.NotNull())
        {
            m_hint.SetActive(false);
        }
    }
}
