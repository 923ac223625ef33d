/*
 * Three AndroidX preference screens that read and write the static Settings store.
 * FeedSettingsFragment ties switches to runtime permission requests, a plugin check, a Pro-version
 * gate and a set of online feed clients whose live login state drives each switch.
 * PersonalizationFragment and GeneralSettingsFragment fill list preferences in code and raise
 * MainActivity.SettingChanged when a display option changes. GeneralSettingsFragment also asks for
 * a password or PIN before switching to those login methods, and stores it in SecureStorage. The
 * permission launchers are registered inside OnCreatePreferences, which runs during fragment
 * creation, before any switch handler can launch them.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Android.OS;
using Android.Widget;
using Android.Views;
using AndroidX.Preference;
using MeltaRo;
using Android.App;
using AndroidX.AppCompat.Widget;
using Android.Graphics;
using AndroidX.Activity.Result.Contract;
using AndroidX.Activity.Result;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Android.Material.Dialog;
using Android.Content;
using Android.Content.PM;
using AndroidX.AppCompat.App;
using AndroidX.Biometric;
using Google.Android.Material.TextField;

namespace Diarium
{
    public class FeedSettingsFragment : PreferenceFragmentCompat
    {
        /// <summary>
        /// Assigned in OnCreatePreferences after the handlers that use them are attached; those
        /// handlers only run on a later user toggle, so the launchers are set by then.
        /// </summary>
        ActivityResultLauncher requestCalendarPermission;
        ActivityResultLauncher requestCameraRollPermission;

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.feedsettings);

            var calendarPref = (SwitchPreferenceCompat)FindPreference("integrateSystemCalendar");
            var selectSystemCalendarPref = FindPreference("pref_selectSystemCalendars");
            selectSystemCalendarPref.PreferenceClick += (s, e) => MeltaRo.Tools.ShowAllowStateLoss(new SelectCalendarsDialog(), ChildFragmentManager, "cals");
            // The switch shows as on only when the setting is on and the calendar permission is
            // still held, so a permission revoked in system settings shows as off. The calendar
            // picker entry is visible under the same condition.
            selectSystemCalendarPref.Visible = calendarPref.Checked = Settings.IntegrateSystemCalendar && Tools.HasPermission(Android.Manifest.Permission.ReadCalendar);
            calendarPref.PreferenceChange += (s, e) =>
            {
                // When turning on without permission, the setting is not written here; the
                // permission callback below sets the switch and picker visibility from the result.
                if ((bool)e.NewValue && !Tools.HasPermission (Android.Manifest.Permission.ReadCalendar))
                {
                    requestCalendarPermission.Launch(Android.Manifest.Permission.ReadCalendar);
                    return;
                }

                Settings.IntegrateSystemCalendar = selectSystemCalendarPref.Visible = (bool)e.NewValue;
            };
            requestCalendarPermission = RegisterForActivityResult(new ActivityResultContracts.RequestPermission(), new RequestPermissionCallback(granted =>
            {
                calendarPref.Checked = selectSystemCalendarPref.Visible = granted;
                // After a denial, a false rationale flag means the system will not show the
                // request again, so the app settings screen is opened so the user can grant it
                // there.
                if (!granted && !ShouldShowRequestPermissionRationale(Android.Manifest.Permission.ReadCalendar))
                    MeltaRo.AppInfo.ShowSettingsUI();
            }));

            var cameraRollPref = (SwitchPreferenceCompat)FindPreference("integrateCameraRoll");
            requestCameraRollPermission = RegisterForActivityResult(new ActivityResultContracts.RequestMultiplePermissions(), new RequestMultiplePermissionCallback(x =>
            {
                // If the result has no entry for storage, TryGetValue leaves granted false.
                // Example: {ReadExternalStorage: false, AccessMediaLocation: true} leaves the
                // switch unchecked and the next line may open app settings.
                cameraRollPref.Checked = x.TryGetValue(Android.Manifest.Permission.ReadExternalStorage, out var granted) && granted;
                if (!granted && !ShouldShowRequestPermissionRationale(Android.Manifest.Permission.ReadExternalStorage))
                    MeltaRo.AppInfo.ShowSettingsUI();
            }));
            // Permissions are requested only when turning the switch on without storage access;
            // turning it off, or on with access already held, does nothing more here.
            cameraRollPref.PreferenceChange += (s, e) =>
            {
                if ((bool)e.NewValue && !Tools.HasPermission(Android.Manifest.Permission.ReadExternalStorage))
                {
                    var permissions = new List<string> { Android.Manifest.Permission.ReadExternalStorage };
                    // AccessMediaLocation exists from Android 10 (Q) onward and is needed to read
                    // location metadata of photos there.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q) permissions.Add(Android.Manifest.Permission.AccessMediaLocation);
                    requestCameraRollPermission.Launch(permissions.ToArray());
                }
            };

            var workingHoursPref = (SwitchPreferenceCompat)FindPreference("showWorkingHours");
            workingHoursPref.PreferenceChange += (s, e) =>
            {
                if (!(bool)e.NewValue) return;

                // The working-hours plugin counts as installed only if some broadcast receiver
                // answers the working-hours intent built for today.
                var receivers = Activity.PackageManager.QueryBroadcastReceivers(Helper.GetWorkingHoursBroadcast(DateTime.Today), PackageInfoFlags.Receivers);
                if (receivers == null || receivers.Count == 0)
                {
                    // Posting defers the uncheck until after the current change event returns, so
                    // the switch ends up off instead of being overwritten by the change in
                    // progress.
                    View.Post(() => workingHoursPref.Checked = false);
                    new MaterialAlertDialogBuilder(Activity)
                        .SetTitle(Resource.String.plugin_not_installed)
                        .SetMessage(Resource.String.plugin_needed)
                        .SetPositiveButton(Resource.String.show_plugin, (se, ev) => Tools.LaunchUri("https://play.google.com/store/apps/details?id=zenvafen.workinghours"))
                        .SetNegativeButton(Resource.String.cancel)
                        .Show();
                }
            };

            var weatherPref = (SwitchPreferenceCompat)FindPreference("integrateWeather");
            var temperaturePref = (ListPreference)FindPreference("weatherUnits");
            temperaturePref.Visible = weatherPref.Checked;
            weatherPref.PreferenceChange += (s, e) =>
            {
                // Enabling weather is a Pro feature; on the free version the prompt is shown and
                // the switch is reset after the event, leaving the units list hidden.
                if ((bool)e.NewValue && !App.IsProVersion)
                {
                    IapHelper.ShowFeatureLockedPrompt();
                    View.Post(() => weatherPref.Checked = false);
                    return;
                }

                temperaturePref.Visible = (bool)e.NewValue;
            };

            var untappdPref = (SwitchPreferenceCompat)FindPreference("pref_untappd");
            // Each feed switch starts from the client's current login state, not from a stored
            // preference value.
            untappdPref.Checked = UntappdClient.Current.IsLoggedIn;
            untappdPref.PreferenceChange += async (s, e) => await ConnectToFeed(untappdPref, UntappdClient.Current, (bool)e.NewValue);

            var twitterPref = (SwitchPreferenceCompat)FindPreference("pref_twitter");
            twitterPref.Checked = TwitterClient.Current.IsLoggedIn;
            twitterPref.PreferenceChange += async (s, e) => await ConnectToFeed(twitterPref, TwitterClient.Current, (bool)e.NewValue);

            var facebookPref = (SwitchPreferenceCompat)FindPreference("pref_facebook");
            facebookPref.Checked = FacebookClient.Current.IsLoggedIn;
            facebookPref.PreferenceChange += async (s, e) => await ConnectToFeed(facebookPref, FacebookClient.Current, (bool)e.NewValue);

            var instagramPref = (SwitchPreferenceCompat)FindPreference("pref_instagram");
            instagramPref.Checked = InstagramClient.Current.IsLoggedIn;
            instagramPref.PreferenceChange += async (s, e) => await ConnectToFeed(instagramPref, InstagramClient.Current, (bool)e.NewValue);

            var googleFitPref = (SwitchPreferenceCompat)FindPreference("pref_googlefit");
            googleFitPref.Checked = GoogleFitClient.Current.IsLoggedIn;
            googleFitPref.PreferenceChange += async (s, e) => await ConnectToFeed(googleFitPref, GoogleFitClient.Current, (bool)e.NewValue);

            var stravaPref = (SwitchPreferenceCompat)FindPreference("pref_strava");
            stravaPref.Checked = StravaClient.Current.IsLoggedIn;
            stravaPref.PreferenceChange += async (s, e) => await ConnectToFeed(stravaPref, StravaClient.Current, (bool)e.NewValue);

            var fitbitPref = (SwitchPreferenceCompat)FindPreference("pref_fitbit");
            fitbitPref.Checked = FitbitClient.Current.IsLoggedIn;
            fitbitPref.PreferenceChange += async (s, e) => await ConnectToFeed(fitbitPref, FitbitClient.Current, (bool)e.NewValue);

            var todoPref = (SwitchPreferenceCompat)FindPreference("pref_todo");
            todoPref.Checked = TodoClient.Current.IsLoggedIn;
            todoPref.PreferenceChange += async (s, e) => await ConnectToFeed(todoPref, TodoClient.Current, (bool)e.NewValue);

            var githubPref = (SwitchPreferenceCompat)FindPreference("pref_github");
            githubPref.Checked = GitHubClient.Current.IsLoggedIn;
            githubPref.PreferenceChange += async (s, e) => await ConnectToFeed(githubPref, GitHubClient.Current, (bool)e.NewValue);

            var daysOfTheYearPref = (SwitchPreferenceCompat)FindPreference("pref_daysoftheyear");
            daysOfTheYearPref.Checked = Settings.ShowDaysOfTheYear;
            daysOfTheYearPref.PreferenceChange += (s, e) => Settings.ShowDaysOfTheYear = (bool)e.NewValue;
        }

        /// <summary>
        /// Disables the switch while connecting so repeated taps cannot start overlapping connects.
        /// After Connect completes, the switch is reset if the client is still not logged in, for
        /// example when sign-in was cancelled. View?. guards against the fragment view being gone
        /// once the await resumes. Disconnect runs synchronously.
        /// </summary>
        async Task ConnectToFeed(SwitchPreferenceCompat btn, FeedClient client, bool newVal)
        {
            btn.Enabled = false;
            if (newVal)
            {
                await client.Connect();
                if (!client.IsLoggedIn) View?.Post(() => btn.Checked = false);
            }
            else
                client.Disconnect();
            btn.Enabled = true;
        }
    }

    public class PersonalizationFragment : PreferenceFragmentCompat
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.personalization);

            var firstDayOfWeekPref = FindPreference("pref_firstdayofweek") as ListPreference;
            // Values "0" to "6" equal the DayOfWeek numbers (Sunday is 0), and entries are the
            // matching day names in the current culture. Example: choosing value "1" stores
            // DayOfWeek.Monday.
            firstDayOfWeekPref.SetEntryValues(Enumerable.Range(0, 7).Select(x => x.ToString()).ToArray());
            firstDayOfWeekPref.SetEntries(Enumerable.Range(0, 7).Select(x => Tools.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)x)).ToArray());
            // Uses the enum's int as the list index, which works because entries are in DayOfWeek
            // order.
            firstDayOfWeekPref.SetValueIndex((int)Settings.FirstDayOfWeek);
            firstDayOfWeekPref.PreferenceChange += (s, e) =>
            {
                Settings.FirstDayOfWeek = (DayOfWeek)int.Parse((string)e.NewValue);
                // Reuses the shared handler so the first-day change also raises
                // MainActivity.SettingChanged.
                GeneralSetting_Changed(s, e);
            };

            var prefAttachmentCompression = FindPreference("pref_attachmentCompression") as ListPreference;
            // Index 0 and 1 double as the AttachmentCompression int values, so the HD and SD
            // entries must stay in this order. This change does not raise
            // MainActivity.SettingChanged.
            prefAttachmentCompression.SetEntryValues(new[] { "0", "1" });
            prefAttachmentCompression.SetEntries(new[] { Tools.GetString(Resource.String.hd), Tools.GetString(Resource.String.sd) });
            prefAttachmentCompression.SetValueIndex((int)Settings.AttachmentCompression);
            prefAttachmentCompression.PreferenceChange += (s, e) => Settings.AttachmentCompression = (AttachmentCompression)int.Parse((string)e.NewValue);

            FindPreference("showEntryTime").PreferenceChange += GeneralSetting_Changed;
            FindPreference("showEntryHeading").PreferenceChange += GeneralSetting_Changed;
            FindPreference("useExpandedTimelineStyle").PreferenceChange += GeneralSetting_Changed;
            FindPreference("showDaysWithoutEntries").PreferenceChange += GeneralSetting_Changed;
            FindPreference("tagsInTimeline").PreferenceChange += GeneralSetting_Changed;
        }

        /// <summary>
        /// Only raises the static flag on MainActivity; it does not apply the change itself.
        /// </summary>
        void GeneralSetting_Changed(object sender, Preference.PreferenceChangeEventArgs e) => MainActivity.SettingChanged = true;
    }

    public class GeneralSettingsFragment : PreferenceFragmentCompat
    {
        /// <summary>
        /// Kept as a field so PrefLoginMethod_PreferenceChange can reset the selection while the
        /// password dialog is open.
        /// </summary>
        ListPreference prefLoginMethod;

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.generalsettings);

            FindPreference("pref_template").PreferenceClick += (s, e) => Tools.ShowAllowStateLoss(new TemplatesDialog(), Activity.SupportFragmentManager, "templates");

            FindPreference("pref_defaultTemplate").PreferenceChange += (s, e) => Settings.DefaultTemplateId = int.Parse((string)e.NewValue);

            var prefFontSize = FindPreference("pref_fontSize") as ListPreference;
            // Entries and values are the same numbers. The stored FontSize must appear in
            // Helper.FontSizes, or IndexOf returns -1 for the initial selection.
            prefFontSize.SetEntryValues(Helper.FontSizes.Select(x => x.ToString()).ToArray());
            prefFontSize.SetEntries(Helper.FontSizes.Select(x => x.ToString()).ToArray());
            prefFontSize.SetValueIndex(Helper.FontSizes.IndexOf(Settings.FontSize));
            prefFontSize.PreferenceChange += (s, e) =>
            {
                if (!App.IsProVersion)
                {
                    IapHelper.ShowFeatureLockedPrompt();
                    // Setting Handled to false rejects the change, so the list keeps its previous
                    // size on the free version.
                    e.Handled = false;
                    return;
                }
                Settings.FontSize = int.Parse((string)e.NewValue);
                GeneralSetting_Changed(s, e);
            };

            FindPreference("accentColor").PreferenceChange += GeneralSetting_Changed;
            FindPreference("fontFamily").PreferenceChange += GeneralSetting_Changed;

            prefLoginMethod = FindPreference("pref_login_method") as ListPreference;
            prefLoginMethod.PreferenceChange += PrefLoginMethod_PreferenceChange;

            // Without weak-biometric support the last entry is dropped from both entries and
            // values, keeping the two arrays aligned.
            if (BiometricManager.From(Context).CanAuthenticate(BiometricManager.Authenticators.BiometricWeak) != BiometricManager.BiometricSuccess)
            {
                prefLoginMethod.SetEntries(prefLoginMethod.GetEntries().ToList().SkipLast(1).ToArray());
                prefLoginMethod.SetEntryValues(prefLoginMethod.GetEntryValues().ToList().SkipLast(1).ToArray());
            }

            // The theme is applied at once through Helper.UpdateTheme rather than through the
            // SettingChanged flag.
            FindPreference("pref_theme").PreferenceChange += (s, e) =>
            {
                Settings.Theme = int.Parse((string)e.NewValue);
                Helper.UpdateTheme();
            };
        }

        /// <summary>
        /// Accent colour and font family need the activity recreated to take effect; every key
        /// routed here also raises MainActivity.SettingChanged.
        /// </summary>
        void GeneralSetting_Changed(object sender, Preference.PreferenceChangeEventArgs e)
        {
            switch (e.Preference.Key)
            {
                case "accentColor":
                case "fontFamily":
                    Activity.Recreate();
                    break;
            }

            MainActivity.SettingChanged = true;
        }

        /// <summary>
        /// FontPreference gets its own dialog fragment. On the free version the font family is
        /// cleared and no dialog opens. SetTargetFragment lets the dialog reach this fragment when
        /// it returns its result.
        /// </summary>
        public override void OnDisplayPreferenceDialog(Preference preference)
        {
            if (preference is FontPreference)
            {
                if (!App.IsProVersion)
                {
                    IapHelper.ShowFeatureLockedPrompt();
                    Settings.FontFamily = null;
                    return;
                }

                var dialogFragment = FontPreferenceFragment.NewInstance(preference.Key);
                dialogFragment.SetTargetFragment(this, 0);
                dialogFragment.Show(ParentFragmentManager, "font");
            }
            else
                base.OnDisplayPreferenceDialog(preference);
        }

        /// <summary>
        /// None and Biometric are stored immediately. Other methods need a secret first, so the
        /// selection is rolled back to the first entry and None, and the change is rejected; only a
        /// successful save in SavePasswordAsync sets the new method. Cancelling the dialog
        /// therefore leaves login set to None.
        /// </summary>
        void PrefLoginMethod_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            var loginMethod = (LoginMethod)int.Parse((string)e.NewValue);
            if (loginMethod == LoginMethod.None || loginMethod == LoginMethod.Biometric)
            {
                Settings.LoginMethod = loginMethod;
                return;
            }

            Settings.LoginMethod = LoginMethod.None;
            prefLoginMethod.SetValueIndex(0);
            e.Handled = false;

            var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.setpassword, null);
            var passwordBox1 = view.FindViewById<TextInputEditText>(Resource.Id.passwordBox1);
            var passwordBox2 = view.FindViewById<TextInputEditText>(Resource.Id.passwordBox2);
            (passwordBox1.Parent.Parent as TextInputLayout).Hint = Tools.GetString(loginMethod == LoginMethod.Password ? Resource.String.password : Resource.String.pin);
            (passwordBox2.Parent.Parent as TextInputLayout).Hint = Tools.GetString(loginMethod == LoginMethod.Password ? Resource.String.repeatpassword : Resource.String.repeatpin);
            // Password uses a hidden text field; any other method here uses a hidden numeric field
            // for a PIN.
            passwordBox1.InputType = passwordBox2.InputType = loginMethod == LoginMethod.Password ? Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword : Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword;

            var dialog = new MaterialAlertDialogBuilder(Activity)
                .SetTitle(Resource.String.changepassword)
                .SetView(view)
                .SetCancelable(false)
                .SetPositiveButton(Resource.String.ok)
                .SetNegativeButton(Resource.String.cancel)
                .Show();

            // Attaching a click handler after Show replaces the button's default dismiss, so the
            // dialog stays open when the entries differ; SavePasswordAsync dismisses it on
            // success.
            dialog.GetButton((int)DialogButtonType.Positive).Click += async (s, c) => await SavePasswordAsync(passwordBox1, passwordBox2, loginMethod, dialog);
            Tools.FocusTextView(passwordBox1);
            // Pressing Enter in the repeat box runs the same save path as the OK button.
            passwordBox2.EditorAction += async (se, ev) =>
            {
                if (ev.EnterClicked())
                    await SavePasswordAsync(passwordBox1, passwordBox2, loginMethod, dialog);
            };
        }

        /// <summary>
        /// The default-template list is rebuilt on every resume, so templates added or removed in
        /// the templates dialog appear. The disabled template is always the first entry, and Union
        /// drops duplicates.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            var defaultTemplatePref = FindPreference("pref_defaultTemplate") as ListPreference;
            var templateList = new[] { DiaryTemplate.DisabledTemplate }.Union(DatabaseHelper.GetTemplates());
            defaultTemplatePref.SetEntries(templateList.Select(x => x.Name).ToArray());
            defaultTemplatePref.SetEntryValues(templateList.Select(x => x.TemplateId.ToString()).ToArray());
            defaultTemplatePref.Value = Settings.DefaultTemplateId.ToString();
        }

        /// <summary>
        /// Saves only when both boxes match and are non-empty. Example: "1234" and "1234" stores
        /// "1234" under UnlockPassword, then selects the list index equal to the LoginMethod int.
        /// Mismatched or empty input shows a toast and returns false without closing the dialog.
        /// </summary>
        async Task<bool> SavePasswordAsync(EditText passwordBox1, EditText passwordBox2, LoginMethod loginMethod, AndroidX.AppCompat.App.AlertDialog dialog)
        {
            if (passwordBox1.Text == passwordBox2.Text && passwordBox1.Text.Length > 0)
            {
                await SecureStorage.SetAsync ("UnlockPassword", passwordBox1.Text);
                (FindPreference("pref_login_method") as ListPreference).SetValueIndex((int)loginMethod);
                Settings.LoginMethod = loginMethod;
                dialog.Dismiss();
                return true;
            }

            Resource.String.passwords_differ.ShowToast(ToastLength.Short);
            return false;
        }
    }
}
