// Stand-in for Material's date and time pickers (Xamarin.Google.Android.Material): dialog fragments
// that wait for the device to answer. The shown picker is reachable through its static Showing; the
// device selects a date, a range or a time on it and presses OK, which runs the positive-button
// listeners as Material does.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

namespace Google.Android.Material.DatePicker
{
    /// <summary>The months the picker offers (by default January 1900 to December 2100).</summary>
    public class CalendarConstraints : Java.Lang.Object
    {
        private CalendarConstraints(long start, long end)
        {
            Start = start;
            End = end;
        }

        /// <summary>UTC millis in the first and the last month offered.</summary>
        public long Start { get; }
        public long End { get; }

        /// <summary>Whether the day lies in a month that the picker offers.</summary>
        internal bool IsOffered(DateTime day)
        {
            var first = MaterialDatePicker.DayOf(Start);
            var last = MaterialDatePicker.DayOf(End);
            return day >= new DateTime(first.Year, first.Month, 1) && day < new DateTime(last.Year, last.Month, 1).AddMonths(1);
        }

        public class Builder : Java.Lang.Object
        {
            private long start = MaterialDatePicker.MillisOf(new DateTime(1900, 1, 1));
            private long end = MaterialDatePicker.MillisOf(new DateTime(2100, 12, 31));

            public Builder SetStart(long month) { start = month; return this; }
            public Builder SetEnd(long month) { end = month; return this; }

            public CalendarConstraints Build()
            {
                if (MaterialDatePicker.DayOf(start) > MaterialDatePicker.DayOf(end))
                {
                    throw new Java.Lang.IllegalArgumentException("start Month cannot be after end Month");
                }
                return new CalendarConstraints(start, end);
            }
        }
    }

    /// <summary>
    /// The date picker. A single date is a Long of UTC-midnight millis; a range is an AndroidX Pair
    /// of two such Longs.
    /// </summary>
    public class MaterialDatePicker : DialogFragment
    {
        private readonly List<IMaterialPickerOnPositiveButtonClickListener> positiveListeners = new List<IMaterialPickerOnPositiveButtonClickListener>();
        private readonly int titleTextResId;
        private AlertDialog dialog;

        private MaterialDatePicker(bool isRange, int titleTextResId, Java.Lang.Object selection, CalendarConstraints constraints)
        {
            IsRange = isRange;
            this.titleTextResId = titleTextResId;
            Selection = selection;
            Constraints = constraints;
        }

        /// <summary>The picker on screen, or null.</summary>
        public static MaterialDatePicker Showing { get; private set; }

        public bool IsRange { get; }
        public CalendarConstraints Constraints { get; }
        public Java.Lang.Object Selection { get; private set; }

        public string HeaderText
        {
            get
            {
                if (Selection is AndroidX.Core.Util.Pair pair)
                {
                    return Format(pair.First) + " – " + Format(pair.Second);
                }
                return Selection == null ? (IsRange ? "Select dates" : "Select date") : Format(Selection);
            }
        }

        internal static long MillisOf(DateTime day) => (long)(day.Date - DateTime.UnixEpoch.Date).TotalMilliseconds;
        internal static DateTime DayOf(long millis) => DateTime.UnixEpoch.AddMilliseconds(millis).Date;
        private static string Format(Java.Lang.Object millis) => millis == null ? "…" : DayOf((long)millis).ToString("d MMM yyyy", CultureInfo.InvariantCulture);

        public bool AddOnPositiveButtonClickListener(IMaterialPickerOnPositiveButtonClickListener onPositiveButtonClickListener)
        {
            positiveListeners.Add(onPositiveButtonClickListener);
            return true;
        }

        /// <summary>The device picks one day (single-date picker); false if the day is not offered.</summary>
        public bool Select(DateTime day)
        {
            if (IsRange || Constraints != null && !Constraints.IsOffered(day.Date))
            {
                return false;
            }
            Selection = MillisOf(day);
            Refresh();
            return true;
        }

        /// <summary>The device picks the first and the last day (range picker); false if not allowed.</summary>
        public bool SelectRange(DateTime start, DateTime end)
        {
            if (!IsRange || start.Date > end.Date || Constraints != null && (!Constraints.IsOffered(start.Date) || !Constraints.IsOffered(end.Date)))
            {
                return false;
            }
            Selection = new AndroidX.Core.Util.Pair(MillisOf(start), MillisOf(end));
            Refresh();
            return true;
        }

        /// <summary>The device presses OK: the listeners get the selection, then the picker closes.</summary>
        public bool PressOk()
        {
            var ok = dialog?.GetButton(-1);
            return ok != null && ok.Enabled && ok.PerformClick();
        }

        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // A plain AppCompat alert takes the place of Material's calendar. It shows only the
            // title and the header text, and the date changes only through Select or SelectRange.
            dialog = new AlertDialog.Builder(RequireContext())
                .SetTitle(titleTextResId != 0 ? GetString(titleTextResId) : IsRange ? "Select dates" : "Select date")
                .SetMessage(HeaderText)
                .SetPositiveButton("OK", (s, e) =>
                {
                    foreach (var listener in positiveListeners.ToArray())
                    {
                        listener.OnPositiveButtonClick(Selection);
                    }
                })
                .SetNegativeButton("Cancel", (s, e) => { })
                .Create();
            Showing = this;
            Refresh();
            return dialog;
        }

