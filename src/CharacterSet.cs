/*
 * Holds a character set's background sprites and colour choices as private serialized fields,
 * exposed through read-only properties. Code sets only the name; everything else comes from
 * serialized data, and the colours default to white except the two outline colours, which default
 * to black.
 */
using System;
using UnityEngine;

/// <summary>
/// The backgrounds and colours of a set of characters, used behind them in renders and results.
/// A character names its set by index (CharacterTemplate.m_characterSet).
/// </summary>
[Serializable]
public class CharacterSet
{
    /// <summary>
    /// No property here exposes the name.
    /// </summary>
    [SerializeField] private string m_name;
    [SerializeField] private Sprite m_bgDetail;
    [SerializeField] private Sprite m_bgTex;
    [SerializeField] private Color m_vignetteColor = Color.white;
    [SerializeField] private Color m_detailColor = Color.white;
    [SerializeField] private Color m_scoreColorTop = Color.white;
    [SerializeField] private Color m_scoreColorBottom = Color.white;
    [SerializeField] private Color m_scoreColorOutline = Color.black;
    [SerializeField] private Color m_textColor = Color.white;
    [SerializeField] private Color m_textOutlineColor = Color.black;

    private CharacterSet()
    {
    }

    /// <summary>
    /// A set made this way has null sprites and the default colours until serialized values replace
    /// them.
    /// </summary>
    internal CharacterSet(string name)
    {
        m_name = name;
    }

    public Sprite BgDetail { get { return m_bgDetail; } }
    public Sprite BgTex { get { return m_bgTex; } }
    public Color VignetteColor { get { return m_vignetteColor; } }
    public Color DetailColor { get { return m_detailColor; } }
    public Color ScoreColorTop { get { return m_scoreColorTop; } }
    public Color ScoreColorBottom { get { return m_scoreColorBottom; } }
    public Color ScoreColorOutline { get { return m_scoreColorOutline; } }
    public Color TextColor { get { return m_textColor; } }
    public Color TextOutlineColor { get { return m_textOutlineColor; } }
}
