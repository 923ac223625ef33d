/*
 * Lock screen that must be passed before the app is used, with its layout chosen by
 * Settings.LoginMethod. In biometric mode a BiometricPrompt is shown at once, and AuthCallback
 * reports back into the activity: it finishes it on success, reveals the unlock button on failure
 * and resets the login method on some errors. In password or PIN mode the secret is read from
 * SecureStorage and compared with the typed text when the button is pressed, Enter is hit or, for
 * a PIN, the typed length reaches the stored length. A wrong entry reveals a reset link, which
 * leads to ResetLoginMethodAndLeave: the login method is set to none and the app restarts. Back
 * sends the whole task to the background instead of closing the screen.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Biometric;
using MeltaRo;
using Xamarin.Essentials;

namespace Diarium
{

    [Activity(ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class LoginActivity : AppCompatActivity
    {
        private Button unlock_button;
        private TextView reset_button;
        private string password;
		private BiometricPrompt biometricPrompt;
        private Google.Android.Material.TextField.TextInputEditText input_password;

		/// <summary>
		/// OnCreate is async void, so everything after the SecureStorage await runs after OnCreate
		/// has returned, including the wiring of the reset link.
		/// </summary>
		protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Settings.LoginMethod == LoginMethod.Biometric ? Resource.Layout.activity_login_biometric : Resource.Layout.activity_login);

            unlock_button = FindViewById<Button>(Resource.Id.unlock);
            // For PIN and biometric modes the button starts hidden. A PIN is submitted
            // automatically, and in biometric mode the callback reveals the button through
            // ShowLoginButton.
            unlock_button.Visibility = (Settings.LoginMethod == LoginMethod.Password).SetVisible();

            if (Settings.LoginMethod == LoginMethod.Biometric)
            {
				// GetMainExecutor delivers the callback methods on the main thread, and
				// AuthCallback keeps this activity so it can finish it or change its views.
				biometricPrompt = new BiometricPrompt(this, AndroidX.Core.Content.ContextCompat.GetMainExecutor(this), new AuthCallback(this));
				unlock_button.Click += (s, e) => {
                    Authenticate();
                };

                // The prompt opens immediately, and the button lets the user open it again after a
                // failure or error.
                Authenticate();
            }
            else
            {
                password = await SecureStorage.GetAsync("UnlockPassword");
                
                // With no stored secret, the user could never unlock, so the login method is reset
                // and the app restarts. The statements below still run afterwards.
                if (password == null)
				{
					ResetLoginMethodAndLeave();
				}

                unlock_button.Click += (s, e) => TryLoging();

                input_password = FindViewById<Google.Android.Material.TextField.TextInputEditText>(Resource.Id.input);
                
                (input_password.Parent.Parent as Google.Android.Material.TextField.TextInputLayout).Hint = Tools.GetString(Settings.LoginMethod == LoginMethod.Password ? Resource.String.password : Resource.String.pin);
                input_password.InputType = Settings.LoginMethod == LoginMethod.Password
                    ? Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword
                    : Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword;
                input_password.EditorAction += (s, e) =>
                {
                    if (e.EnterClicked())
                    {
                        TryLoging();
                    }
                };

                input_password.TextChanged += (s, e) =>
                {
                    // For a stored PIN "1234", typing the fourth digit triggers a check with no
                    // button press. A wrong PIN clears the field, and the resulting empty text
                    // does not match the length again.
                    if (Settings.LoginMethod == LoginMethod.Pin && password.Length == input_password.Text.Length)
                    {
                        TryLoging();
                    }
                };

                input_password.FocusTextView();
            }
            
            reset_button = FindViewById<TextView>(Resource.Id.reset_password);
            // The link stays hidden until TryLoging records a wrong entry, so in biometric mode it
            // is never shown.
            reset_button.Visibility = ViewStates.Gone;
            reset_button.Click += (s, e) =>
            {
                Helper.ConfirmPasswordReset(() =>
                {
                    Tools.ShowToast(Resource.String.password_cannot_tell, ToastLength.Short);

                    ResetLoginMethodAndLeave();
                });

            };
        }

        public void Authenticate()
        {
            // BiometricWeak combined with DeviceCredential lets the system accept a weak biometric
            // or the device's own lock credential. With confirmation not required, a passive
            // biometric match completes without an extra tap.
            biometricPrompt.Authenticate(new BiometricPrompt
            .PromptInfo
            .Builder()
            .SetTitle("Diarium")
            .SetSubtitle(Tools.GetString(Resource.String.unlock_with_biometrics))
            .SetAllowedAuthenticators(BiometricManager.Authenticators.BiometricWeak | BiometricManager.Authenticators.DeviceCredential)
            .SetConfirmationRequired(false)
            .Build());
        }

        private void TryLoging()
        {
            // A plain string comparison: success finishes this activity to uncover whatever was
            // beneath it, and failure clears the field, shows a toast and reveals the reset link.
            if (password == input_password.Text)
            {
                Finish();
            }
            else
            {
                input_password.Text = string.Empty;
                Tools.ShowToast(Resource.String.password_wrong, ToastLength.Short);
                reset_button.Visibility = ViewStates.Visible;
            }
        }

        public override void OnBackPressed()
        {
            // Passing true moves the task to the background from any activity in it, so back never
            // closes the lock screen to uncover content.
            MoveTaskToBack(true);
        }

        public void ResetLoginMethodAndLeave()
        {
            // Both the in-memory setting and the stored preference are changed, with the
            // preference written as the string "0", so the restart below comes up without a login
            // method.
            Settings.LoginMethod = LoginMethod.None;
            MeltaRo.Tools.Prefs.Edit().PutString("pref_login_method", "0").Apply();
            
            MainApplication.Restart(this);
            Finish();
        }

        public void ShowLoginButton()
        {
            unlock_button.Visibility = ViewStates.Visible;
        }
    }

    /// <summary>
    /// Receives BiometricPrompt results and forwards them to the LoginActivity it was built with.
    /// </summary>
    internal class AuthCallback : BiometricPrompt.AuthenticationCallback
    {
        LoginActivity loginActivity;
        public AuthCallback(LoginActivity loginActivity)
        {
            this.loginActivity = loginActivity;
        }
        public override void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
        {
            base.OnAuthenticationError(errorCode, errString);
            Tools.RunOnUiThread(() =>
            {
                Tools.ShowToast(errString, ToastLength.Short);
                loginActivity.ShowLoginButton();

                // Every error shows its message and the unlock button, but only codes 11 and 12
                // abandon biometric login entirely by resetting the method and restarting. Other
                // codes leave the user to retry with the button.
                if (errorCode == 11 || errorCode == 12)
                {
                    loginActivity.ResetLoginMethodAndLeave();
                }
            });
        }
        public override void OnAuthenticationFailed()
        {
            base.OnAuthenticationFailed();
            // An unrecognised attempt only reveals the unlock button.
            Tools.RunOnUiThread(loginActivity.ShowLoginButton);
        }
        public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
        {
            base.OnAuthenticationSucceeded(result);
            // No RunOnUiThread is used here, unlike the other two callbacks.
            loginActivity.Finish();
        }
    }
}
