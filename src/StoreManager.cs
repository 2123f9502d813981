/*
 * Defines the platform-neutral store flow that each platform subclass fills in. Callers buy
 * through BuyItem, which checks the state and the input before handing off to the subclass's
 * PlatformBuyItem and marking the manager as waiting. Subclasses report outcomes back through
 * ProductBuyComplete, which raises the purchase or restore callbacks and always clears the waiting
 * flag. UpdateStore is meant to be called repeatedly, and it starts Load while the state is NONE
 * and the device has a network connection.
 */
using System;
using UnityEngine;

public abstract class StoreManager
{
    /// <summary>
    /// READY is the only state in which BuyItem forwards a purchase, and IsReady checks for exactly
    /// that state.
    /// </summary>
    public enum StoreState                                                                  { NONE, LOADING, READY, NOT_SUPPORTED };
    public enum IAPState                                                                    { Purchased=0, Failed, Deferred, Restored, Cancelled };
    public delegate void ReconcileEvent(string productId);
    /// <summary>
    /// Returned by the price lookups when they can't resolve a product.
    /// </summary>
    public const string UNKNOWN_PRICE                                                       = "---";

    protected StoreState m_state;

    /// <summary>
    /// Set when BuyItem hands off successfully and cleared in ProductBuyComplete; callers read it
    /// through IsWaitingForStore.
    /// </summary>
    protected bool m_waitingForStore = false;

    protected StoreSettings m_storeSettings;

    /// <summary>
    /// The callbacks start as empty lambdas, so they can be invoked before anyone subscribes; the
    /// bool is true for a completed purchase and false for a failure.
    /// </summary>
    public Action<bool, string> OnProductPurchased                                          = ( a, b) => {};

    public Action<string> OnProductRestored                                                 = ( a) => {};

    public Action<bool> OnStoreLoaded                                                       = ( a) => {};

    protected StoreManager()
    {

    }

    /// <summary>
    /// Each of the three failure paths (store not READY, a null or empty id, or the platform
    /// refusing the item) shows the same localised buy-failure message and leaves the waiting flag
    /// untouched.
    /// </summary>
    public void BuyItem( string productId)
    {
        if( m_state == StoreState.READY)
        {
            if( string.IsNullOrEmpty( productId) == false)
            {
                if( PlatformBuyItem( productId))
                {
                    m_waitingForStore = true;
                }
                else
                {
                    NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());
                }
            }
            else
            {
                NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());
            }
        }
        else
        {
            NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());
        }

    }

    public abstract bool PlatformBuyItem( string productId);
    internal abstract void RestorePurchases();
    protected abstract void Load();
    public abstract string GetProductPriceById( string productId);
    public abstract float GetProductValueById( string productId);
    public abstract string GetProductTitleById( string product);

    public event ReconcileEvent OnReconcileStoreItem;

    /// <summary>
    /// Replaces the purchase and load callbacks with empty handlers, which drops all existing
    /// subscribers.
    /// </summary>
    public virtual void Destroy()
    {
        OnProductPurchased                                                                  = ( a, b) => {};

        OnStoreLoaded                                                                       = ( a) => {}; 
    }

    /// <summary>
    /// Only stores the settings; subclasses call this first and then start their own loading.
    /// </summary>
    public virtual void Init( StoreSettings products)
    {
        m_storeSettings                                                                     = products;
    }

    public bool IsWaitingForStore
    {
        get { return m_waitingForStore;}
    }

    public virtual void UpdateStore()
    {
        // Retries are driven from here: once a subclass resets the state to NONE after a failed
        // load, a later update calls Load again as soon as the device is reachable.
        if( m_state == StoreState.NONE && Application.internetReachability != NetworkReachability.NotReachable)
        {
            Load();
        }
    }

    protected void ReconcileStoreItem( string productId)
    {
        if( OnReconcileStoreItem != null)
        {
            OnReconcileStoreItem( productId);
        }

    }

    public virtual void ConsumeUnconsumedProducts()
    {
    }

    public virtual bool HasUnconsumedProducts()
    {
        return false;
    }

    
    /// <summary>
    /// Cancelled and Deferred raise nothing. A failure raises OnProductPurchased with false and
    /// shows a message only when the device has no network. Whatever the state, the waiting flag is
    /// cleared at the end.
    /// </summary>
    protected virtual void ProductBuyComplete( IAPState state, string productId)
    {
        switch( state)
        {
            case IAPState.Purchased:
            {
                if( OnProductPurchased != null)
                {
                    OnProductPurchased( true, productId);
                }

                break;
            }
            case IAPState.Restored:
            {
                if( OnProductRestored != null)
                {
                    OnProductRestored( productId);
                }

                break;
            }
            case IAPState.Failed:
            {
                if( OnProductPurchased != null)
                {
                    OnProductPurchased( false, productId);
                }

                if( Application.internetReachability == NetworkReachability.NotReachable)
                {
                    NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());
                }
                break;
            }
            case IAPState.Cancelled:
            {
                break;
            }

            case IAPState.Deferred:
            {
                break;
            }

            default:
            {
                break;
            }
        }

        m_waitingForStore = false;
    }

    internal bool IsReady()
    {
        return m_state == StoreState.READY;
    }

}
