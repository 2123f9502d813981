/*
 * Holds one fixed offset, right and down, for shadows.
 */
using UnityEngine;

public class ShadowDefines
{
    public static readonly Vector2 SHADOW_OFFSET = new Vector2(0.2f, -0.3f);
}
