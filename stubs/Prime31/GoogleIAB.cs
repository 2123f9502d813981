// Stand-in for Prime31's Google Play billing plug-in (GoogleIAB): plain stand-in that answers unpaid unless a test approves purchases.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
    public class GoogleIAB
    {
        // The purchase flow's own "User canceled." code, which StoreManagerGooglePlay reads as a cancel.
        const int USER_CANCELLED = -1005;
        const int ITEM_ALREADY_OWNED = 7;

        /// <summary>
        /// Owned purchases are kept in memory for this run only. Google Play keeps unconsumed
        /// purchases across launches, so queryInventory would report them again.
        /// </summary>
        static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();
        static int s_orderCount;

        /// <summary>Only a test turns this on; then purchases succeed and stay owned until consumed.</summary>
        public static bool TestApprovesPurchases { get; set; }

        public static void init(string publicKey)
        {
            Debug.Log("GoogleIAB.init");
            // The public key is ignored and billingSupportedEvent is always raised. The plug-in
            // connects to Google Play and can raise billingNotSupportedEvent instead.
            EngineLoop.Post(GoogleIABManager.RaiseBillingSupported);
        }

        public static void queryInventory(string[] skus)
        {
            Dictionary<string, GoogleSkuInfo> catalogue = LoadCatalogue();
            List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
            foreach (string sku in skus)
            {
                GoogleSkuInfo info;
                if (catalogue.TryGetValue(sku, out info))
                {
                    products.Add(info);
                }
            }
            List<GooglePurchase> purchases = new List<GooglePurchase>(s_owned);
            // queryInventoryFailedEvent is never raised. A missing or unreadable catalogue just
            // yields an empty product list.
            EngineLoop.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, products));
        }

        public static void purchaseProduct(string sku)
        {
            if (!TestApprovesPurchases)
            {
                EngineLoop.Post(() => GoogleIABManager.RaisePurchaseFailed("User canceled.", USER_CANCELLED));
                return;
            }
            if (FindOwned(sku) != null)
            {
                EngineLoop.Post(() => GoogleIABManager.RaisePurchaseFailed("Item Already Owned", ITEM_ALREADY_OWNED));
                return;
            }

            s_orderCount++;
            // The purchase JSON has no purchaseToken or packageName, which Google Play's purchase
            // data carries.
            string json = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "orderId", "TEST." + s_orderCount },
                { "productId", sku },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", 0 }
            });
            // No signing key here, so the purchase carries no signature.
            GooglePurchase purchase = new GooglePurchase(sku, GooglePurchase.GooglePurchaseState.Purchased, json, string.Empty);
            s_owned.Add(purchase);
            EngineLoop.Post(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
        }

        public static void consumeProduct(string sku)
        {
            GooglePurchase purchase = FindOwned(sku);
            if (purchase == null)
            {
                EngineLoop.Post(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku));
                return;
            }
            s_owned.Remove(purchase);
            EngineLoop.Post(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
        }

        static GooglePurchase FindOwned(string sku)
        {
            return s_owned.Find(p => p.productId == sku);
        }

        // Product details come from the JSON file named by GOOGLE_PLAY_CATALOG, read on every query.
        static Dictionary<string, GoogleSkuInfo> LoadCatalogue()
        {
            Dictionary<string, GoogleSkuInfo> catalogue = new Dictionary<string, GoogleSkuInfo>();
            string path = Environment.GetEnvironmentVariable("GOOGLE_PLAY_CATALOG");
            if (string.IsNullOrEmpty(path))
            {
                return catalogue;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    JsonElement root = doc.RootElement;
                    string currency = ReadString(root, "priceCurrencyCode");
                    foreach (JsonElement item in root.GetProperty("products").EnumerateArray())
                    {
                        string id = ReadString(item, "productId");
                        JsonElement micros;
                        long amount = item.TryGetProperty("priceAmountMicros", out micros) ? micros.GetInt64() : 0;
                        catalogue[id] = new GoogleSkuInfo(id, ReadString(item, "title"), ReadString(item, "price"), amount, currency);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("GoogleIAB cannot read the catalogue " + path + ": " + e.Message);
            }
            return catalogue;
        }

        static string ReadString(JsonElement element, string name)
        {
            JsonElement value;
            return element.TryGetProperty(name, out value) ? value.GetString() : string.Empty;
        }
    }

    public class GoogleIABManager : MonoBehaviour
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void RaiseBillingSupported()
        {
            billingSupportedEvent?.Invoke();
        }

        internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
        {
            queryInventorySucceededEvent?.Invoke(purchases, products);
        }

        internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
        {
            purchaseSucceededEvent?.Invoke(purchase);
        }

        internal static void RaisePurchaseFailed(string error, int response)
        {
            purchaseFailedEvent?.Invoke(error, response);
        }

        internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
        {
            consumePurchaseSucceededEvent?.Invoke(purchase);
        }

        internal static void RaiseConsumePurchaseFailed(string error)
        {
            consumePurchaseFailedEvent?.Invoke(error);
        }
    }

    public class GooglePurchase
    {
        public enum GooglePurchaseState
        {
            Purchased,
            Cancelled,
            Refunded
        }

        internal GooglePurchase(string productId, GooglePurchaseState purchaseState, string originalJson, string signature)
        {
            this.productId = productId;
            this.purchaseState = purchaseState;
            this.originalJson = originalJson;
            this.signature = signature;
        }

        public string productId { get; }
        public GooglePurchaseState purchaseState { get; }
        public string originalJson { get; }
        public string signature { get; }

        public override string ToString()
        {
            return "GooglePurchase " + productId + " " + purchaseState + " " + originalJson;
        }
    }

    public class GoogleSkuInfo
    {
        internal GoogleSkuInfo(string productId, string title, string price, long priceAmountMicros, string priceCurrencyCode)
        {
            this.productId = productId;
            this.title = title;
            this.price = price;
            this.priceAmountMicros = priceAmountMicros;
            this.priceCurrencyCode = priceCurrencyCode;
        }

        public string productId { get; }
        public string title { get; }
        public string price { get; }
        public long priceAmountMicros { get; }
        public string priceCurrencyCode { get; }

        public override string ToString()
        {
            return "GoogleSkuInfo " + productId + " " + title + " " + price + " " + priceAmountMicros + " " + priceCurrencyCode;
        }
    }
}
