/*
 * Shows the price and ownership of the kong bundle offer and starts its purchase. OnEnable fills
 * the price label and locks or unlocks the button, and a purchase listener added in Start locks it
 * after a successful purchase. Buy hands m_offerId to the offer manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIKongMEBundleBuy : MonoBehaviour
{
    [SerializeField]
    private Text m_price;
    [SerializeField]
    private GameObject m_ownedItemImage;
    [SerializeField]
    private Button m_kongMeBundleButton;
    [SerializeField, HeavyDutyInspector.Comment("Should reference a Theme offer in offermanager")]
    private string m_offerId = string.Empty;
	
	// Use this for initialization
	void Start ()
    {
        Game.StoreManager.OnProductPurchased += OnProductPurchased;
	}

    public void OnEnable()
    {
        if ( Game.Offers.GetKongMeBundle().NotNull() )
        {
            // A displayed cost of "---" hides the price label instead of showing that text.
            if (Game.Offers.GetKongMeBundle().DisplayedPurchaseCost != "---")
            {
                m_price.gameObject.SetActive(true);
                m_price.text = Game.Offers.GetKongMeBundle().DisplayedPurchaseCost;
            }
            else
            {
                m_price.gameObject.SetActive(false);
            }

            // The owned marker is shown and the button locked when the bundle reward can no longer
            // be applied or no custom characters remain locked.
            if (!Game.Offers.GetKongMeBundle().CanRewardBeApplied() || Game.CustomCharacters.GetNumLockedCustoms() == 0)
            {
                m_ownedItemImage.SetActive(true);
                m_kongMeBundleButton.interactable = false;
            }
            else
            {
                m_ownedItemImage.SetActive(false);
                m_kongMeBundleButton.interactable = true;
            }
        }
        else
        {
            m_price.text = "---";
        }
    }

    private void OnProductPurchased(bool result, String productId)
    {
        // Reacts to any successful purchase, whatever productId is, and only ever locks the
        // button, never unlocks it.
        if (result
            && !Game.Offers.GetKongMeBundle().CanRewardBeApplied() )
        {
            m_ownedItemImage.SetActive(true);
            m_kongMeBundleButton.interactable = false;
        }
    }

    private void Update()
    {

	}

    public void Buy()
    {
        Game.Offers.CoinScreenOfferPurchase( m_offerId );
    }
}
