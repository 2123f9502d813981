/*
 * Lists sound effect names as string keys, split into a run-time static group and a compile-time
 * const group.
 */
using UnityEngine;

public class SoundDefines
{
    /// <summary>
    /// Fields in this first group are static and can be reassigned at run time, so their values are
    /// read when used rather than copied into callers.
    /// </summary>
    public static string HEAD_START_BURN = "headStartBurnLoop";
    public static string CHALLENGE_LIFE_INFLATE = "heartInflate";
    public static string CHALLENGE_LIFE_POP = "heartPop";
    public static string CHARACTER_ROLLOVER = "characterRollover";
    public static string CHALLENGE_ROLLOVER = "challengeRollover";
    public static string CHALLENGE_ROLLOVER_TITLE = "challengeRolloverTitle";
    public static string STAR_COLLECT_TOP = "starCollectTop";
    public static string STAR_COLLECT_BOTTOM = "starCollectBottom";
    public static string STAR_TALLY = "starTally";
    public static string BEAT_WORLD_TIME = "beatWorldTime";
    public static string UNLOCK_DAILY_STAR = "unlockDailyStar";
    public static string STAR_TRAVEL = "starTravel";
    public static string DAILY_STAR_FINISH = "dailyStarFinish";
    public static string RETURN_TO_BASE_WHOOSH = "returnToBaseWhoosh";
    public static string DAILY_STAR_OFF = "dailyStarOff";
    public static string DAILY_STAR_ON = "dailyStarOn";
    public static string DAILY_STAR_STING_0 = "dailyStarSting0";
    public static string BASIC_CONFETTI = "basicConfetti";
    public static string EVENT_QUEST_COMPLETE = "eventQuestComplete";
    public static string SEASONAL_FANFARE = "seasonalFanfare";
    public static string THEME_TRANSFORM = "themeTransform";
    public static string UI_PANEL_IN = "uiPanelIn";
    public static string UI_PANEL_OUT = "uiPanelOut";
    public static string CAMERA_FLASH = "cameraFlash";
    public static string COIN_TALLY = "coinTally";
    public static string TWINKLE_BUILDUP = "twinkleBuildup";
    /// <summary>
    /// The value carries a ui prefix that the field name leaves out.
    /// </summary>
    public static string PACHINKO_PRIZE = "uiPachinkoPrize";
    public static string TURNTABLE_LOOP = "turntableLoop";
    public static string SHOP_SPECIALS_ROLLOVER = "shopSpecialsRollover";
    /// <summary>
    /// The name says POWERUP_INCREMENT but the value is bigCoinCollect, so search by value when
    /// tracing where this sound is used.
    /// </summary>
    public static string POWERUP_INCREMENT = "bigCoinCollect";

    /// <summary>
    /// Constants in this group are fixed at compile time and copied into each caller.
    /// </summary>
    public const string DEATH_FALL = "deathFall";
    public const string UI_BUTTON_CLICK = "uiButtonClick";
    public const string UI_BUTTON_DOWN = "uiButtonDown";
    public const string UI_BUTTON_UP = "uiButtonUp";
    public const string UI_BUTTON_POP = "uiButtonPop";
    public const string UI_REVIVE = "uiRevive";
    public const string PACHINKO_LAUNCH = "pachinkoLaunch";
    public const string PACHINKO_ROLLUP = "pachinkoRollUp";
    /// <summary>
    /// Value pachinkoRoll omits the DRUMROLL wording of its field.
    /// </summary>
    public const string PACHINKO_DRUMROLL = "pachinkoRoll";
    public const string PACHINKO_NOPRIZE = "uiPachinkoNoPrize";
    public const string LUCKY_SLING_WIN = "luckySlingWin";
    /// <summary>
    /// The field says PRIZE_WHEEL but the key is luckySlingSpawn.
    /// </summary>
    public const string PRIZE_WHEEL_SPAWN = "luckySlingSpawn";
    public const string WHISTLE = "whistle";
    public const string MENU_FADER = "uiMenuFader";
    /// <summary>
    /// Reuses characterRollover, the same value as CHARACTER_ROLLOVER above, so both names refer to
    /// one key.
    /// </summary>
    public const string SECRET = "characterRollover";
    public const string HEAD_START_LAUNCH = "headStartLaunch";
    public const string MENU_WHOOSH = "menuWhoosh";
    public const string MENU_WHOOSH_OUT = "menuWhooshOut";
    public const string MENU_BOUNCE = "menuBounce";
    public const string UI_GANK = "uiGank";
    public const string REVIVE_PRESS = "revivePress";
    public const string HEAD_START_ON = "headStartOn";
    /// <summary>
    /// The key is carnivalConfetti, not a transform name.
    /// </summary>
    public const string SEASONAL_TRANSFORM = "carnivalConfetti";
    public const string WHOOSH_SHORT = "whooshShort";
    public const string MEGA_SLING = "megaSling";
    public const string BOOSTER = "booster";
}