        public override void OnDismiss(global::Android.Content.IDialogInterface dialogInterface)
        {
            if (Showing == this)
            {
                Showing = null;
            }
            base.OnDismiss(dialogInterface);
        }

        // OK is pressable only once a complete selection is made.
        private void Refresh()
        {
            if (dialog == null)
            {
                return;
            }
            dialog.SetMessage(HeaderText);
            var ok = dialog.GetButton(-1);
            if (ok != null)
            {
                ok.Enabled = Selection is AndroidX.Core.Util.Pair pair ? pair.First != null && pair.Second != null : Selection != null;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly bool isRange;
            private int titleTextResId;
            private Java.Lang.Object selection;
            private CalendarConstraints constraints;

            private Builder(bool isRange) { this.isRange = isRange; }

            public static Builder DatePicker() => new Builder(false);
            public static Builder DateRangePicker() => new Builder(true);

            public Builder SetTitleText(int titleTextResId) { this.titleTextResId = titleTextResId; return this; }
            public Builder SetSelection(Java.Lang.Object selection) { this.selection = selection; return this; }
            public Builder SetCalendarConstraints(CalendarConstraints bounds) { constraints = bounds; return this; }

            public MaterialDatePicker Build() => new MaterialDatePicker(isRange, titleTextResId, selection, constraints ?? new CalendarConstraints.Builder().Build());
        }
    }
}

namespace Google.Android.Material.TimePicker
{
    public static class TimeFormat
    {
        public const int Clock12h = 0;
        public const int Clock24h = 1;
    }

    /// <summary>The time picker: an hour (0-23) and a minute, answered by the device.</summary>
    public class MaterialTimePicker : DialogFragment
    {
        private readonly List<View.IOnClickListener> positiveListeners = new List<View.IOnClickListener>();
        private readonly int titleTextResId;
        private AlertDialog dialog;

        private MaterialTimePicker(int titleTextResId, int timeFormat, int hour, int minute)
        {
            this.titleTextResId = titleTextResId;
            TimeFormat = timeFormat;
            Hour = hour;
            Minute = minute;
        }

        /// <summary>The picker on screen, or null.</summary>
        public static MaterialTimePicker Showing { get; private set; }

        public int TimeFormat { get; }
        public int Hour { get; private set; }
        public int Minute { get; private set; }

        public string HeaderText => TimeFormat == TimePicker.TimeFormat.Clock24h
            ? Hour.ToString("00") + ":" + Minute.ToString("00")
            : ((Hour + 11) % 12 + 1).ToString() + ":" + Minute.ToString("00") + (Hour < 12 ? " AM" : " PM");

        public bool AddOnPositiveButtonClickListener(View.IOnClickListener listener)
        {
            positiveListeners.Add(listener);
            return true;
        }

        /// <summary>The device sets the time (hour 0-23); false if it is not a time of day.</summary>
        public bool SetTime(int hour, int minute)
        {
            if (hour < 0 || hour > 23 || minute < 0 || minute > 59)
            {
                return false;
            }
            Hour = hour;
            Minute = minute;
            dialog?.SetMessage(HeaderText);
            return true;
        }

        /// <summary>The device presses OK: the listeners run, then the picker closes.</summary>
        public bool PressOk()
        {
            var ok = dialog?.GetButton(-1);
            return ok != null && ok.Enabled && ok.PerformClick();
        }

        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // A plain alert with the time as its message takes the place of Material's clock face
            // and keyboard input, and the time changes only through SetTime.
            dialog = new AlertDialog.Builder(RequireContext())
                .SetTitle(titleTextResId != 0 ? GetString(titleTextResId) : "Select time")
                .SetMessage(HeaderText)
                .SetPositiveButton("OK", (s, e) =>
                {
                    foreach (var listener in positiveListeners.ToArray())
                    {
                        listener.OnClick(dialog.GetButton(-1));
                    }
                })
                .SetNegativeButton("Cancel", (s, e) => { })
                .Create();
            Showing = this;
            return dialog;
        }

        public override void OnDismiss(global::Android.Content.IDialogInterface dialogInterface)
        {
            if (Showing == this)
            {
                Showing = null;
            }
            base.OnDismiss(dialogInterface);
        }

        public class Builder : Java.Lang.Object
        {
            private int titleTextResId;
            private int timeFormat = TimePicker.TimeFormat.Clock12h;
            private int hour;
            private int minute;

            public Builder SetTitleText(int titleTextResId) { this.titleTextResId = titleTextResId; return this; }
            public Builder SetTimeFormat(int format) { timeFormat = format; return this; }
            public Builder SetHour(int hour) { this.hour = hour; return this; }
            public Builder SetMinute(int minute) { this.minute = minute; return this; }

            public MaterialTimePicker Build() => new MaterialTimePicker(titleTextResId, timeFormat, hour % 24, minute % 60);
        }
    }
}
