using UnityEngine;

/// <summary>
/// Colour helpers.
/// </summary>
public static class ExtensionsColor
{
    /// <summary>
    /// HSV (x = hue, y = saturation, z = value) of the colour with the opposite hue.
    /// </summary>
    public static Vector3 GetContrastingHSV(this Color me)
    {
        float h, s, v;
        Color.RGBToHSV(me, out h, out s, out v);
        return new Vector3((h + 0.5f) % 1f, s, v);
    }

    public static void SetAlpha(this ref Color me, float alpha)
    {
        me.a = alpha;
    }
}
