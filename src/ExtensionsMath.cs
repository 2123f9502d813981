/*
 * Float, int and vector helpers that remap, clamp, interpolate and wrap values, and convert
 * between degrees, radians, direction vectors and 2D/3D vectors; each is a pure function of its
 * arguments.
 */
using UnityEngine;

/// <summary>
/// Numeric and vector helpers.
/// </summary>
public static class ExtensionsMath
{
    /// <summary>
    /// Linear remap with no clamping, so inputs outside inMin..inMax extrapolate: 5 from 0..10 into
    /// 100..200 gives 150. inMin and inMax must differ.
    /// </summary>
    public static float Map(this float me, float inMin, float inMax, float outMin, float outMax)
    {
        return outMin + (me - inMin) * (outMax - outMin) / (inMax - inMin);
    }

    public static float Abs(this float me)
    {
        return me < 0f ? -me : me;
    }

    public static float Clamp(this float me, float min, float max)
    {
        return me < min ? min : (me > max ? max : me);
    }

    public static int Clamp(this int me, int min, int max)
    {
        return me < min ? min : (me > max ? max : me);
    }

    public static float ClampToFloor(this float me, float floor)
    {
        return me < floor ? floor : me;
    }

    public static int ClampToFloor(this int me, int floor)
    {
        return me < floor ? floor : me;
    }

    public static float ClampToCeiling(this float me, float ceiling)
    {
        return me > ceiling ? ceiling : me;
    }

    public static int ClampToCeiling(this int me, int ceiling)
    {
        return me > ceiling ? ceiling : me;
    }

    /// <summary>
    /// t is not clamped, so a t above 1 overshoots past to.
    /// </summary>
    public static float Lerp(this float from, float to, float t)
    {
        return from + (to - from) * t;
    }

    /// <summary>
    /// Wraps into [min, max), e.g. 370 into 0..360 gives 10.
    /// </summary>
    public static float Wrap(this float me, float min, float max)
    {
        float range = max - min;
        // C# % keeps the sign of the dividend, so a value below min leaves a negative remainder
        // that the next step moves up: -10 in 0..360 gives -10, then 350. max must exceed min.
        float wrapped = (me - min) % range;
        if (wrapped < 0f)
        {
            wrapped += range;
        }
        return min + wrapped;
    }

    public static float ToDegrees(this float radians)
    {
        return radians * Mathf.Rad2Deg;
    }

    public static float ToRadians(this float degrees)
    {
        return degrees * Mathf.Deg2Rad;
    }

    /// <summary>
    /// The direction's angle in degrees, counter-clockwise from +x.
    /// </summary>
    public static float ToDegrees(this Vector2 direction)
    {
        // Atan2 gives -180..180 degrees, so a direction pointing down reads -90 rather than 270.
        return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }

    public static Vector2 ToVector2(this Vector3 me)
    {
        // z is dropped; ToVector3 puts back 0, not the original z.
        return new Vector2(me.x, me.y);
    }

    public static Vector3 ToVector3(this Vector2 me)
    {
        return new Vector3(me.x, me.y, 0f);
    }
}
