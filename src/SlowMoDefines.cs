/// <summary>
/// Slow-motion presets for SlowMoControl.DoSloMo.
/// </summary>
public class SlowMoDefines
{
    public enum Type
    {
        PRIZE
    }

    /// <summary>
    /// A pachinko prize slot was grabbed.
    /// </summary>
    public const Type PRIZE = Type.PRIZE;
}
