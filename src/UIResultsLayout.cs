using UnityEngine;

/// <summary>
/// One layout of the end-of-run snapshot: where the score, the logo and the character go, and how
/// far the shot zooms.
/// </summary>
public class UIResultsLayout : MonoBehaviour
{
    [SerializeField] private float m_cameraZoom = 1f;
    [SerializeField] private Transform m_scoreTransform;
    [SerializeField] private Transform m_logoTransform;
    [SerializeField] private Transform m_charPos;

    public float CameraZoom
    {
        get { return m_cameraZoom; }
    }

    public Transform ScoreTransform
    {
        get { return m_scoreTransform.NotNull() ? m_scoreTransform : transform; }
    }

    public Transform LogoTransform
    {
        get { return m_logoTransform.NotNull() ? m_logoTransform : transform; }
    }

    public Transform CharPos
    {
        get { return m_charPos.NotNull() ? m_charPos : transform; }
    }
}
