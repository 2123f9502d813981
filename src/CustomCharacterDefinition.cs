using System;
using UnityEngine;

/// <summary>
/// The look the player chose for a custom character: its main colour and the name typed for it.
/// </summary>
[Serializable]
public class CustomCharacterDefinition
{
    public string name = "";
    public Color colour = Color.white;

    /// <summary>
    /// The main colour brightened halfway to white, for highlights.
    /// </summary>
    public Color GetLightColor()
    {
        return Color.Lerp(colour, Color.white, 0.5f);
    }

    /// <summary>
    /// The main colour darkened by a quarter, for the mid tones under the highlights.
    /// </summary>
    public Color GetMidColor()
    {
        return Color.Lerp(colour, Color.black, 0.25f);
    }
}
