/*
 * Offers first-run customisation of accent color, font, theme and two integrations, and writes
 * each choice to Settings as soon as it is made rather than on Done. Font and color changes
 * recreate the hosting MainActivity. Theme changes put a recreate extra on the activity intent and
 * then call Helper.UpdateTheme. The calendar and camera roll switches request their permissions
 * through one multiple-permission launcher, whose callback sets both the setting and the switch
 * from the grant result. The neutral button resets accent, theme and font to fixed defaults.
 */
using Android.Content.Res;
using Android.OS;
using Android.Views;

using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

using Google.Android.Material.Dialog;
using Google.Android.Material.SwitchMaterial;
using Google.Android.Material.TextField;

using MeltaRo;

using System.Collections.Generic;
using System.Linq;

using static Android.Widget.AdapterView;
using static Diarium.Resource;

namespace Diarium
{
    public class OnboardingDialog : DialogFragment, ColorDialog.IOnColorSelectedListener
    {
        /// <summary>
        /// The order must match the stored Settings.Theme values: 0 light, 1 dark, 2 system
        /// default. The reset handler uses index 1 for dark.
        /// </summary>
        string[] themes = { Tools.GetString(String.settings_theme_light), Tools.GetString(String.settings_theme_dark), Tools.GetString(String.settings_theme_system_default) };

        AndroidX.Activity.Result.ActivityResultLauncher? permissionLauncher;

