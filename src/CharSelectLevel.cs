using UnityEngine;

/// <summary>
/// The character-select area of the level. It remembers which page character select should open
/// on, as asked by the title's prompts, until the session is released.
/// </summary>
public class CharSelectLevel : MonoBehaviour
{
    internal enum StartPage
    {
        CHARACTERS,
        PREMIUM,
        EARTH_BUNDLE,
        CUSTOM
    }

    private bool m_skipToPremium;
    private bool m_skipToEarthBundle;
    private bool m_skipToCustom;

    /// <summary>
    /// Opens a character select session and says which page it starts on.
    /// </summary>
    internal StartPage BeginSession()
    {
        if (m_skipToCustom)
        {
            return StartPage.CUSTOM;
        }
        if (m_skipToEarthBundle)
        {
            return StartPage.EARTH_BUNDLE;
        }
        if (m_skipToPremium)
        {
            return StartPage.PREMIUM;
        }
        return StartPage.CHARACTERS;
    }

    /// <summary>
    /// Ends the session; the page requests are used up.
    /// </summary>
    public void ReleaseSession()
    {
        m_skipToPremium = false;
        m_skipToEarthBundle = false;
        m_skipToCustom = false;
    }

    public void SetSkipToPremium(bool skip)
    {
        m_skipToPremium = skip;
    }

    public void SetSkipToEarthBundle(bool skip)
    {
        m_skipToEarthBundle = skip;
    }

    public void SetSkipToCustom(bool skip)
    {
        m_skipToCustom = skip;
    }
}
