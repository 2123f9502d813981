/*
 * Runs the daily store specials panel. It has four offer slots (free small, paid small, large and
 * rare), filled from Game.Offers.StoreSpecials, and a countdown to the next rollover. On enable,
 * SetupPanels shrinks and resets every slot and fills each slot that holds an item. ValidateOffers
 * then marks items the player already owns as claimed, and ValidateSlotState shows claimed slots
 * as purchased. The coin purchase handlers check the slot, spend coins, claim and save the slot,
 * and schedule a delayed callback that grants the item; m_lastPurchasedItemID carries the item id
 * from the handler to that callback. A per-second tick rewrites the timer text and rebuilds the
 * whole panel once a rollover is waiting to be acknowledged.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIStoreSpecials : MonoBehaviour
{
    /// <summary>
    /// Analytics labels: the purchase handlers pass a member's ToString() name to
    /// TeltaVanAnalytics.PostStoreSpecialPurchased, so renaming a member changes the string that is
    /// reported.
    /// </summary>
    public enum StoreSpecialTypes
    {
        SuperSling,
        Revive,
        CoinPack,
        KongHat,
        KongME,
        KongNormal,
        KongRare,
        Theme
    }

    /// <summary>
    /// Parent container of the slots; SetupPanels gives it a width that depends on how many slot
    /// offers exist.
    /// </summary>
    public RectTransform m_dailySpecialsRectTransform;
    /// <summary>
    /// Root objects of the four slots. CleanupPanels scales them to zero, and setup or the appear
    /// tween brings them back to SPECIAL_BUTTON_SIZE.
    /// </summary>
    public GameObject m_smallSpecialObject;
    public GameObject m_smallPaidSpecialObject;
    public GameObject m_largeSpecialObject;
    public GameObject m_rareSpecialObject;

    [Header("Small Slot")]
    public Text m_smallSpecialTitle;
    public Image m_smallSpecialImage;
    public Text m_smallSpecialCost;
    public GameObject m_smallSpecialOwnedItemImage;
    public Button m_smallSpecialButton;
    public GameObject m_smallAppearParticle;

    [Header("Small Paid Slot")]
    public Text m_smallPaidSpecialTitle;
    public Image m_smallPaidSpecialImage;
    public Text m_smallSpecialPaidCost;
    public GameObject m_smallSpecialPaidOwnedItemImage;
    public Button m_smallSpecialPaidButton;
    public GameObject m_smallPaidAppearParticle;
    public Text m_smallPaidCoinAmount;

	[Header("Large Slot")]
    public Text m_largeSpecialTitle;
    public Image m_largeSpecialImage;
    public Text m_largeSpecialCost;
    /// <summary>
    /// Only one of these two render views is active at a time; SetupLargeSlot picks the hat render
    /// or the custom kong render from the item id prefix.
    /// </summary>
    public GameObject m_kongHatRender;
    public GameObject m_customKongRender;
    public GameObject m_largeSpecialOwnedItemImage;
    public GameObject m_largeSpecialCoinIcon;
    public Button m_largeSpecialButton;
    public GameObject m_largeAppearParticle;
    public Text m_largeSpecialSubtitle;

    [Header("Rare Slot")]
    public Text m_rareSpecialTitle;
    public Image m_rareSpecialImage;
    public Text m_rareSpecialCost;
    public GameObject m_rareKongRender;
    public GameObject m_rareSpecialOwnedItemImage;
    public GameObject m_rareSpecialCoinIcon;
    public Button m_rareSpecialButton;
    public Text m_themeName;
    public GameObject m_rareAppearParticle;
    public GameObject m_rareRareKongSubtitle;

    [Header("Misc Settings")]
    public HorizontalLayoutGroup m_layoutGroup;
    /// <summary>
    /// Localize component whose term supplies the timer text's format template; UpdateTimer fills
    /// that template's placeholder each second.
    /// </summary>
    public I2.Loc.Localize m_specialsRefreshTimerLoc;
    public Text m_specialsRefreshTimer;
    /// <summary>
    /// Coin counter. Purchase handlers point it at the post-purchase total before the coins are
    /// actually spent.
    /// </summary>
    public UITallyText m_coinsTally;
    /// <summary>
    /// Pulsed by CantAffordItem when the player lacks coins.
    /// </summary>
    public AnimationPulse m_animationPulse;

    /// <summary>
    /// Sprite name looked up inside each theme folder by LoadThemeImage.
    /// </summary>
    private const string THEME_UPSELL_IMAGE = "upsellSpecial";

    /// <summary>
    /// Set when a slot setup shows one of the shared Game.UI shop renders, so CleanupPanels hides
    /// only the renders this panel turned on.
    /// </summary>
    private bool m_spawnedKong;
    private bool m_spawnedHat;
    private bool m_spawnedCustomKong;

    /// <summary>
    /// Coin prices. The same constant feeds both the cost label in setup and the amount spent in
    /// the purchase handler, so the shown price and the charge match.
    /// </summary>
    private const int THEME_COST = 10000;
    private const int KONG_COST = 1000;
    private const int KONG_RARE_COST = 5000;
    private const int KONG_HAT_COST = 500;
    private const int KONGME_ACCESSORY_COST = 1000;

    /// <summary>
    /// Container sizes for three, two and one slot offers. Only the width changes; the height stays
    /// 407.8.
    /// </summary>
    private Vector2 CONTAINER_SIZE_3_WIDTH = new Vector2(672.0f, 407.8f);
    private Vector2 CONTAINER_SIZE_2_WIDTH = new Vector2(456.0f, 407.8f);
    private Vector2 CONTAINER_SIZE_1_WIDTH = new Vector2(235.0f, 407.8f);

    /// <summary>
    /// Resting scale of a visible slot, and the target of the appear tween.
    /// </summary>
    private Vector3 SPECIAL_BUTTON_SIZE = new Vector3(1, 0.9f, 1);

    /// <summary>
    /// Seconds between a coin purchase and its delayed grant callback.
    /// </summary>
    private const float SHOP_CLOSE_DELAY_TIME = 1.0f;

    /// <summary>
    /// Builders reused on every timer tick; each is cleared before it is written.
    /// </summary>
    private StringBuilder m_textbuilder = new StringBuilder(64);
    private StringBuilder m_timer = new StringBuilder(32);

    /// <summary>
    /// Item id handed from a purchase handler to its delayed grant callback. The callbacks grant
    /// nothing while it is empty, and Start and OnEnable reset it to empty.
    /// </summary>
    private string m_lastPurchasedItemID = string.Empty;

    /// <summary>
    /// Running delay for the staggered slot appearance. SetupPanels seeds it with 0.5, and each
    /// slot that has an item adds 0.5 more. With all four slots filled they appear at 0.5, 1.0, 1.5
    /// and 2.0 seconds.
    /// </summary>
    private float m_slotAppearDelay = 0.0f;
    private float SLOT_APPEAR_DELAY_TIME = 0.5f;

    private void Start()
    {
        // OnDisable does not remove this registration, so UpdateTimer checks isActiveAndEnabled
        // before doing any work.
        Game.TimeManager.RegisterOnSecond(OnSecondUpdate);
        // The handler ignores both the result flag and the product id; any purchase event re-runs
        // validation.
        Game.StoreManager.OnProductPurchased += OnProductPurchased;
        m_lastPurchasedItemID = string.Empty;
        // Passing the same total twice sets the counter to the current coin count without a count
        // animation.
        m_coinsTally.SetTargetValue(Game.Inventory.TotalCoins, Game.Inventory.TotalCoins);
    }

    private void OnProductPurchased(bool result, string productId)
    {
        // ValidateOffers runs first so that any slot it claims for an already-owned item is shown
        // as purchased by ValidateSlotState.
        ValidateOffers();
        ValidateSlotState();
    }

    private void OnEnable()
    {
        // Resets the counter to the current total, since coins can change while the panel is
        // hidden.
        m_coinsTally.SetTargetValue(Game.Inventory.TotalCoins, Game.Inventory.TotalCoins);
        m_lastPurchasedItemID = string.Empty;
        SetupPanels();
    }

    private void SetupPanels()
    {
        // Hides the shop renders from the previous setup and zeroes every slot's scale. Slots that
        // appear with a tween then grow from nothing, and slots without an item stay invisible.
        CleanupPanels();

        m_smallAppearParticle.SetActive(false);
        m_smallPaidAppearParticle.SetActive(false);
        m_largeAppearParticle.SetActive(false);
        m_rareAppearParticle.SetActive(false);

        // Restores the unowned look on all slots. ValidateSlotState only ever switches a slot to
        // purchased, so without this reset a claim from an earlier rollover would still show.
        m_smallSpecialOwnedItemImage.SetActive(false);
        m_smallSpecialButton.interactable = true;

        m_smallSpecialPaidOwnedItemImage.SetActive(false);
        m_smallSpecialPaidButton.interactable = true;

        m_largeSpecialOwnedItemImage.SetActive(false);
        m_largeSpecialButton.interactable = true;

        m_rareSpecialOwnedItemImage.SetActive(false);
        m_rareSpecialButton.interactable = true;

        // When a rollover is pending, it is acknowledged first so the next check returns false.
        // Without that, UpdateTimer would call OnEnable again on every tick. The slots then appear
        // staggered instead of at once.
        if(Game.Offers.StoreSpecials.NeedsRolloverAck())
        {
            Game.Offers.StoreSpecials.AcknowledgeRollover();
            m_slotAppearDelay = SLOT_APPEAR_DELAY_TIME;
            SetupSmallSlot(true);
            SetupSmallPaidSlot(true);
            SetupLargeSlot(true);
            SetupRareSlot(true);
        }
        else
        {
            SetupSmallSlot(false);
            SetupSmallPaidSlot(false);
            SetupLargeSlot(false);
            SetupRareSlot(false);
        }

        // Claim checks and the purchased state must come after the slot setup, because setup
        // overwrites the cost text that ValidateSlotState replaces with the purchased label.
        ValidateOffers();
        ValidateSlotState();
        UpdateTimer();
        m_layoutGroup.enabled = true;


        // Counts other than 1, 2 or 3 leave sizeDelta as it was.
        switch(Game.Offers.StoreSpecials.GetNumSlotOffers())
        {
            case 1:
                m_dailySpecialsRectTransform.sizeDelta = CONTAINER_SIZE_1_WIDTH;
                break;
            case 2:
                m_dailySpecialsRectTransform.sizeDelta = CONTAINER_SIZE_2_WIDTH;
                break;
            case 3:
                m_dailySpecialsRectTransform.sizeDelta = CONTAINER_SIZE_3_WIDTH;
                break;
        }
    }

    private void CleanupPanels()
    {
        if(m_spawnedKong)
        {
            Game.UI.ShopKongRender.Hide(true);
        }
        
        if(m_spawnedHat)
        {
            Game.UI.ShopHatsRender.Hide(true);
        }

        if(m_spawnedCustomKong)
        {
            Game.UI.ShopCustomKongRender.Hide(true);
        }

        // All flags are cleared so the next setup records only the renders it shows itself.
        m_spawnedKong = false;
        m_spawnedHat = false;
        m_spawnedCustomKong = false;

        // A zero scale keeps each slot invisible until a setup branch or an appear tween restores
        // it.
        m_smallSpecialObject.transform.SetLocalScale(0.0f);
        m_smallPaidSpecialObject.transform.SetLocalScale(0.0f);
        m_largeSpecialObject.transform.SetLocalScale(0.0f);
        m_rareSpecialObject.transform.SetLocalScale(0.0f);
    }

    private void OnDisable()
    {
        // Hides the shop renders and collapses the slots whenever the panel is turned off.
        CleanupPanels();
    }

    private void CloseShop()
    {
        Game.UI.Purchases.Dismiss();
    }

    // ======
    // Small
    // ======
    private void ActivateSmallSlot()
    {
        // Activating the free small slot deactivates the paid small object, and
        // ActivateSmallPaidSlot does the reverse. In a staggered setup the paid slot is activated
        // half a second later, so it is the one left visible when both have items.
        m_smallSpecialObject.SetActive(true);
        m_smallPaidSpecialObject.SetActive(false);
        // LeanTween scales the object from zero to SPECIAL_BUTTON_SIZE over 0.6 seconds with an
        // elastic ease-out.
        m_smallSpecialObject.LTScale(SPECIAL_BUTTON_SIZE, 0.6f).setEaseOutElastic().setFrom(Vector3.zero);
        m_smallAppearParticle.SetActive(true);
        // Re-enables the layout group so the newly active slot is placed in the row.
        m_layoutGroup.enabled = true;
        Sound.Play(SoundDefines.SHOP_SPECIALS_ROLLOVER);
    }

    private void SetupSmallSlot(bool showAppearing)
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).HasItem())
        {
            if(showAppearing)
            {
                // Schedules the pop-in at the current running delay, then pushes the delay back
                // for the next filled slot.
                LeanTween.delayedCall(m_slotAppearDelay, ActivateSmallSlot);
                m_slotAppearDelay += SLOT_APPEAR_DELAY_TIME;
            }
            else
            {
                // Without the appear effect, the slot is shown straight away at its resting scale.
                m_smallSpecialObject.SetActive(true);
                m_smallSpecialObject.transform.localScale = SPECIAL_BUTTON_SIZE;
            }

            string itemid = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).ItemId;

            // Only these two ids set the sprite and text; any other id leaves whatever the slot
            // showed before.
            switch(itemid)
            {
                case "offerSuperSling":
                {
                    m_smallSpecialImage.sprite = Resources.Load<Sprite>("Misc/specialsBoostIcon");
                    // Both small offers are free, so the cost label shows the localised free text.
                    m_smallSpecialCost.text = StringTable.Localise("GAME/FREE");
                    m_smallSpecialTitle.text = StringTable.Localise("GAME/SUPER_SLING");

                    break;
                }
                case "offerRevive":
                {
                    m_smallSpecialImage.sprite = Resources.Load<Sprite>("Misc/specialsReviveIcon");
                    m_smallSpecialCost.text = StringTable.Localise("GAME/FREE");
                    m_smallSpecialTitle.text = StringTable.Localise("GAME/REVIVE");

                    break;
                }

                default:
                    break;
            }
        }
        else
        {
            m_smallSpecialObject.SetActive(false);
        }
    }
    // ============
    // Small Paid
    // ============

    private void ActivateSmallPaidSlot()
    {
        m_smallPaidSpecialObject.SetActive(true);
        m_smallSpecialObject.SetActive(false);
        m_smallPaidSpecialObject.LTScale(SPECIAL_BUTTON_SIZE, 0.6f).setEaseOutElastic().setFrom(Vector3.zero);
        m_smallPaidAppearParticle.SetActive(true);
        m_layoutGroup.enabled = true;
        Sound.Play(SoundDefines.SHOP_SPECIALS_ROLLOVER);
    }

    private void SetupSmallPaidSlot(bool showAppearing)
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL_PAID).HasItem())
        {
            if(showAppearing)
            {
                LeanTween.delayedCall(m_slotAppearDelay, ActivateSmallPaidSlot);
                m_slotAppearDelay += SLOT_APPEAR_DELAY_TIME;
            }
            else
            {
                m_smallPaidSpecialObject.SetActive(true);
                m_smallPaidSpecialObject.transform.localScale = SPECIAL_BUTTON_SIZE;
            }

            string itemid = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL_PAID).ItemId;
            // The displayed price comes from the store manager for this product id, not from a
            // coin constant.
            m_smallSpecialPaidCost.text = Game.StoreManager.GetProductPriceById(itemid);
            m_smallPaidSpecialTitle.text = StringTable.Localise("GAME/COINS");
            // The reward amount is shown with a plus sign; for example, a RewardAmount of 500
            // displays "+500".
            m_smallPaidCoinAmount.text = "+" + Game.Offers.GetResultsScreenOffer(itemid).RewardAmount;
        }
        else
        {
            m_smallPaidSpecialObject.SetActive(false);
        }
    }

    // ======
    // Large
    // ======
    private void ActivateLargeSlot()
    {
        m_largeSpecialObject.SetActive(true);
        m_largeSpecialObject.LTScale(SPECIAL_BUTTON_SIZE, 0.6f).setEaseOutElastic().setFrom(Vector3.zero);
        m_largeAppearParticle.SetActive(true);
        m_layoutGroup.enabled = true;
        Sound.Play(SoundDefines.SHOP_SPECIALS_ROLLOVER);
    }

    private void SetupLargeSlot(bool showAppearing)
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).HasItem())
        {
            if(showAppearing)
            {
                LeanTween.delayedCall(m_slotAppearDelay, ActivateLargeSlot);
                m_slotAppearDelay += SLOT_APPEAR_DELAY_TIME;
            }
            else
            {
                m_largeSpecialObject.SetActive(true);
                m_largeSpecialObject.transform.localScale = SPECIAL_BUTTON_SIZE;
            }

            // Starts with the coin icon shown and the static image hidden; the id branches below
            // choose which render is used.
            m_largeSpecialCoinIcon.SetActive(true);
            m_largeSpecialImage.gameObject.SetActive(false);

            string itemID = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).ItemId;

            // The id prefix chooses the content. An "acc." id shows a custom kong accessory, an id
            // starting with "hat" shows a kong wearing a hat, and any other id hides the large
            // slot.
            if(itemID.StartsWith("acc."))
            {
                // Set before the render is shown so that CleanupPanels hides it later.
                m_spawnedCustomKong = true;
                m_kongHatRender.SetActive(false);
                m_customKongRender.SetActive(true);
                m_largeSpecialImage.gameObject.SetActive(false);

                m_largeSpecialTitle.text = StringTable.Localise("GAME/CUSTOMIZE").ToUpper();
                m_largeSpecialSubtitle.gameObject.SetActive(true);
                m_largeSpecialSubtitle.text = StringTable.Localise("GAME/SHOP_KONGME_ACCESSORY");
                Game.UI.ShopCustomKongRender.SetMode(SingleKongRender.MenuScreen.SHOP_CUSTOMKONG);
                Game.UI.ShopCustomKongRender.Show();
                // Shows the accessory named by the full item id on the custom render's
                // "customDummy" character.
                Game.UI.ShopCustomKongRender.DropCustomKongAccessory("customDummy", itemID, true);
                m_largeSpecialCost.text = KONGME_ACCESSORY_COST.ToString();
            }
            else if(itemID.StartsWith("hat"))
            {
                m_largeSpecialImage.gameObject.SetActive(false);
                m_kongHatRender.SetActive(true);
                m_customKongRender.SetActive(false);
                m_largeSpecialSubtitle.gameObject.SetActive(false);

                m_largeSpecialTitle.text = StringTable.Localise("GAME/SHOP_HAT_TITLE");

                // For example, "hat.k1.TOP" splits into "hat", "k1" and "TOP". The second part is
                // the kong id and the third is the hat name; any further parts are ignored.
                string[] splits = itemID.Split(new char[]{ '.' });

                if(splits.Length >= 3)
                {
                    string kongid = splits[1];
                    string hatid = splits[2];
                    Game.UI.ShopHatsRender.SetMode(SingleKongRender.MenuScreen.SHOP_HAT);
                    Game.UI.ShopHatsRender.Show();

                    // The third part must name a HatDefines.HatId member, because Enum.Parse
                    // throws for an unknown name and nothing here catches it.
                    HatDefines.HatId hatID = (HatDefines.HatId)System.Enum.Parse(typeof(HatDefines.HatId), hatid);

                    Game.UI.ShopHatsRender.Drop(kongid, hatID, true);

                    // Recorded only after the render is shown, so CleanupPanels will hide the hat
                    // render.
                    m_spawnedHat = true;
                    m_largeSpecialCost.text = KONG_HAT_COST.ToString();
                }
            }
            else
            {
                // Ids with neither prefix are not shown at all.
                m_largeSpecialObject.SetActive(false);
            }
        }
        else
        {
            m_largeSpecialObject.SetActive(false);
        }
    }

    // ======
    // Rare
    // ======
    private void ActivateRareSlot()
    {
        m_rareSpecialObject.SetActive(true);
        m_rareSpecialObject.LTScale(SPECIAL_BUTTON_SIZE, 0.6f).setEaseOutElastic().setFrom(Vector3.zero);
        m_rareAppearParticle.SetActive(true);
        m_layoutGroup.enabled = true;
        Sound.Play(SoundDefines.SHOP_SPECIALS_ROLLOVER);
    }

    private void SetupRareSlot(bool showAppearing)
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).HasItem())
        {
            if(showAppearing)
            {
                LeanTween.delayedCall(m_slotAppearDelay, ActivateRareSlot);
                m_slotAppearDelay += SLOT_APPEAR_DELAY_TIME;
            }
            else
            {
                m_rareSpecialObject.SetActive(true);
                m_rareSpecialObject.transform.localScale = SPECIAL_BUTTON_SIZE;
            }

            // The coin icon is reset to visible here; ValidateSlotState hides it again if the slot
            // is claimed.
            m_rareSpecialCoinIcon.SetActive(true);

            string itemID = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).ItemId;

            // Linear search of the theme list. On a match the slot shows the theme's upsell image,
            // title, name and THEME_COST.
            foreach(var items in Game.Inventory.Themes)
            {
                if(items.Id == itemID)
                {
                    m_rareSpecialImage.gameObject.SetActive(true);
                    m_rareKongRender.gameObject.SetActive(false);
                    m_rareSpecialTitle.text = StringTable.Localise("GAME/SHOP_THEME_TITLE");
                    m_rareSpecialImage.sprite = LoadThemeImage(itemID);
                    m_rareSpecialCost.text = THEME_COST.ToString();
                    m_rareRareKongSubtitle.SetActive(false);
                    m_themeName.gameObject.SetActive(true);
                    m_themeName.text = StringTable.Localise(items.DisplayName);
                    break;
                }
            }

            // This lookup runs even after a theme match. If the id also names a character, the
            // kong render replaces the theme image.
            CharacterTemplate character = Game.Inventory.GetCharacterById(itemID);

            if(character.NotNull())
            {
                m_themeName.gameObject.SetActive(false);
                m_rareSpecialImage.gameObject.SetActive(false);
                m_rareKongRender.gameObject.SetActive(true);
                Game.UI.ShopKongRender.SetMode(SingleKongRender.MenuScreen.SHOP_KONG);
                Game.UI.ShopKongRender.Show();
                Game.UI.ShopKongRender.Drop(character.Id, HatDefines.HatId.NONE, false);
                m_spawnedKong = true;
                m_rareSpecialTitle.text = StringTable.Localise(character.DisplayName);

                // Rare characters cost KONG_RARE_COST (5000) and show the rare subtitle; the
                // others cost KONG_COST (1000).
                if(character.IsRare)
                {
                    m_rareSpecialCost.text = KONG_RARE_COST.ToString();
                    m_rareRareKongSubtitle.SetActive(true);
                }
                else
                {
                    m_rareSpecialCost.text = KONG_COST.ToString();
                    m_rareRareKongSubtitle.SetActive(false);
                }
            }
        }
        else
        {
            m_rareSpecialObject.SetActive(false);
        }
    }

    private Sprite LoadThemeImage(string themeID)
    {
        // Maps a theme id to its folder under Resources/Themes and loads that folder's upsell
        // sprite.
        switch(themeID)
        {
            case "themeWildWest":
                return Resources.Load<Sprite>("Themes/WildWest/" + THEME_UPSELL_IMAGE);
            case "themeUnderTheSea":
                return Resources.Load<Sprite>("Themes/UnderTheSea/" + THEME_UPSELL_IMAGE);
            case "themeWinterWonderland":
                return Resources.Load<Sprite>("Themes/WinterWonderland/" + THEME_UPSELL_IMAGE);
            case "themeDreamtime":
                return Resources.Load<Sprite>("Themes/Dreamtime/" + THEME_UPSELL_IMAGE);
            case "themeOuterSpace":
                return Resources.Load<Sprite>("Themes/OuterSpace/" + THEME_UPSELL_IMAGE);
            case "themeCarnival":
                return Resources.Load<Sprite>("Themes/Carnival/" + THEME_UPSELL_IMAGE);
            case "themePirateShip":
                return Resources.Load<Sprite>("Themes/PirateShip/" + THEME_UPSELL_IMAGE);
            case "themeSpookyVillage":
                return Resources.Load<Sprite>("Themes/SpookyVillage/" + THEME_UPSELL_IMAGE);
        }

        // An unlisted theme id is logged and returns null, which leaves the rare slot image
        // without a sprite.
        Debug.LogError("Attempted to load a theme image that doen't exist: " + themeID);
        return null;
    }

    private void UpdateTimer()
    {
        // Skips all work while the panel is inactive, because the per-second callback keeps firing
        // then.
        if(isActiveAndEnabled)
        {
            // Formats the time until rollover using components from hours down to seconds.
            m_timer.Clear();
            m_timer.FormatTimer(Game.Offers.StoreSpecials.GetTimeTillRollover(), ExtensionsStringBuilder.TimerComponent.SECONDS, ExtensionsStringBuilder.TimerComponent.HOURS);
            m_textbuilder.Clear();

            // Re-applies the term on every tick. The previous tick replaced the text with the
            // filled-in string, and OnLocalize(true) restores the template with its placeholder so
            // AppendFormat has something to fill.
            m_specialsRefreshTimerLoc.SetTerm("GAME/SHOP_SPECIALS_DESC_TIME");
            m_specialsRefreshTimerLoc.OnLocalize(true);

            if(I2.Loc.LocalizationManager.IsRight2Left)
            {
                m_textbuilder.AppendFormat(m_specialsRefreshTimer.text, m_timer.ToString());
            }
            else
            {
                m_textbuilder.AppendFormat(m_specialsRefreshTimer.text, m_timer.ToString());
            }

            // The finished countdown replaces the template until the next tick restores it.
            m_specialsRefreshTimer.text = m_textbuilder.ToString();

            // Once the rollover time arrives, OnEnable rebuilds the panel with new offers;
            // SetupPanels acknowledges the rollover, so this fires once per rollover.
            if(Game.Offers.StoreSpecials.NeedsRolloverAck())
            {
                OnEnable();
            }
        }
    }

    private void OnSecondUpdate()
    {
        UpdateTimer();
    }

    /// Marks large and rare offers as claimed when their item is already owned
    private void ValidateOffers()
    {
        // Only unclaimed large offers are checked, so an item bought through this panel is not
        // processed again.
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).HasItem() &&
           !Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).IsClaimed())
        {
            string itemID = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).ItemId;

            // An accessory counts as owned when the custom characters system reports that prize as
            // unlocked.
            if(itemID.StartsWith("acc.") && Game.CustomCharacters.IsPrizeUnlocked(itemID))
            {
                Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).ClaimSlot();
            }
            else if(itemID.StartsWith("hat"))
            {
                // Uses the same "hat.<kong>.<hat>" split as SetupLargeSlot; the offer is claimed
                // if that kong already has that hat.
                string[] splits = itemID.Split(new char[]{ '.' });

                if(splits.Length >= 3)
                {
                    string kongid = splits[1];
                    string hatid = splits[2];

                    HatDefines.HatId hatID = (HatDefines.HatId)System.Enum.Parse(typeof(HatDefines.HatId), hatid);

                    if(Game.Inventory.HasCharacterGotHat(Game.Inventory.GetCharacterById(kongid), hatID))
                    {
                        Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).ClaimSlot();
                    }
                }
            }
        }

        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).HasItem() &&
           !Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).IsClaimed())
        {
            string itemID = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).ItemId;

            // Claims the rare offer when its id is a theme that is already unlocked.
            foreach(var items in Game.Inventory.Themes)
            {
                if(items.Id == itemID && Game.Inventory.IsThemeUnlocked(items.Id, false))
                {
                    Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).ClaimSlot();
                }
            }

            CharacterTemplate character = Game.Inventory.GetCharacterById(itemID);

            // A character that is no longer in the locked list is already owned, so the offer is
            // claimed.
            if(character.NotNull() && !Game.Inventory.IsCharacterInLockedList(itemID))
            {
                Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).ClaimSlot();
            }
        }
    }

    /// <summary>
    /// Switches each claimed slot to its purchased look: the owned badge is shown, the button is
    /// disabled and the cost text reads purchased. Large and rare slots also hide their coin icon.
    /// The small paid slot has no purchased state here. Nothing in this method switches a slot back
    /// to unowned.
    /// </summary>
    private void ValidateSlotState()
    {
        // Small
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).HasItem() &&
           Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).IsClaimed())
        {
            m_smallSpecialOwnedItemImage.SetActive(true);
            m_smallSpecialButton.interactable = false;
            m_smallSpecialCost.text = StringTable.Localise("GAME/SHOP_PURCHASED");
        }

        // Large
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).HasItem() &&
           Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).IsClaimed())
        {
            m_largeSpecialOwnedItemImage.SetActive(true);
            m_largeSpecialCoinIcon.SetActive(false);
            m_largeSpecialButton.interactable = false;
            m_largeSpecialCost.text = StringTable.Localise("GAME/SHOP_PURCHASED");
        }

        // Rare
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).HasItem() &&
           Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).IsClaimed())
        {
            m_rareSpecialOwnedItemImage.SetActive(true);
            m_rareSpecialCoinIcon.SetActive(false);
            m_rareSpecialButton.interactable = false;
            m_rareSpecialCost.text = StringTable.Localise("GAME/SHOP_PURCHASED");
        }
    }

    /// <summary>
    /// Scheduled by OnSmallSpecialPurchase to run SHOP_CLOSE_DELAY_TIME after the purchase. It
    /// awards one unit of the matching power-up and plays the title screen counter effect. It reads
    /// the slot's item id when it runs, not when the purchase was made.
    /// </summary>
    public void DelayTriggerPowerupEffects()
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).HasItem())
        {
            string itemid = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).ItemId;

            switch(itemid)
            {
                case "offerSuperSling":
                {
                    Game.Inventory.AwardNonCharacterPrize(NonCharacterPrizes.HEAD_START, 1, null);
                    Game.UI.Title.TriggerPowerupCounterEffect(GameBonus.HEAD_START);
                    break;
                }
                case "offerRevive":
                {
                    Game.Inventory.AwardNonCharacterPrize(NonCharacterPrizes.AUTO_REVIVE, 1, null);
                    Game.UI.Title.TriggerPowerupCounterEffect(GameBonus.AUTO_REVIVE);
                    break;
                }

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Handles the free small offer. It does nothing if the slot is empty or already claimed.
    /// </summary>
    public void OnSmallSpecialPurchase()
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).HasItem() &&
           !Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).IsClaimed())
        {
            m_lastPurchasedItemID = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).ItemId;
            // Claims and saves the slot before the reward is scheduled, so the offer cannot be
            // taken twice.
            ClaimSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL);
            string itemid = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).ItemId;

            switch(itemid)
            {
                case "offerSuperSling":
                {
                    Game.Inventory.SpendCoins(0);
                    // The power-up award is delayed; the shop closes below before it lands.
                    LeanTween.delayedCall(SHOP_CLOSE_DELAY_TIME, DelayTriggerPowerupEffects);
                    TeltaVanAnalytics.PostStoreSpecialPurchased(StoreSpecialTypes.SuperSling.ToString(), 0);
                    break;
                }
                case "offerRevive":
                {
                    Game.Inventory.SpendCoins(0);
                    LeanTween.delayedCall(SHOP_CLOSE_DELAY_TIME, DelayTriggerPowerupEffects);
                    TeltaVanAnalytics.PostStoreSpecialPurchased(StoreSpecialTypes.Revive.ToString(), 0);
                    break;
                }

                default:
                    break;
            }
            
            m_lastPurchasedItemID = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL).ItemId;
            ValidateSlotState();
            // The shop is dismissed straight away; the delayed power-up effect runs afterwards.
            CloseShop();
        }
    }

    /// <summary>
    /// Handles the paid coin pack. This handler neither spends coins nor claims the slot. It hands
    /// the id to Game.Offers.CoinSpecialOfferPurchase, and OnProductPurchased re-validates the
    /// panel when the store reports a purchase.
    /// </summary>
    public void OnSmallPaidPurchase()
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL_PAID).HasItem())
        {
            if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL_PAID).HasItem())
            {
                string itemid = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL_PAID).ItemId;
                Game.Offers.CoinSpecialOfferPurchase(itemid);
                TeltaVanAnalytics.PostStoreSpecialPurchased(StoreSpecialTypes.CoinPack.ToString(), 0);
            }

            m_lastPurchasedItemID = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_SMALL_PAID).ItemId;
            ValidateSlotState();
        }
    }

    /// <summary>
    /// Grants the accessory bought in OnLargeSpecialPurchase. Unlike the other grant callbacks, it
    /// leaves the shop open.
    /// </summary>
    private void DelayedPurchaseKongMeAccessory()
    {
        if (!string.IsNullOrEmpty(m_lastPurchasedItemID))
        {
            Game.Inventory.AwardNonCharacterPrize(NonCharacterPrizes.ACCESSORY, 1, m_lastPurchasedItemID);
        }

        ValidateSlotState();
    }

    /// <summary>
    /// Grants the hat bought in OnLargeSpecialPurchase by splitting the stored
    /// "hat.&lt;kong&gt;.&lt;hat&gt;" id, then switches to that kong.
    /// </summary>
    private void DelayedPurchaseKongHat()
    {
        if (!string.IsNullOrEmpty(m_lastPurchasedItemID))
        {
            string[] splits = m_lastPurchasedItemID.Split(new char[]{ '.' });

            if(splits.Length >= 3)
            {
                string kongid = splits[1];
                string hatid = splits[2];

                // Any exception from parsing, unlocking, equipping or spawning is swallowed, and
                // the method still updates the slot state and closes the shop.
                try
                {
                    HatDefines.HatId hatID = (HatDefines.HatId)System.Enum.Parse(typeof(HatDefines.HatId), hatid);
                    // The hat is unlocked, then equipped, and then the kong is respawned as the
                    // selected character so the player sees it wearing the hat.
                    Game.Inventory.UnlockHat(Game.Inventory.GetCharacterById(kongid), hatID);
                    Game.Inventory.SetHatEquipped(Game.Inventory.GetCharacterById(kongid), hatID);
                    SpawnCharacterPrize(kongid);
                }
                catch
                {
                }
            }
        }

        ValidateSlotState();
        CloseShop();
    }

    /// <summary>
    /// Handles the large offer. An "acc." id costs 1000 coins and a "hat" id costs 500; without
    /// enough coins, CantAffordItem plays feedback. An unclaimed slot whose id has neither prefix
    /// does nothing.
    /// </summary>
    public void OnLargeSpecialPurchase()
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).HasItem() &&
           !Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).IsClaimed())
        {
            string itemid = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE).ItemId;

            // CanAfford is given the "cn" currency code and the price.
            if(itemid.StartsWith("acc.") && Game.Inventory.CanAfford("cn", KONGME_ACCESSORY_COST))
            {
                // The counter target is computed from TotalCoins before SpendCoins lowers it. For
                // example, with 1200 coins the target is 200 and the start is 1200.
                m_coinsTally.SetTargetValue(Game.Inventory.TotalCoins - KONGME_ACCESSORY_COST, Game.Inventory.TotalCoins);
                Game.Inventory.SpendCoins(KONGME_ACCESSORY_COST);
                m_lastPurchasedItemID = itemid;
                // The slot is claimed and saved at purchase time; the item itself is granted in
                // the delayed callback.
                ClaimSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE);
                LeanTween.delayedCall(SHOP_CLOSE_DELAY_TIME, DelayedPurchaseKongMeAccessory);
                TeltaVanAnalytics.PostStoreSpecialPurchased(StoreSpecialTypes.KongME.ToString(), KONGME_ACCESSORY_COST);
            }
            else if(itemid.StartsWith("acc.") && !Game.Inventory.CanAfford("cn", KONGME_ACCESSORY_COST))
            {
                CantAffordItem();
            }

            // A separate if instead of else-if; since an id cannot start with both prefixes, at
            // most one purchase path runs.
            if(itemid.StartsWith("hat") && Game.Inventory.CanAfford("cn", KONG_HAT_COST))
            {
                m_coinsTally.SetTargetValue(Game.Inventory.TotalCoins - KONG_HAT_COST, Game.Inventory.TotalCoins);
                Game.Inventory.SpendCoins(KONG_HAT_COST);
                m_lastPurchasedItemID = itemid;
                ClaimSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_LARGE);
                LeanTween.delayedCall(SHOP_CLOSE_DELAY_TIME, DelayedPurchaseKongHat);
                TeltaVanAnalytics.PostStoreSpecialPurchased(StoreSpecialTypes.KongHat.ToString(), KONG_HAT_COST);
            }
            else if(itemid.StartsWith("hat") && !Game.Inventory.CanAfford("cn", KONG_HAT_COST))
            {
                CantAffordItem();
            }
        }
    }

    /// <summary>
    /// Grants the theme stored by OnRareSpecialPurchase through the coin-screen offer purchase
    /// path, then refreshes the slot state and closes the shop.
    /// </summary>
    private void DelayedThemePurchase()
    {
        if (!string.IsNullOrEmpty(m_lastPurchasedItemID))
        {
            Game.Offers.CoinScreenOfferPurchase(m_lastPurchasedItemID, true);
        }

        ValidateSlotState();
        CloseShop();
    }

    /// <summary>
    /// Unlocks the purchased character and makes it the active player.
    /// </summary>
    private void DelayedKongPurchase()
    {
        if (!string.IsNullOrEmpty(m_lastPurchasedItemID))
        {
            Game.Inventory.UnlockCharacter(m_lastPurchasedItemID, false, 1);

            SpawnCharacterPrize(m_lastPurchasedItemID);
        }

        ValidateSlotState();
        CloseShop();
    }

    /// <summary>
    /// Despawns the current player, selects the new kong, and respawns a quarter second later
    /// through DelayedKongSpawn.
    /// </summary>
    private void SpawnCharacterPrize(string kongID)
    {
        Game.Player.DespawnPlayer();
        Game.Instance.SetSelectedCharacter(kongID);
        LeanTween.delayedCall(0.25f, DelayedKongSpawn);
    }

    private void DelayedKongSpawn()
    {
        // The transition is set before SpawnPlayer is called, and the title name is refreshed once
        // the new kong exists.
        Game.State.Transisioning = GameStateMachine.Transition.UP;
        Game.State.CurrentState.SpawnPlayer();
        Game.UI.Title.SetCharacterName();
    }

    /// <summary>
    /// Handles the rare offer. A theme costs 10000 coins, a rare kong 5000 and a normal kong 1000;
    /// without enough coins, CantAffordItem plays feedback.
    /// </summary>
    public void OnRareSpecialPurchase()
    {
        if(Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).HasItem() && 
           !Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).IsClaimed())
        {
            string itemid = Game.Offers.StoreSpecials.GetSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE).ItemId;

            // Theme ids go through this branch; the character check below is evaluated separately.
            if(Game.Inventory.IsValidTheme(itemid) && Game.Inventory.CanAfford("cn", THEME_COST))
            {
                m_coinsTally.SetTargetValue(Game.Inventory.TotalCoins - THEME_COST, Game.Inventory.TotalCoins);
                Game.Inventory.SpendCoins(THEME_COST);
                m_lastPurchasedItemID = itemid;
                ClaimSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE);
                LeanTween.delayedCall(SHOP_CLOSE_DELAY_TIME, DelayedThemePurchase);
                TeltaVanAnalytics.PostStoreSpecialPurchased(StoreSpecialTypes.Theme.ToString(), THEME_COST);
            }
            else if(Game.Inventory.IsValidTheme(itemid) && !Game.Inventory.CanAfford("cn", THEME_COST))
            {
                CantAffordItem();
            }

            // The character branch runs after the theme branch, which matches how SetupRareSlot
            // shows a kong when the id names a character.
            if(Game.Inventory.GetCharacterById(itemid).NotNull())
            {
                CharacterTemplate kong = Game.Inventory.GetCharacterById(itemid);

                // For example, a rare kong with 6000 coins spends 5000 and points the counter at
                // 1000; with 4000 coins only the can't-afford feedback runs.
                if(kong.IsRare && Game.Inventory.CanAfford("cn", KONG_RARE_COST))
                {
                    m_coinsTally.SetTargetValue(Game.Inventory.TotalCoins - KONG_RARE_COST, Game.Inventory.TotalCoins);
                    Game.Inventory.SpendCoins(KONG_RARE_COST);
                    m_lastPurchasedItemID = itemid;
                    ClaimSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE);
                    LeanTween.delayedCall(SHOP_CLOSE_DELAY_TIME, DelayedKongPurchase);
                    TeltaVanAnalytics.PostStoreSpecialPurchased(StoreSpecialTypes.KongRare.ToString(), KONG_RARE_COST);
                }
                else if(kong.IsRare)
                {
                    CantAffordItem();
                }

                if(!kong.IsRare && Game.Inventory.CanAfford("cn", KONG_COST))
                {
                    m_coinsTally.SetTargetValue(Game.Inventory.TotalCoins - KONG_COST, Game.Inventory.TotalCoins);
                    Game.Inventory.SpendCoins(KONG_COST);
                    m_lastPurchasedItemID = itemid;
                    ClaimSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType.DAILY_RARE);
                    LeanTween.delayedCall(SHOP_CLOSE_DELAY_TIME, DelayedKongPurchase);
                    TeltaVanAnalytics.PostStoreSpecialPurchased(StoreSpecialTypes.KongNormal.ToString(), KONG_COST);
                }
                else if(!kong.IsRare)
                {
                    CantAffordItem();
                }
            }
        }
    }

    /// <summary>
    /// Marks the slot claimed and then persists the specials state, so the claim is kept even if
    /// the app closes before the delayed grant runs.
    /// </summary>
    private void ClaimSlot(OfferManagerStoreSpecials.StoreSpecials.SpecialSlotType slot)
    {
        Game.Offers.StoreSpecials.GetSlot(slot).ClaimSlot();
        Game.Offers.SaveSpecials();
    }

    /// <summary>
    /// Feedback for a purchase the player cannot afford: it pulses the animated object and plays
    /// the "uiGank" sound.
    /// </summary>
    private void CantAffordItem()
    {
        m_animationPulse.AnimateObject();
        Sound.Play("uiGank");
    }
}
