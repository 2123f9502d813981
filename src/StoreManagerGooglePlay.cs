/*
 * Implements the store on Google Play billing through the GoogleIAB plugin's static calls and the
 * GoogleIABManager events. Init subscribes the handlers and starts billing. A billing-supported
 * event triggers Load, which queries the inventory for every configured product id. The first
 * successful answer caches the SKU details and the owned purchases, marks the store READY and
 * flags a one-time reconcile, which the next UpdateStore performs through ReconcileStoreData,
 * replaying owned purchases as restores and consuming consumables again. Purchases go out through
 * PlatformBuyItem and come back through the purchase and consume events, which end in
 * ProductBuyComplete; consumables complete only after the consume succeeds.
 */
using UnityEngine;



using System.Collections.Generic;
using Prime31;

    public class StoreManagerGooglePlay : StoreManager
    {

        private const string STORE_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
        /// <summary>
        /// OnPurchaseFailed acts on only two of these codes, user-cancelled and item-already-owned;
        /// it treats every other code as a generic failure.
        /// </summary>
        public class BillingResponseCodes
        {
            public const int BILLING_RESPONSE_RESULT_OK = 0;
            public const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
            public const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;
            public const int BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE = 4;
            public const int BILLING_RESPONSE_RESULT_DEVELOPER_ERROR = 5;
            public const int BILLING_RESPONSE_RESULT_ERROR = 6;
            public const int BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = 7;
            public const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

            public const int BILLINGHELPER_ERROR_BASE = -1000;
            public const int BILLINGHELPER_REMOTE_EXCEPTION = -1001;
            public const int BILLINGHELPER_BAD_RESPONSE = -1002;
            public const int BILLINGHELPER_VERIFICATION_FAILED = -1003;
            public const int BILLINGHELPER_SEND_INTENT_FAILED = -1004;
            public const int BILLINGHELPERR_USER_CANCELLED = -1005;
            public const int BILLINGHELPER_UNKNOWN_PURCHASE_RESPONSE = -1006;
            public const int BILLINGHELPER_MISSING_TOKEN = -1007;
            public const int BILLINGHELPER_UNKNOWN_ERROR = -1008;
            public const int BILLINGHELPER_SUBSCRIPTIONS_NOT_AVAILABLE = -1009;
            public const int BILLINGHELPER_INVALID_CONSUMPTION = -1010;
        }


        #region Private Members

        /// <summary>
        /// Guards OnQueryInventorySuccess so that only the first successful inventory result is
        /// cached and acted on; later successes are ignored.
        /// </summary>
        bool m_QueryInventorySuceeded                                                         = false;
        /// <summary>
        /// Set when the inventory loads, so that the next UpdateStore reconciles owned purchases
        /// exactly once; Init clears it.
        /// </summary>
        bool m_doPurchaseRestore                                                              = false;

        const string SKU                                                                      = "com.example.sling";

        /// <summary>
        /// Both lists stay null until the inventory query succeeds. GetProduct and
        /// ReconcileStoreData therefore rely on running only once the state is READY, which their
        /// callers check.
        /// </summary>
        List<GoogleSkuInfo> m_products;
        List<GooglePurchase> m_purchases;

        /// <summary>
        /// Converts a price in micro-units to currency units, e.g. 990000 micros × 1e-6 = 0.99.
        /// </summary>
        const float MICROS_TO_UNITS                                                           = 1e-6f; // 10^-6 

        #endregion

        //Init
        public override void Init( StoreSettings products)
        {
            // Handlers are subscribed only while the state is NONE, so an Init call made after
            // loading has started adds no duplicate handlers. GoogleIAB.init runs last, after
            // every handler is in place.
            m_doPurchaseRestore                                                              = false;
            base.Init( products);

            if( m_state == StoreState.NONE)
            {
                GoogleIABManager.billingSupportedEvent                                      += OnBillingSupportedEvent;
                GoogleIABManager.billingNotSupportedEvent                                   += OnBillingNotSupportedEvent;

                GoogleIABManager.queryInventorySucceededEvent                               += OnQueryInventorySuccess;
                GoogleIABManager.queryInventoryFailedEvent                                  += OnQueryInventoryFailed;

                GoogleIABManager.purchaseCompleteAwaitingVerificationEvent                  += OnPurchaseCompleteAwaitingVerificationEvent;

                GoogleIABManager.purchaseSucceededEvent                                     += OnPurchaseSucceeded; // Called when a new purchase is made
                GoogleIABManager.purchaseFailedEvent                                        += OnPurchaseFailed;
                GoogleIABManager.consumePurchaseSucceededEvent                              += OnProductConsumeSuccess;// Called when a product is consumed
                GoogleIABManager.consumePurchaseFailedEvent                                 += OnProductConsumeFail;

                GoogleIAB.init( STORE_PUBLIC_KEY);				
            }
        }

        void OnPurchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature)
        {
            UnityEngine.Debug.Log("OnPurchaseCompleteAwaitingVerificationEvent " + purchaseData + " " + signature);
        }

        /// <summary>
        /// Billing being unavailable leaves the store in NOT_SUPPORTED, and base UpdateStore calls
        /// Load only from NONE, so loading is never retried.
        /// </summary>
        void OnBillingNotSupportedEvent( string obj)
        {
            m_state                                                                            = StoreState.NOT_SUPPORTED;
        }

        void OnBillingSupportedEvent()
        {
             Load();
       }

        /// <summary>
        /// Collects each configured StoreItem.ProductId (the Google id wherever one is set) and
        /// asks for their inventory; the answer arrives in OnQueryInventorySuccess or
        /// OnQueryInventoryFailed.
        /// </summary>
        protected override void Load()
        {
            UnityEngine.Debug.Log("Loading Store Google");
            m_state                                                                             = StoreState.LOADING;
            string[] ids                                                                        = new string[ m_storeSettings.m_products.Count];
            for( int i = 0; i < m_storeSettings.m_products.Count; i++)
            {
                ids[ i]                                                                         = m_storeSettings.m_products[ i].ProductId;
            }

            GoogleIAB.queryInventory( ids);

        }

        /// <summary>
        /// Returns null when the store isn't ready or the id isn't in the cached SKU list.
        /// </summary>
        public override string GetProductTitleById( string productId)
        {
            if( IsReady())
            {
                GoogleSkuInfo product                                                          = GetProduct( productId);

                if( product != null)
                {
                    return product.title;		
                }


            }

            return null;
        }

        /// <summary>
        /// Falls back to UNKNOWN_PRICE when the store isn't ready or the id is not among the cached
        /// SKUs.
        /// </summary>
        public override string GetProductPriceById( string productId)
        {
            if( IsReady())
            {
                GoogleSkuInfo product                                                           = GetProduct( productId);

                if( product != null)
                {
                    if( product.price.Contains("R$"))
                    {
                        string displayPrice                                                     = product.price.Replace("R$","₹");
                        return displayPrice;
                    }
                    else
                    {
                        return product.price;			
                    }
                }
            }
                

            return StoreManager.UNKNOWN_PRICE;
        }

        /// <summary>
        /// Returns the numeric price, or -1 when the store isn't ready or the product is unknown.
        /// </summary>
        public override float GetProductValueById( string productId)
        {
            if( IsReady())
            {
                GoogleSkuInfo product                                                           = GetProduct( productId);

                if( product != null)
                {
                    return product.priceAmountMicros * MICROS_TO_UNITS;		
                }
            }
                
            
            return -1f;
        }

        /// <summary>
        /// Only ids found in the cached SKU list are sent to the plugin; returning false makes
        /// BuyItem show the failure message instead of starting to wait.
        /// </summary>
        public override bool  PlatformBuyItem( string productId)
        {
            GoogleSkuInfo product                                                                = GetProduct( productId);
            if( product.NotNull())
            {
                GoogleIAB.purchaseProduct( productId);
                return true;
            }
            else
            {
                return false;
            }

            
        }

        /// <summary>
        /// Linear search by exact product id; returns null when no cached SKU matches.
        /// </summary>
        private GoogleSkuInfo GetProduct( string id)
        {
            for( int i = 0; i < m_products.Count; i++)
            {

                if( m_products[ i].productId == id)
                {
                    return m_products[ i];
                }
            }

            return null;
        }
            
        /// <summary>
        /// When READY, the owned purchases are replayed and the success message is shown
        /// immediately, without waiting for any consume calls to finish.
        /// </summary>
        internal override void RestorePurchases()
        {
            if( m_state == StoreState.READY)
            {
                ReconcileStoreData();

                NativeUtils.ShowMessage( "GAME/RESTORE_OK_TITLE".Localise(), "GAME/RESTORE_OK_MSG".Localise());
            }
            else
            {
                NativeUtils.ShowMessage( "GAME/RESTORE_FAIL_TITLE".Localise(), "GAME/RESTORE_FAIL_MSG".Localise());
            }
        }

        /// <summary>
        /// Each cached purchase whose id matches a configured StoreItem is reported as Restored;
        /// purchases with no matching item are skipped.
        /// </summary>
        public void ReconcileStoreData()
        {
            UnityEngine.Debug.Log("Reconciling Store Data.  Store State is : "+m_state.ToString() );

            if( m_state == StoreState.READY)
            {
                for( int i = 0; i < m_purchases.Count; i++)
                {
                    StoreSettings.StoreItem item                                             = m_storeSettings.GetStoreItemByProductId( m_purchases[ i].productId);

                    if( item.NotNull())
                    {
                        if( item.IsConsumable)
                        {
                            UnityEngine.Debug.Log("ReconcileStoreData Completing Unfinished Consumable Purchase: " + item.ProductId);
                            // The consumable is consumed again, so OnProductConsumeSuccess will
                            // also complete it as Purchased; such an item therefore raises
                            // OnProductRestored now and OnProductPurchased later.
                            GoogleIAB.consumeProduct( item.ProductId);
                            ProductBuyComplete( IAPState.Restored, item.ProductId);

                            // This must follow ProductBuyComplete, which clears the flag; the
                            // consume success or failure handler clears it again.
                            m_waitingForStore                                                   = true;
                        }
                        else
                        {
                            UnityEngine.Debug.Log("ReconcileStoreData Reconciling Purchased: " + item.ProductId);
                            ProductBuyComplete( IAPState.Restored, item.ProductId);                            
                        }
                    }
                }
            }

        }

        /// <summary>
        /// A failed consume shows the buy-failure message and clears the waiting flag directly,
        /// without raising any callback.
        /// </summary>
        void OnProductConsumeFail( string obj)
        {
            UnityEngine.Debug.Log("OnProductConsumeFail : " + obj);

            NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());

            m_waitingForStore = false;
        }

        /// <summary>
        /// Completes a consumable as Purchased, so OnProductPurchased fires only after the consume
        /// succeeds; consumables replayed by ReconcileStoreData also end up here.
        /// </summary>
        void OnProductConsumeSuccess( GooglePurchase purchase)
        {
            UnityEngine.Debug.Log("OnProductConsumeSucess : " + purchase.productId);
            ProductBuyComplete( IAPState.Purchased, purchase.productId);
        }

        /// <summary>
        /// A consumable that arrives as Purchased is reported to analytics and then consumed, with
        /// completion deferred to the consume events. A non-consumable completes at once and is
        /// reported afterwards. For both kinds, a Cancelled purchase state becomes a Failed
        /// completion plus a message. An id missing from the settings shows the failure message
        /// without calling ProductBuyComplete.
        /// </summary>
        void OnPurchaseSucceeded( GooglePurchase responce)
        {

			UnityEngine.Debug.Log("OnPurchaseSuccess "+ responce.productId);
			if( responce.NotNull())
			{
				string productId                                                           = responce.productId;

				StoreSettings.StoreItem item                                               = m_storeSettings.GetStoreItemByProductId( productId);

	            if( item.NotNull())
	            {
	                UnityEngine.Debug.Log("OnTransactionComplete "+ productId + " Consumable " + item.IsConsumable);
	                if( item.IsConsumable)
	                {
	                    bool consumeItem = false;
	                    if( responce.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
	                    {
	                        consumeItem                                                = true;

	                        // The analytics report needs the currency code and the micros price,
	                        // which only the cached SKU entry holds, so the purchase is matched to
	                        // that entry by id.
	                        for( int i = 0; i < m_products.Count; i++)
	                        {
	                            if( responce.productId == m_products[i].productId)
	                            {
	                                TeltaVanAnalytics.ReportIAPPurchaseGooglePlay( m_products[i].priceCurrencyCode,m_products[i].priceAmountMicros,productId,responce.originalJson,responce.signature);
	                                break;
	                            }
	                        }

	                    }
	                    else if( responce.purchaseState == GooglePurchase.GooglePurchaseState.Cancelled)
	                    {
	                        ProductBuyComplete( IAPState.Failed, responce.productId);
	                        NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());
	                    }
	                    else
	                    {
	                        // Any other purchase state is only logged: no completion is raised and
	                        // the waiting flag is left as it was.
	                        UnityEngine.Debug.LogError( "StoreManagerGooglePlay.  Got an unknown response in OnPurchaseSuceeded for a consumale item.");
	                    }


	                    if( consumeItem)
	                    {
	                        UnityEngine.Debug.Log("Consuming " + productId);
	                        GoogleIAB.consumeProduct( responce.productId);
	                    }

	                }
	                else
	                {

	                    if( responce.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
	                    {
		                    ProductBuyComplete( IAPState.Purchased, responce.productId); 
		                    for( int i = 0; i < m_products.Count; i++)
		                    {
		                        if( responce.productId == m_products[i].productId)
		                        {
		                            TeltaVanAnalytics.ReportIAPPurchaseGooglePlay( m_products[i].priceCurrencyCode,m_products[i].priceAmountMicros,productId,responce.originalJson,responce.signature);
		                            break;
		                        }
		                    }

	                    }
	                    else if( responce.purchaseState == GooglePurchase.GooglePurchaseState.Cancelled)
	                    {
	                        ProductBuyComplete( IAPState.Failed, responce.productId);
	                        NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());
	                    }
	                    else
	                    {
	                        UnityEngine.Debug.LogError( "StoreManagerGooglePlay.  Got an unknown response in OnPurchaseSuceeded for a non consumable item.");
	                    }
	                }
	            }
	            else
	            {
	                UnityEngine.Debug.LogError("Game has attempted to purchase a ProductID that does not exist on Google Play Store : " + responce.productId);

	                NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());

	            }
			}

        }

        /// <summary>
        /// A user cancel completes as Cancelled with no message. An already-owned item is handled
        /// by reconciling every cached owned purchase, which runs only when READY. Every other code
        /// completes as Failed with a null product id and shows the failure message.
        /// </summary>
        void OnPurchaseFailed( string error, int errorCode)
        {
            UnityEngine.Debug.Log("StoremanagerGoogle OnPurchaseFail.  error : " + error + " errorCode is : " + errorCode.ToString() );

            if( errorCode == BillingResponseCodes.BILLINGHELPERR_USER_CANCELLED)
            {
                ProductBuyComplete( IAPState.Cancelled, null);
            }
            else if( errorCode == BillingResponseCodes.BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED)
            {
                UnityEngine.Debug.LogError("OnPurchaseFailed : This item is already owned, trying to restore it now");
                ReconcileStoreData();
            }
            else
            {
                ProductBuyComplete( IAPState.Failed, null);
                NativeUtils.ShowMessage( "GAME/BUY_FAIL_TITLE".Localise(), "GAME/BUY_FAIL_MSG".Localise());

            }

        }

        /// <summary>
        /// Both lists are cached as given. If the first SKU has a euro currency code, the user is
        /// marked as being in EU territories before the store is declared READY.
        /// </summary>
        void OnQueryInventorySuccess( List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
        {
            
            if( m_QueryInventorySuceeded == false)
            {
                 UnityEngine.Debug.Log("OnQueryInventorySuccess products "+ products.Count + " purchases " + purchases.Count);
                 m_products                                                                     = products;
                 m_purchases                                                                    = purchases;

                for( int i = 0; i < m_purchases.Count; i++)
                {
                    UnityEngine.Debug.Log("PURCHASED ITEM : " + m_purchases[ i].ToString());
                }
                for( int i = 0; i < m_products.Count; i++)
                {
                    UnityEngine.Debug.Log("INVENTORY : " + m_products[ i].ToString());
                }

                if( m_products.NotNull() && m_products.Count >= 1 && Game.GDPRManager.IsEuroCurrencyCode(m_products[ 0].priceCurrencyCode))
                {
                    Game.GDPRManager.SetUserInEUTerritories();
                }

                // READY is set before OnStoreLoaded, so listeners can already query prices and
                // titles inside the callback; the restore flag is picked up by the next
                // UpdateStore.
                m_state                                                                             = StoreState.READY;
                m_doPurchaseRestore                                                                 = true;

                OnStoreLoaded( true);
                m_QueryInventorySuceeded                                                            = true;
            }
        }

        /// <summary>
        /// Going back to NONE lets base UpdateStore call Load again on a later update while the
        /// device is reachable; listeners are told that the load failed.
        /// </summary>
        void OnQueryInventoryFailed( string failedMsg)
        {
            m_state                                                                                 = StoreState.NONE;
            UnityEngine.Debug.Log("Inventory Load Failed");
			OnStoreLoaded(false);
        }


        /// <summary>
        /// Runs the base retry check first, then carries out the one-time reconcile requested by a
        /// successful inventory load.
        /// </summary>
        public override void UpdateStore()
        {
            base.UpdateStore();

            if( m_state == StoreState.READY)
            {
                if( m_doPurchaseRestore)
                {
                    ReconcileStoreData();
                    m_doPurchaseRestore                                                          = false;   
                }
            }
        }

        /// <summary>
        /// Always false, so this store never reports pending consumables.
        /// </summary>
        public override bool HasUnconsumedProducts()
        {
            return false;
        }
    }
