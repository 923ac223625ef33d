/*
 * Verifies a stored license key against the Gumroad license API and caches the outcome as a
 * boolean pro flag in shared preferences. CheckLicense can store a new key first and then posts
 * the key together with the product id. It then grants the pro flag, or voids the key with a toast
 * and callback, or falls back to the previously cached flag when the request or parsing fails. For
 * heavily reused keys on non-pro installs, it asks the user for the purchase email on the running
 * activity before accepting. GumroadId must be set beforehand, and ProVersionKey names the
 * preference that holds the pro flag.
 */
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.TextField;
using Google.Android.Material.Dialog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Android.Net;

namespace MeltaRo
{
   public class GumroadHelper
   {
      public static string GumroadId { get; set; }

      public static string Link
      {
         get
         {
            return "https://gum.co/" + GumroadId;
         }
      }

      public static string ProVersionKey { get; set; } = string.Empty;

      public static bool IsGumroad
      {
         get
         {
            // A null GumroadId marks a build without Gumroad licensing.
            return GumroadId != null;
         }
      }

      public static async Task<bool> CheckLicense(string newKey = null, Action voidLicenseCallback = null)
      {
         // Keys are stored upper-cased, so every later check sends the normalized form.
         if (newKey != null)
            Tools.Prefs.Edit()
                  .PutString("licenseKey", newKey.ToUpperInvariant())
                  .Apply();

         string licenseKey = Tools.Prefs.GetString("licenseKey", null);
         if (licenseKey == null)
            return false;

         // Read before the request. It decides the increment flag, whether use counts are checked,
         // and the fallback return value.
         bool isProVersion = Tools.Prefs.GetBoolean(ProVersionKey, false);

         const string url = "https://api.gumroad.com/v2/licenses/verify";
         var postContents = new FormUrlEncodedContent(new Dictionary<string, string>
         {
            ["product_permalink"] = GumroadId,
            ["license_key"] = licenseKey,
            // Avoid invalidation of the license by the one-time product count limit.
            // Pro users should not count against the one-time limit.
            ["increment_uses_count"] = isProVersion ? "false" : "true",
         });
         GumroadLicense licenseReponse = null;
         try
         {
            var content = await (await Tools.HttpClient.PostAsync(url, postContents)).Content.ReadAsStringAsync();
            licenseReponse = JsonSerializer.Deserialize<GumroadLicense>(content);
            // The disabled case is detected only by this exact message text, and it enters the
            // branch below even when success is false.
            bool licenseDisabled = licenseReponse.message == "This license key has been disabled.";
            if (licenseReponse.success || licenseDisabled)
            {
               string resetReason = null;
               if (licenseDisabled)
               {
                  resetReason = "License has been disabled.";
               }
               else if (licenseReponse.purchase.refunded)
               {
                  resetReason = "Purchase was refunded.";
               }
               else if (licenseReponse.purchase.chargebacked)
               {
                  resetReason = "Purchase was charged back.";
               }
               else if (!isProVersion)
               {
                  // With quantity 1, up to 5 uses pass silently. From 6 to 20 uses the purchase
                  // email must match, and more than 20 uses voids the key.
                  if (licenseReponse.uses > (licenseReponse.purchase.quantity * 5))
                  {
                     if (licenseReponse.uses <= (licenseReponse.purchase.quantity * 20))
                     {
                        var activity = Tools.RunningActivity;
                        if (activity != null)
                        { // Ask for authorisation at the gumroad purcheasing mail address.
                           var layout = new FrameLayout(activity);
                           var layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                           layoutParams.SetMargins(Tools.DpToPxRounded(24), Tools.DpToPxRounded(8), Tools.DpToPxRounded(24), 0);
                           var editText = new TextInputEditText(activity)
                           {
                              InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress,
                              Hint = "sample@example.com",
                           };
                           layout.AddView(editText, layoutParams);
                           var tcs = new TaskCompletionSource<string>();
                           new MaterialAlertDialogBuilder(activity)
                              .SetTitle("Please enter the email you used for purchasing " + AppInfo.Name)
                              .SetCancelable(false)
                              .SetView(layout)
                              .SetPositiveButton(Android.Resource.String.Ok, delegate { tcs.TrySetResult(editText.Text.Trim()); })
                              .Show();
                           // The dialog is not cancelable, so this wait ends only through the OK
                           // button.
                           var email = await tcs.Task;
                           // The comparison ignores case, and the typed email was already trimmed
                           // of surrounding whitespace.
                           if (!email.Equals(licenseReponse.purchase.email, StringComparison.OrdinalIgnoreCase))
                           {
                              resetReason = "Email doesn't match license key.";
                           }
                        }
                        else
                        {
                           // When there is no activity to ask on, the key is voided as if it were
                           // overused.
                           resetReason = "License was used too often.";
                        }
                     }
                     else
                     {
                        resetReason = "License was used too often.";
                     }
                  }
               }

               if (resetReason != null)
               {
                  Tools.RunOnUiThread(() =>
                  {
                     Tools.ShowToast(resetReason);
                  });
                  voidLicenseCallback?.Invoke();
                  // Clears the key and the pro flag together, so the next call returns false early
                  // because no key is stored.
                  Tools.Prefs.Edit()
                        .PutString("licenseKey", null)
                        .PutBoolean(ProVersionKey, false)
                        .Apply();
               }
               else if (!isProVersion)
               {
                  // Only the first successful check writes the flag; an install that is already
                  // pro needs no write.
                  Tools.Prefs.Edit().PutBoolean(ProVersionKey, true).Apply();
               }

               return resetReason == null;
            }
         }
         catch (Exception e)
         {
            // Any exception from the request, the parsing or the checks above ends here, and the
            // result then depends only on the cached pro flag.
            licenseReponse = new GumroadLicense
            {
               message = "Could not validate license key: " + e.Message
            };
         }
         // Non-pro users see why validation failed: either the server's own message or the
         // exception text.
         if (!isProVersion)
         {
            Tools.RunOnUiThread(() =>
            {
               Tools.ShowToast(licenseReponse.message);
            });
         }
         // A pro install stays pro when the server can't be reached or answers without success.
         return isProVersion;
      }

      public static void LaunchReviewPage()
      {
         Tools.LaunchUri(Link);
      }
   }

   /// <summary>
   /// Property names are lowercase to match the JSON fields, because System.Text.Json matches names
   /// case-sensitively by default.
   /// </summary>
   public class GumroadPurchase
   {
      public string email { get; set; }
      public int quantity { get; set; }
      public bool refunded { get; set; }
      public bool chargebacked { get; set; }
   }

   public class GumroadLicense
   {
      public bool success { get; set; }
      public string message { get; set; }
      public int uses { get; set; }
      public GumroadPurchase purchase { get; set; }
   }
}
