/// <summary>
/// Gathers offer keys, in-app purchase product ids and a flag name as string constants in one flat
/// set.
/// </summary>
public class OfferDefines
{
    public const string COIN_DOUBLE_FOR_AD = "coinDoubleForAd";
    public const string COIN_TRIPLE_FOR_AD = "coinTripleForAd";
    public const string COINS_FOR_AD = "coinsForAd";
    public const string MORE_COINS_FOR_AD = "moreCoinsForAd";
    /// <summary>
    /// The value says Offer where the field says KONG, so name and key do not match word for word.
    /// </summary>
    public const string PURCHASE_RARE_KONG = "purchaseRareOffer";
    public const string COINS_FOR_CHALLENGE = "coinsForChallenge";
    public const string REVIVE_FOR_COINS = "reviveForCoins";
    public const string COINS_SHARE_REPLAY = "shareReplay";
    public const string COINS_APP_INVITE = "googleAppInvite";

    /// <summary>
    /// The four special coin ids differ only in their trailing digit, 0 through 3.
    /// </summary>
    public const string COIN_PURCHASE_SPECIAL_0 = "com.torlavan.sling.coins0special";
    public const string COIN_PURCHASE_SPECIAL_1 = "com.torlavan.sling.coins1special";
    public const string COIN_PURCHASE_SPECIAL_2 = "com.torlavan.sling.coins2special";
    public const string COIN_PURCHASE_SPECIAL_3 = "com.torlavan.sling.coins3special";

    public const string FACEBOOK_CONNECT = "facebookConnect";
    /// <summary>
    /// Its value names a time rather than an offer.
    /// </summary>
    public const string NEXT_LUCKY_SLING = "luckySlingTime";
    public const string GO_ONLINE = "goOnline";

    public const string OFFER_SUPER_SLING = "offerSuperSling";
    public const string OFFER_REVIVE = "offerRevive";
    public const string GAMEPLAY_TIP = "gameplayTip";

    // In-App Purchase IDs
    public const string PRODUCT_ID_RANDOM_CHARACTER = "com.torlavan.sling.random";
    public const string PRODUCT_ID_EARTH_CHARACTER = "com.torlavan.sling.earth";
    /// <summary>
    /// Internal and not a dotted product id like its neighbours, so it is visible only inside this
    /// assembly.
    /// </summary>
    internal const string CUSTOM_CHARACTERS_BASE_PACK = "customCharacters";
    public const string HAS_SEEN_RARE_UNLOCK_OFFER = "hasSeenRareUnlockOffer";
    public const string THEME_BUNDLE_PRODUCT_ID = "com.torlavan.sling.themebundle";
}
