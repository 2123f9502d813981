using System;
using UnityEngine;

/// <summary>
/// The daily challenge colour scheme, taken from the current theme's challenge backing colour.
/// </summary>
[Serializable]
public class ChallengeColors
{
    /// <summary>
    /// How far the effects colour is lifted towards white from the backing colour.
    /// </summary>
    [SerializeField] private float m_effectsLighten = 0.4f;

    public Color GetEffectsColor()
    {
        Color backing = Game.Inventory.CurrentTheme.NotNull() ? Game.Inventory.CurrentTheme.GetColor(ThemeTemplate.ColorType.CHALLENGE_BACKING) : Color.white;
        return Color.Lerp(backing, Color.white, m_effectsLighten);
    }
}
