/*
 * Names particle effects by string key and adds two folder prefixes, each ending in a slash.
 */
using UnityEngine;
public class ParticleDefines
{
	/// <summary>
	/// The first group is static fields, read at run time and reassignable; the later group is
	/// const, copied into callers at compile time.
	/// </summary>
	public static string HEAD_START_FLAME = "headStartFire";
    public static string MAGIC_ORB_TRAIL = "magicOrbTrail";
	public static string HEAD_START_BONUS_FLAME = "headStartBonusFire";
    public static string BUMPER_RARE = "bumperRare";
    public static string BUMPER_RARE_FINAL = "bumperRareFinal";
    public static string BOOSTER_FLAME = "boosterFire";
    /// <summary>
    /// Its value heartPop equals SoundDefines.CHALLENGE_LIFE_POP, so one key names both a particle
    /// and a sound.
    /// </summary>
    public static string CHALLENGE_LIFE_POP = "heartPop";
    public static string NEW_PRIZE_EFFECT = "newPrizeEffect";
    public static string DAILY_STAR_GET = "dailyStarGet";
    public static string DAILY_NEW_BEST = "dailyNewBest";
    public static string DAILY_STAR_SMALL = "dailyStarSmall";
    public static string DAILY_STAR_SMALL_BUILDUP = "dailyStarSmallBuildup";
    public static string DAILY_STAR_BUILDUP = "dailyStarBuildup";
    public static string LOCK_BUILDUP = "lockBuildup";
    public static string ROLLOVER_FLASH = "rolloverFlash";
    /// <summary>
    /// Shares the value starTally with SoundDefines.STAR_TALLY.
    /// </summary>
    public static string STAR_TALLY = "starTally";
    public static string NEW_EVENT_CONFETTI = "newEventConfetti";
    public static string UPDATE_COUNTER = "updateCounter";
    public static string CUSTOM_BUNDLE_UNLOCK = "customBundleUnlock";
    public static string ACCESSORY_EXPLODE = "accessoryExplode";
    public static string COIN_MULTIPLIER_BURST = "coinMultiplierBurst";

    public const string PACHINKO_FLASH = "pachinkoFlash";
    public const string BUMPER_FLASH = "bumperFlash";
    public const string BUMPER_WIN = "bumperWin";
    public const string BUMPER_BIG_WIN = "bumperBigWin";
    public const string NODE_DUST = "nodeDust";
    public const string LEVEL_BUMP_BIG = "levelBumpBig";
    public const string LEVEL_BUMP_SMALL = "levelBumpSmall";
    public const string LUCKY_SLING_COINS = "luckySlingCoins";
    public const string REVIVE_START = "reviveStartUI";
    public const string REVIVE = "revive";
    public const string COIN_MONKEY = "coinMonkey";

    /// <summary>
    /// Ends in a slash so an effect name can be appended without adding a separator.
    /// </summary>
    public const string PARTICLE_DEATH_PATH = "Death/";
    public const string EVENT_COLLECTABLE_PARTICLE_PATH = "LiveEvents/Collectible/";
    /// <summary>
    /// Unlike its neighbours the value does not follow the field name, ending in a digit instead.
    /// </summary>
    public const string BONUS_COINS_PARTICLE = "coinPurchase0";

}
