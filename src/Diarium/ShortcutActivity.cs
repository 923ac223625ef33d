/*
 * Turns launcher shortcut actions into screens: a new entry at the current time, today's
 * on-this-day list, or the details of the date that GetNextDate returns when called with tomorrow.
 * Any other action throws, and NoHistory keeps this activity off the back stack.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Diarium
{
	[Activity(Name = "zenvafen.Diarium.ShortcutActivity", NoHistory = true)]
	public class ShortcutActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			Intent intent;
			switch (Intent.Action)
			{
				case "newEntry":
					intent = DetailsActivity.GetIntent(DateTime.Now);
					break;

				case "onthisday":
					intent = new Intent(this, typeof(EntryListActivity)).PutExtra("onThisDayDate", DateTime.Today.Ticks);
					break;

				case "today":
					intent = DetailsActivity.GetIntent(DatabaseHelper.GetNextDate(DateTime.Today.AddDays(1), false));
					break;

				default:
					throw new NotImplementedException("unknown action " + Intent.Action);
			}
			Helper.LaunchActivityIntent(this, intent);
		}
	}
}
