using UnityEngine;

/// <summary>
/// Null checks that honour Unity's destroyed-object null.
/// </summary>
public static class ExtensionsObject
{
    public static bool NotNull<T>(this T me) where T : class
    {
        // A generic comparison would skip UnityEngine.Object's overloaded ==, so a destroyed object
        // is tested through it explicitly.
        if (me is Object unityObject)
        {
            return unityObject != null;
        }
        return me != null;
    }

    public static bool IsNull<T>(this T me) where T : class
    {
        return !me.NotNull();
    }
}
