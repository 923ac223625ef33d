/*
 * Serves the stack widget's items. The service splits the comma-separated ticks from the adapter
 * intent's URI into dates. The factory then builds one view per date from the stored entry, adding
 * a fill-in intent with that entry's ticks for the click template. It shows the first picture as a
 * rounded thumbnail or hides the image view.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Widget;
using MeltaRo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Diarium
{
    [Service(Permission = "android.permission.BIND_REMOTEVIEWS")]
    public class StackWidgetService : RemoteViewsService
    {
        public override IRemoteViewsFactory OnGetViewFactory(Intent intent)
        {
            // Each part must parse as a long, which matches the format written by
            // BaseWidget.CreateWidget.
            return new StackRemoteViewsFactory(intent.Data.SchemeSpecificPart.Split(',')
                .Select(x => new DateTime(long.Parse(x))).ToList());
        }
    }

    class StackRemoteViewsFactory : Java.Lang.Object, RemoteViewsService.IRemoteViewsFactory
    {
        List<DateTime> dateTimes { get; set; }

        public StackRemoteViewsFactory(List<DateTime> dates)
        {
            dateTimes = dates;
        }

        public int Count => dateTimes.Count;

        public bool HasStableIds => true;

        public RemoteViews LoadingView => null;

        public int ViewTypeCount => 1;

        /// <summary>
        /// The position doubles as a stable ID, because the date list never changes for a given
        /// factory.
        /// </summary>
        public long GetItemId(int position) => position;

        public RemoteViews GetViewAt(int position)
        {
            RemoteViews remoteViews = new RemoteViews(Application.Context.PackageName, Resource.Layout.widget_content);
            // Only the first picture is loaded, since that is the only media the view shows.
            DiaryEntry entry = DatabaseHelper.GetEntry(dateTimes[position], RetrieveMedia.FirstPic, false);

            // If no entry exists for the date, the layout is returned with its default contents.
            if (entry != null)
            {
                remoteViews.SetViewVisibility(Resource.Id.heading, entry.HeaderVisible.SetVisible());
                remoteViews.SetTextViewText(Resource.Id.heading, entry.Heading);
                remoteViews.SetTextViewText(Resource.Id.text1, entry.Html);
                remoteViews.SetTextViewText(Resource.Id.title, entry.GetTitleDate(false, false));

                Intent intent = new Intent();
                intent.PutExtra("date", entry.DiaryEntryId.Ticks);
                // Supplies the extra that WidgetClickReceiver reads once the tap is merged into
                // the pending-intent template.
                remoteViews.SetOnClickFillInIntent(Resource.Id.LayoutDiaryEntry, intent);

                DiaryMedia media = entry.Media.FirstOrDefault();

                if (media != null)
                {
                    Bitmap bitmap = BitmapFactory.DecodeByteArray(media.Data, 0, media.Data.Length);
                    // Crops to 200×200 px; the radius scales 4dp by the ratio of 200 px to a 70dp
                    // display size.
                    bitmap = ThumbnailUtils.ExtractThumbnail(bitmap, 200, 200);

                    // Make bitmap rounded because CornerRadius doesn't work here
                    bitmap = bitmap?.WithCornerRadius(Tools.DpToPx(4) * (200 / Tools.DpToPx(70)));

                    if (bitmap != null)
                    {
                        remoteViews.SetImageViewBitmap(Resource.Id.HeaderImage, bitmap);
                    }
                }
                else
                {
                    remoteViews.SetViewVisibility(Resource.Id.HeaderImage, Android.Views.ViewStates.Gone);
                }
            }

            return remoteViews;
        }

        public void OnCreate()
        {
        }

        public void OnDataSetChanged()
        {
        }

        public void OnDestroy()
        {
        }
    }
}
