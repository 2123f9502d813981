/// <summary>
/// Hat ids; an item id names a hat as "hat.&lt;character&gt;.&lt;HatId&gt;".
/// </summary>
public class HatDefines
{
    /// <summary>
    /// The packed scores keep a hat in 4 bits, and values of 9 and up decode as NONE.
    /// </summary>
    public enum HatId
    {
        NONE,
        // Plain placeholders for the hats the content would hold.
        PLACEHOLDER_1,
        PLACEHOLDER_2
    }
}
