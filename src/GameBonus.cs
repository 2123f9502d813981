/// <summary>
/// Consumable power-ups, in the order of the in-game bonus bar. REVIVE is the older name of
/// AUTO_REVIVE and counts the same consumable.
/// </summary>
public enum GameBonus
{
    HEAD_START = 0,
    AUTO_REVIVE = 1,
    REVIVE = AUTO_REVIVE
}
