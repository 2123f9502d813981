/*
 * Holds shared UI colours and fixed sizes as read-only static values, set once when the class is
 * first used.
 */
using UnityEngine;

public class UIDefines
{
    public static readonly Color DARKENED = new Color(0.96f, 0.95f, 0.93f, 1f); // A slightly darker version of __WHITE color
    public static readonly Color FACEBOOK_COLOR = new Color(0.23f, 0.34f, 0.61f, 1.0f);

    public static readonly Vector2 m_detailSizeRegular = new Vector2(630, 364);
    public static readonly Vector2 m_detailSizeRegularPhoto = new Vector2(676, 676);
    public static readonly Vector2 m_detailSizeRare = new Vector2(530, 264);
    public static readonly Vector2 m_detailSizeRarePhoto = new Vector2(530, 530);
    /// <summary>
    /// Only the height is set here; the width is 0.
    /// </summary>
    public static readonly Vector2 m_sharePhotoPachinko  = new Vector2(0 ,832+30);

    public static readonly Color CHALLENGE_DISABLED = new Color(0.64f, 0.625f, 0.6f, 1f);
}
