/// <summary>
/// Maps stat names to short string keys, many of which are abbreviated from or worded differently
/// than their field names.
/// </summary>
public class StatDefines
{
	public const string SESSIONS_PLAYED 					    =    "sessions";
    public const string SESSIONS_CONTIGUOUS                     =    "sessionsContiguous";
	public const string PACHINKOS_PLAYED 				        =    "pachinkoSessions";
    /// <summary>
    /// Key luckySessions drops SLINGS and PLAYED.
    /// </summary>
    public const string LUCKY_SLINGS_PLAYED                     =    "luckySessions";
    public const string PRIZE_REFRESH_COUNT                     =    "prizeRefreshCount";
    public const string PRIZE_REFRESH_SINCE_RARE                =    "prizeRefreshRare";
    public const string PRIZE_REFRESH_SINCE_THEME               =    "prizeRefreshTheme";
    /// <summary>
    /// prizeRefreshInvite drops the SINCE_APP wording of the field, so search by value as well as
    /// by name.
    /// </summary>
    public const string PRIZE_REFRESH_SINCE_APP_INVITE          =    "prizeRefreshInvite";
    public const string APP_INVITE_OFFER_SINCE_PRIZE_REFRESH    =    "inviteOffersSincePrizeRefresh";
	public const string SESSIONS_SINCE_PURCHASE_OFFER 			=    "sessionsSincePurchaseOffer";
	/// <summary>
	/// Key dailyStars omits the TOTAL wording.
	/// </summary>
	public const string DAILY_STAR_TOTAL						=	 "dailyStars";
	public const string SESSIONS_SINCE_RARE_UNLOCKED            =    "sessionsSinceRareUnlocked";
	public const string HIGHEST_PURCHASED_TIER				    =    "highestPurchasedTier";
	/// <summary>
	/// Abbreviated to totalDist.
	/// </summary>
	public const string TOTAL_DISTANCE							=    "totalDist";
    /// <summary>
    /// Key appInvites omits TOTAL.
    /// </summary>
    public const string TOTAL_APP_INVITES                       =    "appInvites";
    public const string SESSIONS_SINCE_RARE_UNLOCK_OFFER        =    "sessionsSinceRareUnlockOffer";
    /// <summary>
    /// Key adds Specials, which the field name lacks.
    /// </summary>
    public const string STORE_REFRESH_COUNT                     =    "storeSpecialsRefreshCount";
}
