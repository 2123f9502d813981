/*
 * Transform helpers that overwrite one part of a position, rotation or scale while copying the
 * other parts from the transform's current value, in local or world space, plus a component lookup
 * that includes inactive children.
 */
using UnityEngine;

/// <summary>
/// Transform helpers that set one part of a position, rotation or scale.
/// </summary>
public static class ExtensionsTransform
{
    public static void SetLocalScale(this Transform me, float uniformScale)
    {
        me.localScale = new Vector3(uniformScale, uniformScale, uniformScale);
    }

    public static void SetLocalScale2D(this Transform me, Vector2 scale)
    {
        me.localScale = new Vector3(scale.x, scale.y, me.localScale.z);
    }

    public static void SetLocalRotZ(this Transform me, float degrees)
    {
        Vector3 euler = me.localEulerAngles;
        me.localEulerAngles = new Vector3(euler.x, euler.y, degrees);
    }

    /// <summary>
    /// The Local setters work relative to the parent and the Absolute ones in world space, so under
    /// a rotated or moved parent the two give different results.
    /// </summary>
    public static void SetAbsoluteRotZ(this Transform me, float degrees)
    {
        Vector3 euler = me.eulerAngles;
        me.eulerAngles = new Vector3(euler.x, euler.y, degrees);
    }

    public static void SetLocalPosY(this Transform me, float y)
    {
        Vector3 pos = me.localPosition;
        me.localPosition = new Vector3(pos.x, y, pos.z);
    }

    public static void SetAbsolutePosY(this Transform me, float y)
    {
        Vector3 pos = me.position;
        me.position = new Vector3(pos.x, y, pos.z);
    }

    public static void SetLocalPos2D(this Transform me, Vector2 pos)
    {
        me.localPosition = new Vector3(pos.x, pos.y, me.localPosition.z);
    }

    /// <summary>
    /// Like GetComponentInChildren, but also finds inactive children.
    /// </summary>
    public static T GetComponentInChildrenPrefab<T>(this Transform me)
    {
        // The search includes this transform itself before its descendants.
        return me.GetComponentInChildren<T>(true);
    }
}
