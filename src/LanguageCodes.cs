public class LanguageCodes
{
	public const string ENGLISH 	= "en";
	public const string JAPANESE	= "ja";
	/// <summary>
	/// Plain "zh" is used for Simplified Chinese.
	/// </summary>
	public const string CHINESE_S   = "zh";
	/// <summary>
	/// Traditional Chinese matches only this exact casing; the lower-case form below is kept
	/// alongside it.
	/// </summary>
	public const string CHINESE_T   = "zh-TW";

	// Some phones send the 'wrong' localization code, but they're
	// trying to send the phone's official localization code. Annoying. :P
	public const string CHINESE_T_ALT = "zh-tw";
}
