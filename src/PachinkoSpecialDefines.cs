/// <summary>
/// Term keys of the special-pachinko prompt.
/// </summary>
public class PachinkoSpecialDefines
{
    public const string SPECIAL_PACHINKO_PROMPT_TITLE = "GAME/SPECIAL_PACHINKO_PROMPT_TITLE";
    public const string SPECIAL_PACHINKO_PROMPT_MSG = "GAME/SPECIAL_PACHINKO_PROMPT_MSG";
}
