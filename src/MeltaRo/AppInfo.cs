/*
 * Exposes the package name, display label and version name as properties that are worked out again
 * from the package manager on every access. Also opens the system app-details settings page for
 * this package.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Xamarin.Essentials;

namespace MeltaRo
{
    public static class AppInfo
    {
        public static string PackageName => Platform.AppContext.PackageName;

        public static string Name => Platform.AppContext.ApplicationInfo.LoadLabel(Platform.AppContext.PackageManager);

        /// <summary>
        /// The MetaData flag only changes what GetPackageInfo loads; only VersionName is read from
        /// the result.
        /// </summary>
        public static string VersionString => Platform.AppContext.PackageManager.GetPackageInfo(PackageName, PackageInfoFlags.MetaData).VersionName;

        public static void ShowSettingsUI()
        {
            var intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddCategory(Intent.CategoryDefault);
            intent.SetData(Uri.Parse("package:" + PackageName));
            // NoHistory and ExcludeFromRecents keep the settings page out of the back stack and
            // out of the recent tasks once the user leaves it.
            intent.SetFlags(ActivityFlags.NoHistory | ActivityFlags.NewTask | ActivityFlags.ExcludeFromRecents);
            // The current activity is preferred. When there is none, the application context is
            // used, which is why NewTask is set above.
            Context context = Platform.CurrentActivity;
            if (context == null)
            {
                context = Platform.AppContext;
            }
            context.StartActivity(intent);
        }
    }
}