        public override Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var view = Android.Views.LayoutInflater.From(Activity)!.Inflate(Layout.dialog_onboarding, null)!;
            MaterialAutoCompleteTextView themePicker = view.FindViewById<MaterialAutoCompleteTextView>(Id.dialog_onboarding_theme_picker_et)!;
            MaterialAutoCompleteTextView fontPicker = view.FindViewById<MaterialAutoCompleteTextView>(Id.dialog_onboarding_font_picker_et)!;
            MaterialAutoCompleteTextView colorPicker = view.FindViewById<MaterialAutoCompleteTextView>(Id.dialog_onboarding_color_picker_et)!;
            TextInputLayout pickerLayout = view.FindViewById<TextInputLayout>(Id.dialog_onboarding_color_picker_til)!;
            SwitchMaterial cameraRollToggle = view.FindViewById<SwitchMaterial>(Id.dialog_onboarding_camera_roll_toggle)!;
            SwitchMaterial calendarToggle = view.FindViewById<SwitchMaterial>(Id.dialog_onboarding_calendar_toggle)!;
            pickerLayout.SetStartIconTintList(ColorStateList.ValueOf(App.AccentColor));
            pickerLayout.EndIconVisible = false;
            colorPicker.Click += (s, e) =>
            {
                // The chosen color comes back through OnColorSelected, because this fragment
                // registers itself as the listener.
                ColorDialog colorDialog = ColorDialog.NewInstance(5, ColorPreference.Colors.Keys.ToArray(), Settings.AccentColor, String.color_picker_accent, false);
                colorDialog.SetOnColorSelectedListener(this);
                // Shown through the child fragment manager, so the color dialog belongs to this
                // dialog fragment.
                colorDialog.ShowAllowStateLoss(ChildFragmentManager, "color");
            };
            string[] fonts = FontDownloadHelper.Fonts.Keys.ToArray();
            fontPicker.SetText(Tools.GetString(String.settings_font_family_default), false);
            fontPicker.Adapter = new FontAdapter<string>(Activity!, Layout.list_item_menu, fonts!);
            fontPicker.ItemClick += (s, e) =>
            {
                // Position 0 is the default font and is stored as null. For example, picking
                // position 3 stores fonts[3].
                string? font = e.Position == 0 ? null : fonts[e.Position];
                // Picking the current font again returns early, so the activity is not recreated
                // for nothing.
                if (Settings.FontFamily == font)
                {
                    return;
                }
                Settings.FontFamily = font;
                FontDownloadHelper.OverrideFont(false);
                (Activity as MainActivity)?.Recreate();
            };
            // Settings.Theme indexes themes directly, so it must be 0, 1 or 2.
            themePicker.SetText(themes[Settings.Theme], false);
            themePicker.Adapter = new NoFilterArrayAdapter<string>(Activity!, Layout.list_item_menu, themes.ToList()!);
            themePicker.ItemClick += (s, e) =>
            {
                if (Settings.Theme == e.Position)
                {
                    return;
                }
                // The theme is saved both as the string preference and as Settings.Theme, and the
                // intent extra is set before Helper.UpdateTheme runs.
                Settings.SetSetting("pref_theme", e.Position.ToString());
                Settings.Theme = e.Position;
                Activity!.Intent!.PutExtra("recreate", true);
                Helper.UpdateTheme();
            };
            permissionLauncher = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.RequestMultiplePermissions(), new RequestMultiplePermissionCallback(results =>
            {
                // TryGetValue means each block runs only when its own permission was part of the
                // request that just finished.
                if (results.TryGetValue(Android.Manifest.Permission.ReadCalendar, out bool calendarGranted))
                {
                    // Assigning Checked raises CheckedChange again. When denied, the switch is set
                    // to false, so the handler only stores false. When granted, the permission is
                    // now held, so the handler stores true without asking again.
                    Settings.IntegrateSystemCalendar = calendarToggle.Checked = calendarGranted;
                    // After a denial, a false rationale result means the system will no longer
                    // show the prompt, so the app's settings screen is opened instead.
                    if (!calendarGranted && !ShouldShowRequestPermissionRationale(Android.Manifest.Permission.ReadCalendar))
                    {
                        AppInfo.ShowSettingsUI();
                    }
                }
                if (results.TryGetValue(Android.Manifest.Permission.ReadExternalStorage, out bool storageGranted))
                {
                    Settings.IntegrateCameraRoll = cameraRollToggle.Checked = storageGranted;
                    if (!storageGranted && !ShouldShowRequestPermissionRationale(Android.Manifest.Permission.ReadExternalStorage))
                    {
                        AppInfo.ShowSettingsUI();
                    }
                }
            }));
            calendarToggle.CheckedChange += (s, e) =>
            {
                // Turning the switch on without the permission only launches the request, and the
                // callback writes the setting later. Turning it off never asks for anything.
                if (e.IsChecked && !Tools.HasPermission(Android.Manifest.Permission.ReadCalendar))
                {
                    permissionLauncher.Launch(new string[] { Android.Manifest.Permission.ReadCalendar });
                }
                else
                {
                    Settings.IntegrateSystemCalendar = e.IsChecked;
                }
            };
            cameraRollToggle.CheckedChange += (s, e) =>
            {
                if (e.IsChecked && !Tools.HasPermission(Android.Manifest.Permission.ReadExternalStorage))
                {
                    var permissions = new List<string>
                    {
                        Android.Manifest.Permission.ReadExternalStorage
                    };
                    // From Android 10, reading a photo's location metadata needs
                    // ACCESS_MEDIA_LOCATION, so it is requested together with storage access.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
                    {
                        permissions.Add(Android.Manifest.Permission.AccessMediaLocation);
                    }
                    permissionLauncher.Launch(permissions.ToArray());
                }
                else
                {
                    Settings.IntegrateCameraRoll = e.IsChecked;
                }
            };
            AlertDialog dialog = Tools.SetPositiveButton(Tools.SetNeutralButton(new MaterialAlertDialogBuilder(Activity!).SetTitle(String.settings_customize)!.SetView(view), String.settings_reset)!, String.done)!
                .Create()!;
            dialog.ShowEvent += (s, e) =>
            {
                // The neutral button exists only after the dialog is shown, so its reset handler
                // is attached here.
                dialog.GetButton((int)Android.Content.DialogButtonType.Neutral)!.Click += (sender, args) =>
                {
                    // Reset restores the default accent, the dark theme (1) and the default font,
                    // then recreates the activity to apply them.
                    Settings.AccentColor = "#0E7ECF";
                    Settings.SetSetting("pref_theme", "1");
                    Settings.Theme = 1;
                    Settings.FontFamily = null;
                    // Both picker texts are reset by hand, because the fields show only what the
                    // user last picked.
                    fontPicker.SetText(Tools.GetString(String.settings_font_family_default), false);
                    themePicker.SetText(themes[Settings.Theme], false);
                    FontDownloadHelper.OverrideFont(false);
                    (Activity as MainActivity)?.Recreate();
                    Helper.UpdateTheme();
                };
            };
            return dialog;
        }

        /// <summary>
        /// A change to amoledChanged forces recreation even when the accent string stays the same.
        /// </summary>
        public void OnColorSelected(string? newColor, bool amoledChanged)
        {
            if (!amoledChanged && Settings.AccentColor == newColor)
            {
                return;
            }
            Settings.AccentColor = newColor;
            (Activity as MainActivity)?.Recreate();
        }
    }
}
