/// <summary>
/// Array helpers.
/// </summary>
public static class ExtensionsArray
{
    public static bool NotNullOrEmpty<T>(this T[] me)
    {
        // Null and zero-length arrays both count as empty.
        return me != null && me.Length > 0;
    }

    public static bool InRange<T>(this T[] me, int index)
    {
        return index >= 0 && index < me.Length;
    }

    /// <summary>
    /// Pins the index into 0..Length-1, e.g. 7 on a five-element array gives 4; an empty array
    /// gives 0.
    /// </summary>
    public static int ClampRange<T>(this T[] me, int index)
    {
        if (index >= me.Length)
        {
            index = me.Length - 1;
        }
        return index < 0 ? 0 : index;
    }
}
