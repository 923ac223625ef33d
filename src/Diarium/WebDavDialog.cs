using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Google.Android.Material.Dialog;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using MeltaRo;
using System;
using Google.Android.Material.TextField;
using Android.Content;

namespace Diarium
{
	/// <summary>
	/// A dialog to enter additional information to connect to a WebDAV server
	/// </summary>
	public class WebDavDialog : AndroidX.Fragment.App.DialogFragment
	{
		bool recreated;
		Action<WebDavCredentials> callback;

		/// <summary>
		/// Creates a new instance of the WebDAV dialog
		/// </summary>
		/// <param name="callback">Callback invoked with the user WebDAV credentials input after the dialog is dismissed or null if it is canceled</param>
		public WebDavDialog(Action<WebDavCredentials> callback)
		{
			this.callback = callback;
		}

		/// <summary>
		/// For reinstantiation from saved state only
		/// </summary>
		public WebDavDialog()
		{
			// The parameterless constructor is used only when the framework recreates the
			// fragment, and that copy has no callback.
			recreated = true;
		}

		/// <summary>
		/// Called directly after the constructor
		/// </summary>
		/// <param name="dialog">The dialog</param>
		/// <param name="style">Dialog theme</param>
		public override void SetupDialog(Dialog dialog, int style)
		{
			base.SetupDialog(dialog, style);
			// A recreated instance has lost its callback, so it dismisses itself straight away and
			// does not show an empty dialog.
			if (recreated) DismissAllowingStateLoss();
		}

		/// <summary>
		/// Invokes the callback with null if it has not been invoked yet
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();
			// Destroying the fragment reports a cancel, so the caller always receives exactly one
			// result.
			InvokeCallback(null);
		}

		/// <summary>
		/// Creates the dialog
		/// </summary>
		/// <param name="savedInstanceState">Data after app restart</param>
		/// <returns>The new dialog</returns>
		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// A recreated instance returns a plain dialog, because it is about to be dismissed
			// anyway.
			if (recreated) return base.OnCreateDialog(savedInstanceState);

			View customView = LayoutInflater.From(Activity).Inflate(Resource.Layout.webdav_dialog, null);
			TextInputEditText urlBox = customView.FindViewById<TextInputEditText>(Resource.Id.webdav_server);
			TextInputEditText usernameBox = customView.FindViewById<TextInputEditText>(Resource.Id.webdav_user);
			TextInputEditText passwordBox = customView.FindViewById<TextInputEditText>(Resource.Id.webdav_password);
			// Back and outside taps are disabled, so the result arrives only through the buttons
			// or through destruction.
			Cancelable = false;

			return new MaterialAlertDialogBuilder(Activity).SetTitle("WebDAV").SetView(customView)
															.SetNeutralButton(Resource.String.tools_help, (se, ev) =>
															{
																Tools.LaunchUri("https://diary-help.example/faq?app=Diarium&topic=sync");
															})
															.SetNegativeButton(Resource.String.external_app_dialog_cancel_button_text, (se, ev) => InvokeCallback(null))
															.SetPositiveButton(Resource.String.tools_ok, (sw, ev) => InvokeCallback(new WebDavCredentials
															{
																URL = urlBox.Text,
																Username = usernameBox.Text,
																Password = passwordBox.Text
															}))
															.Create();
		}

		/// <summary>
		/// Invokes the callback with the given result
		/// </summary>
		/// <param name="result">Data to pass</param>
		private void InvokeCallback(WebDavCredentials result)
		{
			callback?.Invoke(result);
			// Clearing the callback makes every later call do nothing. This is why OnDestroy can
			// report null after OK without overwriting the credentials.
			callback = null;
		}
	}
}
