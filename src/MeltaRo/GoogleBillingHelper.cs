/*
 * Wraps the Play Billing client for in-app purchases. It connects, queries owned purchases and
 * product details, launches the purchase flow, checks RSA signatures on purchase data and raises
 * AppBought. The shared Instance holds the client and the connection state. Init must supply the
 * three key pieces before any signature check runs. Every query first awaits ConnectAsync, which
 * reuses one connection task until setup fails or the service disconnects. After PurchaseIap
 * launches the flow, Play calls OnPurchasesUpdated. An already-owned result is settled from
 * purchase history instead.
 */
using Android.App;
using Android.BillingClient.Api;
using Android.Runtime;
using Android.Util;
using Java.Lang;
using Java.Security;
using Java.Security.Spec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MeltaRo
{
    public class GoogleBillingHelper : Java.Lang.Object, IBillingClientStateListener, IPurchasesUpdatedListener, IPurchaseHistoryResponseListener, IAcknowledgePurchaseResponseListener
    {
        /// <summary>
        /// Each piece is stored XOR-ed with its own index (1, 2, 3); Transform undoes this before
        /// the pieces are joined.
        /// </summary>
        private static string k1;
        private static string k2;
        private static string k3;
        public static GoogleBillingHelper Instance = new GoogleBillingHelper();

        public static void Init(string key1, string key2, string key3, EventHandler boughtHandler)
        {
            k1 = key1;
            k2 = key2;
            k3 = key3;
            // Handlers accumulate if Init runs more than once.
            AppBought += boughtHandler;
        }
        public static event EventHandler AppBought;

        /// <summary>
        /// Set by PurchaseIap; only purchases of this SKU raise AppBought in the update callbacks.
        /// </summary>
        private SkuDetails lastSku;
        private BillingClient billingClient;

        /// <summary>
        /// Null means no connection attempt is in place; a task completed with true means the
        /// client is connected.
        /// </summary>
        private TaskCompletionSource<bool> tcsConnect;
        public void OnBillingServiceDisconnected()
        {
            // Clearing it makes the next ConnectAsync start a fresh connection.
            tcsConnect = null;
        }

        public void OnBillingSetupFinished(BillingResult result)
        {
            tcsConnect?.TrySetResult(result.ResponseCode == BillingResponseCode.Ok);

            // A failed setup still completes the awaiting task with false, but clearing the field
            // lets the next call retry.
            if (result.ResponseCode != BillingResponseCode.Ok)
            {
                tcsConnect = null;
            }
        }

        public void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases)
        {
            if (result.ResponseCode == BillingResponseCode.Ok && purchases != null)
            {
                if (purchases.Any(x => x.Skus.Contains(lastSku?.Sku) && VerifyPurchase(x)))
                {
                    AppBought(this, new EventArgs());
                }

                // Acknowledges every purchased, unacknowledged item in the batch, whatever its SKU
                // or signature; the response handler does nothing.
                foreach (var purchase in purchases.Where(x => x.PurchaseState == PurchaseState.Purchased && !x.IsAcknowledged))
                {
                    billingClient?.AcknowledgePurchase(
                         AcknowledgePurchaseParams.NewBuilder()
                        .SetPurchaseToken(purchase.PurchaseToken)
                        .Build(), this);
                }
            }
            else if (result.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
            {
                // The outcome arrives in OnPurchaseHistoryResponse, which looks for a verified
                // record of the last SKU.
                billingClient?.QueryPurchaseHistory("inapp", this);
            }
        }

        public void OnPurchaseHistoryResponse(BillingResult billingResult, IList<PurchaseHistoryRecord> purchaseHistoryRecords)
        {
            // The == true comparison also treats a null record list as no match.
            if (billingResult.ResponseCode == BillingResponseCode.Ok
                && purchaseHistoryRecords?.Any(x => x.Skus.Contains(lastSku?.Sku) && VerifyPurchase(x.OriginalJson, x.Signature)) == true)
            {
                MainThread.BeginInvokeOnMainThread(() => AppBought(this, new EventArgs()));
            }
        }

        public void OnAcknowledgePurchaseResponse(BillingResult p0)
        {

        }

        public Task<bool> ConnectAsync()
        {
            // Concurrent callers share the same pending or completed attempt.
            if (tcsConnect != null)
            {
                return tcsConnect.Task;
            }

            tcsConnect = new TaskCompletionSource<bool>();

            // Built once and reused across reconnects, with this object as the purchase listener.
            if (billingClient == null)
            {
                billingClient = BillingClient.NewBuilder(Application.Context).EnablePendingPurchases().SetListener(this).Build();
            }
            billingClient.StartConnection(this);

            // If setup fails before StartConnection returns, the field is already null and the
            // caller gets false.
            return tcsConnect?.Task ?? Task.FromResult(false);
        }
        public async Task<IList<Purchase>> GetPurchases(string skuType)
        {
            // Null, not an empty list, signals that the purchases couldn't be queried.
            if (!await Instance.ConnectAsync().ConfigureAwait(false))
            {
                return null;
            }

            var res = billingClient?.QueryPurchases(skuType);
            if (res != null && res.ResponseCode == (int)BillingResponseCode.Ok)
            {
                // Only purchases in the Purchased state with a valid signature are returned.
                return res.PurchasesList?.Where(x => VerifyPurchase(x)).ToList();
            }

            return null;
        }

        public async Task<QuerySkuDetailsResult> LoadIaps(string skuType, string[] skus)
        {
            if (!await Instance.ConnectAsync().ConfigureAwait(false))
            {
                return null;
            }
            var parameters = SkuDetailsParams.NewBuilder().SetSkusList(skus).SetType(skuType).Build();
            return await billingClient.QuerySkuDetailsAsync(parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Fire-and-forget: the result of the flow arrives through OnPurchasesUpdated, not through
        /// this method.
        /// </summary>
        public async void PurchaseIap(Activity activity, SkuDetails skuDetails)
        {
            if (skuDetails == null || !await Instance.ConnectAsync())
            {
                return;
            }

            lastSku = skuDetails;
            billingClient.LaunchBillingFlow(activity, BillingFlowParams.NewBuilder()
                .SetSkuDetails(skuDetails).Build());
        }

        /// <summary>
        /// Runs in the background and calls voidCallback only when the query succeeds with zero
        /// verified purchases. If a stored license key exists, the license check decides instead.
        /// </summary>
        public void CheckVoidedIap(Action voidCallback)
        {
            Tools.Forget(Task.Run(async () =>
            {
                // A failed query yields null, and null == 0 is false, so a connection failure
                // never voids the purchase.
                if ((await GetPurchases("inapp").ConfigureAwait(false))?.Count == 0)
                {
                    if (GumroadHelper.GumroadId != null && SettingsHelper.GetSetting<string>("licenseKey", null) != null)
                    {
                        await GumroadHelper.CheckLicense(null, () =>
                        {
                            Tools.LogEvent("void license gumroad");
                            voidCallback();
                        }).ConfigureAwait(false);
                    }
                    else
                    {
                        Tools.LogEvent("void license");
                        voidCallback();
                    }
                }
            }));
        }

        /// <summary>
        /// Null when purchases couldn't be queried; false when none of them is a verified purchase
        /// of sku.
        /// </summary>
        public static async Task<bool?> HasPurchase(string sku, string skuType = "inapp")
        {
            return (await Instance.GetPurchases(skuType).ConfigureAwait(false))?.Any(x => x.Skus.Contains(sku) && VerifyPurchase(x));
        }

        public static bool VerifyPurchase(Purchase x)
        {
            // Pending purchases fail here even if their signature is valid.
            return x.PurchaseState == PurchaseState.Purchased && VerifyPurchase(x.OriginalJson, x.Signature);
        }

        private static bool VerifyPurchase(string signedData, string signature)
        {
            return GoogleBillingHelper.VerifyPurchase(GoogleBillingHelper.Transform(k1, 1) + GoogleBillingHelper.Transform(k2, 2) + GoogleBillingHelper.Transform(k3, 3), signedData, signature);
        }

        /// <summary>
        /// Takes a base64 X.509 public key and checks a SHA1withRSA signature over the UTF-8 bytes
        /// of the JSON. Key parsing is outside the try, so a malformed key throws to the caller.
        /// </summary>
        private static bool VerifyPurchase(string publicKey, string signedData, string signature)
        {
            if (signedData == null)
            {
                return false;
            }

            var key = KeyFactory.GetInstance("RSA").GeneratePublic(new X509EncodedKeySpec(Base64.Decode(publicKey, Base64Flags.Default)));

            try
            {
                var sig = global::Java.Security.Signature.GetInstance("SHA1withRSA");
                sig.InitVerify(key);
                sig.Update(Encoding.UTF8.GetBytes(signedData));
                return sig.Verify(Base64.Decode(signature, Base64Flags.Default));
            }
            catch (System.Exception e)
            {
                // Bad signature base64 or verification errors are logged and reported as false.
                Tools.LogDebug(e.Message);
            }
            return false;
        }

        /// <summary>
        /// XORs each character with i, so applying it twice with the same i restores the input. For
        /// example, 'A' (65) ^ 1 gives '@' (64), and '@' ^ 1 gives 'A' again.
        /// </summary>
        public static string Transform(string key, int i)
        {
            var chars = key.ToCharArray();
            for (var x = 0; x < chars.Length; x++)
            {
                chars[x] = (char)(chars[x] ^ i);
            }

            return new string(chars);
        }
    }
}
