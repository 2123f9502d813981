using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A score readout. Distances count up to a new score; a score under the daily challenge HUD is a
/// time in milliseconds and shows as a timer.
/// </summary>
public class UIScore : MonoBehaviour
{
    private enum Format
    {
        DISTANCE,
        TIME
    }

    [SerializeField] private Text m_text;
    /// <summary>
    /// Distance counted per second while catching up with a new score, at the least.
    /// </summary>
    [SerializeField] private float m_tallySpeed = 60f;

    private Format m_format = Format.DISTANCE;
    private int m_score;
    private float m_shown;
    private string m_string = "";

    public void Init()
    {
        if (m_text == null)
        {
            m_text = GetComponent<Text>();
        }
        m_format = GetComponentInParent<UIInGameChallenge>().NotNull() ? Format.TIME : Format.DISTANCE;
        m_score = 0;
        m_shown = 0f;
        Refresh();
    }

    public void SetScore(int score, bool skipTally = false)
    {
        m_score = score;
        if (skipTally || m_format == Format.TIME || score < m_shown)
        {
            m_shown = score;
        }
        Refresh();
    }

    /// <summary>
    /// The text the readout shows.
    /// </summary>
    public string GetString()
    {
        return m_string;
    }

    private void Update()
    {
        if (m_shown < m_score)
        {
            float speed = Mathf.Max(m_tallySpeed, (m_score - m_shown) * 10f);
            m_shown = Mathf.Min(m_score, m_shown + speed * Time.unscaledDeltaTime);
            Refresh();
        }
    }

    private void Refresh()
    {
        m_string = m_format == Format.TIME ? UILeaderboard.FormatTime((int)m_shown) : ((int)m_shown).ToString();
        if (m_text.NotNull() && m_text.text != m_string)
        {
            m_text.text = m_string;
        }
    }
}
