using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Diarium;
using MeltaRo;
using SQLite;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of the data layer, through DatabaseHelper, Settings and the model classes. Each
    /// test has its own data folder, so its own preferences and database.
    /// </summary>
    [Collection("device")]
    public class DataTests
    {
        /// <summary>
        /// Fixed entry time with a non-zero time of day, so exact-time lookups (HasEntryAtDateTime)
        /// can be told apart from whole-day ones, and offsets such as AddDays keep the same clock
        /// time.
        /// </summary>
        static readonly DateTime Day = new DateTime(2023, 5, 4, 9, 30, 0);

        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one. The paths are
        /// assigned before Settings.Init and before any DatabaseHelper call, so nothing is read
        /// from or written to the previous test's location.
        /// </summary>
        public DataTests()
        {
            // The "N" format gives 32 hex digits without hyphens, so every test gets a folder name
            // no other test uses.
            Android.Host.DataDirectory = Path.Combine(Path.GetTempPath(), "data-tests-" + Guid.NewGuid().ToString("N"));
            App.DatabasePath = Path.Combine(Android.Host.DataDirectory, "Documents", "diary.db");
            // The backup and sync files sit in the cache directory under fixed names rather than
            // in the per-test folder. Tests that use them either overwrite them (File.Copy with
            // overwrite) or rebuild them through Vacuum first.
            App.DatabaseBackupPath = Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "backup.db");
            App.SyncPath = Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "sync.db");
            Settings.Init();
            // DaysToReload is static and survives from one test to the next. It is emptied here
            // under a lock on the collection itself, so a Contains assertion can only pass for
            // days the current test touched.
            lock (DatabaseHelper.DaysToReload)
            {
                DatabaseHelper.DaysToReload.Clear();
            }
        }

        /// <summary>
        /// Goes through the setters after New, rather than passing the values to New, so the entry
        /// has changes pending. Without them AddUpdateEntry stores nothing, as
        /// AnUntouchedNewEntryIsNotStored shows. The same instance is returned so callers can add
        /// tags and save it again.
        /// </summary>
        static DiaryEntry Save(DateTime id, string text, int rating = 0, string heading = "", double lat = 0, double lon = 0)
        {
            var entry = DiaryEntry.New(id, "<p></p>", 0, "");
            entry.SetText(text);
            entry.SetHeading(heading);
            entry.SetRating(rating);
            entry.Latitude = lat;
            entry.Longitude = lon;
            DatabaseHelper.AddUpdateEntry(entry);
            return entry;
        }

        /// <summary>
        /// Each medium's data is three bytes, and the last byte is the length of its name: "a"
        /// gives {1,2,1}, "pic" gives {1,2,3} and "kept" gives {1,2,4}. Later assertions compare
        /// against exactly these arrays. AddMedia runs inside Looper.Run, the same way the media
        /// calls further down do.
        /// </summary>
        static DiaryEntry WithMedia(DateTime id, params string[] names)
        {
            var entry = DiaryEntry.New(id, "<p>pictures</p>", 0, "");
            Looper.Run(() =>
            {
                foreach (var name in names)
                {
                    DatabaseHelper.AddMedia(entry, new byte[] { 1, 2, (byte)name.Length }, name, ".jpg");
                }
            });
            // The entry and its media are written by this one save, after all media have been
            // attached.
            DatabaseHelper.AddUpdateEntry(entry);
            return entry;
        }

        #region Entries

        [Fact]
        public void AnAddedEntryIsReadBackWithItsValues()
        {
            Save(Day, "<p>Sunny walk</p>", 4, "Walk", 48.2, 16.37);

            var stored = DatabaseHelper.GetEntry(Day, RetrieveMedia.None);
            Assert.Equal(("<p>Sunny walk</p>", "Walk", 4, 48.2, 16.37), (stored.Text, stored.Heading, stored.Rating, stored.Latitude, stored.Longitude));
            Assert.True(DatabaseHelper.HasEntryAtDateTime(Day));
            // The 23:00 probe finds the 9:30 entry because HasEntryAtDate matches the whole
            // calendar day. The next day at the same time is not matched.
            Assert.True(DatabaseHelper.HasEntryAtDate(Day.Date.AddHours(23)));
            Assert.False(DatabaseHelper.HasEntryAtDate(Day.AddDays(1)));
            // The constructor cleared DaysToReload, so this entry can only come from the save
            // above.
            Assert.Contains(Day, DatabaseHelper.DaysToReload);
        }

        [Fact]
        public void AnUntouchedNewEntryIsNotStored()
        {
            // No setter is called after New, so the test expects AddUpdateEntry to skip this entry
            // and the count to stay at zero.
            var entry = DiaryEntry.New(Day);
            DatabaseHelper.AddUpdateEntry(entry);

            Assert.False(DatabaseHelper.HasEntryAtDateTime(Day));
            Assert.Equal(0, DatabaseHelper.GetEntryCount());
        }

        [Fact]
        public void AnUpdatedEntryKeepsItsLatestText()
        {
            Save(Day, "<p>first</p>");

            var entry = DatabaseHelper.GetEntry(Day, RetrieveMedia.All, true);
            entry.SetText("<p>second</p>");
            DatabaseHelper.AddUpdateEntry(entry);

            Assert.Equal("<p>second</p>", DatabaseHelper.GetEntry(Day, RetrieveMedia.None).Text);
            // A count of one shows that the second save replaced the row with the same
            // DiaryEntryId rather than adding another.
            Assert.Equal(1, DatabaseHelper.GetEntryCount());
        }

        [Fact]
        public void ARemovedEntryIsGoneWithItsMediaAndTags()
        {
            // As everywhere in this file, SaveTags is followed by AddUpdateEntry, and it is that
            // save that brings the tag change into storage.
            var entry = WithMedia(Day, "a");
            DatabaseHelper.SaveTags(entry, "garden");
            DatabaseHelper.AddUpdateEntry(entry);

            DatabaseHelper.RemoveEntry(entry);

            Assert.True(entry.Deleted);
            Assert.Null(DatabaseHelper.GetEntry(Day, RetrieveMedia.All));
            Assert.Empty(DatabaseHelper.GetMediaForOverview());
            // The tag row itself survives the removal of its only entry; only its Occurrences
            // count falls to zero.
            Assert.Equal(0, DatabaseHelper.GetTagsByType(DiaryTagType.Tag).Single().Occurrences);
        }

        [Fact]
        public void AnEntryMarkedDeletedIsNotSavedAgain()
        {
            var entry = Save(Day, "<p>gone</p>");
            DatabaseHelper.RemoveEntry(entry);

            // The details screen saves once more when it closes after the delete.
            entry.SetText("<p>gone, but edited</p>");
            DatabaseHelper.AddUpdateEntry(entry);

            // The Deleted flag set by RemoveEntry outweighs the pending text change, so this later
            // save writes nothing back.
            Assert.False(DatabaseHelper.HasEntryAtDateTime(Day));
        }

        [Fact]
        public void AMovedEntryTakesItsMediaAndTagsAlong()
        {
            var entry = WithMedia(Day, "a");
            DatabaseHelper.SaveTags(entry, "garden");
            DatabaseHelper.AddUpdateEntry(entry);
            // The new id is a different day and a different time, so both the old and the new day
            // have to appear in DaysToReload.
            var newId = Day.AddDays(3).AddHours(2);

            DatabaseHelper.UpdateDateTimeOfEntry(entry, newId);

            var moved = DatabaseHelper.GetEntry(newId, RetrieveMedia.All, true);
            // UpdateDateTimeOfEntry changes the DiaryEntryId of the instance passed in, not only
            // the stored row.
            Assert.Equal(newId, entry.DiaryEntryId);
            Assert.Single(moved.Media);
            Assert.Equal("garden", moved.Tags.Single().Value);
            Assert.False(DatabaseHelper.HasEntryAtDateTime(Day));
            Assert.Contains(Day, DatabaseHelper.DaysToReload);
            Assert.Contains(newId, DatabaseHelper.DaysToReload);
        }

        [Fact]
        public void EntriesOfADayAndOfARangeComeInTheirOrder()
        {
            // The entries are saved out of time order (evening first), so results sorted by
            // insertion order would fail the assertions below.
            Save(Day.Date.AddHours(20), "<p>evening</p>");
            Save(Day.Date.AddHours(7), "<p>morning</p>");
            Save(Day.AddMonths(1), "<p>later</p>");

            // GetEntriesOfDay returns the day's entries earliest first, while EntriesBetweenDates
            // over the same day returns them latest first.
            Assert.Equal(new[] { "<p>morning</p>", "<p>evening</p>" }, DatabaseHelper.GetEntriesOfDay(Day, RetrieveMedia.None).Select(x => x.Text));
            Assert.Equal(new[] { "<p>evening</p>", "<p>morning</p>" }, DatabaseHelper.EntriesBetweenDates(Day.Date, Day.Date.AddDays(1)).Select(x => x.Text));
            // The range runs from midnight to ten days later, so it holds the two same-day entries
            // but not the one a month on.
            Assert.Equal(2, DatabaseHelper.LookupBetweenDates(Day.Date, Day.AddDays(10)).Count());
            // MinEntryDate and MaxEntryDate are exact timestamps, not dates, and they span every
            // stored entry.
            Assert.Equal(Day.Date.AddHours(7), DatabaseHelper.MinEntryDate);
            Assert.Equal(Day.AddMonths(1), DatabaseHelper.MaxEntryDate);
        }

        [Fact]
        public void ListItemsShowOnTheirOwnLinesWhateverStandsBetweenThem()
        {
            // A newline and a space stand between the list items, and an unordered and an ordered
            // list follow each other directly.
            var entry = DiaryEntry.New(Day, "<ul><li>bread</li>\n <li>milk</li></ul><ol><li>wake</li> <li>walk</li></ol>", 0, "");

            // The plain rendering puts every item on its own line, with "• " before unordered
            // items and "1. ", "2. " before ordered ones. Trim drops whitespace around the whole
            // result only.
            Assert.Equal("• bread\n• milk\n1. wake\n2. walk", entry.Html.ToString().Trim());
        }

        #endregion

        #region Next, previous and on this day

        [Fact]
        public void NextAndPreviousGoToTheNearestEntry()
        {
            // The gaps differ (five days back, two forward), so a result taken from the wrong
            // direction shows up at once.
            Save(Day.AddDays(-5), "<p>before</p>");
            Save(Day, "<p>now</p>");
            Save(Day.AddDays(2), "<p>after</p>");

            Assert.Equal(Day.AddDays(2), DatabaseHelper.GetNextDate(Day, true));
            Assert.Equal(Day.AddDays(-5), DatabaseHelper.GetNextDate(Day, false));
        }

        [Fact]
        public void WithoutAnEntryInThatDirectionNextGivesToday()
        {
            Save(Day, "<p>only</p>");

            // With no other entry on either side, GetNextDate falls back to DateTime.Today in both
            // directions.
            Assert.Equal(DateTime.Today, DatabaseHelper.GetNextDate(Day, true));
            Assert.Equal(DateTime.Today, DatabaseHelper.GetNextDate(Day, false));
        }

        [Fact]
        public void OnThisDayListsTheSameDayOfEarlierYearsNewestFirst()
        {
            // Of these entries, only the two from earlier years on the same month and day should
            // match. The one on the following day differs by day, and the one in the query's own
            // year is left out although its day matches.
            Save(new DateTime(2020, 5, 4, 8, 0, 0), "<p>2020</p>");
            Save(new DateTime(2022, 5, 4, 8, 0, 0), "<p>2022</p>");
            Save(new DateTime(2022, 5, 5, 8, 0, 0), "<p>next day</p>");
            Save(new DateTime(2023, 5, 4, 7, 0, 0), "<p>this year</p>");

            // The later year comes first.
            Assert.Equal(new[] { "<p>2022</p>", "<p>2020</p>" }, DatabaseHelper.GetOnThisDayEntries(new DateTime(2023, 5, 4)).Select(x => x.Text));
        }

        [Fact]
        public void TheOnThisDayEntryComesWithItsFirstPicture()
        {
            // One earlier-year entry on the same month and day, with two media in index order.
            WithMedia(new DateTime(2021, 5, 4, 8, 0, 0), "first", "second");

            var entry = DatabaseHelper.GetOnThisDayEntry(new DateTime(2023, 5, 4));

            // Only the first medium comes back, and its Data is already loaded.
            Assert.Equal("first", entry.Media.Single().Name);
            Assert.NotNull(entry.Media.Single().Data);
            // A month and day with no entry in any year gives null rather than an empty entry.
            Assert.Null(DatabaseHelper.GetOnThisDayEntry(new DateTime(2023, 6, 1)));
        }

        #endregion

        #region Media

        [Fact]
        public void MediaAreStoredInTheirOrder()
        {
            WithMedia(Day, "a", "b", "c");

            var entry = DatabaseHelper.GetEntry(Day, RetrieveMedia.All, true);
            Assert.Equal(new[] { "a", "b", "c" }, entry.Media.Select(x => x.Name));
            // Indexes follow the order the media were added, starting at zero. FileEnding is the
            // ending passed to AddMedia.
            Assert.Equal(new[] { 0, 1, 2 }, entry.Media.Select(x => x.Index));
            Assert.All(entry.Media, x => Assert.Equal(".jpg", x.FileEnding));
        }

        [Fact]
        public void ACoverPhotoMovesToTheFront()
        {
            WithMedia(Day, "a", "b", "c");
            // GetForDateTime gives the entry with AllMedia filled in; the out value is not needed
            // here.
            var entry = DiaryEntry.GetForDateTime(Day, false, out _);

            // The medium at index 2 ("c") moves to the front and the others shift back one place
            // in their order, giving c, a, b.
            Looper.Run(() => entry.SetAsCoverPhoto(entry.AllMedia[2]));
            DatabaseHelper.AddUpdateEntry(entry);

            Assert.Equal(new[] { "c", "a", "b" }, DatabaseHelper.GetEntry(Day, RetrieveMedia.All).Media.Select(x => x.Name));
        }

        [Fact]
        public void ARemovedAttachmentLeavesNoGapInTheOrder()
        {
            WithMedia(Day, "a", "b", "c");
            var entry = DiaryEntry.GetForDateTime(Day, false, out _);

            // Removing index 0 leaves b and c, renumbered 0 and 1 rather than keeping 1 and 2.
            Looper.Run(() => DatabaseHelper.RemoveAttachment(entry.AllMedia[0]));
            DatabaseHelper.AddUpdateEntry(entry);

            var stored = DatabaseHelper.GetEntry(Day, RetrieveMedia.All).Media;
            Assert.Equal(new[] { "b", "c" }, stored.Select(x => x.Name));
            Assert.Equal(new[] { 0, 1 }, stored.Select(x => x.Index));
        }

        [Fact]
        public void TheOverviewMarksTheFirstMediumOfEachDayAndLoadsDataOnRequest()
        {
            WithMedia(Day, "a", "b");
            WithMedia(Day.AddDays(1), "c");

            var overview = DatabaseHelper.GetMediaForOverview();

            // Days run newest first and media within a day run in index order, so the later day's
            // "c" comes before "a" and "b".
            Assert.Equal(new[] { "c", "a", "b" }, overview.Select(x => x.Name));
            // FirstIndex is true only for the first medium of each day, so "b" is false.
            Assert.Equal(new[] { true, true, false }, overview.Select(x => x.FirstIndex));
            // The overview leaves Data empty. EnsureMediaDataLoaded fills it for one item: "c" has
            // a name of length 1, so its data is {1,2,1}.
            Assert.All(overview, x => Assert.Null(x.Data));
            DatabaseHelper.EnsureMediaDataLoaded(overview[0]);
            Assert.Equal(new byte[] { 1, 2, 1 }, overview[0].Data);
        }

        [Fact]
        public void CalendarEntriesComeWithTheirPreviewPicture()
        {
            WithMedia(Day, "pic");
            Save(Day.AddHours(1), "<p>no picture</p>");

            // Results come earliest first: the 9:30 entry with a picture is followed by the 10:30
            // entry without one.
            var entries = DatabaseHelper.GetEntriesWithPreviewPicBetweenDates(Day.Date, Day.Date.AddDays(1));

            Assert.True(entries[0].PreviewPicLoaded);
            // "pic" has three letters, so the loaded preview data is {1,2,3}.
            Assert.Equal(new byte[] { 1, 2, 3 }, entries[0].FirstImageMedia.Data);
            Assert.False(entries[1].HasPreviewPic);
        }

        #endregion

        #region Tags, people and trackers

        [Fact]
        public void TagsAreAddedOnceIgnoringCaseAndCounted()
        {
            var first = Save(Day, "<p>one</p>");
            // "Garden" and "garden " differ only in case and a trailing space, so they collapse
            // into one tag that keeps the first spelling.
            DatabaseHelper.SaveTags(first, new List<DiaryTag> { DiaryTag.New("Garden", DiaryTagType.Tag), DiaryTag.New("garden ", DiaryTagType.Tag) });
            DatabaseHelper.AddUpdateEntry(first);
            var second = Save(Day.AddDays(1), "<p>two</p>");
            // A comma-separated string; "GARDEN" again matches the existing tag, which raises its
            // count to two instead of adding a third tag.
            DatabaseHelper.SaveTags(second, "GARDEN, books");
            DatabaseHelper.AddUpdateEntry(second);

            Assert.Single(first.Tags);
            var tags = DatabaseHelper.GetTagsByType(DiaryTagType.Tag);
            Assert.Equal(new[] { ("Garden", 2), ("books", 1) }, tags.Select(x => (x.Value, x.Occurrences)));
            // GetEntriesByTag returns groups, each with its own Dates, so they are flattened
            // before counting the two entries.
            Assert.Equal(2, DatabaseHelper.GetEntriesByTag(tags[0]).SelectMany(x => x.Dates).Count());
        }

        [Fact]
        public void PeopleAreKeptApartFromTags()
        {
            var entry = Save(Day, "<p>visit</p>");
            // The same value with two different types makes two separate tags, one of each kind.
            DatabaseHelper.SaveTags(entry, new List<DiaryTag> { DiaryTag.New("Anna", DiaryTagType.Person), DiaryTag.New("Anna", DiaryTagType.Tag) });
            DatabaseHelper.AddUpdateEntry(entry);

            Assert.Equal("Anna", DatabaseHelper.GetTagsByType(DiaryTagType.Person).Single().Value);
            Assert.Single(DatabaseHelper.GetTagsByType(DiaryTagType.Tag));
            // The entry carries both tags, so there are two of them.
            Assert.Equal(2, DatabaseHelper.GetEntry(Day, RetrieveMedia.None, true).Tags.Count);
        }

        [Fact]
        public void TagsFollowTheChosenSorting()
        {
            var entry = Save(Day, "<p>x</p>");
            DatabaseHelper.SaveTags(entry, "zebra, apple");
            DatabaseHelper.AddUpdateEntry(entry);
            entry = Save(Day.AddDays(1), "<p>y</p>");
            DatabaseHelper.SaveTags(entry, "zebra");
            DatabaseHelper.AddUpdateEntry(entry);

            // "zebra" is on two entries and "apple" on one, so counting occurrences and sorting
            // alphabetically give opposite orders. The setting is stored in this test's own
            // preferences.
            Settings.TagSorting = TagSorting.ByOccurrences;
            Assert.Equal(new[] { "zebra", "apple" }, DatabaseHelper.GetTagsByType(DiaryTagType.Tag).Select(x => x.Value));
            Settings.TagSorting = TagSorting.ByValue;
            Assert.Equal(new[] { "apple", "zebra" }, DatabaseHelper.GetTagsByType(DiaryTagType.Tag).Select(x => x.Value));
        }

        [Fact]
        public void ARemovedTagLeavesTheEntryWithItsNextSave()
        {
            var entry = Save(Day, "<p>x</p>");
            DatabaseHelper.SaveTags(entry, "a, b");
            DatabaseHelper.AddUpdateEntry(entry);

            // Tags[0] here is "a". RemoveTagFromUnit changes the entry in memory, and the
            // following save stores the change.
            DatabaseHelper.RemoveTagFromUnit(entry, entry.Tags[0]);
            DatabaseHelper.AddUpdateEntry(entry);

            Assert.Equal("b", DatabaseHelper.GetEntry(Day, RetrieveMedia.None, true).Tags.Single().Value);
        }

        [Fact]
        public void RenamingATagChangesTheGivenTagAndTheStoredOne()
        {
            var entry = Save(Day, "<p>x</p>");
            DatabaseHelper.SaveTags(entry, "garden");
            DatabaseHelper.AddUpdateEntry(entry);
            var tag = DatabaseHelper.GetTagsByType(DiaryTagType.Tag).Single();

            // The new name is trimmed to "Allotment". Both the passed object and the stored row
            // are changed.
            DatabaseHelper.RenameTag(tag, " Allotment ", "#FF8800");

            Assert.Equal(("Allotment", "#FF8800"), (tag.Value, tag.Color));
            var stored = DatabaseHelper.FindTag(tag.DiaryTagId);
            Assert.Equal(("Allotment", "#FF8800"), (stored.Value, stored.Color));
        }

        [Fact]
        public void ADeletedTagLeavesAllEntries()
        {
            var entry = Save(Day, "<p>x</p>");
            DatabaseHelper.SaveTags(entry, "garden");
            DatabaseHelper.AddUpdateEntry(entry);

            DatabaseHelper.DeleteTag(DatabaseHelper.GetTagsByType(DiaryTagType.Tag).Single());

            // An empty exclusion list makes this return every tag, so emptiness shows the tag row
            // itself is gone and not only its link.
            Assert.Empty(DatabaseHelper.GetAllTagsAlphabeticallyExcept(new List<DiaryTag>()));
            Assert.Empty(DatabaseHelper.GetEntry(Day, RetrieveMedia.None, true).Tags);
        }

        [Fact]
        public void TagsFromTheDefaultTemplateDontCountAsAnEdit()
        {
            var template = DiaryTemplate.New("Evening");
            template.Heading = "Evening";
            template.Text = "<p>Today I</p>";
            template.Tags = "routine";
            // Passing true makes this template the default one that DiaryEntry.New draws on.
            DatabaseHelper.AddOrUpdateTemplate(template, true);

            var entry = DiaryEntry.New(Day);

            Assert.Equal(("<p>Today I</p>", "Evening"), (entry.Text, entry.Heading));
            Assert.Equal("routine", entry.Tags.Single().Value);
            // Text, heading and tags all come from the template, yet PendingChanges stays false.
            // This is why the save below stores nothing.
            Assert.False(entry.PendingChanges);
            DatabaseHelper.AddUpdateEntry(entry);
            Assert.False(DatabaseHelper.HasEntryAtDateTime(Day));
        }

        [Fact]
        public void TrackerValuesAreStoredAndCountedPerValue()
        {
            DatabaseHelper.AddTrackableTag("Sleep", DiaryTagType.TrackNumber);
            // "sleep" matches "Sleep" ignoring case, so together with "Mood" only two trackers
            // exist.
            DatabaseHelper.AddTrackableTag("sleep", DiaryTagType.TrackNumber);
            DatabaseHelper.AddTrackableTag("Mood", DiaryTagType.TrackText);
            var sleep = DatabaseHelper.GetTrackableTagsByType().Single(x => x.Type == DiaryTagType.TrackNumber);

            // "7,5" and "7.5" must both be read as 7.5, whichever decimal separator is used, while
            // "6" is a whole number.
            foreach (var (day, value) in new[] { (Day, "7,5"), (Day.AddDays(1), "7.5"), (Day.AddDays(2), "6") })
            {
                var entry = Save(day, "<p>night</p>");
                DatabaseHelper.AddTrackableTagRelation(sleep, entry, value);
                DatabaseHelper.AddUpdateEntry(entry);
            }

            Assert.Equal(2, DatabaseHelper.GetTrackableTagsByType().Count);
            var relations = DatabaseHelper.GetAllRelationsForTag(sleep);
            // The relations are grouped by numeric value, so the two spellings of 7.5 count
            // together as two, and 6 counts once.
            Assert.Equal(new[] { (7.5m, 2), (6m, 1) }, relations.Select(x => (x.RelationNumberValue, x.Occurrences)));
            Assert.Equal(7.5m, DatabaseHelper.GetEntry(Day, RetrieveMedia.None, true).Tags.Single().RelationNumberValue);
        }

        #endregion

        #region Templates

        [Fact]
        public void TemplatesAreStoredAndTheDefaultIsRemembered()
        {
            var template = DiaryTemplate.New("Morning");
            DatabaseHelper.AddOrUpdateTemplate(template, true);

            // Inserting assigns a non-zero TemplateId, and passing true stores that id as
            // Settings.DefaultTemplateId.
            Assert.NotEqual(0, template.TemplateId);
            Assert.Equal(template.TemplateId, Settings.DefaultTemplateId);
            Assert.Equal("Morning", DatabaseHelper.GetDefaultTemplate().Name);

            template.Name = "Early morning";
            // Updating with false clears the default, although the same template was the default
            // until now.
            DatabaseHelper.AddOrUpdateTemplate(template, false);

            Assert.Equal("Early morning", DatabaseHelper.GetTemplates().Single().Name);
            Assert.Equal(0, Settings.DefaultTemplateId);
            Assert.Null(DatabaseHelper.GetDefaultTemplate());
        }

        [Fact]
        public void DeletingTheDefaultTemplateClearsTheDefault()
        {
            var template = DiaryTemplate.New("Morning");
            DatabaseHelper.AddOrUpdateTemplate(template, true);

            // Deleting the default template resets DefaultTemplateId to 0, so no stale id is left
            // behind.
            DatabaseHelper.DeleteTemplate(template);

            Assert.Empty(DatabaseHelper.GetTemplates());
            Assert.Equal(0, Settings.DefaultTemplateId);
            Assert.Null(DatabaseHelper.GetTemplate(template.TemplateId));
        }

        #endregion

        #region Search and statistics

        [Fact]
        public void SearchFindsTextAndHeadingButNotMarkup()
        {
            Save(Day, "<p>A <strong>Sunny</strong> day</p>");
            Save(Day.AddDays(1), "<p>rain</p>", heading: "Sunny spells");
            Save(Day.AddDays(2), "<p>strong wind</p>");

            // "sunny" in lower case finds "Sunny" both in the text and in the heading, so the
            // search ignores case.
            Assert.Equal(2, DatabaseHelper.SearchEntries("sunny", new SearchFilter()).SelectMany(x => x.Dates).Count());
            // "strong" occurs in the markup of the first entry but only in the text of the third,
            // and only that one is found, so tags are not searched.
            Assert.Single(DatabaseHelper.SearchEntries("strong", new SearchFilter()).SelectMany(x => x.Dates));
            // An empty query with a default filter returns every entry.
            Assert.Equal(3, DatabaseHelper.SearchEntries("", new SearchFilter()).SelectMany(x => x.Dates).Count());
        }

        [Fact]
        public void TheSearchFilterAppliesRatingLocationAndTags()
        {
            var a = Save(Day, "<p>a</p>", 5, lat: 48.2, lon: 16.37);
            DatabaseHelper.SaveTags(a, "x, y");
            DatabaseHelper.AddUpdateEntry(a);
            var b = Save(Day.AddDays(1), "<p>b</p>", 2);
            DatabaseHelper.SaveTags(b, "x");
            DatabaseHelper.AddUpdateEntry(b);
            var tags = DatabaseHelper.GetTagsByType(DiaryTagType.Tag).ToDictionary(t => t.Value, t => t.DiaryTagId);

            // Joins the plain text of every match in sorted order, so a result reads "a", "b" or
            // "ab".
            string Found(SearchFilter filter) => string.Concat(DatabaseHelper.SearchEntries("", filter).SelectMany(x => x.Dates).Select(x => x.PlainText).OrderBy(x => x));

            // Rating2 set to false leaves out b, which is rated 2.
            Assert.Equal("a", Found(new SearchFilter { Rating2 = false }));
            // HasLoc set to false keeps only b, the entry without coordinates.
            Assert.Equal("b", Found(new SearchFilter { HasLoc = false }));
            // With more than one tag, any match counts by default, so both entries pass.
            Assert.Equal("ab", Found(new SearchFilter { TagFilter = { tags["x"], tags["y"] } }));
            // TagFilterAndOperator requires all the tags, and only a has both x and y.
            Assert.Equal("a", Found(new SearchFilter { TagFilter = { tags["x"], tags["y"] }, TagFilterAndOperator = true }));
        }

        [Fact]
        public void StatisticsCountEntriesMediaWordsAndTags()
        {
            var a = WithMedia(Day, "a");
            a.SetText("<p>one two three</p>");
            a.SetRating(4);
            DatabaseHelper.SaveTags(a, "garden");
            DatabaseHelper.SaveTags(a, new List<DiaryTag> { DiaryTag.New("Anna", DiaryTagType.Person) });
            DatabaseHelper.AddUpdateEntry(a);
            var b = Save(Day.AddDays(1), "<p>four</p>", 2);
            DatabaseHelper.SaveTags(b, "garden");
            DatabaseHelper.AddUpdateEntry(b);

            var stats = DatabaseHelper.GetStatistics();

            // a has three words, rating 4 and one image; b has one word and rating 2. Every figure
            // is returned as a string: two entries, one medium, one image, no video.
            Assert.Equal(("2", "1", "1", "0"), (stats.AmountEntries, stats.AmountMediaTotal, stats.AmountMediaImage, stats.AmountMediaVideo));
            // Words: 3 + 1 = 4 in total, at least 1, at most 3, and an average of 2 per entry.
            Assert.Equal(("4", "1", "3", "2"), (stats.WordsTotal, stats.MinWordsPerEntry, stats.MaxWordsPerEntry, stats.AverageWordsPerEntry));
            // The average rating is (4 + 2) / 2 = 3, formatted "0.##" in the app's culture.
            Assert.Equal(3.0.ToString("0.##", Tools.CurrentCulture), stats.AverageRating);
            Assert.StartsWith("garden (2", stats.MostUsedTag);
            Assert.StartsWith("Anna (1", stats.MostTaggedPerson);
            Assert.EndsWith("KB", stats.DatabaseSize);
        }

        #endregion

        #region Upgrade

        [Fact]
        public void AVersionOneDatabaseIsUpgraded()
        {
            var mediaId = Guid.NewGuid();
            Directory.CreateDirectory(Path.GetDirectoryName(App.DatabasePath));
            // The version-one file is written with storeDateTimeAsTicks false, so DateTime values
            // are kept as text. The later connections pass true.
            using (var v1 = new SQLiteConnection(App.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false))
            {
                // Both tables are created by hand, keyed on DateTime, to match the version-one
                // layout the upgrade reads.
                v1.Execute("CREATE TABLE DiaryEntries (DiaryEntryId datetime PRIMARY KEY NOT NULL, Heading varchar, Text varchar, Rating integer NOT NULL, Latitude float NOT NULL, Longitude float NOT NULL)");
                v1.Execute("CREATE TABLE DiaryEvents (DiaryEventId integer PRIMARY KEY AUTOINCREMENT NOT NULL, Type integer NOT NULL, Content varchar, Tag varchar, DiaryEntryId datetime NOT NULL)");
                v1.CreateTable<DiaryMediaV1>();
                v1.CreateTable<DiaryTagV1>();
                v1.CreateTable<DiaryEntryDiaryTagV1>();

                // A null heading and plain text with a newline and an ampersand; the upgrade has
                // to turn these into HTML paragraphs and an empty heading.
                v1.Execute("INSERT INTO DiaryEntries VALUES (?, ?, ?, ?, ?, ?)", Day, null, "Line one\nLine & two", 4, 48.2, 16.37);
                v1.Execute("INSERT INTO DiaryEvents (Type, Content, Tag, DiaryEntryId) VALUES (?, ?, ?, ?)", (int)EventType.Weather, "21 °C", "clear-day", Day);
                // A second weather event for the same entry; only the first one is expected after
                // the upgrade.
                v1.Execute("INSERT INTO DiaryEvents (Type, Content, Tag, DiaryEntryId) VALUES (?, ?, ?, ?)", (int)EventType.Weather, "22 °C", "rain", Day);
                // The old integer id is 1, and the GUID is kept in Description; the upgrade must
                // take it over as the new DiaryMediaId.
                v1.Insert(new DiaryMediaV1 { DiaryMediaId = 1, Type = MediaType.Image, Data = new byte[] { 7, 8, 9 }, Description = mediaId.ToString(), Name = "photo", FileEnding = ".jpg", Index = 0, DiaryEntryId = Day });
                v1.Insert(new DiaryTagV1 { DiaryTagId = "holiday" });
                // The zero-width space in front of this id marks it as a person: after the upgrade
                // it is a Person tag with the prefix removed.
                v1.Insert(new DiaryTagV1 { DiaryTagId = "\u200BAnna" });
                // A tag with no entry; the count of two below shows it is not carried over.
                v1.Insert(new DiaryTagV1 { DiaryTagId = "unused" });
                v1.Insert(new DiaryEntryDiaryTagV1 { DiaryEntryId = Day, DiaryTagId = "holiday" });
                v1.Insert(new DiaryEntryDiaryTagV1 { DiaryEntryId = Day, DiaryTagId = "\u200BAnna" });
            }
            // A version one file other than the diary, such as a downloaded one, keeps its media's data too.
            var other = Path.Combine(Path.GetDirectoryName(App.DatabasePath), "other.db");
            File.Copy(App.DatabasePath, other);
            // UpgradeDatabase returns true when it has converted the file, and the media data
            // stays in the converted copy.
            Assert.True(DatabaseHelper.UpgradeDatabase(other));
            using (var upgraded = new SQLiteConnection(other, SQLiteOpenFlags.ReadOnly, true))
            {
                Assert.Equal(new byte[] { 7, 8, 9 }, upgraded.ExecuteScalar<byte[]>("SELECT Data FROM Media"));
            }

            // The diary file gets no explicit upgrade call, so the first GetEntry has to find it
            // already converted.
            var entry = DatabaseHelper.GetEntry(Day, RetrieveMedia.All, true);

            // Each line becomes its own paragraph, and "&" is escaped as "&amp;".
            Assert.Equal("<p>Line one</p><p>Line &amp; two</p>", entry.Text);
            Assert.Equal(("", 4), (entry.Heading, entry.Rating));
            Assert.Equal(new byte[] { 7, 8, 9 }, entry.Media.Single().Data);
            Assert.Equal(mediaId, entry.Media.Single().DiaryMediaId);
            Assert.Equal("21 °C", entry.Events.Single().Content);
            Assert.Equal(new[] { ("holiday", DiaryTagType.Tag), ("Anna", DiaryTagType.Person) }, entry.Tags.Select(x => (x.Value, x.Type)));
            Assert.Equal(2, DatabaseHelper.GetAllTagsAlphabeticallyExcept(new List<DiaryTag>()).Count);
            using var check = new SQLiteConnection(App.DatabasePath, SQLiteOpenFlags.ReadOnly, true);
            // After the conversion, the file's user_version equals DatabaseVersion.
            Assert.Equal(DatabaseHelper.DatabaseVersion, check.ExecuteScalar<int>("PRAGMA user_version"));
        }

        [Fact]
        public void ACurrentDatabaseIsNotConvertedAgain()
        {
            Save(Day, "<p>Line one</p>");
            // Opens the current diary through DatabaseHelper, so the file is at the current
            // version before the upgrade check.
            DatabaseHelper.GetEntryCount();

            // A file already at the current version is left alone: false, and the content is
            // unchanged.
            Assert.False(DatabaseHelper.UpgradeDatabase(App.DatabasePath));
            Assert.Equal("<p>Line one</p>", DatabaseHelper.GetEntry(Day, RetrieveMedia.None).Text);
        }

        #endregion

        #region Backup and sync

        [Fact]
        public void AnImportedDiaryReplacesTheCurrentOneAndAnyOtherFileIsRefused()
        {
            Save(Day, "<p>imported</p>");
            // The backup holds only the first entry. The entry saved next exists only in the
            // current diary.
            File.Copy(App.DatabasePath, App.DatabaseBackupPath, true);
            Save(Day.AddDays(1), "<p>current</p>");

            // TestDatabase replaces the current diary with the backup, so only one entry is left
            // and FullReload is set.
            DatabaseHelper.TestDatabase();

            Assert.Equal(1, DatabaseHelper.GetEntryCount());
            Assert.True(DatabaseHelper.FullReload);
            File.WriteAllText(App.DatabaseBackupPath, "not a diary");
            // A file that is not a database throws, and the assertion after it shows the diary
            // already in place stays readable.
            Assert.ThrowsAny<Exception>(() => DatabaseHelper.TestDatabase());
            Assert.True(DatabaseHelper.HasEntryAtDateTime(Day));
        }

        [Fact]
        public void TheSyncCopyHasTheMediaRowsButNotTheirData()
        {
            var entry = WithMedia(Day, "a");

            // Vacuum writes the sync copy to SyncPath and returns the ids of the local media.
            var localMedia = DatabaseHelper.Vacuum();

            Assert.Equal(entry.Media.Single().DiaryMediaId, localMedia.Single());
            using var copy = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite, true);
            Assert.Equal(1, DatabaseHelper.GetEntryCount(copy));
            Assert.Equal("a", DatabaseHelper.GetNewMedia(copy).Single().Name);
            // The copy has the media rows but not a single byte of their data.
            Assert.Equal(0, copy.ExecuteScalar<int>("SELECT COUNT(*) FROM Media WHERE Data IS NOT NULL"));
            Assert.Equal(DatabaseHelper.DatabaseVersion, copy.ExecuteScalar<int>("PRAGMA user_version"));
        }

        [Fact]
        public async Task ADownloadedDiaryReplacesTheLocalOneWithItsMedia()
        {
            var kept = WithMedia(Day, "kept");
            var dropped = WithMedia(Day.AddDays(1), "dropped");
            // Makes a sync copy, which the block below edits as if it came from the cloud: the
            // second day and its medium are removed, and a third day is added whose medium has no
            // data.
            DatabaseHelper.Vacuum();
            var newMedia = new DiaryMedia { DiaryMediaId = Guid.NewGuid(), Type = MediaType.Image, Name = "new", FileEnding = ".jpg", Index = 0, DiaryEntryId = Day.AddDays(2) };
            using (var cloud = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite, true))
            {
                cloud.Execute("DELETE FROM Entries WHERE DiaryEntryId = ?", Day.AddDays(1));
                cloud.Execute("DELETE FROM Media WHERE DiaryEntryId = ?", Day.AddDays(1));
                cloud.Insert(DiaryEntry.New(Day.AddDays(2), "<p>from the cloud</p>", 0, ""));
                cloud.Insert(newMedia);
            }

            using (var cloud = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite, true))
            {
                // merge is false here, so the download replaces the diary and the call returns
                // false. The callback stands in for fetching media data and inserts the new medium
                // with bytes {4,2}. The list passes the id of the dropped medium.
                var merged = await DatabaseHelper.ApplyDownloadedDatabaseAsync(cloud, new List<Guid> { dropped.Media[0].DiaryMediaId }, false, (db, cts) =>
                {
                    newMedia.Data = new byte[] { 4, 2 };
                    db.Insert(newMedia);
                    return Task.CompletedTask;
                });
                Assert.False(merged);
            }

            // Only the kept day and the cloud's new day remain; the dropped day is gone.
            Assert.Equal(new[] { Day, Day.AddDays(2) }, DatabaseHelper.LookupBetweenDates(Day.Date, Day.AddDays(5)));
            // The kept medium still has its local data, {1,2,4}, since "kept" has four letters.
            Assert.Equal(new byte[] { 1, 2, 4 }, DatabaseHelper.GetEntry(Day, RetrieveMedia.All).Media.Single().Data);
            Assert.Equal(new byte[] { 4, 2 }, DatabaseHelper.GetEntry(Day.AddDays(2), RetrieveMedia.All).Media.Single().Data);
            Assert.Equal(2, DatabaseHelper.GetMediaForOverview().Count);
        }

        [Fact]
        public async Task AMergeKeepsLocalEntriesAndAddsTheCloudsOnes()
        {
            Save(Day, "<p>local</p>");
            DatabaseHelper.Vacuum();
            using (var cloud = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite, true))
            {
                // The cloud changes the text of every entry and adds an entry with a tag.
                // KeepSyncedCopy was never called, so there is no earlier state to compare
                // against.
                cloud.Execute("UPDATE Entries SET Text = ?", "<p>cloud</p>");
                cloud.Insert(DiaryEntry.New(Day.AddDays(1), "<p>cloud only</p>", 0, ""));
                var tag = DiaryTag.New("trip", DiaryTagType.Tag);
                cloud.Insert(tag);
                cloud.Insert(new DiaryEntryDiaryTag { DiaryEntryId = Day.AddDays(1), DiaryTagId = tag.DiaryTagId });
            }
            // Saved after the copy was made, so this entry exists only on this device.
            Save(Day.AddDays(2), "<p>local only</p>");

            using (var cloud = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite, true))
            {
                Assert.True(await DatabaseHelper.ApplyDownloadedDatabaseAsync(cloud, new List<Guid>(), true, (db, cts) => Task.CompletedTask));
            }

            // With merge set to true, the local text outlives the cloud's change, the cloud-only
            // entry arrives with its tag, and the local-only entry stays.
            Assert.Equal("<p>local</p>", DatabaseHelper.GetEntry(Day, RetrieveMedia.None).Text);
            Assert.Equal("trip", DatabaseHelper.GetEntry(Day.AddDays(1), RetrieveMedia.None, true).Tags.Single().Value);
            Assert.True(DatabaseHelper.HasEntryAtDateTime(Day.AddDays(2)));
        }

        [Fact]
        public async Task AMergeTakesTheCloudsEntryWhereThisDeviceLeftItAsAtTheLastSync()
        {
            Save(Day, "<p>both</p>");
            Save(Day.AddDays(1), "<p>cloud only changes</p>");
            DatabaseHelper.Vacuum();
            // KeepSyncedCopy keeps the state as of this sync. The merge below compares both sides
            // against it.
            DatabaseHelper.KeepSyncedCopy();
            var changed = DatabaseHelper.GetEntry(Day, RetrieveMedia.None);
            changed.SetText("<p>changed here</p>");
            DatabaseHelper.AddUpdateEntry(changed);
            // A second Vacuum copies the local edit into the sync file, which the block below then
            // overwrites for every entry.
            DatabaseHelper.Vacuum();
            using (var cloud = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite, true))
            {
                cloud.Execute("UPDATE Entries SET Text = ?", "<p>changed in the cloud</p>");
                var tag = DiaryTag.New("trip", DiaryTagType.Tag);
                cloud.Insert(tag);
                cloud.Insert(new DiaryEntryDiaryTag { DiaryEntryId = Day.AddDays(1), DiaryTagId = tag.DiaryTagId });
            }

            using (var cloud = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite, true))
            {
                Assert.True(await DatabaseHelper.ApplyDownloadedDatabaseAsync(cloud, new List<Guid>(), true, (db, cts) => Task.CompletedTask));
            }

            // Changed on both sides: this device's text wins.
            Assert.Equal("<p>changed here</p>", DatabaseHelper.GetEntry(Day, RetrieveMedia.None).Text);
            var taken = DatabaseHelper.GetEntry(Day.AddDays(1), RetrieveMedia.None, true);
            // Locally the second day still matches the kept copy, so the cloud's text and its new
            // tag are taken over.
            Assert.Equal("<p>changed in the cloud</p>", taken.Text);
            Assert.Equal("trip", taken.Tags.Single().Value);
        }

        [Fact]
        public async Task ADiarlyArchiveImportsItsDatedNotesAndSkipsTheOtherFiles()
        {
            using var zipped = new MemoryStream();
            // leaveOpen is true, so disposing the writing archive leaves the stream usable.
            // Position is then reset to read it from the start.
            using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
            {
                // Only the path dated as year/month/day with ".md" should be imported. The undated
                // note and the ".txt" file are skipped.
                foreach (var (name, text) in new[] { ("2021/05/03.md", "A walk #spring"), ("a.md", "no date"), ("notes.txt", "not a note") })
                {
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write(text);
                }
            }
            zipped.Position = 0;

            // The import returns the number of entries it created (1). The progress callback is
            // ignored.
            Assert.Equal(1, await MigrationHelper.DiarlyImport(new ZipArchive(zipped), (_, _) => { }));
            // The note's text is wrapped in a paragraph, and the hashtag stays in the text.
            Assert.Equal("<p>A walk #spring</p>", DatabaseHelper.GetEntry(new DateTime(2021, 5, 3), RetrieveMedia.None).Text);
        }

        #endregion

        #region Settings

        [Fact]
        public void SettingsStartWithTheirDefaults()
        {
            Assert.Equal(SyncMode.Disabled, Settings.SyncMode);
            Assert.Equal(15, Settings.FontSize);
            Assert.Equal(2, Settings.Theme);
            Assert.Equal(LoginMethod.None, Settings.LoginMethod);
            Assert.Equal(ToastFrequency.Never, Settings.ToastFrequency);
            Assert.Equal(new TimeSpan(20, 0, 0), Settings.DailyRemindingTime);
            Assert.True(Settings.ShowCalendar && Settings.ShowEntryHeading && Settings.ShowBlockedBackgroundTaskWarning);
            Assert.Empty(Settings.HiddenCalendars);
            Assert.False(Settings.IsAppBought);
            // A fresh data folder sets the installation date on first Init, so it lies within the
            // last minute.
            Assert.InRange(DateTimeOffset.Now - Settings.InstallationDate, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void TheInstallationDateIsKeptAcrossStarts()
        {
            var installed = Settings.InstallationDate;
            // Sleeping makes a freshly taken Now differ from the stored date, so a reset would
            // show.
            System.Threading.Thread.Sleep(20);

            Settings.Init();

            Assert.Equal(installed, Settings.InstallationDate);
        }

        [Fact]
        public void ListSettingsShareTheKeysAndStringsOfTheirPreferenceScreens()
        {
            Settings.SyncMode = SyncMode.Dropbox;
            Settings.FontSize = 18;
            // List settings are stored as the string of their number under the preference key, so
            // a preference screen can read them.
            Assert.Equal("2", Tools.Prefs.GetString("pref_sync_mode", null));
            Assert.Equal("18", Tools.Prefs.GetString("pref_fontSize", null));

            // A preference screen writes its value itself; the settings screen then drops the
            // cached one.
            Tools.Prefs.Edit().PutString("pref_theme", "1").PutBoolean("showEntryTime", true).Apply();
            // Dropping the cached values makes the next read go to the preferences again.
            Settings.RemoveFromCache("pref_theme");
            Settings.RemoveFromCache("showEntryTime");

            Assert.Equal(1, Settings.Theme);
            Assert.True(Settings.ShowEntryTime);
        }

        #endregion

        #region Trial and reminders

        /// <summary>
        /// Writes the installation date and drops its cached copy, so App sees the new date on its
        /// next read.
        /// </summary>
        static void InstalledAgo(TimeSpan ago)
        {
            SettingsHelper.SetSetting("installationDate", DateTimeOffset.Now - ago, null);
            Settings.RemoveFromCache("installationDate");
        }

        [Fact]
        public void TheTrialEndsSevenDaysAfterTheInstallationAndThenAPaidSettingGoesBack()
        {
            // Six days and 23 hours still counts as the trial, with 0 whole days left, and that is
            // when pro settings can be changed.
            InstalledAgo(new TimeSpan(6, 23, 0, 0));
            Assert.True(App.InTrialPhase && App.IsProVersion);
            Assert.Equal("Trial version: 0 days left", App.GetTrialDaysRemainingText());
            Settings.FontSize = 18;

            // Seven days and one minute ends the trial. TryResetProFeatures then returns FontSize
            // to its default of 15, and only buying brings pro back.
            InstalledAgo(new TimeSpan(7, 0, 1, 0));
            Assert.False(App.InTrialPhase || App.IsProVersion);
            App.TryResetProFeatures();
            Assert.Equal(15, Settings.FontSize);
            Settings.IsAppBought = true;
            Assert.True(App.IsProVersion);
        }

        [Fact]
        public void UntilAnEntryIsWrittenTheRemindersOfTodayAndOfAMissedYesterdayStay()
        {
            var today = DateTime.Today;
            // Ids are the day as a yyyyMMdd number times ten: today's reminder adds 1 and
            // yesterday's adds 0. A day number D gives 10D+1 and 10D.
            int todayId = int.Parse(today.ToString("yyyyMMdd")) * 10 + 1, yesterdayId = int.Parse(today.AddDays(-1).ToString("yyyyMMdd")) * 10;
            // Only these two ids are counted, so other notifications on the device don't matter.
            int[] Reminders() => Android.App.NotificationManager.Active.Select(n => n.Id).Where(id => id == todayId || id == yesterdayId).OrderBy(id => id).ToArray();
            Helper.NotificationManager.CancelAll();
            // Today's reminder time has passed.
            Settings.DailyRemindingTime = TimeSpan.Zero;

            // OnceADate shows only today's reminder, although there is no entry for yesterday
            // either.
            Settings.ToastFrequency = ToastFrequency.OnceADate;
            Looper.Run(() => PeriodicTask.CheckReminderNotifications(true));
            Assert.Equal(new[] { todayId }, Reminders());

            // UntilEntered also adds yesterday's reminder, because that day has no entry.
            Settings.ToastFrequency = ToastFrequency.UntilEntered;
            Looper.Run(() => PeriodicTask.CheckReminderNotifications());
            Assert.Equal(new[] { yesterdayId, todayId }, Reminders());

            // An entry for today removes today's reminder, and yesterday's stays until that day
            // has an entry too.
            Save(today.AddHours(8), "<p>Written</p>");
            Looper.Run(() => PeriodicTask.CheckReminderNotifications());
            Assert.Equal(new[] { yesterdayId }, Reminders());

            Save(today.AddDays(-1).AddHours(8), "<p>Caught up</p>");
            Looper.Run(() => PeriodicTask.CheckReminderNotifications());
            Assert.Empty(Reminders());
        }

        #endregion
    }
}
