/// <summary>
/// Which way a leaderboard ranks: LESS when a lower score is better (times), GREATER otherwise.
/// </summary>
public enum ComparisonType
{
    LESS,
    GREATER
}
