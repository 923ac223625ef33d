// Stand-in for Google Play Billing 4 (Xamarin.Android.Google.BillingClient): a plain store that sells
// nothing. The connection succeeds, nothing is owned, the purchase flow answers that the user
// cancelled; only a test's own call to PlayStore.RecordPurchase adds a purchase. The store's
// catalogue is DataDirectory/store.json, a JSON array of products, e.g. [{"sku": "pro_version",
// "type": "inapp", "price": "€4.99"}]; no file means the store lists no product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceTimeout = -3, FeatureNotSupported = -2, ServiceDisconnected = -1, Ok = 0, UserCancelled = 1,
        ServiceUnavailable = 2, BillingUnavailable = 3, ItemUnavailable = 4, DeveloperError = 5, Error = 6,
        ItemAlreadyOwned = 7, ItemNotOwned = 8,
    }

    public enum PurchaseState { UnspecifiedState = 0, Purchased = 1, Pending = 2 }

    /// <summary>The store's records on this device. Empty unless a test records a purchase.</summary>
    public static class PlayStore
    {
        internal static readonly List<Purchase> Purchases = new List<Purchase>();

        /// <summary>Only for a test: records a purchase as the store would report it.</summary>
        public static void RecordPurchase(string sku, string originalJson, string signature)
        {
            lock (Purchases)
            {
                Purchases.Add(new Purchase(new[] { sku }, originalJson, signature));
            }
        }

        /// <summary>Purchase flows the app launched: the product, its price and what the flow answered.</summary>
        public static readonly List<string> LaunchedFlows = new List<string>();
    }

    public class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode code) { ResponseCode = code; }
        public BillingResponseCode ResponseCode { get; }
        public string DebugMessage => ResponseCode.ToString();
    }

    public interface IBillingClientStateListener : Android.Runtime.IJavaObject
    {
        void OnBillingServiceDisconnected();
        void OnBillingSetupFinished(BillingResult result);
    }

    public interface IPurchasesUpdatedListener : Android.Runtime.IJavaObject
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    public interface IPurchaseHistoryResponseListener : Android.Runtime.IJavaObject
    {
        void OnPurchaseHistoryResponse(BillingResult billingResult, IList<PurchaseHistoryRecord> purchaseHistoryRecords);
    }

    public interface IAcknowledgePurchaseResponseListener : Android.Runtime.IJavaObject
    {
        void OnAcknowledgePurchaseResponse(BillingResult result);
    }

    public class Purchase : Java.Lang.Object
    {
        internal Purchase(IList<string> skus, string originalJson, string signature)
        {
            Skus = skus;
            OriginalJson = originalJson;
            Signature = signature;
        }

        public IList<string> Skus { get; }
        public string OriginalJson { get; }
        public string Signature { get; }
        /// <summary>
        /// This is always Purchased in this stub, whereas Play Billing can also report Pending
        /// purchases.
        /// </summary>
        public PurchaseState PurchaseState => PurchaseState.Purchased;
        public bool IsAcknowledged { get; internal set; }
        /// <summary>
        /// The token is built from the SKUs, so two recorded purchases of the same SKU share one
        /// token, and AcknowledgePurchase marks both of them; Play Billing gives each purchase its
        /// own token.
        /// </summary>
        public string PurchaseToken => "token-" + string.Join("-", Skus);

        public class PurchasesResult : Java.Lang.Object
        {
            internal PurchasesResult(int responseCode, IList<Purchase> purchases)
            {
                ResponseCode = responseCode;
                PurchasesList = purchases;
            }

            public int ResponseCode { get; }
            public IList<Purchase> PurchasesList { get; }
        }
    }

    public class PurchaseHistoryRecord : Java.Lang.Object
    {
        internal PurchaseHistoryRecord(Purchase p)
        {
            Skus = p.Skus;
            OriginalJson = p.OriginalJson;
            Signature = p.Signature;
        }

        public IList<string> Skus { get; }
        public string OriginalJson { get; }
        public string Signature { get; }
    }

    public class SkuDetails : Java.Lang.Object
    {
        public string Sku { get; set; }
        public string Price { get; set; }
        public string Type { get; set; }
    }

    public class QuerySkuDetailsResult : Java.Lang.Object
    {
        internal QuerySkuDetailsResult(BillingResult result, IList<SkuDetails> details)
        {
            Result = result;
            SkuDetails = details;
        }

        public BillingResult Result { get; }
        public IList<SkuDetails> SkuDetails { get; }
    }

    public class SkuDetailsParams : Java.Lang.Object
    {
        internal IList<string> Skus;
        internal string Type;

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            private readonly SkuDetailsParams p = new SkuDetailsParams();
            public Builder SetSkusList(IList<string> skus) { p.Skus = skus; return this; }
            public Builder SetType(string type) { p.Type = type; return this; }
            public SkuDetailsParams Build() => p;
        }
    }

    public class BillingFlowParams : Java.Lang.Object
    {
        internal SkuDetails Sku;

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            private readonly BillingFlowParams p = new BillingFlowParams();
            public Builder SetSkuDetails(SkuDetails skuDetails) { p.Sku = skuDetails; return this; }
            public BillingFlowParams Build() => p;
        }
    }

    public class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string Token;

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            private readonly AcknowledgePurchaseParams p = new AcknowledgePurchaseParams();
            public Builder SetPurchaseToken(string purchaseToken) { p.Token = purchaseToken; return this; }
            public AcknowledgePurchaseParams Build() => p;
        }
    }

    public class BillingClient : Java.Lang.Object
    {
        private readonly IPurchasesUpdatedListener listener;

        private BillingClient(IPurchasesUpdatedListener listener) { this.listener = listener; }

        public static class SkuType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        public static Builder NewBuilder(Context context) => new Builder();

        public void StartConnection(IBillingClientStateListener stateListener) =>
            new Handler(Looper.MainLooper).Post(() => stateListener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok)));

        private static List<Purchase> Owned(string skuType)
        {
            lock (PlayStore.Purchases)
            {
                // Subscriptions are never owned in this stub: any type other than "inapp" gives an
                // empty list.
                return skuType == SkuType.Inapp ? PlayStore.Purchases.ToList() : new List<Purchase>();
            }
        }

        public Purchase.PurchasesResult QueryPurchases(string skuType) => new Purchase.PurchasesResult((int)BillingResponseCode.Ok, Owned(skuType));

        /// <summary>
        /// The listener is called on the caller's thread before this method returns, unlike Play
        /// Billing, which answers later on the main thread.
        /// </summary>
        public void QueryPurchaseHistory(string skuType, IPurchaseHistoryResponseListener historyListener) =>
            historyListener.OnPurchaseHistoryResponse(new BillingResult(BillingResponseCode.Ok), Owned(skuType).Select(p => new PurchaseHistoryRecord(p)).ToList());

        /// <summary>The requested products of the type that the store's catalogue lists, with their prices.</summary>
        public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams parameters)
        {
            var path = Path.Combine(Host.DataDirectory, "store.json");
            var catalogue = File.Exists(path) ? JsonSerializer.Deserialize<List<SkuDetails>>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web)) : new List<SkuDetails>();
            return Task.FromResult(new QuerySkuDetailsResult(new BillingResult(BillingResponseCode.Ok),
                catalogue.Where(p => parameters.Skus.Contains(p.Sku) && p.Type == parameters.Type).ToList()));
        }

        /// <summary>The purchase screen: the user leaves it without paying.</summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams parameters)
        {
            var result = new BillingResult(BillingResponseCode.UserCancelled);
            lock (PlayStore.LaunchedFlows)
            {
                PlayStore.LaunchedFlows.Add(parameters.Sku?.Sku + " for " + parameters.Sku?.Price + ": " + result.DebugMessage + ", nothing paid");
            }
            new Handler(Looper.MainLooper).Post(() => listener?.OnPurchasesUpdated(result, null));
            return new BillingResult(BillingResponseCode.Ok);
        }

        public void AcknowledgePurchase(AcknowledgePurchaseParams parameters, IAcknowledgePurchaseResponseListener ackListener)
        {
            lock (PlayStore.Purchases)
            {
                foreach (var p in PlayStore.Purchases.Where(p => p.PurchaseToken == parameters.Token))
                {
                    p.IsAcknowledged = true;
                }
            }
            ackListener.OnAcknowledgePurchaseResponse(new BillingResult(BillingResponseCode.Ok));
        }

        public class Builder : Java.Lang.Object
        {
            private IPurchasesUpdatedListener listener;
            /// <summary>
            /// This does nothing in this stub; in Play Billing 4, Build throws unless pending
            /// purchases were enabled.
            /// </summary>
            public Builder EnablePendingPurchases() => this;
            public Builder SetListener(IPurchasesUpdatedListener purchasesUpdatedListener) { listener = purchasesUpdatedListener; return this; }
            /// <summary>
            /// A null listener is accepted here, while Play Billing's Build throws without one.
            /// </summary>
            public BillingClient Build() => new BillingClient(listener);
        }
    }
}
