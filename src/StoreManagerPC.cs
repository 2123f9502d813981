/*
 * Simulates a store from the configured StoreSettings alone, without any platform billing calls.
 * Init moves the state to LOADING, and the first UpdateStore reports a successful load and
 * switches to READY. A buy or a restore arms a random 2 to 5 second timer that UpdateStore counts
 * down by the frame time. When the timer expires, a buy completes through ProductBuyComplete and a
 * restore reports every non-consumable item as purchased.
 */
using System;
using UnityEngine;
public class StoreManagerPC : StoreManager
{
    /// <summary>
    /// With the threshold at 0, Random.Range(0, 1) &lt; 0 is never true, so every simulated buy
    /// completes as Purchased.
    /// </summary>
    const float m_chanceOfFail                                                              = 0f;

    #region Debug

    float m_debugStoreTimer;
    /// <summary>
    /// Holds the id being bought; a null value makes the running timer act as a restore rather than
    /// a purchase.
    /// </summary>
    string m_debugItemBuying;

    #endregion
    public StoreManagerPC() : base()
    {

    }

    /// <summary>
    /// Formats the configured BasePrice with a dollar sign and two decimals, e.g. 0.99 gives
    /// "$0.99" and 1.5 gives "$1.50"; unknown ids give UNKNOWN_PRICE.
    /// </summary>
    public override string GetProductPriceById( string productId)
    {           
        for( int i = 0; i < m_storeSettings.m_products.Count; i++)
        {
            if( productId == m_storeSettings.m_products[ i].ProductId)
            {
                return string.Format("${0:0.00}", m_storeSettings.m_products[ i].BasePrice);
            }
        }
        return StoreManager.UNKNOWN_PRICE;
    }

    /// <summary>
    /// Returns the same fixed text for every id.
    /// </summary>
    public override string GetProductTitleById( string productId)
    {           
        return "productTitle";
    }	

    /// <summary>
    /// Returns the configured BasePrice, or -1 for an unknown id.
    /// </summary>
    public override float GetProductValueById( string productId)
    {           
        for( int i = 0; i < m_storeSettings.m_products.Count; i++)
        {
            if( productId == m_storeSettings.m_products[ i].ProductId)
            {
                return m_storeSettings.m_products[ i].BasePrice;
            }
        }
        return -1f;
    }	

    public override void Init( StoreSettings products)
    {
        base.Init( products);

        if( m_state == StoreState.NONE)
        {
            UnityEngine.Debug.Log("StoreManagerPC Inited");
            Load();
        }
    }

    /// <summary>
    /// Only marks LOADING; the next UpdateStore finishes the simulated load.
    /// </summary>
    protected override void Load()
    {
        m_state                                                                         = StoreState.LOADING;
    }

    /// <summary>
    /// A new buy overwrites any item and timer already pending, so only the latest request
    /// completes.
    /// </summary>
    public override bool PlatformBuyItem( string productId)
    {
        StoreSettings.StoreItem item                                                            = m_storeSettings.GetStoreItemByProductId( productId);
        if( item.NotNull())
        {
            UnityEngine.Debug.Log("StoreManagerPC Buying " + productId);
            m_debugItemBuying                                                                   = productId;
            m_debugStoreTimer                                                                   = UnityEngine.Random.Range( 2f, 5f);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clearing the item id sends the timer expiry down the restore branch; the store state isn't
    /// checked here.
    /// </summary>
    internal override void RestorePurchases()
    {
        UnityEngine.Debug.Log("StoreManager.RestorePurchases " );
        m_debugItemBuying                                                                      = null;
        m_debugStoreTimer                                                                      = UnityEngine.Random.Range( 2f, 5f);
        m_waitingForStore                                                                      = true;
    }
        
    /// <summary>
    /// Doesn't call base UpdateStore, so the simulated load never depends on network reachability.
    /// </summary>
    public override void UpdateStore()
    {
        if( m_state == StoreState.LOADING)
        {
            // Pretend to be Loaded
            OnStoreLoaded( true);
            m_state                                                                             = StoreState.READY;
        }
        if( m_debugStoreTimer > 0)
        {
            m_debugStoreTimer                                                                  -= Time.deltaTime;
            // The expiry branch runs once, on the frame in which the timer reaches or crosses
            // zero.
            if( m_debugStoreTimer <= 0)
            {
                if( m_debugItemBuying != null)
                {
                    float chanceThreshold                                                       = m_chanceOfFail;
                    if( UnityEngine.Random.Range( 0f, 1f) < chanceThreshold)
                    {
                        ProductBuyComplete( IAPState.Failed, m_debugItemBuying);
                    }
                    else
                    {
                        ProductBuyComplete( IAPState.Purchased, m_debugItemBuying);
                    }

                }
                else
                {
                    NativeUtils.ShowMessage( "GAME/RESTORE_OK_TITLE".Localise(), "GAME/RESTORE_OK_MSG".Localise());

                    // Only non-consumables are granted again, and they go straight to
                    // OnProductPurchased rather than OnProductRestored.
                    for( int i = 0; i < m_storeSettings.m_products.Count; i++)
                    {
                        if( !m_storeSettings.m_products[ i].IsConsumable)
                        {
                            OnProductPurchased( true, m_storeSettings.m_products[ i].ProductId);
                        }

                    }
                    m_waitingForStore                                                           = false; // Mark that Store is no Longer Busy
                }
            }
        }
    }
}
