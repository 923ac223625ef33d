/*
 * App widget that lists entries matching today's date, using BaseWidget to pick a locked, empty or
 * stacked layout.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using MeltaRo;
using System;

namespace Diarium
{
    [BroadcastReceiver(Label = "@string/OnThisDay", Exported = false)]
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate })]
    [MetaData("android.appwidget.provider", Resource = "@xml/widget_info")]
    public class OnThisDayWidget : BaseWidget
    {
        public override RemoteViews BuildRemoteViews(Context context)
        {
            return CreateWidget(context, DatabaseHelper.GetOnThisDayEntries(DateTime.Today));
        }
    }
}
