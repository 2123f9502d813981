using UnityEngine;

/// <summary>
/// The art a theme loads when it is shown: the title logos.
/// </summary>
public class ThemeResources
{
    public Sprite m_logo;
    public Sprite m_logoLuckySling;
}
