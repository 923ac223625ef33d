using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Color;
using Google.Android.Material.Dialog;
using Google.Android.Material.Elevation;
using Google.Android.Material.Slider;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Activity = Android.App.Activity;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;

namespace MeltaRo
{
    /// <summary>
    /// Shared helpers for the app and this library.
    ///
    /// Several Diarium files call StartOfMonth, ToUnixTimeMilliseconds, WithAlpha, SetVisible,
    /// FocusTextView and EnterClicked by their bare name through <c>using static MeltaRo.Tools</c>,
    /// which does not import extension methods as bare names. Each of these therefore has a plain
    /// overload next to the extension method, taking a wider parameter type; called with the
    /// exact type, the extension method is always the better match.
    /// </summary>
    public static class Tools
    {
        #region Strings, resources, culture

        public static string GetString(int resId)
        {
            return Application.Context.GetString(resId);
        }

        /// <summary>
        /// Looks a string resource up by its name, e.g. "TodayPrompt3".
        /// </summary>
        public static string GetString(string resName)
        {
            var ctx = Application.Context;
            return ctx.GetString(ctx.Resources.GetIdentifier(resName, "string", ctx.PackageName));
        }

        /// <summary>
        /// The device culture, always a specific one (RegionInfo needs a region): a neutral or the
        /// invariant culture falls back to en-US.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                return culture.IsNeutralCulture || culture.Name.Length == 0 ? CultureInfo.GetCultureInfo("en-US") : culture;
            }
        }

        /// <summary>
        /// Parses "#RGB", "#RRGGBB" and "#AARRGGBB"; Color.ParseColor cannot read the short form.
        /// </summary>
        public static Color GetColor(string hex)
        {
            return ColorConverters.FromHex(hex).ToPlatformColor();
        }

        /// <summary>
        /// Renders a (vector) drawable into a new mutable ARGB_8888 bitmap, so callers may draw on it.
        /// </summary>
        public static Bitmap GetBitmap(int drawableResId)
        {
            Drawable drawable = ContextCompat.GetDrawable(Application.Context, drawableResId);
            Bitmap bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            drawable.SetBounds(0, 0, bitmap.Width, bitmap.Height);
            drawable.Draw(canvas);
            return bitmap;
        }

        /// <summary>
        /// Tag colours offered in the palette picker (shown in rows of 5).
        /// </summary>
        public static List<string> ColorPickerPalette { get; } = new List<string>
        {
            "#F44336", "#E91E63", "#9C27B0", "#673AB7", "#3F51B5",
            "#2196F3", "#03A9F4", "#00BCD4", "#009688", "#4CAF50",
            "#8BC34A", "#CDDC39", "#FFEB3B", "#FFC107", "#FF9800",
            "#FF5722", "#795548", "#9E9E9E", "#607D8B", "#000000",
        };

        public static float DisplayDensity => Application.Context.Resources.DisplayMetrics.Density;

        public static float DpToPx(float dp)
        {
            return dp * DisplayDensity;
        }

        public static int DpToPxRounded(float dp)
        {
            return (int)Math.Round(DpToPx(dp));
        }

        /// <summary>
        /// The theme's surface colour with the elevation overlay of dark themes applied. The
        /// elevation is in pixels, as in ElevationOverlayProvider.
        /// </summary>
        public static Color SurfaceColorWithElevation(Context ctx, float elevation)
        {
            return new Color(new ElevationOverlayProvider(ctx).CompositeOverlayWithThemeSurfaceColorIfNeeded(elevation));
        }

        /// <summary>
        /// True when white text reads better on the colour than black (perceived brightness below
        /// half).
        /// </summary>
        public static bool IsDarkColor(System.Drawing.Color c)
        {
            return (c.R * 299 + c.G * 587 + c.B * 114) / 1000 < 128;
        }

        /// <summary>
        /// The same colour with its alpha (0-255) replaced.
        /// </summary>
        public static Color WithAlpha(this Color c, int alpha)
        {
            return new Color(c.R, c.G, c.B, (byte)alpha);
        }

        /// <summary>
        /// Bare-name form of WithAlpha (see the class summary).
        /// </summary>
        public static Color WithAlpha(int argb, int alpha)
        {
            return WithAlpha(new Color(argb), alpha);
        }

        /// <summary>
        /// "#RRGGBB", or "#AARRGGBB" when withAlpha is set.
        /// </summary>
        public static string ToHex(this System.Drawing.Color c, bool withAlpha)
        {
            return withAlpha ? $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}" : $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        }

        /// <summary>
        /// Calendar providers may store DISPLAY_COLOR without an alpha byte, so it is made opaque.
        /// </summary>
        public static Color FixCalendarColor(int calendarDisplayColor)
        {
            return new Color(calendarDisplayColor | unchecked((int)0xFF000000));
        }

        /// <summary>
        /// Shows a colour swatch: a filled circle in the colour, with the icon drawn on top when
        /// selected.
        /// </summary>
        public static void SetColorViewValue(this ImageView view, int drawableRes, string color, bool selected)
        {
            ShowColorSwatch(view, drawableRes, GetColor(color), selected);
        }

        /// <summary>
        /// As above, for an accent theme: the swatch shows the theme's primary colour.
        /// </summary>
        public static void SetColorViewValue(this ImageView view, int drawableRes, int themeResId, bool selected)
        {
            var themed = new ContextThemeWrapper(view.Context, themeResId);
            ShowColorSwatch(view, drawableRes, new Color(MaterialColors.GetColor(themed, Google.Android.Material.Resource.Attribute.ColorPrimary, 0)), selected);
        }

        private static void ShowColorSwatch(ImageView view, int drawableRes, Color color, bool selected)
        {
            var circle = new GradientDrawable();
            circle.SetShape(ShapeType.Oval);
            circle.SetColor(color.ToArgb());
            view.Background = circle;
            view.SetImageResource(selected ? drawableRes : 0);
            view.ImageTintList = ColorStateList.ValueOf(IsDarkColor(color.ToSystemColor()) ? Color.White : Color.Black);
        }

        #endregion

        #region Dates and times

        public static DateTime UnixEpoch { get; } = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Milliseconds of UTC midnight of the date's calendar day, as MaterialDatePicker expects.
        /// The date is deliberately not converted to UTC, or the picker would show the neighbouring
        /// day. DatePickerResultListener does the reverse.
        /// </summary>
        public static long ToAndroidMillis(this DateTime d)
        {
            return (d.Date.Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Respects Kind: Utc is taken as UTC, Local and Unspecified as local time.
        /// </summary>
        public static long ToUnixTimeMilliseconds(this DateTime d)
        {
            return new DateTimeOffset(d).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Bare-name form of ToUnixTimeMilliseconds (see the class summary); a DateTime converts to
        /// DateTimeOffset the same way.
        /// </summary>
        public static long ToUnixTimeMilliseconds(DateTimeOffset d)
        {
            return d.ToUnixTimeMilliseconds();
        }

        public static long ToUnixTimeSeconds(this DateTime d)
        {
            return new DateTimeOffset(d).ToUnixTimeSeconds();
        }

        /// <summary>
        /// The 1st of the month at 00:00.
        /// </summary>
        public static DateTime StartOfMonth(this DateTime d)
        {
            return new DateTime(d.Year, d.Month, 1, 0, 0, 0, d.Kind);
        }

        /// <summary>
        /// Bare-name form of StartOfMonth (see the class summary).
        /// </summary>
        public static DateTime StartOfMonth(DateTimeOffset d)
        {
            return new DateTime(d.Year, d.Month, 1);
        }

        public static string GetAbbreviatedDayName(this DateTime d)
        {
            return CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(d.DayOfWeek);
        }

        // The *Fixed formatters use CurrentCulture, which is always a specific culture, instead of
        // relying on the thread culture.

        public static string ToShortTimeStringFixed(this DateTime d)
        {
            return d.ToString("t", CurrentCulture);
        }

        public static string ToShortDateStringFixed(this DateTime d)
        {
            return d.ToString("d", CurrentCulture);
        }

        /// <summary>
        /// The long date without the weekday and with the abbreviated month, e.g. "Mar 5, 2024".
        /// </summary>
        public static string ToMediumDateStringFixed(this DateTime d)
        {
            var culture = CurrentCulture;
            string pattern = culture.DateTimeFormat.LongDatePattern.Replace("dddd", "").Replace("MMMM", "MMM").Trim(' ', ',');
            return d.ToString(pattern, culture);
        }

        public static string ToLongDateStringFixed(this DateTime d)
        {
            return d.ToString("D", CurrentCulture);
        }

        /// <summary>
        /// E.g. "March 2024".
        /// </summary>
        public static string ToMonthYearStringFixed(this DateTime d)
        {
            return d.ToString("Y", CurrentCulture);
        }

        public static bool Is24hFormat => Android.Text.Format.DateFormat.Is24HourFormat(Application.Context);

        #endregion

        #region Strings, files, collections

        /// <summary>
        /// Removes the suffix from the end, as often as it occurs there.
        /// </summary>
        public static string TrimEnd(this string s, string suffix)
        {
            if (string.IsNullOrEmpty(suffix))
                return s;
            while (s.EndsWith(suffix, StringComparison.Ordinal))
                s = s.Substring(0, s.Length - suffix.Length);
            return s;
        }

        /// <summary>
        /// Removes the prefix from the start, as often as it occurs there.
        /// </summary>
        public static string TrimStart(this string s, string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
                return s;
            while (s.StartsWith(prefix, StringComparison.Ordinal))
                s = s.Substring(prefix.Length);
            return s;
        }

        /// <summary>
        /// Splits "photo.jpg" into "photo" and ".jpg". Without a dot the extension is empty.
        /// </summary>
        public static string GetFileName(string fullName, out string extension)
        {
            int dot = fullName.LastIndexOf('.');
            if (dot < 0)
            {
                extension = string.Empty;
                return fullName;
            }
            extension = fullName.Substring(dot);
            return fullName.Substring(0, dot);
        }

        /// <summary>
        /// Accepts a path or a bare extension such as ".jpg".
        /// </summary>
        public static string GetMimeType(string pathOrExtension)
        {
            string extension = System.IO.Path.GetExtension(pathOrExtension).TrimStart('.').ToLowerInvariant();
            return MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension) ?? "application/octet-stream";
        }

        /// <summary>
        /// A file in the cache directory (covered by the file provider paths), filled with data if
        /// given.
        /// </summary>
        public static Java.IO.File GetTempFile(string name, string extension, byte[] data = null)
        {
            var file = new Java.IO.File(System.IO.Path.Combine(Application.Context.CacheDir.Path, name + extension));
            if (data != null)
                System.IO.File.WriteAllBytes(file.Path, data);
            return file;
        }

        /// <summary>
        /// Opens a local file in an external app. Throws when no app can open it.
        /// </summary>
        public static void OpenFile(string path)
        {
            var intent = new Intent(Intent.ActionView)
                .SetDataAndType(MyFileProvider.GetUriForPath(path), GetMimeType(path))
                .AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        /// <summary>
        /// Keeps the first item for each key. Deliberately not an extension method, so it never
        /// competes with Enumerable.DistinctBy.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, K>(IEnumerable<T> source, Func<T, K> key)
        {
            var seen = new HashSet<K>();
            foreach (var item in source)
            {
                if (seen.Add(key(item)))
                    yield return item;
            }
        }

        /// <summary>
        /// Passes a collection change on to the list's adapter.
        /// </summary>
        public static void HandleCollectionChange(NotifyCollectionChangedEventArgs e, RecyclerView list)
        {
            var adapter = list.GetAdapter();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    adapter.NotifyItemRangeInserted(e.NewStartingIndex, e.NewItems.Count);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    adapter.NotifyItemRangeRemoved(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Move:
                    adapter.NotifyItemMoved(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    adapter.NotifyItemRangeChanged(e.NewStartingIndex, e.NewItems.Count);
                    break;
                default:
                    // Reset, and changes without an index.
                    adapter.NotifyDataSetChanged();
                    break;
            }
        }

        #endregion

        #region Threading, logging, network, preferences

        /// <summary>
        /// The default shared preferences, which the preference screens write to.
        /// </summary>
        public static ISharedPreferences Prefs => AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        private static readonly Lazy<HttpClient> httpClient = new Lazy<HttpClient>(() => new HttpClient(new Xamarin.Android.Net.AndroidMessageHandler()));

        /// <summary>
        /// One client for the whole app, on the Android network stack.
        /// </summary>
        public static HttpClient HttpClient => httpClient.Value;

        public static void RunOnUiThread(Action action)
        {
            MainThread.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Fire and forget: a failure of the task is logged instead of lost.
        /// </summary>
        public static async void Forget(Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        /// <summary>
        /// The activity in front, or null.
        /// </summary>
        public static Activity RunningActivity => Xamarin.Essentials.Platform.CurrentActivity;

        public static void LogException(Exception e, Dictionary<string, string> properties = null)
        {
            Crashes.TrackError(e, properties);
        }

        public static void LogEvent(string name, Dictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(name, properties);
        }

        public static void LogDebug(string msg)
        {
            Android.Util.Log.Debug("MeltaRo", msg);
        }

        /// <summary>
        /// True when the exception, or one it wraps, comes from a missing or broken connection.
        /// </summary>
        public static bool IsSyncInternetProblem(this Exception e)
        {
            for (var ex = e; ex != null; ex = ex.InnerException)
            {
                if (ex is HttpRequestException || ex is WebException || ex is System.Net.Sockets.SocketException
                    || ex is System.IO.IOException || ex is Java.IO.IOException || ex is TaskCanceledException)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The package of the store that installed the app, or null.
        /// </summary>
        public static string InstallerPackage => Application.Context.PackageManager.GetInstallerPackageName(Application.Context.PackageName);

        public static bool HasPermission(string permission)
        {
            return ContextCompat.CheckSelfPermission(Application.Context, permission) == Permission.Granted;
        }

        public static bool IsIntentSupported(Intent intent)
        {
            return Application.Context.PackageManager.ResolveActivity(intent, 0) != null;
        }

        #endregion

        #region UI helpers

        /// <summary>
        /// Safe to call from any thread.
        /// </summary>
        public static void ShowToast(string text, ToastLength length = ToastLength.Short)
        {
            RunOnUiThread(() => Toast.MakeText(Application.Context, text, length).Show());
        }

        public static void ShowToast(Java.Lang.ICharSequence text, ToastLength length = ToastLength.Short)
        {
            ShowToast(text?.ToString(), length);
        }

        public static void ShowToast(this int resId, ToastLength length = ToastLength.Short)
        {
            ShowToast(GetString(resId), length);
        }

        /// <summary>
        /// Shows the dialog even after the host's state was saved.
        /// </summary>
        public static void ShowAllowStateLoss(this DialogFragment dialog, FragmentManager fragmentManager, string tag)
        {
            fragmentManager.BeginTransaction().Add(dialog, tag).CommitAllowingStateLoss();
        }

        // The bindings have no one-argument overloads. These add a button that only closes the
        // dialog and return the same builder.

        public static MaterialAlertDialogBuilder SetPositiveButton(this MaterialAlertDialogBuilder builder, int textResId)
        {
            builder.SetPositiveButton(textResId, (EventHandler<DialogClickEventArgs>)null);
            return builder;
        }

        public static MaterialAlertDialogBuilder SetNegativeButton(this MaterialAlertDialogBuilder builder, int textResId)
        {
            builder.SetNegativeButton(textResId, (EventHandler<DialogClickEventArgs>)null);
            return builder;
        }

        public static MaterialAlertDialogBuilder SetNeutralButton(this MaterialAlertDialogBuilder builder, int textResId)
        {
            builder.SetNeutralButton(textResId, (EventHandler<DialogClickEventArgs>)null);
            return builder;
        }

        /// <summary>
        /// Shows the menu as a popup on the anchor. The items in hiddenItemIds (may be null) are
        /// left out.
        /// </summary>
        public static void ShowContextMenu(Context ctx, View anchor, int menuResId, int[] hiddenItemIds, EventHandler<PopupMenu.MenuItemClickEventArgs> onClick)
        {
            var popup = new PopupMenu(ctx, anchor);
            popup.Inflate(menuResId);
            if (hiddenItemIds != null)
            {
                foreach (int id in hiddenItemIds)
                    popup.Menu.RemoveItem(id);
            }
            popup.MenuItemClick += onClick;
            popup.Show();
        }

        /// <summary>
        /// A two-button dialog on the activity in front; onConfirm runs for the confirm button.
        /// </summary>
        public static void ShowPrompt(string confirmText, string cancelText, string message, string title, Action onConfirm)
        {
            var activity = RunningActivity;
            if (activity == null)
                return;

            new MaterialAlertDialogBuilder(activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(confirmText, (s, e) => onConfirm())
                .SetNegativeButton(cancelText, (EventHandler<DialogClickEventArgs>)null)
                .Show();
        }

        public static void ConfirmDelete(string confirmText, string cancelText, string message, string title, Action onConfirm)
        {
            ShowPrompt(confirmText, cancelText, message, title, onConfirm);
        }

        /// <summary>
        /// A one-button dialog on the activity in front. Without okText the button reads "OK".
        /// </summary>
        public static void ShowInfoDialog(string okText = null, string text = null, string title = null)
        {
            var activity = RunningActivity;
            if (activity == null)
                return;

            new MaterialAlertDialogBuilder(activity)
                .SetTitle(title)
                .SetMessage(text)
                .SetPositiveButton(okText ?? GetString(Android.Resource.String.Ok), (EventHandler<DialogClickEventArgs>)null)
                .Show();
        }

        /// <summary>
        /// Focuses the field and opens the keyboard for it. Works before a dialog is shown: the
        /// keyboard request is delayed until the view is attached and its window has focus.
        /// </summary>
        public static void FocusTextView(this EditText view)
        {
            FocusTextView((TextView)view);
        }

        /// <summary>
        /// Bare-name form of FocusTextView (see the class summary).
        /// </summary>
        public static void FocusTextView(TextView view)
        {
            view.RequestFocus();
            view.PostDelayed(() =>
            {
                view.RequestFocus();
                var imm = (InputMethodManager)view.Context.GetSystemService(Context.InputMethodService);
                imm.ShowSoftInput(view, 0);
            }, 200);
        }

        public static void HideKeyboard(Activity activity)
        {
            var focused = activity.CurrentFocus;
            if (focused == null)
                return;
            var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(focused.WindowToken, 0);
        }

        /// <summary>
        /// True for the IME actions Done, Go and Send, and for a hardware Enter key press.
        /// </summary>
        public static bool EnterClicked(this TextView.EditorActionEventArgs e)
        {
            return e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Go || e.ActionId == ImeAction.Send
                || (e.Event != null && e.Event.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Down);
        }

        /// <summary>
        /// Bare-name form of EnterClicked (see the class summary).
        /// </summary>
        public static bool EnterClicked(EventArgs e)
        {
            return e is TextView.EditorActionEventArgs args && EnterClicked(args);
        }

        public static ViewStates SetVisible(this bool visible)
        {
            return visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Bare-name form of SetVisible (see the class summary); null counts as hidden.
        /// </summary>
        public static ViewStates SetVisible(bool? visible)
        {
            return SetVisible(visible == true);
        }

        /// <summary>
        /// The listener parameter of BaseSlider.addOnChangeListener is generic and comes through the
        /// binding as Java.Lang.Object.
        /// </summary>
        public static void AddOnChangeListener(Slider slider, IBaseOnChangeListener listener)
        {
            slider.AddOnChangeListener((Java.Lang.Object)listener);
        }

        #endregion

        #region Store, sharing, system intents

        private static string StoreWebUrl => "https://play.google.com/store/apps/details?id=" + AppInfo.PackageName;

        /// <summary>
        /// Opens the URI in the browser or the app that handles it. Invalid URIs (e.g. "#" from a
        /// link in an entry) and URIs nothing can open are ignored.
        /// </summary>
        public static void LaunchUri(string uri)
        {
            try
            {
                _ = Launcher.OpenAsync(uri);
            }
            catch (UriFormatException)
            {
            }
            catch (ActivityNotFoundException)
            {
            }
        }

        /// <summary>
        /// Opens the mail composer addressed to the developer.
        /// </summary>
        public static void SendMail(string subject, string body)
        {
            Forget(Email.ComposeAsync(subject, body));
        }

        public static void OpenReviewView()
        {
            if (GumroadHelper.IsGumroad)
                GumroadHelper.LaunchReviewPage();
            else
                OpenStorePage();
        }

        public static void ShareApp()
        {
            string link = GumroadHelper.IsGumroad ? GumroadHelper.Link : StoreWebUrl;
            var send = new Intent(Intent.ActionSend)
                .SetType("text/plain")
                .PutExtra(Intent.ExtraText, AppInfo.Name + ": " + link);
            Application.Context.StartActivity(Intent.CreateChooser(send, GetString(Resource.String.share)).AddFlags(ActivityFlags.NewTask));
        }

        public static void ShowMoreApps()
        {
            LaunchUri("https://developer.example/moreapps?app=" + AppInfo.Name + "_Android");
        }

        public static void ShowMoreAppsPrompt()
        {
            ShowPrompt(GetString("MoreApps"), GetString("NotNow"), GetString("MoreAppsBody"), GetString("MoreAppsHeader"), ShowMoreApps);
        }

        /// <summary>
        /// Opens the page where the app can be updated. The flag is not used.
        /// </summary>
        public static void GoToAppUpdates(bool b)
        {
            if (GumroadHelper.IsGumroad)
                LaunchUri(GumroadHelper.Link);
            else
                OpenStorePage();
        }

        /// <summary>
        /// The app's page in the store app, or on the web when no store app is installed.
        /// </summary>
        private static void OpenStorePage()
        {
            string marketUri = "market://details?id=" + AppInfo.PackageName;
            bool hasStore = IsIntentSupported(new Intent(Intent.ActionView, Android.Net.Uri.Parse(marketUri)));
            LaunchUri(hasStore ? marketUri : StoreWebUrl);
        }

        /// <summary>
        /// Asks the user to exempt the app from battery optimisation, so background tasks can run.
        /// </summary>
        public static void LaunchBatteryOptimizationIntent(Activity activity)
        {
            activity.StartActivity(new Intent(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations, Android.Net.Uri.Parse("package:" + activity.PackageName)));
        }

        #endregion
    }
}
