/*
 * Drives the app through the device console, which runs as a separate process. Each test writes
 * its inputs to a script, runs the console on a private data folder, and checks the printed
 * screens. Some tests also check the files and the SQLite database a run leaves behind. Run and
 * RunOn start the process and fail the test on a timeout, on any standard-error text, or on a
 * crash or error line in the output. Screen cuts the output at each input, so a test picks the
 * screen after its n-th input by counting its own script. A later run without the fresh flag sees
 * the state the earlier run left in the same folder.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Tests
{
    /// <summary>The jobs as a user runs them: the device console starts the app and takes the user's input.</summary>
    [Collection("device")]
    public class DeviceTests
    {
        /// <summary>
        /// Each test gets its own folder under the temp directory, because xUnit creates a new
        /// class instance for every test. A test's scripts and generated files sit beside that
        /// folder and share its name as a prefix.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "device-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>Runs the device console on this test's data folder with the lines as input; returns what it printed.</summary>
        private string Run(bool fresh, params string[] lines) => RunOn(data, null, fresh, lines);

        /// <summary>Runs the device console on a data folder; with a cloud folder, the device's cloud is that one.</summary>
        private string RunOn(string folder, string cloud, bool fresh, params string[] lines)
        {
            // The script name is unique per run, so a test that starts the console several times
            // never reuses a script. The script sits next to the data folder, not inside it.
            var script = data + "-" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllLines(script, lines);
            // Device.dll and the working directory both come from the test output folder, so the
            // console assembly is expected there.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Device.dll"));
            // ArgumentList passes each entry as one argument, so a temp path with spaces still
            // arrives whole.
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(folder);
            if (cloud != null)
            {
                start.ArgumentList.Add("--cloud");
                start.ArgumentList.Add(cloud);
            }
            // The flag is added only when fresh is true. J1 shows what it changes: its fresh run
            // opens the onboarding dialog, while a later run on the same folder shows the
            // what's-new dialog instead.
            if (fresh)
            {
                start.ArgumentList.Add("--fresh");
            }
            // The script path is always the last argument, after any options.
            start.ArgumentList.Add(script);
            using var device = Process.Start(start);
            // Both streams are read asynchronously before the wait, so the console can never stall
            // on a full pipe while the test is waiting for it to exit.
            var errors = device.StandardError.ReadToEndAsync();
            var printed = device.StandardOutput.ReadToEndAsync();
            // Each run gets two minutes. On a timeout the whole process tree is killed, which ends
            // both streams, so printed.Result can complete and go into the failure message.
            if (!device.WaitForExit(120000))
            {
                device.Kill(true);
                Assert.Fail("the device did not finish:\n" + printed.Result);
            }
            var output = printed.Result;
            // Every run must leave standard error empty and print no "crash:" text and no line
            // starting with "! ". Every test gets these checks without asserting them itself.
            Assert.Equal(string.Empty, errors.Result);
            Assert.DoesNotContain("crash:", output);
            Assert.DoesNotContain("\n! ", output);
            return output;
        }

        /// <summary>The screen printed after the n-th input line (0: the first screen).</summary>
        private static string Screen(string output, int n) => Regex.Split(output, @"^> .*$", RegexOptions.Multiline)[n];

        [Fact]
        public void J1_StartShowsTheViewOnboardingTrialAndSchedulesTheBackgroundJob()
        {
            // Input 1 opens the theme field, 2 picks its first item, 3 confirms the dialog, 4
            // opens the drawer and 5 opens Settings. The screen numbers below count these inputs.
            var output = Run(true, "tap dialog_onboarding_theme_picker_et", "item 0", "button positive", "nav", "tap nav_settings");
            var first = Screen(output, 0);
            Assert.Contains("== MainActivity ==", first);
            Assert.Contains("MaterialToolbar#toolbar", first);
            Assert.Contains("RecyclerView#recyclerView", first);
            // The sample entry of the first start is on the first screen.
            Assert.Contains("TextView#eventText \"Welcome to Diarium", first);
            Assert.Contains("-- dialog \"Customise\" --", first);
            Assert.Contains("scheduled job 123: Diarium.PeriodicTask every 30 min", first);
            // The dialog's theme is the stored one, and the one picked there is what Settings shows.
            Assert.Contains("MaterialAutoCompleteTextView#dialog_onboarding_theme_picker_et \"System default\"", first);
            // Screen 5 is Settings. Its theme summary is the one chosen in the dialog, not the
            // "System default" the dialog first showed.
            Assert.Matches(@"""Theme""\s+TextView#android:summary ""Light""", Screen(output, 5));
            // Nothing was bought, so the drawer counts down the trial.
            var drawer = Screen(output, 4);
            Assert.Contains("\"Trial version: 6 days left\"", drawer);
            Assert.Contains("nav_calendar: Calendar", drawer);

            // The second run starts on the folder the first run left, and its first screen shows a
            // different dialog.
            var second = Screen(Run(false), 0);
            Assert.Contains("-- dialog \"What's new in version 1.0?\" --", second);
            Assert.DoesNotContain("Customise", second);
        }

        [Fact]
        public void J1_EachDrawerItemOpensItsViewOrScreen()
        {
            // Each tuple holds the drawer item, a text its target must print, and whether the
            // target is a separate screen left with "back". Items without back stay on their view,
            // and the next "nav" opens the drawer from there.
            var items = new[]
            {
                ("nav_calendar", "title \"Calendar\"", false), ("nav_map", "MapView", false), ("nav_attachments", "title \"Attachments\"", false),
                ("nav_search", "RecyclerView#resultList", true), ("nav_tags", "TabLayout#tab_layout", false), ("nav_export", "title \"Export\"", false),
                ("nav_on_this_day", "== EntryListActivity ==", true), ("nav_settings", "== SettingsActivity ==", true),
                ("nav_upgrade", "== IapActivity ==", true), ("nav_about", "== AboutActivity ==", true), ("nav_timeline", "FloatingActionButton#fab", false),
            };
            // After the dialog input, each item adds "nav" and its tap, plus "back" when Item3 is
            // true.
            var lines = new[] { "button positive" }.Concat(items.SelectMany(i => i.Item3 ? new[] { "nav", "tap " + i.Item1, "back" } : new[] { "nav", "tap " + i.Item1 })).ToArray();
            var output = Run(true, lines);
            // Counts inputs: 1 after the dialog. Each item adds 2 to reach its tap's screen, so
            // the calendar is screen 3. A back adds 1 more, and that screen must be the main view
            // again.
            int line = 1;
            foreach (var (item, shows, back) in items)
            {
                line += 2;
                Assert.Contains(shows, Screen(output, line));
                if (back)
                {
                    line++;
                    Assert.Contains("== MainActivity ==", Screen(output, line));
                }
            }
        }

        [Fact]
        public void J3_CalendarShowsTheEntryDayAndATapOpensItsEntry()
        {
            // A day three days off that stays in the current month. From the 4th on it goes back
            // (the 4th gives the 1st); up to the 3rd it goes forward (the 2nd gives the 5th). The
            // calendar shown after the editor therefore holds that day.
            var written = DateTime.Today.AddDays(DateTime.Today.Day > 3 ? -3 : 3);
            // Inputs: 1 dialog, 2 drawer, 3 calendar, 4 new entry, 5 date, 6 confirm, 7 text, 8
            // back to the calendar, 9 date picker, 10 a 2020 date, 11 confirm.
            var first = Run(true, "button positive", "nav", "tap nav_calendar", "tap menu_new_entry",
                "date " + written.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "button positive", "type detailsText Rain all day.", "back",
                "tap menu_calendar_date_picker", "date 2020-02-10", "button positive");
            // The day written on shows as a day with an entry once the editor is left.
            Assert.Contains("TextView#DayText \"" + written.Day + "\" (selected)", Screen(first, 8));
            // On screen 3, before the entry is written, that day isn't marked, so the mark on
            // screen 8 comes from the new entry.
            Assert.DoesNotContain("TextView#DayText \"" + written.Day + "\" (selected)", Screen(first, 3));
            // Jumping to a date shows its month.
            Assert.Matches(@"TextView ""\w+ 2020""", Screen(first, 11));
            // Screen 3 is the calendar of the fresh folder, where only the sample entry exists.
            var calendar = Screen(first, 3);
            // The day of the first start's sample entry shows its picture.
            var day = DateTime.Today.Day.ToString(CultureInfo.InvariantCulture);
            // Each match is one day cell. Group 1 is the picture if the cell has one, group 2 is
            // the day number and group 3 is the selected mark.
            var cells = Regex.Matches(calendar, @"ImageView#PreviewImg( \(picture \d+x\d+\))?\s+TextView#DayText ""(\d+)""( \(selected\))?").Cast<Match>().ToList();
            var withPicture = cells.Where(c => c.Groups[1].Success).ToList();
            // Exactly one cell has a picture, it carries today's number, and the selected cells
            // are exactly the cells with a picture.
            Assert.Single(withPicture);
            Assert.Equal(day, withPicture[0].Groups[2].Value);
            Assert.Equal(withPicture, cells.Where(c => c.Groups[3].Success));
            // The grid can show the same number in more than one cell, so the tap must say which
            // of them to hit. occurrence is the 1-based position of the pictured cell among cells
            // with today's number. For example, it is 2 when another cell with that number comes
            // first.
            int occurrence = cells.Where(c => c.Groups[2].Value == day).ToList().IndexOf(withPicture[0]) + 1;

            // The second run reuses the folder. Input 4 taps the cell as "DayText#occurrence=day",
            // and screen 4 must be the sample entry's details.
            var output = Run(false, "button positive", "nav", "tap nav_calendar", "tap DayText#" + occurrence + "=" + day);
            var details = Screen(output, 4);
            Assert.Contains("== DetailsActivity ==", details);
            Assert.Contains("Welcome to Diarium", details);
        }

        [Fact]
        public void J4_TimelineNewEntryButtonAsksForTheDayAndTheListShowsTheNewEntry()
        {
            // Inputs: 1 dialog, 2 new-entry button, 3 date, 4 confirm, 5 text, 6 back, 7 and 8
            // hide and show the calendar, 9 swipe the month pager right. Screen 2 is the date
            // picker and screen 4 the editor.
            var day = DateTime.Today.AddDays(-3);
            var output = Run(true, "button positive", "tap fab", "date " + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "button positive",
                "type detailsText Walked to the lake today.", "back", "tap menu_toggle_calendar", "tap menu_toggle_calendar", "swipe monthAdapter right");
            Assert.Contains("date picker: ", Screen(output, 2));
            Assert.Contains("== DetailsActivity ==", Screen(output, 4));
            // Screen 6 is the timeline back from the editor, with the new entry and the month
            // calendar. Screen 7 has the calendar hidden, and screen 8 shows it again.
            var timeline = Screen(output, 6);
            Assert.Contains("== MainActivity ==", timeline);
            Assert.Contains("TextView#eventText \"Walked to the lake today.\"", timeline);
            Assert.Contains("LinearLayout#monthCalendarWrapper", timeline);
            Assert.DoesNotContain("monthCalendarWrapper", Screen(output, 7));
            Assert.Contains("LinearLayout#monthCalendarWrapper", Screen(output, 8));
            // The month pager goes back a month, and the toolbar names it.
            var previous = DateTime.Today.AddMonths(-1);
            // The title is checked by its parts, month name and year, so its exact format doesn't
            // matter. AddMonths(-1) in January gives December of the year before, and the year
            // check covers that.
            var title = Regex.Match(Screen(output, 9), @"MaterialToolbar#toolbar title ""([^""]*)""").Groups[1].Value;
            Assert.Contains(previous.ToString("MMMM", CultureInfo.InvariantCulture), title);
            Assert.Contains(previous.Year.ToString(CultureInfo.InvariantCulture), title);
        }

        /// <summary>The lines that open a new entry on a day from the timeline.</summary>
        private static string[] NewEntry(int daysAgo) =>
            new[] { "tap fab", "date " + DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "button positive" };

        /// <summary>
        /// Reads the database the finished run left in the data folder's Documents folder. It
        /// returns the Text of an entry containing like; % and _ inside like act as LIKE wildcards.
        /// </summary>
        private string StoredText(string like)
        {
            using var db = new SQLite.SQLiteConnection(Path.Combine(data, "Documents", "diary.db"));
            return db.ExecuteScalar<string>("select Text from Entries where Text like ?", "%" + like + "%");
        }

        [Fact]
        public void J18_TwoDevicesSignInToOneCloudUploadDownloadAndMergeTheirEntries()
        {
            // The sync's timestamps count a change within 2 seconds of a sync as the synced state.
            const string Settled = "wait 2500";
            // Device A's inputs: 1 dialog, 2 sync, 3 choose the cloud, 4 sign in, 5 wait, 6-8 new
            // entry, 9 text, 10 back, 11 sync, 12 wait, 13-15 Settings' next tab, 16-17 automatic
            // sync set to its first choice, 18 back, 19-21 another new entry, 22 text, 23 back.
            var a = Run(true, new[] { "button positive", "tap menu_sync", "tap choose_cloud_dropbox", "signin", Settled }.Concat(NewEntry(3))
                .Concat(new[] { "type detailsText Lake (A)", "back", "tap menu_sync", Settled, "nav", "tap nav_settings", "swipe pager left", "tap android:title=Automatic sync", "item 0", "back" })
                .Concat(NewEntry(4)).Concat(new[] { "type detailsText Apples (A)", "back" }).ToArray());
            // On screen 3, choosing the cloud hands its sign-in page to another app. Screen 4,
            // after sign-in, shows the first upload and the synced icon. Screen 10, back from the
            // new entry, shows the unsynced icon.
            Assert.Contains("sent to another app: Intent { act=android.intent.action.VIEW dat=https://www.dropbox.com/oauth2/authorize?", Screen(a, 3));
            Assert.Contains("toast: The diary was uploaded to the cloud.", Screen(a, 4));
            Assert.Contains("Button#menu_sync \"Sync\" (@drawable/ic_sync_synced)", Screen(a, 4));
            Assert.Contains("(@drawable/ic_sync_unsynced)", Screen(a, 10));
            // Without a cloud argument, the console keeps its cloud in the data folder's cloud
            // subfolder, as these checks show. The upload left one database file and exactly one
            // media file there.
            var cloud = Path.Combine(data, "cloud");
            Assert.True(File.Exists(Path.Combine(cloud, "dropbox", "v4_database")));
            Assert.Single(Directory.GetFiles(Path.Combine(cloud, "dropbox", "v4_Media")));

            // A second device whose cloud is the first one's.
            var b = RunOn(data + "-b", cloud, true, new[] { "button positive", "tap menu_sync", "tap choose_cloud_dropbox", "signin", Settled }.Concat(NewEntry(5))
                .Concat(new[] { "type detailsText Rain (B)", "back", "tap menu_sync" }).ToArray());
            // Device B's inputs: 1 dialog, 2-4 sync, choose and sign in, 5 wait, 6-8 new entry, 9
            // text, 10 back, 11 sync. Its first sync downloads A's lake entry, but not the apples
            // entry A never uploaded. Input 11 uploads B's rain entry.
            Assert.Contains("toast: The diary was downloaded from the cloud.", Screen(b, 4));
            Assert.Contains("TextView#eventText \"Lake (A)\"", Screen(b, 4));
            Assert.DoesNotContain("Apples (A)", b);
            Assert.Contains("toast: The diary was uploaded to the cloud.", Screen(b, 11));

            // A's automatic sync is off, so Apples stayed unsynced when it left: both sides changed, so A's sync
            // merges, keeping its entry and taking B's.
            System.Threading.Thread.Sleep(2500);
            // The sleep before this run puts A's sync more than two seconds after B's upload. A's
            // inputs are the dialog and a sync, and screen 2 shows the download with entries from
            // both devices.
            var merged = Screen(Run(false, "button positive", "tap menu_sync"), 2);
            Assert.Contains("toast: The diary was downloaded from the cloud.", merged);
            Assert.Contains("TextView#eventText \"Apples (A)\"", merged);
            Assert.Contains("TextView#eventText \"Rain (B)\"", merged);
        }

        [Fact]
        public void J5_FormattingButtonsStyleWhatIsTypedAndTheSelection()
        {
            // Inputs: 1 dialog, 2-4 new entry, 5 heading, 6 text, 7 bold on, 8 text, 9 bold off,
            // 10 italic on, 11 text, 12 select characters 0 to 5, 13 underline, 14 back, 15-17 new
            // entry, 18-22 the list. The double space after detailsText makes the typed text start
            // with a space.
            var output = Run(true, new[] { "button positive" }.Concat(NewEntry(2)).Concat(new[]
            {
                "type heading Walk", "type detailsText Plain", "tap bold", "type detailsText  Bb", "tap bold", "tap italic", "type detailsText  Ii",
                "select detailsText 0 5", "tap underline", "back",
            }).Concat(NewEntry(3)).Concat(new[]
            {
                // A numbered list gets its second item from the Enter key; the entry is saved when the user leaves.
                "type detailsText First item", "tap list", "tap numberedlist", "enter detailsText", "type detailsText Second item",
            }).ToArray());
            // Screen 13 shows the underline button checked for the selection. Screen 14, the
            // timeline, joins heading and text with a newline.
            Assert.Contains("MaterialButton#underline [x]", Screen(output, 13));
            Assert.Contains("TextView#eventText \"Walk\\nPlain Bb Ii\"", Screen(output, 14));
            // Characters 0 to 5 are "Plain", so only that word is underlined. Each bold or italic
            // run holds exactly what was typed while it was on, leading space included.
            Assert.Equal("<p><u>Plain<strong></strong></u><strong> Bb</strong><em> Ii</em></p>", StoredText("Plain"));
            // The second entry, still open when the script ends, is stored with both list items.
            Assert.Equal("<ol><li>First item</li><li>Second item</li></ol>", StoredText("First item"));
        }

        [Fact]
        public void J6_NewTextTrackerANumberValueThatMustParseAndARating()
        {
            // Inputs: 1 dialog, 2-4 new entry, 5-10 make the Mood tracker and pick item 1 as its
            // type, 11-14 make the Steps tracker, 15-20 fill Steps, 21-24 fill Mood, 25 add a
            // rating, 26 slide it to 4.
            var output = Run(true, new[] { "button positive" }.Concat(NewEntry(2)).Concat(new[]
            {
                "tap addTagButton", "tap -1", "type dialog_tag_value_tv Mood", "tap dialog_tag_value_type_et", "item 1", "button positive",
                "tap addTagButton", "tap -1", "type dialog_tag_value_tv Steps", "button positive",
                "tap addTagButton", "tap 3", "type add_tracker_value 1..2", "select add_tracker_value 0 end", "type add_tracker_value 1.5", "button positive",
                "tap addTagButton", "tap 2", "type add_tracker_value good", "button positive", "tap addRatingButton", "slide add_rating_slider 4",
            }).ToArray());
            // Screen 8 lists the type choices, with Text as item 1. On screen 17 Add is disabled
            // while the value is "1..2", which doesn't parse as a number. Screen 20 shows the
            // accepted 1.5.
            Assert.Contains("item 1: Text", Screen(output, 8));
            Assert.Contains("[positive: Add (disabled)]", Screen(output, 17));
            Assert.Contains("TextView#Text1 \"Steps: 1.5\"", Screen(output, 20));
            var rated = Screen(output, 26);
            Assert.Contains("TextView#Text1 \"Mood: good\"", rated);
            // A rating of 4 shows exactly four star icons.
            Assert.Equal(4, Regex.Matches(rated, @"displayRating\d \(@drawable/round_star_24\)").Count);
        }

        [Fact]
        public void J8_LocationsGetThePlaceNameAndTheMapShowsAClusterAndASingleEntryThatItsMarkersOpen()
        {
            // The places file goes into the data folder before the run and lists two places with
            // coordinates. The checks below show each location resolving to the place near it:
            // 47.07 15.44 to Graz and 48.2 16.37 to Vienna.
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "places.json"), @"[{""featureName"": ""Hauptplatz"", ""locality"": ""Graz"", ""latitude"": 47.0707, ""longitude"": 15.4382},
                {""featureName"": ""Stephansplatz"", ""locality"": ""Vienna"", ""countryName"": ""Austria"", ""latitude"": 48.2085, ""longitude"": 16.3731}]");
            // The location permission is asked for once.
            string[] Located(int daysAgo, string text, string where) => NewEntry(daysAgo).Concat(new[] { "type detailsText " + text, "location " + where, "tap addLocationButton" }).Concat(daysAgo == 1 ? new[] { "grant yes" } : new string[0]).Concat(new[] { "back" }).ToArray();
            // Located(1) takes 8 inputs because of the permission answer, and the later calls take
            // 7 each. Inputs 2-9 write Lake, 10-16 Shore and 17-23 Far. Then come 24 drawer, 25
            // map, 26 marker 1, 27 back, 28 marker 2.
            var lines = new[] { "button positive" }.Concat(Located(1, "Lake", "47.07 15.44")).Concat(Located(2, "Shore", "47.0701 15.4401")).Concat(Located(3, "Far", "48.2 16.37"))
                .Concat(new[] { "nav", "tap nav_map", "marker 1", "back", "marker 2" }).ToArray();
            var output = Run(false, lines);
            // Screen 8 follows the permission grant. Screen 22 follows the third location tap,
            // which needs no grant.
            Assert.Contains("TextView#locationText \"Graz\"", Screen(output, 8));
            Assert.Contains("TextView#locationText \"Vienna\"", Screen(output, 22));
            // Lake and Shore lie 0.0001 degrees apart, so they merge into marker 1 with a count of
            // 2, while Far stays its own marker. Marker 1 opens the list of both entries on screen
            // 26; marker 2 opens the single entry on screen 28.
            var map = Screen(output, 25);
            Assert.Contains("marker 1 at 47.07,15.44 \"2\"", map);
            Assert.Contains("marker 2 at 48.2,16.37 \"1\"", map);
            Assert.Contains("RichTextView#detailsText \"Far\"", Screen(output, 28));
            var list = Screen(output, 26);
            Assert.Contains("== EntryListActivity ==", list);
            Assert.Contains("\"Lake\"", list);
            Assert.Contains("\"Shore\"", list);
        }

        [Fact]
        public void J10_FeedsConnectShowTheDaysEventsAndDisconnectARefusedSignInStaysOff()
        {
            // All feed records fall on this day, three days back, so only a new entry on that day
            // can show them.
            var day = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Writes one feed's records as feeds/<service>/<name>.json in the data folder before
            // the run.
            void Records(string service, string name, string json)
            {
                Directory.CreateDirectory(Path.Combine(data, "feeds", service));
                File.WriteAllText(Path.Combine(data, "feeds", service, name + ".json"), json);
            }
            Records("strava", "activities", $@"[{{""id"": 7, ""name"": ""Morning run"", ""distance"": 8200, ""start_date"": ""{day}T06:10:00Z"", ""start_date_local"": ""{day}T06:10:00Z"", ""map"": {{}}}}]");
            Records("fitbit", "days", $@"[{{""date"": ""{day}"", ""steps"": 9120}}]");
            // The sleep record spans 00:10 to 06:40, which is 6 h 30 min, but reports 370 minutes
            // asleep. The check expects 6 h 10 min, so the shown length comes from minutesAsleep.
            Records("fitbit", "sleep", $@"[{{""logId"": 9, ""dateOfSleep"": ""{day}"", ""startTime"": ""{day}T00:10:00"", ""endTime"": ""{day}T06:40:00"", ""minutesAsleep"": 370}}]");
            // Feeds opens Settings, moves three tabs on, runs its inputs and goes back, which
            // makes 5 + n + 1 inputs. Open opens the day's entry, waits 500 ms for the feeds and
            // goes back, which makes 5.
            string[] Feeds(params string[] lines) => new[] { "nav", "tap nav_settings", "swipe pager left", "swipe pager left", "swipe pager left" }.Concat(lines).Concat(new[] { "back" }).ToArray();
            string[] Open(int daysAgo) => NewEntry(daysAgo).Concat(new[] { "wait 500", "back" }).ToArray();
            // Inputs: 1 dialog, 2-14 the first Feeds call (inputs 7-13 sign in to two feeds,
            // scroll, and refuse the third's sign-in), 15-19 day 3, 20-24 day 5, 25-31 Feeds
            // switching the first feed off at input 30, 32-36 day 3 again.
            var output = Run(false, new[] { "button positive" }
                .Concat(Feeds("tap android:title=Strava", "signin", "scroll android:list 5", "tap android:title=Fitbit", "signin", "tap android:title=GitHub", "signin refuse"))
                .Concat(Open(3)).Concat(Open(5)).Concat(Feeds("tap android:title=Strava")).Concat(Open(3)).ToArray());
            // A feed counts as on when its title is followed by a checked switch.
            bool On(string screen, string feed) => Regex.IsMatch(screen, "\"" + feed + "\"\\s+LinearLayout#android:widget_frame\\s+SwitchCompat#\\d+ \\[x\\]");
            var signedIn = Screen(output, 13);
            Assert.True(On(signedIn, "Strava") && On(signedIn, "Fitbit"));
            Assert.False(On(signedIn, "GitHub"));
            // Screen 18, after the wait on day 3, shows the run, the steps with a thousands comma,
            // and the sleep times in 12-hour form. \s lets any space character stand before AM.
            var withRecords = Screen(output, 18);
            Assert.Contains("TextView#Text1 \"Morning run (", withRecords);
            Assert.Contains("TextView#Text1 \"9,120 steps\"", withRecords);
            Assert.Matches(@"TextView#Text1 ""Sleep: 12:10\sAM - 6:40\sAM \(6 h 10 min\)""", withRecords);
            // Screen 23 is the day-5 entry, which has no record in the steps-and-sleep feed.
            Assert.DoesNotContain("@drawable/fitbit", Screen(output, 23));
            // The first feed is off after input 30. Screen 35, day 3 again, drops its record but
            // keeps the steps.
            Assert.False(On(Screen(output, 30), "Strava"));
            var disconnected = Screen(output, 35);
            Assert.DoesNotContain("@drawable/strava", disconnected);
            Assert.Contains("TextView#Text1 \"9,120 steps\"", disconnected);
        }

        [Fact]
        public void J11_SearchFilterByRatingAndTags()
        {
            var output = Run(true, new[] { "button positive" }.Concat(NewEntry(2)).Concat(new[]
            {
                "type detailsText Rainy walk", "back", "nav", "tap nav_search", "tap menu_search_show_filter",
                "tap dialog_search_rating_5_cb", "button positive", "tap menu_search_show_filter", "tap dialog_search_rating_5_cb", "tap list_item_tag_filterable_cb", "button positive",
            }).ToArray());
            // Inputs: 1 dialog, 2-4 new entry, 5 text, 6 back, 7-8 search, 9-11 the filter with
            // the rating-5 box toggled, 12-15 the filter again, toggling that box back and
            // toggling the tag box. Screen 11 keeps the new entry and drops the sample entry.
            // Screen 15 keeps only the sample entry, which carries the tag.
            var unrated = Screen(output, 11);
            Assert.Contains("Rainy walk", unrated);
            Assert.DoesNotContain("Welcome to Diarium", unrated);
            var tagged = Screen(output, 15);
            Assert.DoesNotContain("Rainy walk", tagged);
            Assert.Contains("Welcome to Diarium", tagged);
        }

        [Fact]
        public void J7_PickedImagesAreStoredScaledAndReencodedSaveToTheDeviceAndADragReordersThem()
        {
            // These files sit beside the data folder and carry its prefix.
            var picked = data + "-picked.jpg";
            var second = data + "-second.png";
            var saved = data + "-saved.jpg";
            // A 2400x1800 JPEG at quality 100, larger than the stored picture the checks expect.
            using (var image = new Image<Rgb24>(2400, 1800, new Rgb24(40, 120, 200)))
            {
                image.SaveAsJpeg(picked, new JpegEncoder { Quality = 100 });
            }
            new Image<Rgb24>(300, 200).SaveAsPng(second);
            var memo = data + "-memo.wav";
            // The audio is 100 zero bytes under a .wav name.
            File.WriteAllBytes(memo, new byte[100]);
            var big = data + "-big.mp4";
            using (var sparse = File.Create(big))
            {
                // SetLength makes a 301,000,000-byte file without writing its contents. The
                // console refuses it by size, as the toast on screen 24 shows.
                sparse.SetLength(301_000_000);
            }
            // Inputs: 1 dialog, 2-4 new entry on 2024-05-10, 5-7 add both pictures, 8 wait, 9 open
            // the picture, 10-11 save it to the device, 12 wait, 13 back, 14-15 two drags on the
            // media strip, 16 change the cover, 17-19 add the audio, 20 wait, 21 confirm, 22-24
            // add the video, 25 wait.
            var output = Run(true, "button positive", "tap fab", "date 2024-05-10", "button positive", "tap AddMediaButton", "tap addPhoto",
                "pick " + picked + " " + second, "wait 3000", "tap image", "tap save_to_device", "pick " + saved, "wait 1000", "back", "drag mediaList 0 1",
                "drag mediaList 1 1", "tap changeThumbnail", "tap addAudioButton", "tap addAudio", "pick " + memo, "wait 3000", "button positive",
                "tap AddMediaButton", "tap addVideo", "pick " + big, "wait 1000");
            // The large file is removed as soon as the run ends, before any assertion can fail.
            File.Delete(big);
            // Standard compression: the longest edge comes down to 2000 and the JPEG is written at quality 82.
            Assert.Contains("ImageView#image (picture 2000x1500)", Screen(output, 8));
            // A video too large to read is refused, and its progress dialog goes away.
            Assert.Contains("toast: " + Path.GetFileNameWithoutExtension(big) + " was not attached because it is larger than 300 MB.", Screen(output, 24));
            Assert.DoesNotContain("Converting video", Screen(output, 25));
            // The saved copy is the stored picture. Scaling 2400x1800 so the long edge is 2000 (a
            // factor of 5/6) gives 2000x1500, and its JPEG metadata must report quality 82.
            var info = Image.Identify(saved);
            Assert.Equal((2000, 1500, 82), (info.Width, info.Height, info.Metadata.GetJpegMetadata().Quality));
            // The media strip's new order is stored: the drag put the second picture first, and the first one is then made the
            // cover. Audio that can't be converted keeps its own format.
            using var db = new SQLite.SQLiteConnection(Path.Combine(data, "Documents", "diary.db"));
            // Media rows are matched by entry ids in ticks: every entry whose id falls within
            // 2024-05-10, ordered by Index. Both pictures come out as .jpg, so the PNG was
            // re-encoded, and the refused video has no row.
            Assert.Equal(new[] { picked, second, memo }.Select(f => Path.GetFileNameWithoutExtension(f) + (f == memo ? ".wav" : ".jpg")),
                db.QueryScalars<string>("select Name || FileEnding from Media where DiaryEntryId between ? and ? order by \"Index\"", new DateTime(2024, 5, 10).Ticks, new DateTime(2024, 5, 11).Ticks));
        }

        [Fact]
        public void J9_ADefaultTemplateFillsANewEntryAndIsInsertedAfterTyping()
        {
            // Inputs: 1 dialog, 2-4 new entry, 5 text, 6-7 start a new template, 8-9 rename it,
            // 10-11 its heading and text, 12 make it the default, 13 back, 14 confirm, 15-16 pick
            // the template, 17 back, 18-20 another new entry.
            var output = Run(true, new[] { "button positive" }.Concat(NewEntry(2)).Concat(new[]
            {
                "type detailsText Late.", "tap templates", "tap select_calendar_item_list_text=New template", "select nameBox 0 end", "type nameBox Morning",
                "type headingBox Wake", "type richTextView Slept well.", "tap defaultCheckbox", "back", "button positive",
                "tap templates", "tap select_calendar_item_list_text=Morning", "back",
            }).Concat(NewEntry(3)).ToArray());
            // Screen 15 lists the saved template. Screen 17, the timeline, shows the template's
            // heading, then the text typed before, then the template's text.
            Assert.Contains("TextView#select_calendar_item_list_text \"Morning\"", Screen(output, 15));
            Assert.Contains("TextView#eventText \"Wake\\nLate.\\nSlept well.\"", Screen(output, 17));
            // Screen 20 is the next new entry, filled from the default template without picking
            // it.
            var fresh = Screen(output, 20);
            Assert.Contains("EditText#heading \"Wake\"", fresh);
            Assert.Contains("RichTextView#detailsText \"Slept well.\"", fresh);
        }

        [Fact]
        public void J12_J14_TagOverviewCountsAndListsTaggedEntriesStatisticsCountEntriesAndWords()
        {
            // Inputs: 1 dialog, 2-4 new entry, 5 three words, 6 back, 7-8 tags, 9 open the tag, 10
            // back, 11-13 Settings' next tab, 14 statistics.
            var output = Run(true, new[] { "button positive" }.Concat(NewEntry(2)).Concat(new[]
            {
                "type detailsText One two three", "back", "nav", "tap nav_tags", "tap Text1=Diarium", "back",
                "nav", "tap nav_settings", "swipe pager left", "tap android:title=Statistics",
            }).ToArray());
            // Only the sample entry has this tag, so the count is 1 and the tag's list on screen 9
            // holds that entry.
            Assert.Matches(@"TextView#Text1 ""Diarium""\s+TextView#Text2 ""1""", Screen(output, 8));
            Assert.Contains("TextView#eventText \"Welcome to Diarium", Screen(output, 9));
            var statistics = Screen(output, 14);
            // The sample and the new entry make 2 entries, and the new entry's three words are the
            // fewest.
            Assert.Matches(@"""Entries""\s+TextView#Text2 ""2""", statistics);
            Assert.Matches(@"""Fewest words in an entry""\s+TextView#Text2 ""3""", statistics);
        }

        [Fact]
        public void J13_OnThisDayListsTheEntryOfThisDateInAnEarlierYear()
        {
            // The same date last year. Inputs: 1 dialog, 2-4 new entry on that date, 5 text, 6
            // back, 7-8 on this day. Screen 8 lists the earlier year's entry and not today's
            // sample entry.
            var yearAgo = DateTime.Today.AddYears(-1);
            var output = Run(true, "button positive", "tap fab", "date " + yearAgo.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "button positive",
                "type detailsText A year back", "back", "nav", "tap nav_on_this_day");
            var list = Screen(output, 8);
            Assert.Contains("== EntryListActivity ==", list);
            Assert.Contains("TextView#eventText \"A year back\"", list);
            Assert.DoesNotContain("Welcome to Diarium", list);
        }

        [Fact]
        public void J15_ExportARangeToTextAndHtmlWithATagFilterSaveShareAndCancel()
        {
            // The range runs from yesterday to today, so it takes in both yesterday's new entry
            // and today's sample entry.
            var day = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string text = data + "-export.zip", html = data + "-export.html";
            // Inputs 1-6 write the entry and 7-8 open export; 9-11 set the range. Inputs 12-17
            // pick format item 1 and save it to the zip path; 18-26 pick item 2 with the tag
            // filter and save it to the page path. Inputs 27-32 pick item 0 and share it, then go
            // back; 33-36 export again and cancel the save picker.
            var output = Run(true, new[] { "button positive" }.Concat(NewEntry(1)).Concat(new[]
            {
                "type detailsText Rainy walk", "back", "nav", "tap nav_export", "tap rangeTextView",
                "date " + day + " " + DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "button positive",
                "tap formatTextView", "item 1", "tap exportFab", "wait 500", "item 0", "pick " + text,
                "tap formatTextView", "item 2", "tap filterByTagsBox", "tap Text1", "tap 1", "tap exportFab", "wait 500", "item 0", "pick " + html,
                "tap formatTextView", "item 0", "tap exportFab", "wait 1500", "item 1", "back", "tap exportFab", "wait 1500", "item 0", "cancelpick",
            }).ToArray());
            // With the attachments, the text goes into a zip beside the sample entry's picture.
            using (var zip = System.IO.Compression.ZipFile.OpenRead(text))
            {
                // The zip holds one .txt file with both entries and the media under media/.
                var txt = new StreamReader(zip.Entries.Single(e => e.Name.EndsWith(".txt")).Open()).ReadToEnd();
                Assert.Contains("Rainy walk", txt);
                Assert.Contains("Welcome to Diarium", txt);
                Assert.Contains(zip.Entries, e => e.FullName.StartsWith("media/"));
            }
            // Only the tagged sample entry is on the page, with its picture inlined as base64 JPEG
            // data; the tag filter drops the untagged entry.
            var page = File.ReadAllText(html);
            Assert.Contains("Welcome to Diarium", page);
            Assert.Contains("<img src=\"data:image/jpeg;base64,", page);
            Assert.DoesNotContain("Rainy walk", page);
            // Screen 31 shares the item-0 export with the Word document MIME type. Screen 26
            // confirms the page was saved, and screen 36, after the cancelled pick, has no such
            // toast.
            Assert.Contains("android.intent.action.SEND typ=application/vnd.openxmlformats-officedocument.wordprocessingml.document", Screen(output, 31));
            Assert.Contains("toast: File saved", Screen(output, 26));
            Assert.DoesNotContain("File saved", Screen(output, 36));
        }

        [Fact]
        public void J16_ImportDayOneAndDaylioRefuseABrokenZipAndASourceWithoutImporter()
        {
            // One importer reads a zip with Journal.json and photos named by their md5; the other
            // reads a CSV, either alone or inside a zip. broken is plain text under a .zip name.
            string dayOne = data + "-dayone.zip", csv = data + "-daylio.csv", daylioZip = data + "-daylio.zip", broken = data + "-broken.zip";
            // A 64x48 PNG, stored in the zip under the md5 the first journal entry's photo names.
            var picture = new MemoryStream();
            new Image<Rgb24>(64, 48).SaveAsPng(picture);
            using (var zip = System.IO.Compression.ZipFile.Open(dayOne, System.IO.Compression.ZipArchiveMode.Create))
            {
                using (var json = new StreamWriter(zip.CreateEntry("Journal.json").Open()))
                {
                    json.Write(@"{""entries"": [{""creationDate"": ""2024-03-01T08:00:00Z"", ""text"": ""Hiked up the hill"", ""tags"": [""hike"", ""spring""],
                        ""location"": {""latitude"": 47.07, ""longitude"": 15.44}, ""photos"": [{""identifier"": ""A"", ""md5"": ""abc123""}]},
                        {""creationDate"": ""2024-03-02T19:30:00Z"", ""text"": ""Quiet evening"", ""tags"": [""home""]}]}");
                }
                // The entry stream is disposed at the end of the block, before the archive, so the
                // picture is written out whole.
                using var photo = zip.CreateEntry("photos/abc123.png").Open();
                photo.Write(picture.ToArray());
            }
            // One CSV row with title, note and two activities.
            const string rows = "full_date,date,weekday,time,mood,activities,note_title,note\n2024-04-01,April 1,Monday,8:00 PM,good,work | friends,Busy,Long day at work\n";
            File.WriteAllText(csv, rows);
            using (var zip = System.IO.Compression.ZipFile.Open(daylioZip, System.IO.Compression.ZipArchiveMode.Create))
            using (var entry = new StreamWriter(zip.CreateEntry("daylio_export.csv").Open()))
            {
                // The zip holds the same row with another date and mood, so the second CSV import
                // adds a separate entry.
                entry.Write(rows.Replace("2024-04-01", "2024-05-02").Replace("good", "awful"));
            }
            File.WriteAllText(broken, "PK not a zip");
            // Each import takes 6 inputs: drawer, Settings, next tab, the import item, the
            // importer's button, and the file.
            string[] Import(string button, string file) => new[] { "nav", "tap nav_settings", "swipe pager left", "tap android:title=Import from another app", "tap " + button, "pick " + file };
            // Inputs 2-7, 8-13, 14-19 and 20-25 are the four imports. Input 26 closes the error
            // dialog, and 27-29 hand the CSV zip to an importer for another source.
            var output = Run(true, new[] { "button positive" }.Concat(Import("day_one_btn", dayOne)).Concat(Import("daylio_btn", csv)).Concat(Import("daylio_btn", daylioZip))
                .Concat(Import("day_one_btn", broken)).Concat(new[] { "button negative", "tap android:title=Import from another app", "tap five_minute_journal_btn", "pick " + daylioZip }).ToArray());
            // Screen 7 holds both journal entries, the first with its tag and picture.
            var dayOneImported = Screen(output, 7);
            Assert.Contains("toast: 2 entries imported", dayOneImported);
            Assert.Matches(@"""Hiked up the hill""\s+RecyclerView#eventTagList\s+ImageView#Icon \(@drawable/tag\)\s+TextView#Text1 ""hike""[\s\S]*ImageView#eventMedia \(picture 64x48\)", dayOneImported);
            // On screen 13 the CSV title and note become two lines of one entry. On screen 19 the
            // zip's row adds a second copy of the note.
            Assert.Contains("TextView#eventText \"Busy\\nLong day at work\"", Screen(output, 13));
            var both = Screen(output, 19);
            Assert.Contains("toast: 1 entries imported", both);
            Assert.Equal(2, Regex.Matches(both, "Long day at work").Count);
            Assert.Contains("An error has occurred", Screen(output, 25));
            Assert.Contains("An error has occurred", Screen(output, 29));
            using var db = new SQLite.SQLiteConnection(Path.Combine(data, "Documents", "diary.db"));
            // The sample entry, two journal entries and two CSV entries make 5; the refused files
            // added nothing.
            Assert.Equal(5, db.ExecuteScalar<int>("select count(*) from Entries"));
            Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Entries where Latitude = 47.07 and Text like '%hill%'"));
        }

        [Fact]
        public void J17_BackUpShareRestoreRefuseANonDatabaseAndReset()
        {
            // backup receives a real backup; other is a text file offered for restoring.
            string backup = data + "-backup.diary", other = data + "-notes.txt";
            File.WriteAllText(other, "not a diary");
            // Data opens Settings' next tab and runs the inputs. It adds no back, so each call
            // ends on that tab.
            string[] Data(params string[] lines) => new[] { "nav", "tap nav_settings", "swipe pager left" }.Concat(lines).ToArray();
            // Inputs: 1 dialog, 2-11 back up to the file with item 0, then share with item 1 and
            // go back twice, 12-16 a new entry, 17-25 refuse the text file and then restore the
            // backup, 26-30 reset.
            var output = Run(true, new[] { "button positive" }.Concat(Data("tap android:title=Back up diary", "item 0", "pick " + backup, "tap android:title=Back up diary", "item 1", "back", "back"))
                .Concat(NewEntry(1)).Concat(new[] { "type detailsText Added after the backup", "back" })
                .Concat(Data("tap android:title=Restore diary", "button positive", "pick " + other, "tap android:title=Restore diary", "button positive", "pick " + backup))
                .Concat(Data("tap android:title=Reset diary", "button positive")).ToArray());
            // Screen 7 follows the save, screen 9 the share, and screen 16 shows the new entry on
            // the timeline.
            Assert.Contains("toast: Diary backed up", Screen(output, 7));
            Assert.Contains("android.intent.action.SEND typ=application/octet-stream", Screen(output, 9));
            Assert.Contains("\"Added after the backup\"", Screen(output, 16));
            Assert.Contains("toast: The diary could not be restored (file is not a database)", Screen(output, 22));
            // Screen 25 has the backup's state: the sample entry, without the entry written after
            // the backup.
            var restored = Screen(output, 25);
            Assert.Contains("toast: Diary restored", restored);
            Assert.Contains("Welcome to Diarium", restored);
            Assert.DoesNotContain("Added after the backup", restored);
            // Screen 30, after the reset, shows no entry at all.
            var reset = Screen(output, 30);
            Assert.Contains("toast: Diary reset", reset);
            Assert.DoesNotContain("eventText", reset);
        }

        [Fact]
        public void J19_SettingsOfEachTabAreKeptAfterARestartAndTakeEffect()
        {
            // Inputs: 1 dialog, 2-3 Settings, 4-5 font size item 8, 6-7 theme item 1, 8-9 two tabs
            // on, 10-11 reminder item 2, 12-14 time 21:30, 15 on this day, 16 next tab, 17 working
            // hours, 18 decline, 19 next tab, 20-21 first day item 1, 22 show time.
            var first = Run(true, "button positive", "nav", "tap nav_settings", "tap android:title=Font size", "item 8", "tap android:title=Theme", "item 1",
                "swipe pager left", "swipe pager left", "tap android:title=Daily reminder", "item 2", "tap android:title=Reminder time", "time 21:30", "button positive",
                "tap android:title=On this day", "swipe pager left", "tap android:title=Working hours", "button negative",
                "swipe pager left", "tap android:title=First day of the week", "item 1", "tap android:title=Show time of entries");
            // Working hours needs its app, which the device lacks: the switch stays off.
            Assert.Contains("This feature needs the Working Hours app.", Screen(first, 17));
            // Screen 18, after declining, shows the switch unchecked.
            Assert.Matches(@"""Working hours""\s+LinearLayout#android:widget_frame\s+SwitchCompat#\d+ \[ \]", Screen(first, 18));

            // The second run opens the five tabs in turn. Screen 3 is the first tab, 5 the third
            // and 7 the fifth; screen 8 is the main view after back.
            var output = Run(false, "button positive", "nav", "tap nav_settings", "swipe pager left", "swipe pager left", "swipe pager left", "swipe pager left", "back");
            // As the summaries show, item 8 gave font size 18 and item 1 gave Dark.
            Assert.Matches(@"""Font size""\s+TextView#android:summary ""18""[\s\S]*""Theme""\s+TextView#android:summary ""Dark""", Screen(output, 3));
            // The "." in "9:30.PM" lets any character, such as a narrow space, stand between the
            // time and PM.
            Assert.Matches(@"""Until an entry is written""[\s\S]*""Reminder time""\s+TextView#android:summary ""9:30.PM""[\s\S]*""On this day""\s+LinearLayout#android:widget_frame\s+SwitchCompat#\d+ \[x\]", Screen(output, 5));
            Assert.Matches(@"""Monday""[\s\S]*""Show time of entries""\s+LinearLayout#android:widget_frame\s+SwitchCompat#\d+ \[x\]", Screen(output, 7));
            // The week starts on Monday and the timeline shows the entry's time.
            var main = Screen(output, 8);
            Assert.Matches(@"WeekDayHeader#dayHeader\s+TextView ""Mon""", main);
            Assert.Contains("TextView#dayLabel3 \"", main);
        }

        [Fact]
        public void J20_TheTrialCountsDownThenProFeaturesAreLockedAndNeitherTheStoreNorALicenceKeyUnlocksThem()
        {
            // Inputs: 1 dialog, 2-5 font size 18, 6 back, 7-8 upgrade, 9 key, 10 buy with the key.
            // Screen 2 is the drawer on the first day.
            var first = Run(true, "button positive", "nav", "tap nav_settings", "tap android:title=Font size", "item 8", "back",
                "nav", "tap nav_upgrade", "type licenseKeyText abcd-1234", "tap buy_license_btn");
            Assert.Contains("\"Trial version: 6 days left\"", Screen(first, 2));
            // A store without the product leaves the licence key; the licence server refuses it.
            Assert.Contains("AppCompatButton#buy_app_btn \"Activate\"", Screen(first, 8));
            Assert.Contains("toast: That license does not exist for the provided product.", Screen(first, 10));

            // The store product is written only after the first run, so only the second run can
            // show a price and a cancelled purchase.
            File.WriteAllText(Path.Combine(data, "store.json"), "[{\"sku\": \"pro_version\", \"type\": \"inapp\", \"price\": \"€4.99\"}]");
            // Sets the clock to now plus the given days plus one minute, just past the whole day.
            // For example, Clock(3) at 10:00 gives three days later at 10:01.
            string Clock(int days) => "clock " + DateTime.Now.AddDays(days).AddMinutes(1).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            // Inputs: 1 dialog, 2-3 upgrade, 4 buy, 5 back, 6 home, 7 three days on, 8 return, 9
            // drawer, 10 back, 11 home, 12 eight days on, 13 return, 14 sync, 15 decline, 16
            // drawer.
            var store = Run(false, "button positive", "nav", "tap nav_upgrade", "tap buy_app_btn", "back", "home", Clock(3), "return", "nav", "back",
                "home", Clock(8), "return", "tap menu_sync", "button negative", "nav");
            Assert.Contains("AppCompatButton#buy_app_btn \"Buy for: €4.99\"", Screen(store, 3));
            Assert.Contains("store: purchase of pro_version for €4.99: UserCancelled, nothing paid", Screen(store, 4));
            Assert.Contains("== IapActivity ==", Screen(store, 4));
            // Six days left on the first day become 3 three days later. Eight days on, the trial
            // has ended: sync is refused on screen 14, and the drawer on screen 16 drops the
            // countdown.
            Assert.Contains("\"Trial version: 3 days left\"", Screen(store, 9));
            Assert.Contains("This feature is part of the pro version.", Screen(store, 14));
            var drawer = Screen(store, 16);
            Assert.DoesNotContain("Trial version", drawer);
            Assert.Contains("nav_upgrade: Pro version", drawer);

            // Inputs: 1-2 decline the two start dialogs, 3-6 try font size 18 again, 7 decline, 8
            // back, 9 open the vendor link, 10-11 the licence key, 12 back, 13 drawer.
            var after = Run(false, "button negative", "button negative", "nav", "tap nav_settings", "tap android:title=Font size", "item 8", "button negative",
                "back", "open https://app-vendor.example/gumroad_diarium", "type licenseKeyText abcd-1234", "tap buy_license_btn", "back", "nav");
            // The font size the trial allowed goes back, and a new one is refused.
            Assert.Contains("-- dialog \"Trial ended\" --", Screen(after, 0));
            // Screen 4 shows the font size back at 15, and screen 6 refuses the new size. Screen 9
            // shows the licence field the link opened, and screen 11 refuses the key.
            Assert.Matches(@"""Font size""\s+TextView#android:summary ""15""", Screen(after, 4));
            Assert.Contains("This feature is part of the pro version.", Screen(after, 6));
            Assert.Contains("LinearLayout#license_field", Screen(after, 9));
            Assert.Contains("toast: That license does not exist for the provided product.", Screen(after, 11));
            Assert.Contains("nav_upgrade: Pro version", Screen(after, 13));
        }

        [Fact]
        public void J21_AboutItemsOpenTheirPagesShareAndTheMailPrompt()
        {
            // Inputs: 1 dialog, 2-3 About, 4 website, 5 scroll, 6 share, 7 the mail item, 8 the
            // prompt's control with the same text.
            var output = Run(true, "button positive", "nav", "tap nav_about", "tap android:title=Website", "scroll android:list 10", "tap android:title=Share",
                "tap android:title=Write an e-mail", "tap =Write an e-mail");
            // Screens 4, 6 and 8 are intents handed to other apps; screen 7 is the mail prompt.
            Assert.Contains("sent to another app: Intent { act=android.intent.action.VIEW dat=https://developer.example?app=Diarium_Android }", Screen(output, 4));
            Assert.Contains("act=android.intent.action.SEND typ=text/plain", Screen(output, 6));
            Assert.Contains("MaterialButton \"Report a bug\"", Screen(output, 7));
            Assert.Contains("act=android.intent.action.SENDTO dat=mailto: android.intent.extra.EMAIL=feedback@developer.example", Screen(output, 8));
        }

        [Fact]
        public void J22_SharedTextAndPicturesGoToTheChosenDaysEntryAndEachShortcutOpensItsScreen()
        {
            // Two JPEGs, one landscape and one portrait, with different colours so their files
            // differ.
            var pictures = new[] { (800, 600), (600, 800) }.Select((size, i) =>
            {
                var path = data + "-shared" + i + ".jpg";
                using var image = new Image<Rgb24>(size.Item1, size.Item2, new Rgb24(200, 80, (byte)(40 * i)));
                image.SaveAsJpeg(path);
                return path;
            }).ToArray();
            // Inputs: 1 dialog, 2-3 share text to btn2d, 4 back, 5 share a picture, 6 back, 7-8
            // share it to btn2d, 9 wait, 10 back, 11 share both, 12-14 choose 2024-05-10, 15 wait,
            // 16 back, 17-21 three shortcuts, each left with back.
            var output = Run(true, "button positive", "share text Lunch at the harbour.", "tap btn2d", "back", "share " + pictures[0], "back",
                "share " + pictures[0], "tap btn2d", "wait 2000", "back", "share " + string.Join(" ", pictures), "tap btnCustom", "date 2024-05-10", "button positive", "wait 2000", "back",
                "shortcut newEntry", "back", "shortcut onthisday", "back", "shortcut today");
            var text = Screen(output, 3);
            Assert.Contains("RichTextView#detailsText \"Lunch at the harbour.\"", text);
            // btn2d put the text into yesterday's entry, and the toast names that day in invariant
            // format.
            Assert.Contains("toast: Added to the entry of " + DateTime.Today.AddDays(-1).ToString("ddd, MM/dd/yyyy", CultureInfo.InvariantCulture), text);
            // Back on the share screen shares nothing.
            Assert.Contains("== MainActivity ==", Screen(output, 6));
            // Screen 9 is the same entry, now holding the text and one picture.
            var picture = Screen(output, 9);
            Assert.Contains("RichTextView#detailsText \"Lunch at the harbour.\"", picture);
            Assert.Single(Regex.Matches(picture, @"ImageView#image \(picture \d+x\d+\)"));
            // Screen 15 is the custom date's entry, holding both pictures.
            var two = Screen(output, 15);
            Assert.Contains("title \"Fri, May 10, 24\"", two);
            Assert.Equal(2, Regex.Matches(two, @"ImageView#image \(picture \d+x\d+\)").Count);
            // Screen 17 is a new entry's hint, 19 the on-this-day list, and 21 today's entry with
            // the sample text.
            Assert.Contains("(hint: Write about your day", Screen(output, 17));
            Assert.Contains("== EntryListActivity ==", Screen(output, 19));
            Assert.Contains("Welcome to Diarium", Screen(output, 21));
        }

        [Fact]
        public void J23_WidgetsShowTheirEntriesAndATapOpensTheEntry()
        {
            // Inputs: 1 dialog, 2 place the first widget, 3-5 a new entry a year back, 6 text, 7
            // back, 8-9 place two more widgets, 10 home, 11 tap widget 2, 12 back, 13 tap widget
            // 3.
            var output = Run(true, "button positive", "widget OnThisDayWidget", "tap fab", "date " + DateTime.Today.AddYears(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                "button positive", "type detailsText Snow on the roofs.", "back", "widget OnThisDayWidget", "widget FlashbackWidget", "home", "tapwidget 2", "back", "tapwidget 3");
            // Widget 1 was placed before the year-old entry existed, so it finds none.
            Assert.Contains("widget 1 OnThisDayWidget: No entries found", Screen(output, 2));
            var placed = Screen(output, 9);
            Assert.Matches(@"widget 2 OnThisDayWidget: \s+item 1: Snow on the roofs\. \| ", placed);
            // The flashback widget may show either entry, so its first item is read from screen 9
            // and checked again after the tap.
            var flashback = Regex.Match(placed, @"widget 3 FlashbackWidget: \s+item 1: (Welcome to Diarium|Snow on the roofs)").Groups[1].Value;
            Assert.NotEmpty(flashback);
            var tapped = Screen(output, 11);
            Assert.Contains("== DetailsActivity ==", tapped);
            Assert.Contains("RichTextView#detailsText \"Snow on the roofs.\"", tapped);
            // Only the text before the first "widget 1" counts, so the flashback text must come
            // from the opened screen and not from the widget lines.
            Assert.Contains(flashback, Screen(output, 13).Split("widget 1")[0]);
        }

        [Fact]
        public void J24_RemindersOnThisDayTheirAlarmsThePeriodicJobAndWorkingHours()
        {
            // Dates come from DateTime, so tomorrow is correct across month and year ends.
            var tomorrow = DateTime.Today.AddDays(1);
            // Appends a kind digit to the day: tomorrow 2024-05-11 with kind 1 gives "202405111".
            // The checks use kind 0 for yesterday, kind 1 for the 21:30 alarm and kind 2 for the
            // noon alarm.
            string Id(DateTime day, int kind) => day.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + kind;
            var day = tomorrow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Inputs: 1 dialog, 2-5 the reminders tab, 6-7 reminder item 2, 8-10 time 21:30, 11 on
            // this day, 12 back, 13-17 a new entry on tomorrow's date a year back. Then 18 home,
            // 19 clock to tomorrow 09:00, 20-22 run the job and return. Then 23 home, 24 clock to
            // 21:31, 25-27 open the reminder and write. Then 28-31 run the job again, 32 open the
            // kind-2 notification, 33 back, 34 tap the entry, 35 shift broadcast.
            var output = Run(true, "button positive", "nav", "tap nav_settings", "swipe pager left", "swipe pager left", "tap android:title=Daily reminder", "item 2",
                "tap android:title=Reminder time", "time 21:30", "button positive", "tap android:title=On this day", "back",
                "tap fab", "date " + tomorrow.AddYears(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "button positive", "type detailsText Snow on the roofs.", "back",
                "home", "clock " + day + " 09:00", "runjob 123", "wait 1000", "return", "home", "clock " + day + " 21:31", "notification " + Id(tomorrow, 1), "type detailsText Wrote at last.", "back",
                "home", "runjob 123", "wait 1000", "return", "notification " + Id(tomorrow, 2), "back", "tap eventText",
                "broadcast zenvafen.Diarium.RECEIVE_WORKINGHOURS Date=" + tomorrow.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + " shift=#3F51B5|||||Office 8:00 - 16:30");
            // Until an entry is written, the missed yesterday is reminded of at once.
            Assert.Contains("notification " + Id(DateTime.Today.AddDays(-1), 0) + ": ", Screen(output, 18));
            // The job in the morning sets the on-this-day alarm for noon, which goes off when the clock passes it.
            Assert.Contains("alarm " + day + " 12:00: broadcast Intent { cmp=Diarium.NotificationPublisher notification-id=" + Id(tomorrow, 2) + " }", Screen(output, 21));
            // Screen 23, after home, lists the 21:30 alarm of kind 1.
            Assert.Contains("alarm " + day + " 21:30: broadcast Intent { cmp=Diarium.NotificationPublisher notification-id=" + Id(tomorrow, 1) + " }", Screen(output, 23));
            // Screen 24 follows the clock passing both alarms: no alarm is left, and both
            // notifications are shown.
            var reminded = Screen(output, 24);
            Assert.DoesNotContain("alarm ", reminded);
            Assert.Contains("notification " + Id(tomorrow, 1) + ": ", reminded);
            Assert.Contains("notification " + Id(tomorrow, 2) + ": On this day: ", reminded);
            // Screen 25: the kind-1 notification opens tomorrow's entry.
            Assert.Contains("title \"" + tomorrow.ToString("ddd, MMM d, yy", CultureInfo.InvariantCulture) + "\"", Screen(output, 25));
            // Once tomorrow has an entry, screen 28 drops the kind-1 notification. The kind-2 one
            // is still there on screen 30 and opens the list on screen 32.
            Assert.DoesNotContain("notification " + Id(tomorrow, 1), Screen(output, 28));
            Assert.Contains("notification " + Id(tomorrow, 2) + ": On this day: ", Screen(output, 30));
            var list = Screen(output, 32);
            Assert.Contains("== EntryListActivity ==", list);
            Assert.Contains("Snow on the roofs.", list);
            // Screen 35: the broadcast for tomorrow puts its shift on the entry opened by input
            // 34.
            Assert.Contains("TextView#Text1 \"Office 8:00 - 16:30\"", Screen(output, 35));
        }

        [Fact]
        public void J2_PinPasswordAndFingerprintLockTheAppOnStartAndAfterFiveSecondsAwayAndForgotResets()
        {
            // Lock opens Settings, picks protection item method, runs the inputs and goes back: 4
            // + n + 1 inputs.
            string[] Lock(int method, params string[] lines) => new[] { "nav", "tap nav_settings", "tap android:title=Password protection", "item " + method }.Concat(lines).Concat(new[] { "back" }).ToArray();
            // The first run sets protection item 2 with 1234 in both boxes.
            Run(true, new[] { "button positive" }.Concat(Lock(2, "type passwordBox1 1234", "type passwordBox2 1234", "button positive")).ToArray());
            // Inputs: 1 wrong code, 2 right code, 3 confirm, 4-6 away for 1 s, 7-14 switch to item
            // 1 with "secret", 15-17 away for 5.2 s, 18 wrong word, 19 Enter, 20 forgot, 21-22
            // confirm twice. Screen 0 is locked at start, 1 rejects 9999 and 2 opens with 1234.
            // Screen 6 stays open after 1 s away; screen 17 locks after 5.2 s.
            var pin = Run(false, new[] { "type input 9999", "type input 1234", "button positive", "home", "wait 1000", "return" }
                .Concat(Lock(1, "type passwordBox1 secret", "type passwordBox2 secret", "button positive"))
                .Concat(new[] { "home", "wait 5200", "return", "type input nope", "enter input", "tap reset_password", "button positive", "button positive" }).ToArray());
            Assert.Contains("== LoginActivity ==", Screen(pin, 0));
            Assert.Contains("toast: Wrong password", Screen(pin, 1));
            Assert.Contains("== MainActivity ==", Screen(pin, 2));
            Assert.Contains("== MainActivity ==", Screen(pin, 6));
            Assert.Contains("== LoginActivity ==", Screen(pin, 17));
            Assert.Contains("TextView#reset_password \"Forgot password?\"", Screen(pin, 19));
            // Screen 22: the forgot path removes the protection and empties the diary, so the
            // sample entry is gone.
            var reset = Screen(pin, 22);
            Assert.Contains("== MainActivity ==", reset);
            Assert.Contains("toast: The password protection has been removed.", reset);
            Assert.DoesNotContain("Welcome to Diarium", reset);

            // Starts unlocked after the reset. Inputs: 1-5 pick item 3, 6-8 away for 5.2 s, 9
            // failed scan, 10 good scan. Screen 8 prompts, 9 offers the unlock button after the
            // failure, and 10 opens.
            var fingerprint = Run(false, Lock(3).Concat(new[] { "home", "wait 5200", "return", "biometric fail", "biometric ok" }).ToArray());
            Assert.Contains("== MainActivity ==", Screen(fingerprint, 0));
            Assert.Contains("fingerprint prompt", Screen(fingerprint, 8));
            Assert.Contains("Button#unlock", Screen(fingerprint, 9));
            Assert.Contains("== MainActivity ==", Screen(fingerprint, 10));
        }

        [Fact]
        public void J10_DeviceCalendarsChosenCameraRollWorkingHoursWeatherInFahrenheitAndDaysOfTheYearOnAnEntry()
        {
            // The Pictures folder, the two feed folders and the calendars file exist before the
            // console starts.
            Directory.CreateDirectory(Path.Combine(data, "Pictures"));
            Directory.CreateDirectory(Path.Combine(data, "feeds", "weather"));
            Directory.CreateDirectory(Path.Combine(data, "feeds", "daysoftheyear"));
            // Work has an event on 2024-05-10 and one on the day after; Family has an event on
            // 2024-05-10.
            File.WriteAllText(Path.Combine(data, "calendars.json"), @"[{""id"": 1, ""name"": ""Work"", ""account"": ""me@example.com"", ""color"": -16744448, ""events"": [
                {""id"": 10, ""title"": ""Dentist"", ""begin"": ""2024-05-10T09:00:00"", ""end"": ""2024-05-10T10:00:00""},
                {""id"": 11, ""title"": ""Next day"", ""begin"": ""2024-05-11T09:00:00"", ""end"": ""2024-05-11T10:00:00""}]},
                {""id"": 2, ""name"": ""Family"", ""account"": ""me@example.com"", ""color"": -65536, ""events"": [{""id"": 20, ""title"": ""Dinner"", ""begin"": ""2024-05-10T19:00:00"", ""end"": ""2024-05-10T21:00:00""}]}]");
            // Celsius values for the entry's location: 20 and 10 become 68 and 50 in Fahrenheit
            // (×9/5 + 32).
            File.WriteAllText(Path.Combine(data, "feeds", "weather", "days.json"), @"[{""latitude"": 47.07, ""longitude"": 15.44, ""date"": ""2024-05-10"", ""tempmax"": 20, ""tempmin"": 10, ""conditions"": ""Sunny"", ""icon"": ""clear-day""}]");
            // The date is given as month-day, so it matches 10 May in any year.
            File.WriteAllText(Path.Combine(data, "feeds", "daysoftheyear", "days.json"), @"[{""date"": ""05-10"", ""name"": ""Windmill Day"", ""url"": ""https://example.org/windmill""}]");
            var picture = Path.Combine(data, "Pictures", "IMG_1.png");
            new Image<Rgb24>(40, 30).SaveAsPng(picture);
            // The write time puts the picture on 2024-05-10, the entry's day.
            File.SetLastWriteTime(picture, new DateTime(2024, 5, 10, 14, 0, 0));
            // Inputs: 1 dialog, 2 install, 3-7 the feeds tab, 8-9 calendar with permission, 10-12
            // the calendar list (the Family tap leaves it unselected), 13-14 camera roll with
            // permission, 15-16 working hours and weather, 17-18 Fahrenheit, 19 scroll, 20 days of
            // the year, 21 back. Then 22-24 the entry on 2024-05-10, 25-27 location with
            // permission, 28 wait, 29 shift broadcast, 30 back, 31-33 an entry on 2024-05-12, 34
            // wait.
            var output = Run(false, "button positive", "install zenvafen.workinghours", "nav", "tap nav_settings", "swipe pager left", "swipe pager left", "swipe pager left",
                "tap android:title=System calendar", "grant yes", "tap android:title=Select calendars", "tap select_calendar_item_list_text=Family (me@example.com)", "button positive",
                "tap android:title=Camera roll", "grant yes", "tap android:title=Working hours", "tap android:title=Weather", "tap android:title=Temperature unit", "item 1",
                "scroll android:list 10", "tap android:title=Days of the Year", "back",
                "tap fab", "date 2024-05-10", "button positive", "location 47.07 15.44", "tap addLocationButton", "grant yes", "wait 700",
                "broadcast zenvafen.Diarium.RECEIVE_WORKINGHOURS Date=20240510 a=#3F51B5|||||Office 8:00 - 16:30", "back", "tap fab", "date 2024-05-12", "button positive", "wait 700");
            // The feeds come in the background: the screens after the waits show them.
            var entry = Screen(output, 29);
            Assert.Contains("TextView#Text1 \"Office 8:00 - 16:30\"", entry);
            Assert.Contains("TextView#Text1 \"Sunny, 68° / 50 °F\"", entry);
            Assert.Contains("TextView#Text1 \"Dentist\"", entry);
            // Dinner belongs to the unselected calendar, and "Next day" falls on 2024-05-11.
            Assert.DoesNotContain("Dinner", entry);
            Assert.DoesNotContain("Next day", entry);
            Assert.Contains("TextView#Text1 \"Windmill Day\"", entry);
            Assert.Contains("ImageView#image (picture 40x30)", entry);
            // No feed has a record for 2024-05-12, so that entry shows none.
            Assert.DoesNotContain("TextView#Text1", Screen(output, 34));
            // The permission stays granted after a restart, and so does the calendar.
            Assert.Contains("TextView#Text1 \"Dentist\"", Screen(Run(false, "button positive", "tap fab", "date 2024-05-10", "button positive", "wait 700"), 5));
        }
    }
}
