/*
 * Opens the details screen for the entry whose ticks arrive in the tapped widget item's "date"
 * extra.
 */
using Android.Appwidget;
using Android.Content;
using System;

namespace Diarium
{
    [BroadcastReceiver(Exported = false)]
    public class WidgetClickReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            long date = intent.GetLongExtra("date", 0);

            // A missing extra yields the default 0, which is ignored.
            if (date > 0)
            {
                Helper.LaunchActivityIntent(context, DetailsActivity.GetIntent(new DateTime(date)));
            }
        }
    }
}
