// Stand-in for Android's home-screen widgets (android.appwidget, RemoteViews and RemoteViewsService of
// android.widget): no launcher draws them; the device can place a widget, which the app's provider then
// fills, read what the widget's views hold, list its collection items and tap one.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ExtraAppwidgetIds = "appWidgetIds";

        /// <summary>A widget placed on the home screen: its provider and the views the provider last gave it.</summary>
        public sealed class Widget
        {
            internal Widget(int id, Type provider)
            {
                Id = id;
                Provider = provider;
            }

            public int Id { get; }
            public Type Provider { get; }
            public RemoteViews Views { get; internal set; }
        }

        private static readonly AppWidgetManager instance = new AppWidgetManager();
        private static readonly List<Widget> widgets = new List<Widget>();
        private static int nextId = 1;

        private AppWidgetManager() { }

        public static AppWidgetManager GetInstance(Context context) => instance;

        /// <summary>The widgets on the home screen.</summary>
        public static IList<Widget> Widgets { get { lock (widgets) { return widgets.ToList(); } } }

        public void UpdateAppWidget(int appWidgetId, RemoteViews views)
        {
            lock (widgets)
            {
                var widget = widgets.FirstOrDefault(w => w.Id == appWidgetId);
                if (widget != null)
                {
                    widget.Views = views;
                }
            }
        }

        public int[] GetAppWidgetIds(ComponentName provider)
        {
            lock (widgets)
            {
                return widgets.Where(w => w.Provider.FullName == provider.ClassName).Select(w => w.Id).ToArray();
            }
        }

        /// <summary>The user placed a widget of the provider: it is added and the provider is asked to update it.</summary>
        public static int Place(Type provider)
        {
            Widget widget;
            lock (widgets)
            {
                widget = new Widget(nextId++, provider);
                widgets.Add(widget);
            }
            Update(widget.Id);
            return widget.Id;
        }

        /// <summary>Sends the update broadcast for a placed widget, as the launcher does.</summary>
        public static void Update(int appWidgetId)
        {
            var widget = Widgets.First(w => w.Id == appWidgetId);
            var context = Android.App.Application.Context;
            context.SendBroadcast(new Intent(context, widget.Provider).SetAction(ActionAppwidgetUpdate).PutExtra(ExtraAppwidgetIds, new[] { appWidgetId }));
        }

        /// <summary>
        /// The items of the widget's collection view (none without one), as the launcher gets them:
        /// binds the RemoteViewsService the adapter intent names and asks its factory for every item.
        /// </summary>
        public static IList<RemoteViews> Items(int appWidgetId)
        {
            var widget = Widgets.First(w => w.Id == appWidgetId);
            var items = new List<RemoteViews>();
            var adapter = widget.Views?.adapters.Values.FirstOrDefault();
            if (adapter == null)
            {
                return items;
            }
            Looper.Run(() =>
            {
                var service = (RemoteViewsService)Activator.CreateInstance(adapter.Component.Type);
                service.OnCreate();
                var factory = service.OnGetViewFactory(new Intent(adapter));
                factory.OnCreate();
                factory.OnDataSetChanged();
                for (int i = 0; i < factory.Count; i++)
                {
                    items.Add(factory.GetViewAt(i));
                }
                factory.OnDestroy();
                service.OnDestroy();
            });
            return items;
        }

        /// <summary>
        /// Taps an item of the widget's collection view: the item's fill-in intent goes into the
        /// template pending intent of the collection view, which is then sent. False if nothing reacts.
        /// </summary>
        public static bool TapItem(int appWidgetId, RemoteViews item)
        {
            var template = Widgets.First(w => w.Id == appWidgetId).Views?.templates.Values.FirstOrDefault();
            var fillIn = item.fillIns.Values.FirstOrDefault();
            if (template == null || fillIn == null)
            {
                return false;
            }
            template.Send(fillIn);
            return true;
        }
    }

    /// <summary>A receiver that takes the widget broadcasts and calls OnUpdate for the update action.</summary>
    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == AppWidgetManager.ActionAppwidgetUpdate)
            {
                var ids = intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds);
                if (ids != null && ids.Length > 0)
                {
                    OnUpdate(context, AppWidgetManager.GetInstance(context), ids);
                }
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
    }
}

namespace Android.Widget
{
    /// <summary>The views of a widget as the app describes them: a layout and what to set on its views.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        private readonly Dictionary<int, string> texts = new Dictionary<int, string>();
        private readonly Dictionary<int, ViewStates> visibility = new Dictionary<int, ViewStates>();
        private readonly Dictionary<int, Bitmap> bitmaps = new Dictionary<int, Bitmap>();
        internal readonly Dictionary<int, Intent> adapters = new Dictionary<int, Intent>();
        internal readonly Dictionary<int, PendingIntent> templates = new Dictionary<int, PendingIntent>();
        internal readonly Dictionary<int, Intent> fillIns = new Dictionary<int, Intent>();

        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public string Package { get; }
        public int LayoutId { get; }

        public void SetTextViewText(int viewId, string text) => texts[viewId] = text;
        public void SetTextViewText(int viewId, Java.Lang.ICharSequence text) => texts[viewId] = text?.ToString();
        public void SetViewVisibility(int viewId, ViewStates visibility) => this.visibility[viewId] = visibility;
        public void SetImageViewBitmap(int viewId, Bitmap bitmap) => bitmaps[viewId] = bitmap;
        public void SetRemoteAdapter(int viewId, Intent intent) => adapters[viewId] = intent;
        public void SetPendingIntentTemplate(int viewId, PendingIntent pendingIntentTemplate) => templates[viewId] = pendingIntentTemplate;
        public void SetOnClickFillInIntent(int viewId, Intent fillInIntent) => fillIns[viewId] = fillInIntent;

        /// <summary>The text set on a view, or null.</summary>
        public string TextOf(int viewId) => texts.TryGetValue(viewId, out var t) ? t : null;

        /// <summary>The visibility set on a view (visible unless set).</summary>
        public ViewStates VisibilityOf(int viewId) => visibility.TryGetValue(viewId, out var v) ? v : ViewStates.Visible;

        /// <summary>The bitmap set on an image view, or null.</summary>
        public Bitmap BitmapOf(int viewId) => bitmaps.TryGetValue(viewId, out var b) ? b : null;

        /// <summary>The bitmaps set on image views.</summary>
        public IEnumerable<Bitmap> Bitmaps => bitmaps.Values;

        /// <summary>The ids of the views that have a text set.</summary>
        public IEnumerable<int> TextViewIds => texts.Keys;
    }

    /// <summary>A service that hands a widget's collection view the factory of its items.</summary>
    public abstract class RemoteViewsService : Android.App.Service
    {
        public abstract IRemoteViewsFactory OnGetViewFactory(Intent intent);

        public interface IRemoteViewsFactory : Android.Runtime.IJavaObject
        {
            int Count { get; }
            bool HasStableIds { get; }
            RemoteViews LoadingView { get; }
            int ViewTypeCount { get; }
            long GetItemId(int position);
            RemoteViews GetViewAt(int position);
            void OnCreate();
            void OnDataSetChanged();
            void OnDestroy();
        }
    }
}
