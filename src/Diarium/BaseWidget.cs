/*
 * Shared app-widget provider logic: each update rebuilds every widget instance from the subclass's
 * BuildRemoteViews. CreateWidget picks one of three layouts, either locked, empty with a message,
 * or a stack. For the stack, it encodes the chosen entries' IDs as comma-separated ticks in the
 * adapter intent's URI, so StackWidgetService can rebuild the list. Item taps go through a
 * broadcast template to WidgetClickReceiver.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Widget;
using MeltaRo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Diarium
{
    public abstract class BaseWidget : AppWidgetProvider
    {
        public abstract RemoteViews BuildRemoteViews(Context context);

        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            foreach (var appWidgetId in appWidgetIds)
            {
                appWidgetManager.UpdateAppWidget(appWidgetId, BuildRemoteViews(context));
            }
        }

        public RemoteViews CreateWidget(Context context, List<DiaryEntry> entries)
        {
            // With a login set, the widget shows only the locked layout and no entry content.
            if (Settings.LoginMethod != LoginMethod.None)
            {
                return new RemoteViews(context.PackageName, Resource.Layout.widget_on_this_day_nologin);
            }

            if (entries.Count == 0)
            {
                RemoteViews views = new RemoteViews(context.PackageName, Resource.Layout.widget_on_this_day_nologin);
                views.SetTextViewText(Android.Resource.Id.Text1, Tools.GetString(Resource.String.NoDiaryEntriesFound));

                return views;
            }

            RemoteViews nonEmptyViews = new RemoteViews(context.PackageName, Resource.Layout.widget_on_this_day);
            Intent intent = new Intent(context, typeof(StackWidgetService));
            // The URI holds ticks in descending ID order, so IDs with ticks 200 and 100 become
            // "200,100"; Aggregate is safe because the list is non-empty here.
            intent.SetData(Android.Net.Uri.FromParts(ContentResolver.SchemeContent,
                string.Join(",", entries.OrderByDescending(x => x.DiaryEntryId).Select(x => x.DiaryEntryId.Ticks.ToString()).Aggregate((x, y) => x + "," + y)), null));

            nonEmptyViews.SetRemoteAdapter(Android.Resource.Id.Background, intent);

            Intent clickIntent = new Intent(Application.Context, typeof(WidgetClickReceiver));

            // The template must be mutable on Android 12 and later, because each item's fill-in
            // intent adds its "date" extra to it.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Application.Context, 1, clickIntent,
                Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Mutable : 0);

            nonEmptyViews.SetPendingIntentTemplate(Android.Resource.Id.Background, pendingIntent);

            return nonEmptyViews;
        }
    }
}
