using I2.Loc;
using UnityEngine.UI;

/// <summary>
/// Text helpers. The text set here is final, so a Localize component on the same object is
/// switched off to keep it from writing its own term over it.
/// </summary>
public static class ExtensionsText
{
    /// <summary>
    /// A null term leaves the text empty.
    /// </summary>
    public static void SetLocalisionTerm(this Text me, string term)
    {
        SetTextNonLocalised(me, term.NotNullOrEmpty() ? StringTable.Localise(term) : "");
    }

    public static void SetTextNonLocalised(this Text me, string text)
    {
        if (me.IsNull())
        {
            return;
        }
        Localize localize = me.GetComponent<Localize>();
        if (localize.NotNull())
        {
            localize.enabled = false;
        }
        me.text = text ?? "";
    }
}
