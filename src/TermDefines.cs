/// <summary>
/// Localisation term keys used from code.
/// </summary>
public class TermDefines
{
    /// <summary>
    /// Each value is a key looked up in the localisation data, not display text. Changing a value
    /// breaks every lookup of it unless the term is renamed in that data too.
    /// </summary>
    public const string RARE = "GAME/RARE";

    /// <summary>
    /// Keys are grouped by blank lines only; the "GAME/" prefix is shared by all of them.
    /// </summary>
    public const string CHALLENGE_END_TIME = "GAME/CHALLENGE_END_TIME";
    public const string CHALLENGE_LIVES = "GAME/CHALLENGE_LIVES";
    public const string CHALLENGE_REFILL = "GAME/CHALLENGE_REFILL";
    public const string CHALLENGE_RECEIVED = "GAME/CHALLENGE_RECEIVED";
    public const string DAILY_FB_CHALLENGE_BEATEN_MSG = "GAME/DAILY_FB_CHALLENGE_BEATEN_MSG";
    public const string NEW_STAR_INFO = "GAME/NEW_STAR_INFO";
    public const string ONGOING_STAR_INFO = "GAME/ONGOING_STAR_INFO";

    public const string FETCHING_CHALLENGE = "GAME/FETCHING_CHALLENGE";
    public const string LOADING_LEADERBOARD = "GAME/LOADING_LEADERBOARD";
    public const string WORLD_AVERAGE = "GAME/WORLD_AVERAGE";
    public const string CONNECTING = "GAME/CONNECTING";

    public const string NEWS_GENERIC = "GAME/NEWS_GENERIC";
    public const string NEWS_CHECK_IT = "GAME/NEWS_CHECK_IT";
    public const string NEWS_TITLE = "GAME/NEWS_TITLE";
}
