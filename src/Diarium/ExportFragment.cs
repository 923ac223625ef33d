/*
 * Lets the user pick what to export from the diary (which data fields, a date range, a format, an
 * optional tag filter and separate-file options), then runs the export and offers to save or share
 * the result. OnCreateView reads the layout, sets the starting choices and wires every handler.
 * The export button passes the collected choices to ExportHelper.ExportEntry and stores the
 * returned file path in App.ExportPath. Both the save launcher and the share intent read that
 * path, so an export must finish before either can run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.View.Menu;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Util;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Flexbox;
using Google.Android.Material.DatePicker;
using Google.Android.Material.Dialog;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;
using MeltaRo;

namespace Diarium
{
    public class ExportFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Labels of the nine exportable fields. Their positions match selectedData and the
        /// argument order passed to ExportEntry: 0 date, 1 text, 2 mood, 3 location, 4 media files,
        /// 5 weather, 6 sun, 7 lunar phase, 8 tags.
        /// </summary>
        private readonly string[] dataToExportItems;
        /// <summary>
        /// Chosen export range. It starts as the first and last entry dates and is replaced when
        /// the range picker is confirmed.
        /// </summary>
        private DateTime start, end;
        /// <summary>
        /// One flag per entry in dataToExportItems. The whole array is replaced when the data
        /// dialog is confirmed.
        /// </summary>
        private bool[] selectedData;
        /// <summary>
        /// Tags to filter by. The AddDiaryTag placeholder stays as the last element, so chosen tags
        /// are inserted before it.
        /// </summary>
        private ObservableCollection<DiaryTag> tags;

        /// <summary>
        /// Both launchers are registered in OnCreateView and used from the dialog shown after a
        /// successful export.
        /// </summary>
        private ActivityResultLauncher createFileLauncher;
        private ActivityResultLauncher shareFileLauncher;

        private CheckBox separateFilesCheckBox;
        private CheckBox separateMediaFilesCheckBox;
        private CheckBox filterByTagsBox;
        private MaterialAutoCompleteTextView formatBox;
        private RecyclerView tagList;

        public ExportFragment()
        {
            dataToExportItems = new[] { Tools.GetString(Resource.String.date), Tools.GetString(Resource.String.text), Tools.GetString(Resource.String.mood), Tools.GetString(Resource.String.location), Tools.GetString(Resource.String.mediafiles), Tools.GetString(Resource.String.weather), Tools.GetString(Resource.String.sun), Tools.GetString(Resource.String.lunarphase), Tools.GetString(Resource.String.tags) };

            tags = new ObservableCollection<DiaryTag>() { new AddDiaryTag(DiaryTagType.Tag) };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_export, container, false);
            // Every field starts selected. Weather, sun and lunar phase (indices 5 to 7) then
            // follow the app settings, so features the user has turned off start unchecked.
            selectedData = Enumerable.Repeat(true, dataToExportItems.Length).ToArray();
            selectedData[5] = Settings.IntegrateWeather;
            selectedData[6] = Settings.SunriseSunset;
            selectedData[7] = Settings.Lunarphase;

            // The range starts as the full span of entries, and the same span later limits the
            // picker's calendar.
            var minDate = start = DatabaseHelper.MinEntryDate;
            var maxDate = end = DatabaseHelper.MaxEntryDate;

            var dataBox = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.dataTextView);
            (dataBox.Parent.Parent as TextInputLayout).EndIconVisible = false;
            dataBox.Text = GetDataSelectionString();
            dataBox.Click += (s, e) => {
                // The dialog edits a copy made by ToArray, so closing it without OK leaves
                // selectedData and the shown text unchanged; only the positive button swaps the
                // copy in.
                var workingSet = selectedData.ToList().ToArray();
                new MaterialAlertDialogBuilder(Activity).SetTitle(Resource.String.choose_data).SetMultiChoiceItems(dataToExportItems, workingSet, (s, e) => {
                    workingSet[e.Which] = e.IsChecked;
                }).SetPositiveButton(Resource.String.OK, (s, e) => {
                    selectedData = workingSet;
                    dataBox.Text = GetDataSelectionString();
                }).Show();
            };

            separateFilesCheckBox = view.FindViewById<CheckBox>(Resource.Id.exportSeparateFilesCheckBox);
            separateMediaFilesCheckBox = view.FindViewById<CheckBox>(Resource.Id.exportSeparateMediaFilesCheckBox);

            var dateLayout = view.FindViewById<TextInputLayout>(Resource.Id.rangeLayout);
            dateLayout.EndIconVisible = false;
            dateLayout.Hint = Tools.GetString(Resource.String.timeframe) + " - " + Tools.GetString(Resource.String.example_date);
            var dateRangePicker = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.rangeTextView);
            dateRangePicker.Text = Tools.ToMediumDateStringFixed(start) + " - " + Tools.ToMediumDateStringFixed(end);
            dateRangePicker.Click += (s, e) =>
            {
                // The picker opens on the current selection, and its calendar only allows dates
                // between the first and last entry.
                var datePicker = MaterialDatePicker.Builder.DateRangePicker().SetSelection(new Pair(start.ToAndroidMillis(), end.ToAndroidMillis())).SetCalendarConstraints(new CalendarConstraints.Builder().SetStart(minDate.ToAndroidMillis()).SetEnd(maxDate.ToAndroidMillis()).Build()).Build();
                // The listener's parameters hide the fields of the same name, so the fields are
                // assigned through this.
                datePicker.AddOnPositiveButtonClickListener(new DatePickerResultListener((start, end) => {
                    this.start = start;
                    this.end = end;
                    dateRangePicker.Text = Tools.ToMediumDateStringFixed(start) + " - " + Tools.ToMediumDateStringFixed(end);
                }));
                datePicker.Show(Activity.SupportFragmentManager, datePicker.ToString());
            };

            var formats = Helper.ExportFormats;
            formatBox = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.formatTextView);
            // Passing false to SetText stops the dropdown from filtering on the preset text. Tag
            // holds the index of the chosen format, which ExportFragment_Click casts back to int;
            // it starts at 0 to match the preselected first format.
            formatBox.SetText(formats[0], false);
            formatBox.Tag = 0;
            formatBox.Adapter = new NoFilterArrayAdapter<string>(Activity, Resource.Layout.dropdown_item, formats);
            formatBox.ItemClick += (s, e) => {
                formatBox.Tag = e.Position;
            };

            tagList = view.FindViewById<RecyclerView>(Resource.Id.tagListView);
            tagList.SetAdapter(new TagListAdapter(tags, Tag_Clicked));
            tagList.SetLayoutManager(new FlexboxLayoutManager(Activity));
            // The tag list stays hidden until the filter box is checked.
            tagList.Visibility = ViewStates.Gone;
            // Changes to tags reach the RecyclerView through Tags_CollectionChanged, and
            // OnDestroyView unsubscribes it again.
            tags.CollectionChanged += Tags_CollectionChanged;

            filterByTagsBox = view.FindViewById<CheckBox>(Resource.Id.filterByTagsBox);
            filterByTagsBox.CheckedChange += (s, e) => {
                tagList.Visibility = Tools.SetVisible(e.IsChecked);
            };

            var exportButton = view.FindViewById<ExtendedFloatingActionButton>(Resource.Id.exportFab);
            exportButton.Click += ExportFragment_Click;

            // After the user picks a destination, the file at App.ExportPath is copied to the
            // returned URI. A cancelled picker returns without writing.
            createFileLauncher = RegisterForActivityResult(
                new ActivityResultContracts.StartActivityForResult(),
                new ActivityResultCallback(async (result) => {
                    if (result.ResultCode != (int)Result.Ok)
                        return;
                    await IOUtil.WriteToUrl(App.ExportPath, result.Data.Data);
                    Tools.ShowToast(Resource.String.file_saved_success, ToastLength.Short);
                }));
            // Sharing only shows a toast when the chooser reports OK; nothing else depends on its
            // result.
            shareFileLauncher = RegisterForActivityResult(
                new ActivityResultContracts.StartActivityForResult(),
                new ActivityResultCallback((result) => {
                    if (result.ResultCode != (int)Result.Ok)
                        return;

                    Tools.ShowToast(Resource.String.file_saved_success, ToastLength.Short);
                }));

            return view;
        }

        public override void OnDestroyView()
        {
            // The adapter and the tag list's handler are detached so neither keeps the view alive
            // after it is gone.
            tagList.SetAdapter(null);
            tags.CollectionChanged -= Tags_CollectionChanged;
            base.OnDestroyView();
        }

        private void Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Tools.HandleCollectionChange(e, tagList);
        }

        private async void ExportFragment_Click(object sender, EventArgs e)
        {
            // Users without the pro version get the locked-feature prompt, and no export runs.
            if (!App.IsProVersion)
            {
                IapHelper.ShowFeatureLockedPrompt();
                return;
            }

            // The dialog is dismissed in finally, so it closes on success, on an exception and on
            // an early return.
            var progressDialog = MyProgressDialog.Show(ChildFragmentManager, -1, Tools.GetString(Resource.String.exporting));
            try
            {
                // Arguments follow the selectedData indices in order. The tag collection is passed
                // only when the filter box is checked, and null otherwise.
                App.ExportPath = await ExportHelper.ExportEntry(start, end, separateFilesCheckBox.Checked, selectedData[0], selectedData[1], selectedData[2], selectedData[3], selectedData[4], selectedData[5], selectedData[6], selectedData[7], selectedData[8], separateMediaFilesCheckBox.Checked, (int)formatBox.Tag, filterByTagsBox.Checked ? tags : null);
                // The export is awaited, so the fragment may be detached by the time it finishes;
                // without an Activity no dialog can be built.
                if (Activity == null)
                    return;

                Tools.SetNegativeButton(new MaterialAlertDialogBuilder(Activity).SetTitle(Resource.String.export_success), Resource.String.cancel).SetItems(new string[] { Tools.GetString(Resource.String.save_on_device), Tools.GetString(Resource.String.action_share) }, (s, c) => {
                    // Item 0 asks for a destination through createFileLauncher. Item 1 shares the
                    // file through a chooser, with a content URI and a read grant so the receiving
                    // app can open it.
                    if (c.Which == 0)
                        Helper.SaveFile(createFileLauncher, Path.GetFileName(App.ExportPath), Tools.GetMimeType(App.ExportPath));
                    else
                        shareFileLauncher.Launch(Intent.CreateChooser(new Intent(Intent.ActionSend).SetType(Tools.GetMimeType(App.ExportPath)).PutExtra(Intent.ExtraStream, MyFileProvider.GetUriForPath(App.ExportPath)).AddFlags(ActivityFlags.GrantReadUriPermission), Tools.GetString(Resource.String.export_success)));
                }).Show();
            }
            catch (Exception ex)
            {
                // Failures are only logged under the "export" id, and no result dialog appears.
                Tools.LogException(ex, new Dictionary<string, string>() { { "id", "export" } });
            }
            finally
            {
                progressDialog.DismissAllowingStateLoss();
            }
        }

        private void Tag_Clicked(View view, int position)
        {
            var clickedTag = tags[position];
            // The placeholder opens a popup of tags not yet chosen; any other tag opens a menu
            // whose delete action removes it from the filter.
            if (clickedTag is AddDiaryTag)
            {
                var popup = new AndroidX.AppCompat.Widget.PopupMenu(Activity, view);
                ((MenuBuilder)popup.Menu).SetOptionalIconsVisible(true);
                var tagsToAdd = DatabaseHelper.GetAllTagsAlphabeticallyExcept(tags);
                foreach (var tag in tagsToAdd)
                    popup.Menu.Add(0, (int)tag.DiaryTagId, 0, tag.Value).SetIcon(tag.TypeIcon);

                popup.MenuItemClick += (s, ev) => {
                    // Inserting at Count - 1 keeps the placeholder last. For example, with two
                    // chosen tags plus the placeholder (Count 3), the new tag goes to index 2.
                    tags.Insert(tags.Count - 1, tagsToAdd.First(x => x.DiaryTagId == ev.Item.ItemId));
                };
                popup.Show();
            }
            else
                Tools.ShowContextMenu(Activity, view, Resource.Menu.context_delete_edit, new int[] { Resource.Id.action_delete }, (se, ev) => {
                    tags.Remove(clickedTag);
                });
        }

        private string GetDataSelectionString()
        {
            // Joins the labels whose flag is set; for example, flags set only at 0 and 1 give the
            // first two labels separated by ", ". With nothing selected it returns a dash instead
            // of an empty string.
            var finalString = string.Join(", ", dataToExportItems.Where((x, i) => selectedData[i]));
            if (!string.IsNullOrEmpty(finalString))
                return finalString;
            return "—";
        }
    }
}
