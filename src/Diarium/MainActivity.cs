/*
 * Hosts the main screen: a drawer that swaps content fragments into one container, and a toolbar
 * whose title and menu follow the current fragment. OnCreate wires the views, registers the
 * activity with SyncManager and picks the first fragment through Init. Unless the activity is
 * being recreated, it then runs the what's-new, background-task and purchase checks. Fragments
 * change only through ShowFragment, which rebuilds the toolbar before committing. Init rebuilds it
 * directly when a fragment already exists. OnResume refreshes the upgrade and trial UI and, for
 * calendar hosts, the sync icon and any days queued for redraw.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Google.Android.Material.AppBar;
using Google.Android.Material.DatePicker;
using Google.Android.Material.Navigation;
using Microsoft.Identity.Client;
using MeltaRo;
using System;
using System.Threading.Tasks;
using AboutActivity = MeltaRo.AboutActivity;
using Debug = System.Diagnostics.Debug;
using Fragment = AndroidX.Fragment.App.Fragment;
using TaskStackBuilder = AndroidX.Core.App.TaskStackBuilder;
using View = Android.Views.View;

namespace Diarium
{
    /// <summary>
    /// Orientation, screen-size and keyboard changes are handled without restarting the activity,
    /// so the current fragment and toolbar survive them.
    /// </summary>
    [Activity(MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Keyboard)]
    [MetaData("android.app.shortcuts", Resource = "@xml/shortcuts")]
    public class MainActivity : AppCompatActivity
    {
        private DrawerLayout drawerLayout;
        private NavigationView navigationView;
        /// <summary>
        /// When true, the next OnStart clears it and recreates the activity instead of reattaching
        /// sync feedback.
        /// </summary>
        public static bool SettingChanged;
        private MaterialToolbar toolbar;

        /// <summary>
        /// This is null until the first fragment has been committed to the container.
        /// </summary>
        public Fragment CurrentFragment => SupportFragmentManager.FindFragmentById(Resource.Id.container);

        /// <summary>
        /// GetIntent's ClearTop and SingleTop flags route a relaunch here instead of creating a new
        /// instance, and the new intent goes through the same Init path.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Init(intent);
        }

        private void Init(Intent intent)
        {
            var currentFragment = CurrentFragment;

            // The "forceReload" action reloads the default view even when a fragment is already
            // shown. Otherwise an existing fragment only has its toolbar title and menu rebuilt.
            if (currentFragment == null || intent.Action == "forceReload")
            {
                LoadDefaultView();
            }
            else
            {
                CheckToolbar(currentFragment);
            }
        }

        /// <summary>
        /// ClearTop with SingleTop reuses an existing MainActivity in the task and delivers the
        /// intent through OnNewIntent.
        /// </summary>
        public static Intent GetIntent(Context context) => new Intent(context, typeof(MainActivity)).SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.main);
            SyncManager.MainScreen = this;
            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerlayout);
            toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);

            toolbar.NavigationClick += (s, e) =>
            {
                drawerLayout.Open();
            };
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            // The same colour is used for the status bar so it matches the toolbar.
            var toolbarColor = Helper.GetToolbarColor(this);
            toolbar.SetBackgroundColor(toolbarColor);
            drawerLayout.SetStatusBarBackgroundColor((int)toolbarColor);

            navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;
            // Once the cross-promo link has been clicked, its drawer item stays hidden.
            navigationView.Menu.FindItem(Resource.Id.nav_deshare).SetVisible(!Settings.CrossPromoLinkClicked);

            Helper.CheckDefaultEntry();
            Init(Intent);

            // Recreate tags the intent with "recreate". In that case the tag is removed and the
            // one-time checks below are skipped, so they run only on a fresh start.
            if (Intent.HasExtra("recreate"))
            {
                Intent.RemoveExtra("recreate");
                return;
            }

            Helper.CheckWhatsNew(this);
            Helper.CheckBlockedBackgroundTask(this);

            // The check runs only while the app is not yet marked as bought. Comparing with true
            // gives false for any other result.
            if (!Settings.IsAppBought)
                Settings.IsAppBought = await GoogleBillingHelper.HasPurchase("pro_version", "inapp") == true;

            if (Settings.IsAppBought)
            {
                // For a bought app, a callback is registered that clears the bought flag when the
                // purchase is reported voided. Otherwise pro features are reset.
                GoogleBillingHelper.Instance.CheckVoidedIap(() => Settings.IsAppBought = false);
            }
            else
            {
                App.TryResetProFeatures();
            }

            PeriodicTask.ScheduleJob();
        }

        /// <summary>
        /// The intent is tagged before recreating so that the new OnCreate skips the startup
        /// checks. OnCreate removes the tag again.
        /// </summary>
        public override void Recreate()
        {
            Intent.PutExtra("recreate", true);
            base.Recreate();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                // Results are passed to MSAL so an interactive sign-in started from this activity
                // can finish. Any exception thrown there is discarded.
                AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
            }
            catch { }
        }

        /// <summary>
        /// Each branch matches one menu item id. The date-picker, toggle, sort and filter actions
        /// also need the current fragment to be of the matching type, so with any other fragment
        /// they do nothing.
        /// </summary>
        private void Toolbar_MenuItemClick(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            // Sync taps are ignored while a sync is running. Non-pro users get the locked-feature
            // prompt, and a disabled sync mode opens the cloud chooser. Only otherwise does a sync
            // start, without being awaited.
            if (e.Item.ItemId == Resource.Id.menu_sync && !SyncManager.IsSyncing)
            {
                if (!App.IsProVersion)
                {
                    IapHelper.ShowFeatureLockedPrompt();
                }
                else if (Settings.SyncMode == SyncMode.Disabled)
                {
                    Tools.ShowAllowStateLoss(new ChooseCloudDialog(), SupportFragmentManager, "chooseCloud");
                }
                else
                {
                    SyncManager.Sync().ConfigureAwait(false);
                }
            }
            else if (e.Item.ItemId == Resource.Id.menu_calendar_date_picker && CurrentFragment is ICalendarHost calFrag)
            {
                // The picker preselects today. On confirm, the picked start date is passed to the
                // calendar host's SetDay.
                var picker = MaterialDatePicker.Builder.DatePicker()
                                .SetTitleText(MeltaRo.Resource.String.jumpToDate)
                                .SetSelection(DateTime.Today.ToAndroidMillis())
                                .Build();

                picker.AddOnPositiveButtonClickListener(new DatePickerResultListener((start, end) =>
                {
                    calFrag.SetDay(start, true);
                }));

                picker.Show(SupportFragmentManager, picker.ToString());
            }
            else if (e.Item.ItemId == Resource.Id.menu_new_entry)
            {
                var picker = MaterialDatePicker.Builder.DatePicker()
                                .SetTitleText(MeltaRo.Resource.String.date)
                                .SetSelection(DateTime.Today.ToAndroidMillis())
                                .Build();

                picker.AddOnPositiveButtonClickListener(new DatePickerResultListener((start, end) =>
                {
                    // Opens the details screen for the picked date with forceNewEntry set.
                    StartActivity(DetailsActivity.GetIntent(start).PutExtra("forceNewEntry", true));
                }));

                picker.Show(SupportFragmentManager, picker.ToString());
            }
            else if (e.Item.ItemId == Resource.Id.menu_toggle_calendar && CurrentFragment is TimelineFragment timelineFrag)
            {
                timelineFrag.ToggleCalendar();
                // The icon follows Settings.ShowCalendar as read after ToggleCalendar returns:
                // filled when true, outline when false.
                e.Item.SetIcon(Settings.ShowCalendar ? MeltaRo.Resource.Drawable.materialic_ic_baseline_calendar_today_24 : MeltaRo.Resource.Drawable.materialic_outline_calendar_today_24);
            }
            else if (e.Item.ItemId == Resource.Id.menu_tags_sort)
            {
                // The sort menu is anchored to the toolbar item's view. The chosen item id goes to
                // SetSorting only if the tag overview is still current.
                Tools.ShowContextMenu(this, FindViewById(Resource.Id.menu_tags_sort), Resource.Menu.tags_sort, null, (s, e2) =>
                {
                    (CurrentFragment as TagOverviewFragment)?.SetSorting(e2.Item.ItemId);
                });
            }
            else if (e.Item.ItemId == Resource.Id.menu_search_show_filter)
            {
                (CurrentFragment as SearchFragment)?.ShowFilter();
            }
        }

        /// <summary>
        /// Returns the title that was assigned.
        /// </summary>
        public string SetToolbarTitle(string title) => toolbar.Title = title;

        private void ShowFragment(Fragment fragment)
        {
            // Unless DatabaseHelper.FullReload is set, asking for the fragment type already shown
            // does nothing; for example, tapping Map while the map is open. The flag is cleared
            // once it has been consumed.
            if (!DatabaseHelper.FullReload && fragment.GetType() == CurrentFragment?.GetType()) // don't reload fragment if already the current
                return;

            DatabaseHelper.FullReload = false;
            CheckToolbar(fragment);

            // The commit is synchronous, so CurrentFragment returns the new fragment right
            // afterwards. Allowing state loss lets it run even after the activity's state has been
            // saved.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.container, fragment)
                .CommitNowAllowingStateLoss();
        }

        private void CheckToolbar(Fragment fragment)
        {
            // A fragment type not listed here throws, so every fragment shown through ShowFragment
            // or Init needs a case.
            toolbar.SetTitle(fragment switch
            {
                CalendarFragment => MeltaRo.Resource.String.calendar,
                TimelineFragment => MeltaRo.Resource.String.timeline,
                ExportFragment => MeltaRo.Resource.String.export,
                AttachmentsFragment => MeltaRo.Resource.String.attachments,
                MapFragment => MeltaRo.Resource.String.map,
                SearchFragment => MeltaRo.Resource.String.search,
                TagOverviewFragment => MeltaRo.Resource.String.tags,
                _ => throw new ArgumentOutOfRangeException(nameof(fragment))
            });
            // The menu is cleared first so items from the previous fragment don't remain.
            // Fragments matched by none of the branches below are left with an empty menu.
            toolbar.Menu.Clear();

            // Both calendar hosts share one menu. New-entry shows only for CalendarFragment and
            // the calendar toggle only for TimelineFragment.
            if (fragment is ICalendarHost)
            {
                toolbar.InflateMenu(Resource.Menu.toolbar_calendar);
                toolbar.Menu.FindItem(Resource.Id.menu_new_entry).SetVisible(fragment is CalendarFragment);
                var calItem = toolbar.Menu.FindItem(Resource.Id.menu_toggle_calendar);
                calItem.SetVisible(fragment is TimelineFragment);
                calItem.SetIcon(Settings.ShowCalendar ? MeltaRo.Resource.Drawable.materialic_ic_baseline_calendar_today_24 : MeltaRo.Resource.Drawable.materialic_outline_calendar_today_24);
                SetSyncStatus();
            }
            else if (fragment is TagOverviewFragment)
            {
                toolbar.InflateMenu(Resource.Menu.tags);
            }
            else if (fragment is SearchFragment sf)
            {
                toolbar.InflateMenu(Resource.Menu.search);
                sf.SetupToolbar(toolbar.Menu.FindItem(Resource.Id.menu_search));
            }
        }

        /// <summary>
        /// The plain sync icon is shown while IsSynced runs. Afterwards it becomes synced,
        /// unsynced, or stays plain for Unknown. The null-conditional calls cover menus without a
        /// sync item, including one swapped in during the await.
        /// </summary>
        public async void SetSyncStatus()
        {
            if (toolbar.Menu == null || IsDestroyed)
                return;

            toolbar.Menu.FindItem(Resource.Id.menu_sync)?.SetIcon(Resource.Drawable.ic_sync);

            var status = await SyncManager.IsSynced(false);
            toolbar.Menu.FindItem(Resource.Id.menu_sync)?.SetIcon(status switch
            {
                SyncStatus.Synced => Resource.Drawable.ic_sync_synced,
                SyncStatus.Unknown => Resource.Drawable.ic_sync,
                _ => Resource.Drawable.ic_sync_unsynced
            });
        }

        /// <summary>
        /// The day used for the last today-highlight. OnResume compares it with the current date to
        /// redraw both days after midnight has passed.
        /// </summary>
        private DateTime todayDate = DateTime.Today;

        /// <summary>
        /// The checked drawer item is set to match whichever of the two views was chosen.
        /// </summary>
        public void LoadDefaultView()
        {
            var isCalendar = Settings.DefaultView == ViewType.Calendar;
            ShowFragment(isCalendar ? new CalendarFragment() : new TimelineFragment());
            navigationView.SetCheckedItem(isCalendar ? Resource.Id.nav_calendar : Resource.Id.nav_timeline);
        }

        /// <summary>
        /// Settings, About, Upgrade and On-this-day open activities. Timeline and Calendar also
        /// save the choice as the default view, and the other items swap fragments. The drawer
        /// closes in every case.
        /// </summary>
        private void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            if (CurrentFocus != null)
            {
                Tools.HideKeyboard(this);
            }

            if (e.MenuItem.ItemId == Resource.Id.nav_settings)
            {
                StartActivity(new Intent(this, typeof(SettingsActivity)));
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_about)
            {
                StartActivity(new Intent(this, typeof(AboutActivity)).PutExtra("elevation", App.StatusBarElevation));
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_upgrade)
            {
                StartActivity(new Intent(this, typeof(IapActivity)));
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_timeline)
            {
                Settings.DefaultView = ViewType.Timeline;
                LoadDefaultView();
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_calendar)
            {
                Settings.DefaultView = ViewType.Calendar;
                LoadDefaultView();
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_map)
            {
                ShowFragment(new MapFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_attachments)
            {
                ShowFragment(new AttachmentsFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_search)
            {
                ShowFragment(new SearchFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_tags)
            {
                ShowFragment(new TagOverviewFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_export)
            {
                ShowFragment(new ExportFragment());
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_on_this_day)
            {
                // The date is passed as Ticks, not Android milliseconds.
                StartActivity(new Intent(this, typeof(EntryListActivity)).PutExtra("onThisDayDate", DateTime.Today.Ticks));
            }
            else if (e.MenuItem.ItemId == Resource.Id.nav_deshare)
            {
                navigationView.Menu.FindItem(Resource.Id.nav_deshare).SetVisible(false);
                Helper.CrossPlatformLinkClicked();
            }

            drawerLayout.Close();
        }

        protected override void OnStop()
        {
            // The sync feedback UI is detached while stopped and reattached in OnStart.
            SyncManager.SyncFeedbackHost?.SetUI(null);
            base.OnStop();
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (SettingChanged)
            {
                SettingChanged = false;
                Recreate();
            }
            else SyncManager.SyncFeedbackHost?.SetUI(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The upgrade item is hidden once the app is bought.
            navigationView.Menu.FindItem(Resource.Id.nav_upgrade).SetVisible(!Settings.IsAppBought);

            var remaining = navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.tvTrialRemaining);
            // The trial text shows only when the app is not bought and still in its trial. The
            // text is filled in only when visible.
            remaining.Visibility = (!Settings.IsAppBought && App.InTrialPhase).SetVisible();

            if (remaining.Visibility == ViewStates.Visible)
            {
                remaining.Text = App.GetTrialDaysRemainingText();
            }

            if (CurrentFragment is ICalendarHost calFrag)
            {
                SetSyncStatus();

                // Days queued in DatabaseHelper.DaysToReload are redrawn one by one, then the
                // queue is cleared. CheckNags runs only when something was queued.
                if (DatabaseHelper.DaysToReload.Count > 0)
                {
                    Helper.CheckNags();

                    foreach (var timestamp in DatabaseHelper.DaysToReload)
                    {
                        calFrag.UpdateDate(timestamp);
                    }

                    DatabaseHelper.DaysToReload.Clear();
                }

                // If the date changed while away, both the old and the new today are redrawn. For
                // example, leaving at 23:50 and resuming at 00:05 updates yesterday and today.
                if (todayDate != DateTime.Today)
                {
                    calFrag.UpdateDate(todayDate);
                    todayDate = DateTime.Today;
                    calFrag.UpdateDate(todayDate);
                }
            }
        }

        public override void OnBackPressed()
        {
            // Back first closes an open drawer. Any screen other than a calendar host returns to
            // the default view, and only a calendar host lets back leave the activity.
            if (drawerLayout.IsOpen)
            {
                drawerLayout.Close();
            }
            else if (!(CurrentFragment is ICalendarHost))
            {
                LoadDefaultView();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// MainActivity, with its reuse flags, becomes the root of the built back stack.
        /// </summary>
        public static TaskStackBuilder GetStackBuilder(Context ctx) => TaskStackBuilder.Create(ctx).AddNextIntent(GetIntent(ctx));
    }
}
