/*
 * Tabbed settings screen built from a ViewPager2 and a TabLayout. A TabLayoutMediator links them
 * and uses this activity as the tab configuration strategy to give each tab its icon. The toolbar
 * title follows the selected tab through SettingsPagerAdapter.TabTitles. While the activity
 * exists, it listens for shared preference changes and removes each changed key from Settings'
 * cache.
 */
using System;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Tabs;
using MeltaRo;

namespace Diarium
{
    [Android.App.Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SettingsActivity : AppCompatActivity, ISharedPreferencesOnSharedPreferenceChangeListener, TabLayoutMediator.ITabConfigurationStrategy
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            SetContentView(Resource.Layout.activity_settings);

            var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.NavigationClick += (s, e) =>
            {
                OnBackPressed();
            };

            (toolbar.Parent as AppBarLayout).SetBackgroundColor(Helper.GetToolbarColor(this));

            var pager = FindViewById<ViewPager2>(Resource.Id.pager);
            pager.Adapter = new SettingsPagerAdapter(this);

            var tabLayout = FindViewById<Google.Android.Material.Tabs.TabLayout>(Resource.Id.tabs);
            // Attach links the tabs to the pager and calls OnConfigureTab once for each page.
            new Google.Android.Material.Tabs.TabLayoutMediator(tabLayout, pager, this).Attach();
            tabLayout.TabSelected += (s, e) =>
            {
                toolbar.SetTitle(SettingsPagerAdapter.TabTitles[e.Tab.Position]);
            };
            
            // The TabSelected handler is added after Attach, so the title for the tab already
            // selected is set here directly.
            toolbar.SetTitle(SettingsPagerAdapter.TabTitles[tabLayout.SelectedTabPosition]);
            
            // The listener is tied to this activity's lifetime and is removed again in OnDestroy.
            Tools.Prefs.RegisterOnSharedPreferenceChangeListener(this);
        }

        public void OnConfigureTab(TabLayout.Tab tab, int position)
        {
            // Only positions 0 to 4 have an icon, and any other position throws, so the pager can
            // have at most five pages.
            var imgId = position switch
            {
                0 => Resource.Drawable.settings_120,
                1 => Resource.Drawable.lock_120,
                2 => Resource.Drawable.account_120,
                3 => Resource.Drawable.drive_120,
                4 => Resource.Drawable.about_120,
                _ => throw new ArgumentOutOfRangeException(nameof(position))
            };

            tab.SetIcon(imgId);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Tools.Prefs.UnregisterOnSharedPreferenceChangeListener(this);
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            // Each changed preference key is passed to Settings.RemoveFromCache.
            Settings.RemoveFromCache(key);
        }
    }
}
