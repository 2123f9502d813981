// Represents the 'hints' that are seen b/w levels and during
// preparation for level replay.
public class HintDefines
{
	// ----------------------------------------------
	// CONSTANTS
	// ----------------------------------------------
	public const string FIRST_STARTUP = "firstStartup";
	public const string MAIN_TUTORIAL = "mainTutorial";
	/// <summary>
	/// SEEN_DAILY_TUTORIAL and FACEBOOK_INCENTIVE are static rather than const, so they are read at
	/// run time and can be reassigned, unlike the const keys around them.
	/// </summary>
	public static string SEEN_DAILY_TUTORIAL = "seenDailyTutorial";
	public static string FACEBOOK_INCENTIVE = "facebookIncentive";
	public const string FIRST_PRIZE_WHEEL = "firstPrizeWheel";
	public const string SEEN_PACHINKO = "seenPachinko";
	public const string SEEN_OPTIONS = "seenOptions";
	public const string SEEN_CHARACTER_SELECT = "seenCharacterSelect";
	public const string GAVE_FEEDBACK = "gaveFeedback";
	public const string REPLAYS_PROMPT = "replaysPrompt";
	public const string BUNDLE_PROMPT = "bundlePrompt";
	public const string SHARE_THE_MEAL_PROMPT = "shareTheMealPrompt";
	public const string SHARE_THE_MEAL_THANKS_PROMPT = "shareTheMealThanksPrompt";
	public const string STARFISH_PROMO_PROMPT = "starfishPromoPrompt";
	public const string THEME_BUNDLE_PROMPT = "themeBundlePrompt";
	public const string HAS_VIEWED_REPLAY = "hasViewedReplay";
	/// <summary>
	/// Its value drops the HAS_ prefix of the field name, so searching by name and by value give
	/// different hits.
	/// </summary>
	public const string HAS_SEEN_THEMES = "seenThemes";
	public const string SEEN_HAT_CYCLE = "seenHatCycle";
	
	public static string DONE_CUSTOMIZE = "doneCustomize";
	public static string DONE_CUSTOMIZE_UNLOCK = "doneCustomizeUnlock";

	/// <summary>
	/// These tutorial keys are internal, so code outside this assembly cannot read them, unlike the
	/// public keys above and below.
	/// </summary>
	internal static string CUSTOMIZE_FACE_TUTORIAL = "customizeFaceTutorial";
	internal static string CUSTOMIZE_SOUND_TUTORIAL = "customizeSoundTutorial";
	internal static string CUSTOMIZE_GENERAL_TUTORIAL = "customizeGeneralTutorial";
	internal static string CUSTOMIZE_NAME_TUTORIAL = "customizeNameTutorial";
	internal static string CUSTOMIZE_PHOTO_TUTORIAL = "customizePhotoTutorial";
	internal static string CUSTOMIZE_FINAL_TUTORIAL = "customizeFinalTutorial";
	public static string CUSTOMIZE_FACE_INSIDE_HINT = "customizeFaceInsideHint";

	/// <summary>
	/// Unlike every other member this is a number, not a key string, and being static rather than
	/// const it can be changed at run time.
	/// </summary>
	public static int NUM_UNLOCKS_FOR_THEME_HINT = 6;
}
