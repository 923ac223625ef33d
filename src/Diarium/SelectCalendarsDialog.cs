using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Google.Android.Material.Dialog;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using Android.Database;
using Android.Provider;
using MeltaRo;

namespace Diarium
{
	/// <summary>
	/// Creates a dialog for hiding system calendars
	/// </summary>
	public class SelectCalendarsDialog : AndroidX.Fragment.App.DialogFragment
	{
		List<SystemCalendar> calendars = new List<SystemCalendar>();
		static string[] calendarProjection = new string[] { CalendarContract.Calendars.InterfaceConsts.Id, CalendarContract.Calendars.InterfaceConsts.CalendarColor, CalendarContract.Calendars.InterfaceConsts.AccountName, CalendarContract.Calendars.InterfaceConsts.Name };

		/// <summary>
		/// Called after the dialog has been created
		/// </summary>
		/// <param name="savedInstanceState">Data after a state change</param>
		/// <returns>A new dialog</returns>
		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			View customView = LayoutInflater.From(Activity).Inflate(Resource.Layout.select_calendars_dialog, null);
			try
			{
				// Only the four projected columns are read. A missing column throws from
				// GetColumnIndexOrThrow, and that exception is not caught here.
				ICursor cursor = Context.ContentResolver.Query(CalendarContract.Calendars.ContentUri, calendarProjection, null, null);
				if (cursor != null)
				{
					int idIndex = cursor.GetColumnIndexOrThrow(CalendarContract.Calendars.InterfaceConsts.Id);
					int nameIndex = cursor.GetColumnIndexOrThrow(CalendarContract.Calendars.InterfaceConsts.Name);
					int colorIndex = cursor.GetColumnIndexOrThrow(CalendarContract.Calendars.InterfaceConsts.CalendarColor);
					int accountIndex = cursor.GetColumnIndexOrThrow(CalendarContract.Calendars.InterfaceConsts.AccountName);

					while (cursor.MoveToNext())
					{
						// The ID is kept as a string so it can be compared directly with the
						// entries of Settings.HiddenCalendars.
						calendars.Add(new SystemCalendar
						{
							ID = cursor.GetInt(idIndex).ToString(),
							Name = cursor.GetString(nameIndex) + " (" + cursor.GetString(accountIndex) + ")",
							Color = Tools.FixCalendarColor(cursor.GetInt(colorIndex))
						});
					}
					// The cursor is closed only when the loop finishes. An exception thrown inside
					// the loop skips this call.
					cursor.Close();
				}
			}
			catch (Java.Lang.LinkageError) { }

			ListView calendarList = customView.FindViewById<ListView>(Resource.Id.select_calendar_list);
			calendarList.Adapter = new CalendarSpinnerAdapter(Activity, calendars);
			calendarList.ItemClick += CalendarList_ItemClick;

			return Tools.SetPositiveButton(new MaterialAlertDialogBuilder(Activity).SetView(customView)
														.SetTitle(Resource.String.select_calendars_dialog_title), Resource.String.tools_close)
														.Create();
		}

		/// <summary>
		/// Invoked when the user selects a calendar
		/// </summary>
		/// <param name="sender">Calendar item list</param>
		/// <param name="e">Context of the click</param>
		private void CalendarList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			CheckBox checkbox = e.View.FindViewById<CheckBox>(Resource.Id.select_calendar_item_list_text);
			checkbox.Checked = !checkbox.Checked;

			// The checkbox has already been toggled above, so IsSelected is read after the flip
			// and decides whether the ID is added to or removed from the hidden list.
			SystemCalendar cal = calendars[e.Position];
			List<string> hiddenCalendars = Settings.HiddenCalendars.ToList();
			if (cal.IsSelected) hiddenCalendars.Add(cal.ID);
			else hiddenCalendars.Remove(cal.ID);
			Settings.HiddenCalendars = hiddenCalendars.ToArray();
		}
	}

	/// <summary>
	/// A spinner printing system calendars with a name and an additional color indicator
	/// </summary>
	public class CalendarSpinnerAdapter : ArrayAdapter<SystemCalendar>
	{
		/// <summary>
		/// Creates a new Calendar Spinner Adapter
		/// </summary>
		/// <param name="context">App context</param>
		/// <param name="calendars">List of system calendars</param>
		public CalendarSpinnerAdapter(Context context, IList<SystemCalendar> calendars) : base(context, Resource.Layout.select_item_calendar, Resource.Id.select_calendar_item_list_text, calendars) { }

		/// <summary>
		/// Creates a view for the given position
		/// </summary>
		/// <param name="position">Position in the list</param>
		/// <param name="convertView">A view to be reused</param>
		/// <param name="parent">Parent</param>
		/// <returns>A new view showing the name and the color of the calendar</returns>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			SystemCalendar calendar = GetItem(position);

			// The base adapter inflates or reuses the row. Every property is then reset here,
			// because a recycled view still carries the previous calendar's state.
			View view = base.GetView(position, convertView, parent);
			CheckBox textField = view.FindViewById<CheckBox>(Resource.Id.select_calendar_item_list_text);
			textField.Text = calendar.Name;
			textField.Checked = calendar.IsSelected;
			textField.SetMaxLines(2);
			// The calendar colour tints the checkbox's compound drawable, so each row shows its
			// own colour.
			textField.CompoundDrawableTintList = Android.Content.Res.ColorStateList.ValueOf(calendar.Color);

			return view;
		}
	}
}
