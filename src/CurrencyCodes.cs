/// <summary>
/// The game's virtual currency codes on the backend.
/// </summary>
public class CurrencyCodes
{
    public const string COINS = "cn";

    /// <summary>
    /// Localised name of a currency; null for a code the player is never shown.
    /// </summary>
    public static string GetDisplayString(string currencyCode)
    {
        if (currencyCode == COINS)
        {
            return StringTable.Localise("GAME/COINS");
        }
        return null;
    }
}
