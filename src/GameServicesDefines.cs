using UnityEngine;

/// <summary>
/// The game's leaderboards and their ids on each service. The native services' ids are issued by
/// the store console (kept as placeholders here); the game's own servers use statistic names.
/// </summary>
public class GameServicesDefines
{
    /// <summary>
    /// Exactly four boards, indexed 0..3: the services loop over them by index.
    /// </summary>
    public enum Leaderboards
    {
        DISTANCE,
        DAILY_CHALLENGE,
        DAILY_STARS,
        TOTAL_CHARACTERS
    }

    static readonly string[] s_nativeIds =
    {
        "<LEADERBOARD_ID_DISTANCE>",
        "<LEADERBOARD_ID_DAILY_CHALLENGE>",
        "<LEADERBOARD_ID_DAILY_STARS>",
        "<LEADERBOARD_ID_TOTAL_CHARACTERS>"
    };

    /// <summary>
    /// Statistic names; "distance" and "dailyStars" are the ones the backend reads back at login.
    /// </summary>
    static readonly string[] s_statisticIds =
    {
        "distance",
        "dailyChallenge",
        "dailyStars",
        "totalCharacters"
    };

    public static string GetPlatformLeaderboardId(Leaderboards id, GameServices.GameServicesProvider provider)
    {
        string[] ids = GetIds(provider);
        int index = (int)id;
        return index >= 0 && index < ids.Length ? ids[index] : null;
    }

    /// <summary>
    /// An unknown id is logged and read as DISTANCE.
    /// </summary>
    public static Leaderboards GetIdFromPlatformLeaderboard(string platformId, GameServices.GameServicesProvider provider)
    {
        string[] ids = GetIds(provider);
        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i] == platformId)
            {
                return (Leaderboards)i;
            }
        }
        Debug.LogError("GameServicesDefines: unknown leaderboard " + platformId + " on " + provider);
        return Leaderboards.DISTANCE;
    }

    /// <summary>
    /// The daily challenge ranks times, so a lower score is better there.
    /// </summary>
    public static ComparisonType GetLeaderboardComparison(Leaderboards id)
    {
        return id == Leaderboards.DAILY_CHALLENGE ? ComparisonType.LESS : ComparisonType.GREATER;
    }

    static string[] GetIds(GameServices.GameServicesProvider provider)
    {
        switch (provider)
        {
            case GameServices.GameServicesProvider.PLAYFAB:
            case GameServices.GameServicesProvider.PROTONET:
                return s_statisticIds;
            default:
                return s_nativeIds;
        }
    }
}
