using System;
using UnityEngine;

/// <summary>
/// A level theme: its id, name term, where its art lives under Resources, and the colours the UI
/// takes from it. The art is loaded the first time it is asked for.
/// </summary>
[Serializable]
public class ThemeTemplate
{
    public enum ColorType
    {
        CHALLENGE_BACKING
    }

    public enum ButtonColorType
    {
        SUBTLE
    }

    [SerializeField] private string m_id;
    [SerializeField] private string m_displayName;
    [SerializeField] private string m_resourcePath;
    [SerializeField] private Color[] m_colors = { Color.white };
    [SerializeField] private Color[] m_buttonColors = { Color.grey };

    [NonSerialized] private ThemeResources m_loadedResources;

    private ThemeTemplate()
    {
    }

    internal ThemeTemplate(string id, string displayName, string resourcePath)
    {
        m_id = id;
        m_displayName = displayName;
        m_resourcePath = resourcePath;
    }

    public string Id
    {
        get { return m_id; }
    }

    /// <summary>
    /// A term key.
    /// </summary>
    public string DisplayName
    {
        get { return m_displayName; }
    }

    public Color GetColor(ColorType type)
    {
        if (m_colors.NotNullOrEmpty() && m_colors.InRange((int)type))
        {
            return m_colors[(int)type];
        }
        return Color.white;
    }

    public Color GetButtonColor(ButtonColorType type)
    {
        if (m_buttonColors.NotNullOrEmpty() && m_buttonColors.InRange((int)type))
        {
            return m_buttonColors[(int)type];
        }
        return Color.white;
    }

    public ThemeResources GetLoadedResources()
    {
        if (m_loadedResources == null)
        {
            m_loadedResources = new ThemeResources();
            m_loadedResources.m_logo = Resources.Load<Sprite>(m_resourcePath + "/logo");
            m_loadedResources.m_logoLuckySling = Resources.Load<Sprite>(m_resourcePath + "/logoLuckySling");
        }
        return m_loadedResources;
    }
}
