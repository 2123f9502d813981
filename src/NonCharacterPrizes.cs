/// <summary>
/// Prizes that are not characters; an ACCESSORY prize names its accessory item id ("acc.…").
/// </summary>
public enum NonCharacterPrizes
{
    HEAD_START,
    AUTO_REVIVE,
    ACCESSORY
}
