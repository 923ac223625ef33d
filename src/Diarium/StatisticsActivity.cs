/*
 * Shows diary statistics as a two-line list under a toolbar. OnCreate reads the figures once from
 * DatabaseHelper.GetStatistics, turns each one into a row map of label and value, and hands the
 * rows to a SimpleAdapter. Nothing refreshes them while the screen stays open.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.AppBar;
using MeltaRo;
using System;
using System.Collections.Generic;
using System.Text;

namespace Diarium
{
    /// <summary>
    /// The activity handles orientation, screen size and keyboard changes itself instead of being
    /// restarted, so OnCreate and its database query do not run again on rotation.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard)]
    public class StatisticsActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.listview);
            var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            // The toolbar's navigation button acts like the system back action.
            toolbar.NavigationClick += (s, e) => OnBackPressed();
            (toolbar.Parent as AppBarLayout).SetBackgroundColor(Helper.GetToolbarColor(this));

            var listView = FindViewById<ListView>(Resource.Id.list);
            var stats = DatabaseHelper.GetStatistics();
            // Java list and map types are used because SimpleAdapter takes a Java List of Maps. In
            // each row, key "1" holds the localized label and key "2" holds the raw value, and
            // rows appear in the order listed here.
            var dataset = new JavaList<IDictionary<string, object>>()
            {
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_database_size) },
                                                     { "2", stats.DatabaseSize } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_num_entries) },
                                                     { "2", stats.AmountEntries } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_num_media_total) },
                                                     { "2", stats.AmountMediaTotal } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_num_media_photos) },
                                                     { "2", stats.AmountMediaImage } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_num_media_videos) },
                                                     { "2", stats.AmountMediaVideo } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_num_media_audios) },
                                                     { "2", stats.AmountMediaAudio } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_avg_rating) },
                                                     { "2", stats.AverageRating } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_words_total) },
                                                     { "2", stats.WordsTotal } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_min_words_per_entry) },
                                                     { "2", stats.MinWordsPerEntry } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_max_words_per_entry) },
                                                     { "2", stats.MaxWordsPerEntry } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_avg_words_per_entry) },
                                                     { "2", stats.AverageWordsPerEntry } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_most_used_tag) },
                                                     { "2", stats.MostUsedTag } },
                new JavaDictionary<string, object> { { "1", Tools.GetString(Resource.String.stat_most_tagged_person) },
                                                     { "2", stats.MostTaggedPerson } },
            };

            // The key array and the id array pair up by index, so "1" fills Text1 and "2" fills
            // Text2 of item_two_line. SimpleAdapter shows each value through its string form, so
            // values that are not strings appear in their default string form.
            listView.Adapter = new SimpleAdapter(this, dataset, Resource.Layout.item_two_line,
                                                 new string[] { "1", "2" },
                                                 new int[] { Android.Resource.Id.Text1, Android.Resource.Id.Text2 });
        }
    }
}
