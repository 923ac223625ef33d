/*
 * Shows a dialog with separate date and time fields for changing a diary entry's timestamp, and
 * tapping either field opens a Material date or time picker. The entry's ticks travel through the
 * fragment arguments, and OnCreateDialog rebuilds one local DateTime from them. Both picker
 * callbacks update that same captured variable, so changing the date keeps the chosen time and
 * changing the time keeps the chosen date. Only the OK button reports the result, passing it to
 * DateTimePicked when the hosting activity is a DetailsActivity.
 */
using Android.Content;
using Android.OS;
using Android.Views;

using AndroidX.Fragment.App;

using Google.Android.Material.DatePicker;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using Google.Android.Material.TimePicker;

using MeltaRo;

using System;

using static Google.Android.Material.TextField.TextInputLayout;
using AlertDialog_Builder = AndroidX.AppCompat.App.AlertDialog.Builder;

namespace Diarium
{
    public class ChangeDateTimeDialog : DialogFragment
    {
        const string DATE_TICKS = "DATE_TICKS";

        /// <summary>
        /// Stores the ticks of DiaryEntryId rather than the entry itself, so the value can live in
        /// the arguments bundle, which the fragment manager keeps when the fragment is recreated.
        /// </summary>
        public static ChangeDateTimeDialog NewInstance(DiaryEntry entry)
        {
            var frag = new ChangeDateTimeDialog { Arguments = new Bundle(1) };
            frag.Arguments.PutLong(DATE_TICKS, entry.DiaryEntryId.Ticks);
            return frag;
        }

        public override Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var view = Android.Views.LayoutInflater.From(Activity)!.Inflate(Resource.Layout.dialog_datetime, null)!;
            DateTime pickedDate = new DateTime(Arguments!.GetLong(DATE_TICKS));
            DateTime minDate = Helper.MinDateTime(pickedDate, App.MinDate);
            DateTime maxDate = Helper.MaxDateTime(pickedDate, App.MaxDate);
            MaterialAutoCompleteTextView datePicker = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.dialog_datetime_date_picker)!;
            (datePicker.Parent!.Parent as TextInputLayout)!.EndIconVisible = false;
            datePicker.Text = Tools.GetAbbreviatedDayName(pickedDate) + ", " + pickedDate.ToShortDateString();
            datePicker.Click += (s, e) =>
            {
                // The calendar opens on the current value and limits selection to the
                // minDate..maxDate range computed above.
                var picker = MaterialDatePicker.Builder.DatePicker()!.SetSelection(Tools.ToAndroidMillis(pickedDate))!.SetCalendarConstraints(new CalendarConstraints.Builder()!.SetStart(Tools.ToAndroidMillis(minDate))!.SetEnd(Tools.ToAndroidMillis(maxDate))!.Build())!.Build()!;
                picker.AddOnPositiveButtonClickListener(new DatePickerResultListener((start, end) =>
                {
                    // Only the calendar day of the selection is used, and the time of day already
                    // held is added back. For example, picking the 5th while the value is the 2nd
                    // at 14:30 gives the 5th at 14:30.
                    pickedDate = start.Date + pickedDate.TimeOfDay;
                    datePicker.Text = Tools.GetAbbreviatedDayName(pickedDate) + ", " + pickedDate.ToShortDateString();
                }));
                picker.Show(Activity!.SupportFragmentManager!, picker.ToString());
            };
            MaterialAutoCompleteTextView timePicker = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.dialog_datetime_time_picker)!;
            (timePicker.Parent!.Parent as TextInputLayout)!.EndIconVisible = false;
            timePicker.Text = pickedDate.ToShortTimeStringFixed();
            timePicker.Click += (s, e) =>
            {
                // The clock follows the device's 12/24-hour setting and opens at the hour and
                // minute currently held.
                MaterialTimePicker picker = new MaterialTimePicker.Builder()!.SetTimeFormat(Tools.Is24hFormat ? TimeFormat.Clock24h : TimeFormat.Clock12h)!.SetHour(pickedDate.Hour)!.SetMinute(pickedDate.Minute)!.Build()!;
                picker.AddOnPositiveButtonClickListener(new DefaultClickListener(() =>
                {
                    // Seconds and finer parts are dropped. A value of 09:15:42 changed to 10:05
                    // becomes 10:05:00 on the same day.
                    pickedDate = pickedDate.Date + new TimeSpan(picker.Hour, picker.Minute, 0);
                    timePicker.Text = pickedDate.ToShortTimeStringFixed();
                }));
                picker.Show(Activity!.SupportFragmentManager!, picker.ToString());
            };
            // pickedDate is read only when OK is tapped, so it carries whatever both pickers last
            // set, and cancelling discards it.
            return Tools.SetNegativeButton(new MaterialAlertDialogBuilder(Activity!)
                .SetView(view)!
                .SetTitle(Resource.String.entry_change_date_time)!
                .SetPositiveButton(Resource.String.ok, (se, ev) =>
                {
                    (Activity as DetailsActivity)?.DateTimePicked(pickedDate);
                })!, Resource.String.cancel)
                .Create()!;
        }
    }
}
