/*
 * Shows the pro-version purchase screen and unlocks the app once it is bought. OnCreate wires the
 * buy button and a FAQ link, then LoadIapInfo asks Play Billing for the "pro_version" product and
 * puts its price on the button. If no product comes back, or the screen was opened from the
 * license link, the screen switches to a license-key field whose button validates the key. A Play
 * purchase is reported through the static GoogleBillingHelper.AppBought event, which is subscribed
 * in OnStart and removed in OnStop. Both the Play purchase and a valid license key end in
 * OnAppPurchased, which records the purchase and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.AppCompat.Widget;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.AppBar;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using MeltaRo;
using Color = Android.Graphics.Color;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Diarium
{
	/// <summary>
	/// Rotation, keyboard and screen-size changes are handled without recreating the activity, so
	/// OnCreate and its billing query don't run again on rotation.
	/// </summary>
	[Activity(Exported = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize)]
	[IntentFilter(new[] { Intent.ActionView }, DataScheme = "https", DataHost = "app-vendor.example", DataPathPrefix = "/gumroad_diarium", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, AutoVerify = true)]
	public class IapActivity : AppCompatActivity
	{
		// The first product from the last billing query, or null when none came back; the buy
		// button's action depends on it.
		private SkuDetails durableSkuDetails;
		// Kept so the click handler can tell a ServiceUnavailable failure, which is worth
		// retrying, from other failures.
		private QuerySkuDetailsResult skuDetailsResult;
		private AppCompatButton buy_app_btn;

		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.iap);

			var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
			toolbar.NavigationClick += (s, e) => OnBackPressed();

			((AppBarLayout)toolbar.Parent).SetBackgroundColor(Helper.GetToolbarColor(this));

			buy_app_btn = FindViewById<AppCompatButton>(Resource.Id.buy_app_btn);
			// The button does one of three things: it starts the Play purchase when a product is
			// known, reloads after ServiceUnavailable, or otherwise opens GumroadHelper.Link.
			buy_app_btn.Click += async (s, e) =>
			{
				// The button stays disabled until the purchase flow has been started or the reload
				// has finished, which blocks double taps.
				buy_app_btn.Enabled = false;
				if (durableSkuDetails is not null)
				{
					GoogleBillingHelper.Instance.PurchaseIap(this, durableSkuDetails);
				}
				else if (skuDetailsResult?.Result?.ResponseCode == BillingResponseCode.ServiceUnavailable)
				{
					await LoadIapInfo();
				}
				else
				{
					Tools.LaunchUri(GumroadHelper.Link);
				}
				buy_app_btn.Enabled = true;
			};

			var textView = FindViewById<TextView>(Resource.Id.msg_3);
			// URLSpan clicks in a TextView only work with LinkMovementMethod set.
			textView.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
			var span = new SpannableStringBuilder(Tools.GetString(Resource.String.iap_full_3) + " ");
			// spanLength marks where the FAQ text starts, so only that text becomes a link: for a
			// message "abc", "abc " gives 4 and the link covers index 4 to the end.
			var spanLength = span.Length();
			span.Append(Tools.GetString(Resource.String.see_faq));
			span.SetSpan(new URLSpan("https://app-vendor.example/faq?app=diarium&topic=pro_version"), spanLength, span.Length(), SpanTypes.ExclusiveExclusive);
			textView.TextFormatted = span;

			// OnCreate is async void, so an exception escaping here would crash the app; this
			// exception is logged instead.
			try
			{
				await LoadIapInfo();
			}
			catch (ObjectDisposedException ex)
			{
				Tools.LogException(ex);
			}
		}

		private async Task LoadIapInfo()
		{
			// DataString is null for a normal launch, so "== true" turns the null into false.
			bool openedFromLicenseLink = Intent.DataString?.ToLower().Contains("https://app-vendor.example/gumroad_diarium") == true;
			if (openedFromLicenseLink)
			{
				// Opening from the license link skips the billing query and goes straight to
				// license-key mode.
				skuDetailsResult = null;
			}
			else
			{
				skuDetailsResult = await GoogleBillingHelper.Instance.LoadIaps(BillingClient.SkuType.Inapp, new[] { "pro_version" });
			}
			durableSkuDetails = skuDetailsResult?.SkuDetails?.FirstOrDefault();

			// "???" stands in for the price when no product was loaded.
			buy_app_btn.Text = Tools.GetString(Resource.String.buy_for) + ": " + (durableSkuDetails?.Price ?? "???");
			buy_app_btn.Enabled = true;

			// After ServiceUnavailable the screen stays in buy mode, so another tap on the button
			// retries the load.
			if (skuDetailsResult?.Result?.ResponseCode == BillingResponseCode.ServiceUnavailable)
			{
				Tools.LogEvent("LoadIapInfo: ServiceUnavailable", new Dictionary<string, string>
				{
					{ "package", Tools.InstallerPackage ?? "null" },
				});

				Tools.ShowInfoDialog(
					title: Tools.GetString(Resource.String.error),
					text: "Unable to get price information. Please make sure you are connected to the internet."
				);
			}
			else if (durableSkuDetails is null || openedFromLicenseLink)
			{
				// The installer package and response code are logged only when there is no
				// product, not when license mode was chosen through the link.
				if (durableSkuDetails is null)
				{
					Tools.LogEvent("app installed from:", new Dictionary<string, string>
					{
						{ "package", (Tools.InstallerPackage ?? "null") + " - " + (skuDetailsResult?.Result)?.ResponseCode.ToString() }
					});
				}

				var licenseKeyText = FindViewById<TextInputEditText>(Resource.Id.licenseKeyText);
				buy_app_btn.Text = Tools.GetString(Resource.String.activate);
				FindViewById(Resource.Id.msg_3).Visibility = ViewStates.Gone;
				FindViewById(Resource.Id.license_field).Visibility = ViewStates.Visible;
				licenseKeyText.RequestFocus();
				FindViewById(Resource.Id.buy_license_btn).Click += async (s, e) =>
				{
					// The progress dialog covers the network check; DismissAllowingStateLoss lets
					// it close even if the activity state was already saved.
					var progressDialog = MyProgressDialog.Show(SupportFragmentManager, message: "Validating license...");
					bool result = await GumroadHelper.CheckLicense(licenseKeyText.Text);
					progressDialog.DismissAllowingStateLoss();
					if (result)
					{
						OnAppPurchased();
					}
				};
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			GoogleBillingHelper.AppBought += GoogleBillingHelper_AppBought;
		}

		protected override void OnStop()
		{
			base.OnStop();
			GoogleBillingHelper.AppBought -= GoogleBillingHelper_AppBought;
		}

		private void GoogleBillingHelper_AppBought(object sender, EventArgs e)
		{
			OnAppPurchased();
		}

		private void OnAppPurchased()
		{
			// The purchase is stored in Settings before the toast is shown and the screen closes.
			Settings.IsAppBought = true;
			Tools.ShowToast("🎉 " + Tools.GetString(Resource.String.thanks_iap), ToastLength.Short);
			OnBackPressed();
		}
	}
}
