// Stand-in for Android.Appwidget, Android.Widget.RemoteViews and RemoteViewsService (Mono.Android): the manager keeps the placed widgets, their providers and the RemoteViews they were given; a provider's OnReceive dispatches the widget broadcasts to its callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Widget
{
    /// <summary>Keeps what the widget set on each view id of its layout.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public string Package { get; }
        public int LayoutId { get; }
        public Dictionary<int, string> Texts { get; } = new Dictionary<int, string>();
        public Dictionary<int, ViewStates> Visibilities { get; } = new Dictionary<int, ViewStates>();
        public Dictionary<int, int> ImageResources { get; } = new Dictionary<int, int>();
        public Dictionary<int, Color> TextColors { get; } = new Dictionary<int, Color>();
        public Dictionary<int, int[]> Paddings { get; } = new Dictionary<int, int[]>();
        public Dictionary<int, PendingIntent> ClickIntents { get; } = new Dictionary<int, PendingIntent>();
        public Dictionary<int, Intent> FillInIntents { get; } = new Dictionary<int, Intent>();
        public Dictionary<int, PendingIntent> IntentTemplates { get; } = new Dictionary<int, PendingIntent>();
        public Dictionary<int, Intent> RemoteAdapters { get; } = new Dictionary<int, Intent>();

        /// <summary>The rows a collection view shows, as its RemoteViewsService's factory built them.</summary>
        public Dictionary<int, List<RemoteViews>> Rows { get; } = new Dictionary<int, List<RemoteViews>>();

        public virtual void SetTextViewText(int viewId, string text) => Texts[viewId] = text;
        public virtual void SetViewVisibility(int viewId, ViewStates visibility) => Visibilities[viewId] = visibility;
        public virtual void SetImageViewResource(int viewId, int srcId) => ImageResources[viewId] = srcId;
        public virtual void SetTextColor(int viewId, Color color) => TextColors[viewId] = color;
        public virtual void SetViewPadding(int viewId, int left, int top, int right, int bottom) => Paddings[viewId] = new[] { left, top, right, bottom };
        public virtual void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) => ClickIntents[viewId] = pendingIntent;
        public virtual void SetOnClickFillInIntent(int viewId, Intent fillInIntent) => FillInIntents[viewId] = fillInIntent;
        public virtual void SetPendingIntentTemplate(int viewId, PendingIntent pendingIntentTemplate) => IntentTemplates[viewId] = pendingIntentTemplate;
        public virtual void SetRemoteAdapter(int viewId, Intent intent) => RemoteAdapters[viewId] = intent;
    }

    public abstract class RemoteViewsService : Service
    {
        /// <summary>
        /// Returns null in this stub, unlike Android, whose RemoteViewsService hands back a binder
        /// to its factory; here FillRows creates the service and asks it for its factory directly.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;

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

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetConfigure = "android.appwidget.action.APPWIDGET_CONFIGURE";
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ActionAppwidgetDeleted = "android.appwidget.action.APPWIDGET_DELETED";
        public const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
        public const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
        public const string ActionAppwidgetOptionsChanged = "android.appwidget.action.APPWIDGET_UPDATE_OPTIONS";
        public const string ActionAppwidgetRestored = "android.appwidget.action.APPWIDGET_RESTORED";
        public const string ExtraAppwidgetId = "appWidgetId";
        public const string ExtraAppwidgetIds = "appWidgetIds";
        public const string ExtraAppwidgetOldIds = "appWidgetOldIds";
        public const string ExtraAppwidgetOptions = "appWidgetOptions";

        private static readonly AppWidgetManager instance = new AppWidgetManager();

        private readonly Dictionary<int, ComponentName> _providers = new Dictionary<int, ComponentName>();
        private readonly Dictionary<int, RemoteViews> _views = new Dictionary<int, RemoteViews>();
        private readonly Dictionary<(int, int), RemoteViewsService.IRemoteViewsFactory> _factories = new Dictionary<(int, int), RemoteViewsService.IRemoteViewsFactory>();
        private Context _context;

        public static AppWidgetManager GetInstance(Context context)
        {
            instance._context ??= context.ApplicationContext ?? context;
            return instance;
        }

        /// <summary>
        /// Matches providers by class name alone, unlike Android, which matches the whole
        /// component, package included; the ids also come back sorted.
        /// </summary>
        public virtual int[] GetAppWidgetIds(ComponentName provider) =>
            _providers.Where(x => x.Value.ClassName == provider.ClassName).Select(x => x.Key).OrderBy(x => x).ToArray();

        /// <summary>The RemoteViews the widget was last given, or null.</summary>
        public RemoteViews GetAppWidgetViews(int appWidgetId) => _views.TryGetValue(appWidgetId, out var views) ? views : null;

        public virtual void UpdateAppWidget(int appWidgetId, RemoteViews views)
        {
            _views[appWidgetId] = views;
            foreach (var viewId in views.RemoteAdapters.Keys)
                FillRows(appWidgetId, viewId, false);
        }

        public virtual void NotifyAppWidgetViewDataChanged(int appWidgetId, int viewId) => FillRows(appWidgetId, viewId, true);

        /// <summary>Places a widget of the provider (as the launcher does): the provider hears ENABLED for its first widget, then UPDATE.</summary>
        public bool BindAppWidgetIdIfAllowed(int appWidgetId, ComponentName provider)
        {
            var first = GetAppWidgetIds(provider).Length == 0;
            _providers[appWidgetId] = provider;
            if (first)
                Send(provider, new Intent(ActionAppwidgetEnabled));
            Send(provider, new Intent(ActionAppwidgetUpdate).PutExtra(ExtraAppwidgetIds, new[] { appWidgetId }));
            // Always true in this stub, unlike Android, which returns false when the calling app
            // may not bind widgets.
            return true;
        }

        /// <summary>Removes a placed widget: the provider hears DELETED, and DISABLED after its last one.</summary>
        public void DeleteAppWidgetId(int appWidgetId)
        {
            if (!_providers.Remove(appWidgetId, out var provider))
                return;
            _views.Remove(appWidgetId);
            foreach (var key in _factories.Keys.Where(x => x.Item1 == appWidgetId).ToList())
            {
                _factories[key].OnDestroy();
                _factories.Remove(key);
            }
            Send(provider, new Intent(ActionAppwidgetDeleted).PutExtra(ExtraAppwidgetId, appWidgetId));
            if (GetAppWidgetIds(provider).Length == 0)
                Send(provider, new Intent(ActionAppwidgetDisabled));
        }

        private void Send(ComponentName provider, Intent intent) => _context.SendBroadcast(intent.SetComponent(provider));

        // The widget host binds the collection's RemoteViewsService once and asks its factory for every row;
        // the factory reloads its data when first bound and on each notify.
        private void FillRows(int appWidgetId, int viewId, bool dataChanged)
        {
            if (!_views.TryGetValue(appWidgetId, out var views) || !views.RemoteAdapters.TryGetValue(viewId, out var intent))
                return;
            if (!_factories.TryGetValue((appWidgetId, viewId), out var factory))
            {
                var service = (RemoteViewsService)Activator.CreateInstance(intent.Component.Type, true);
                service.OnCreate();
                factory = _factories[(appWidgetId, viewId)] = service.OnGetViewFactory(intent);
                factory.OnCreate();
                dataChanged = true;
            }
            if (dataChanged)
                factory.OnDataSetChanged();
            views.Rows[viewId] = Enumerable.Range(0, factory.Count).Select(factory.GetViewAt).ToList();
        }
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var manager = AppWidgetManager.GetInstance(context);
            var extras = intent.Extras;
            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    var ids = extras?.GetIntArray(AppWidgetManager.ExtraAppwidgetIds);
                    if (ids != null && ids.Length > 0)
                        OnUpdate(context, manager, ids);
                    break;
                case AppWidgetManager.ActionAppwidgetDeleted:
                    if (extras != null && extras.ContainsKey(AppWidgetManager.ExtraAppwidgetId))
                        OnDeleted(context, new[] { extras.GetInt(AppWidgetManager.ExtraAppwidgetId) });
                    break;
                case AppWidgetManager.ActionAppwidgetOptionsChanged:
                    if (extras != null && extras.ContainsKey(AppWidgetManager.ExtraAppwidgetId))
                        OnAppWidgetOptionsChanged(context, manager, extras.GetInt(AppWidgetManager.ExtraAppwidgetId), extras.Get(AppWidgetManager.ExtraAppwidgetOptions) as Bundle);
                    break;
                case AppWidgetManager.ActionAppwidgetEnabled:
                    OnEnabled(context);
                    break;
                case AppWidgetManager.ActionAppwidgetDisabled:
                    OnDisabled(context);
                    break;
                case AppWidgetManager.ActionAppwidgetRestored:
                    var oldIds = extras?.GetIntArray(AppWidgetManager.ExtraAppwidgetOldIds);
                    var newIds = extras?.GetIntArray(AppWidgetManager.ExtraAppwidgetIds);
                    if (oldIds != null && oldIds.Length > 0)
                    {
                        OnRestored(context, oldIds, newIds);
                        OnUpdate(context, manager, newIds);
                    }
                    break;
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
        public virtual void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions) { }
        public virtual void OnDeleted(Context context, int[] appWidgetIds) { }
        public virtual void OnEnabled(Context context) { }
        public virtual void OnDisabled(Context context) { }
        public virtual void OnRestored(Context context, int[] oldWidgetIds, int[] newWidgetIds) { }
    }
}
