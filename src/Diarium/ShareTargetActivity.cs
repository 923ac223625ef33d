/*
 * Receives content shared from other apps, one item or several, and lets the user pick the day it
 * belongs to. Choices are preset day buttons whose offset back from today comes from each button's
 * tag, a date picker, and, for a single media store item, a header with the date the item was
 * taken. A picked day with several entries offers a popup to choose one; otherwise the one
 * existing entry or a new entry is used. The shared subject, text and files are added, the entry
 * is saved, its details are opened and this activity finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.DatePicker;
using MeltaRo;

namespace Diarium
{
	[Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Keyboard, NoHistory = true, Exported = true)]
	[IntentFilter(new[] { Intent.ActionSend }, DataMimeTypes = new[] { "*/*" }, Categories = new[] { Intent.CategoryDefault })]
	[IntentFilter(new[] { Intent.ActionSendMultiple }, DataMimeTypes = new[] { "*/*" }, Categories = new[] { Intent.CategoryDefault })]
	public class ShareTargetActivity : AppCompatActivity
	{
		// Non-null while an import runs; AddToEntryAsync uses it to ignore further picks.
		MyProgressDialog progressDialog;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.share_target);

			Android.Widget.Button customButton = FindViewById<Android.Widget.Button>(Resource.Id.btnCustom);
			customButton.Click += (s, e) =>
			{
				MaterialDatePicker picker = MaterialDatePicker.Builder.DatePicker().SetTitleText(Resource.String.pick_date)
					.SetSelection(DateTime.Today.ToAndroidMillis()).Build();
				picker.AddOnPositiveButtonClickListener(new DatePickerResultListener((start, _) => { Btn_Click(customButton, start); }));
				picker.Show(SupportFragmentManager, picker.ToString());
			};
			InitButton(Resource.Id.btn1d);
			InitButton(Resource.Id.btn2d);
			InitButton(Resource.Id.btn3d);
			InitButton(Resource.Id.btn4d);
			InitButton(Resource.Id.btn5d);
			InitButton(Resource.Id.btn6d);
			InitButton(Resource.Id.btn7d);

			// If the provider throws UnsupportedOperationException on the query, the header simply
			// stays hidden.
			try
			{
				// Only a single shared item from the media store is queried for the date it was
				// taken.
				if (Intent.Action == Intent.ActionSend && Intent.GetParcelableExtra(Intent.ExtraStream) is Android.Net.Uri uri && IOUtil.IsMediaStore(uri))
				{
					ICursor cursor = ContentResolver.Query(uri, new[] { "datetaken" }, null, null, null);
					if (cursor != null)
					{
						try
						{
							int dateColumnIndex = cursor.GetColumnIndex("datetaken");
							// Without a row (the item is gone) or the column, no suggested date
							// header is shown.
							if (!cursor.MoveToFirst() || dateColumnIndex == -1)
							{
								// Returning here still runs the finally block, so the cursor is
								// always closed.
								return;
							}

							long dateTaken = cursor.GetLong(dateColumnIndex);
							// The taken date is read as milliseconds since the Unix epoch and
							// converted to local time.
							DateTime date = Tools.UnixEpoch.AddMilliseconds(dateTaken).ToLocalTime();
							// Dates outside the app's allowed range get no header.
							if (date < App.MinDate || date > App.MaxDate)
							{
								return;
							}

							Android.Widget.Button header = FindViewById<Android.Widget.Button>(Resource.Id.header);
							header.Visibility = ViewStates.Visible;
							header.Text = $"{Tools.GetAbbreviatedDayName(date)}, {date.ToShortDateString()}";
							header.Click += (s, e) => Btn_Click(s as Android.Widget.Button, date);
						}
						finally
						{
							cursor.Close();
						}
					}
				}
			}
			catch (Java.Lang.UnsupportedOperationException)
			{
			}
		}

		private void InitButton(int btnId)
		{
			Android.Widget.Button btn = FindViewById<Android.Widget.Button>(btnId);
			// The tag holds how many days back the button is, e.g. tag "2" gives the day two days
			// before today; "0" gives today.
			DateTime day = DateTime.Today.AddDays(-int.Parse(btn.Tag.ToString()));
			// The button for today gets two lines: an upper-case "today" label, then the day name
			// and date.
			if(day == DateTime.Today)
			{
				string todayString = Tools.GetString(Resource.String.today).ToUpper();
				SpannableString spannableDate = new(todayString + "\n" + Tools.GetAbbreviatedDayName(day) + ", " + day.ToShortDateString());
				// The span covers only the label, enlarging it to 1.3 times the size of the date
				// line.
				spannableDate.SetSpan(new RelativeSizeSpan(1.3f), 0, todayString.Length, SpanTypes.ExclusiveExclusive);

				btn.TextFormatted = spannableDate;
			}
			else
			{
				btn.Text = Tools.GetAbbreviatedDayName(day) + ", " + day.ToShortDateString();
			}
			btn.Click += (s, e) => Btn_Click(s as Android.Widget.Button, day);
		}

		private async void Btn_Click(Android.Widget.Button btn, DateTime day)
		{
			var entries = DatabaseHelper.GetEntriesOfDay(day, RetrieveMedia.None);
			// With more than one entry that day the user chooses one from a popup; each menu
			// item's id is its index in entries.
			if (entries.Count > 1)
			{
				PopupMenu menu = new(this, btn);
				(menu.Menu as AndroidX.AppCompat.View.Menu.MenuBuilder).SetOptionalIconsVisible(true);
				foreach (DiaryEntry entry in entries)
				{
					// IndexOf gives the entry's list position, which the click handler uses to
					// look the entry up again.
					menu.Menu.Add(0, entries.IndexOf(entry), 0, entry.HeadingOrTime).SetIcon(Resource.Drawable.entry_pin);
				}

				menu.MenuItemClick += async (se, ev) =>
				{
					await AddToEntryAsync(entries[ev.Item.ItemId]);
				};
				menu.Show();
			}
			else
			{
				// With no entry, a new one is created on the picked day at the current time of
				// day, e.g. a pick at 14:30 gives that day at 14:30.
				DiaryEntry entry = entries.FirstOrDefault() ?? DiaryEntry.New(day.Date + DateTime.Now.TimeOfDay, null, default);
				await AddToEntryAsync(entry);
			}
		}

		private async Task AddToEntryAsync(DiaryEntry entry)
		{
			// A second pick while an import runs is ignored.
			if (progressDialog != null)
			{
				return;
			}
			progressDialog = MyProgressDialog.Show(SupportFragmentManager, -1, Tools.GetString(Resource.String.importing));
			// Yielding briefly lets the dialog appear before the synchronous database work that
			// follows.
			await Task.Delay(10);

			DatabaseHelper.LoadMediaForSharing(entry);

			// Subject and text are both passed; either may be null when the sender did not supply
			// it.
			entry.AddSharedContent(new List<string>() { Intent.GetStringExtra(Intent.ExtraSubject), Intent.GetStringExtra(Intent.ExtraText) });

			if (Intent.Action == Intent.ActionSend && Intent.GetParcelableExtra(Intent.ExtraStream) is Android.Net.Uri uri)
			{
				await Helper.AttachFileAsync(uri, entry, this, false);
			}
			else if (Intent.Action == Intent.ActionSendMultiple && Intent.GetParcelableArrayListExtra(Intent.ExtraStream) is IList uris)
			{
				List<Android.Net.Uri> list = new();
				for (int i = 0; i < uris.Count; i++)
				{
					list.Add(uris[i] as Android.Net.Uri);
				}
				await Helper.AttachFilesAsync(list, entry, this, false);
			}

			// An ObjectDisposedException in this block is only logged, and the steps after the
			// throwing one are skipped.
			try
			{
				DatabaseHelper.AddUpdateEntry(entry);
				progressDialog.DismissAllowingStateLoss();
				Tools.ShowToast(string.Format(Tools.GetString(Resource.String.entry_modified_date), Tools.GetAbbreviatedDayName(entry.DiaryEntryId) + ", " + entry.DiaryEntryId.ToShortDateString()), Android.Widget.ToastLength.Short);
				Helper.LaunchActivityIntent(this, DetailsActivity.GetIntent(entry.DiaryEntryId));
				Finish();
			}
			catch (ObjectDisposedException e)
			{
				Tools.LogException(e);
			}
		}
	}
}
