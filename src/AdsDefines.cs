/// <summary>
/// When interstitial ("static") ads may be shown at all.
/// </summary>
public class AdsDefines
{
    /// <summary>
    /// New players see no interstitials for their first runs.
    /// </summary>
    public const int MIN_SESSIONS_FOR_STATIC_ADS = 3;

    public static bool ReadyToShowStaticAds()
    {
        return Game.Stats.GetStatPersistent(StatDefines.SESSIONS_PLAYED) >= MIN_SESSIONS_FOR_STATIC_ADS;
    }

    /// <summary>
    /// Players who have bought anything get no interstitials.
    /// </summary>
    public static bool IsNotASpender()
    {
        return Game.Stats.GetStatPersistent(StatDefines.HIGHEST_PURCHASED_TIER) <= 0f;
    }
}
