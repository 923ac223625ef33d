/*
 * App widget that shows a single randomly chosen diary entry through the shared BaseWidget layout
 * logic.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Widget;

namespace Diarium
{
    [BroadcastReceiver(Label = "@string/Android_FlashbackWidget", Exported = false)]
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate })]
    [MetaData("android.appwidget.provider", Resource = "@xml/widget_info")]
    public class FlashbackWidget : BaseWidget
    {
        public override RemoteViews BuildRemoteViews(Context context)
        {
            return CreateWidget(context, DatabaseHelper.GetRandomEntries(1));
        }
    }
}
