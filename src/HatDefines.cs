/// <summary>
/// Hat ids; an item id names a hat as "hat.&lt;character&gt;.&lt;HatId&gt;".
/// </summary>
public class HatDefines
{
    public enum HatId
    {
        NONE
    }
}
