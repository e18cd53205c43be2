// What Android and a user's finger do to the app: start it, press, type, choose, go back; and what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Engine;
using Google.Android.Material.Navigation;
using Google.Android.Material.Tabs;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid;

namespace AndroidHost
{
    /// <summary>
    /// Drives the app from outside: each public method performs a system event or a touch and
    /// returns a text dump of the screen. The fields are static, so every Finger instance shares
    /// the pause between touches, the widget id counter and the last link already printed.
    /// </summary>
    public class Finger
    {
        /// <summary>Creates the Application, runs OnCreate, starts the launcher activity; returns the first screen.</summary>
        public string Start()
        {
            // The scheduler is assigned before the Application is created, so code built during
            // startup that reads RxApp.MainThreadScheduler gets the host's main-thread scheduler.
            RxApp.MainThreadScheduler = AndroidRuntime.MainThreadScheduler;
            // The phone is set to Russian, as the app's texts are.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            // The Application is created first and the launcher is started after it. Screen then
            // runs pending work until idle before it reads the views.
            AndroidRuntime.StartApplication(typeof(MainApplication));
            AndroidRuntime.Launch();
            return Screen();
        }

        /// <summary>Starts the app anew, as its launcher icon does after the task was closed.</summary>
        public string Restart()
        {
            // A null link makes Route start the launcher with NewTask and ClearTask but no "route"
            // extra, so SplashActivity hands no route on to NavigationDrawerActivity.
            Run(() => Route(null));
            return Screen();
        }

        /// <summary>Runs one command line and returns what the screen shows afterwards.</summary>
        public string Execute(string line)
        {
            // Splits the line into at most three parts: the command, its first argument and the
            // rest, which may hold spaces. "tap button 2" gives arg "button" and rest "2".
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var arg = parts.Length > 1 ? parts[1] : null;
            var rest = parts.Length > 2 ? parts[2] : null;
            try
            {
                switch (parts[0])
                {
                    case "screen": break;
                    case "tap": Run(() => Find(arg, rest == null ? 0 : int.Parse(rest)).PerformClick()); break;
                    // The text is cut from the trimmed line without RemoveEmptyEntries. "type
                    // phone 900 123" sets "900 123", and "type phone" with no text sets an empty
                    // string.
                    case "type": Run(() => ((TextView)Find(arg)).Text = line.Trim().Split(' ', 3).ElementAtOrDefault(2) ?? ""); break;
                    // Only the word "on" checks the button; any other word, or none, unchecks it.
                    case "check": Run(() => ((CompoundButton)Find(arg)).Checked = rest == "on"); break;
                    case "menu": Run(() => Menu(arg)); break;
                    case "row": Run(() => Row(Find(arg), int.Parse(rest))); break;
                    // The label is everything after "dialog", so labels with spaces work. Press
                    // matches it without regard to case.
                    case "dialog": Run(() => Press(line.Trim().Substring("dialog".Length).Trim())); break;
                    // Back is not wrapped in Run, so it neither waits for the touch gap nor moves
                    // lastTouch.
                    case "back": AndroidRuntime.PressBack(); break;
                    case "pull": Run(() => ((AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout)Find(arg)).Pull()); break;
                    case "scroll": Run(() => ((AndroidX.Core.Widget.NestedScrollView)Find(arg)).FullScroll(FocusSearchDirection.Down)); break;
                    // Only the last dialog is cast. If another kind of dialog lies on top, the
                    // cast fails and the InvalidCastException comes back as a "! " line.
                    case "date": Run(() => ((DatePickerDialog)AndroidRuntime.Dialogs.Last()).Date = DateTime.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "route": Run(() => Route(arg)); break;
                    // Changing connectivity is not a touch, so it skips Run and its wait.
                    case "network": Plugin.Connectivity.CrossConnectivity.SetConnected(arg == "on"); break;
                    // The widget command returns the app's screen followed by the widget's own
                    // dump.
                    case "widget": Run(() => Widget(arg, rest)); return Screen() + Environment.NewLine + WidgetScreen(arg);
                    default: return "commands: screen, tap <id> [n], type <id> <text>, check <id> on|off, menu <item id>, row <list id> <n>, dialog <button>, back, pull <refresh layout id>, scroll <scroll view id>, date <yyyy-mm-dd>, route <link>, network on|off, widget <provider> [tap <view id> | row <n>]";
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is InvalidCastException || e is FormatException || e is NullReferenceException)
            {
                // Only these four exception types turn into a "! message" reply. A bad number in
                // "tap" or "row" makes int.Parse throw FormatException, which lands here. Any
                // other exception type propagates to the caller.
                return "! " + e.Message;
            }
            return Screen();
        }

        /// <summary>
        /// Source of ids for widgets placed by Widget. It is pre-incremented, so the first widget
        /// gets 1.
        /// </summary>
        private static int widgets;

        /// <summary>
        /// UTC time at the end of the last Run. It starts at DateTime.MinValue, so the first touch
        /// never waits.
        /// </summary>
        private static DateTime lastTouch;

        /// <summary>The last link handed to another app that a screen printed.</summary>
        private static Intent lastOpened;

        /// <summary>Runs a touch on the main thread; a finger needs a moment between two touches (the app ignores a second one within 500 ms).</summary>
        private static void Run(Action action)
        {
            // The gap is counted from the end of the previous touch. If it ended 200 ms ago, this
            // touch sleeps 400 ms first. 600 ms stays above the app's 500 ms window.
            var wait = lastTouch.AddMilliseconds(600) - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
                System.Threading.Thread.Sleep(wait);
            AndroidRuntime.Run(action);
            lastTouch = DateTime.UtcNow;
        }

        /// <summary>
        /// -1 is Android's View.NO_ID. Such views get no name, and Describe prints them as "-".
        /// </summary>
        private static string Name(int id) => id == -1 ? null : ResourceTable.NameOf(id);

        private static int Id(string name) => ResourceTable.GetId("id", name);

        /// <summary>The window the finger reaches: the top dialog's content, else the current activity's.</summary>
        private static IEnumerable<ViewGroup> Windows()
        {
            // Only the topmost dialog is searched, and it comes before the activity, so Find
            // prefers a dialog's view over an activity view with the same id.
            var dialog = AndroidRuntime.Dialogs.LastOrDefault();
            if (dialog != null)
                yield return dialog.Content;
            if (AndroidRuntime.CurrentActivity != null)
                yield return AndroidRuntime.CurrentActivity.Content;
        }

        /// <summary>The <paramref name="n"/>th shown view with that id (a list's rows repeat their ids).</summary>
        private static View Find(string name, int n = 0)
        {
            var id = Id(name);
            // OrderBy is stable and false sorts before true, so uncovered views come first in tree
            // order and n counts among them. With two stacked fragments that both show "button", n
            // = 0 is the top fragment's button.
            return Windows().SelectMany(w => w.Descendants()).Where(v => v.Id == id && v.IsShown).OrderBy(Covered).ElementAtOrDefault(n)
                ?? throw new InvalidOperationException($"no view '{name}' on the screen");
        }

        /// <summary>A view of a fragment that a fragment added later to the same container lies over.</summary>
        private static bool Covered(View view)
        {
            // Walks from the view up through its parents. The view is covered when the ancestor
            // directly inside fragmentContainer is not that container's last child, because only
            // the last-added fragment counts as on top.
            for (var child = view; child.Parent is ViewGroup parent; child = parent)
                if (parent.Id == Id("fragmentContainer") && parent.GetChildAt(parent.ChildCount - 1) != child)
                    return true;
            return false;
        }

        private static void Menu(string name)
        {
            var navigation = AndroidRuntime.CurrentActivity.Content.Descendants().OfType<NavigationView>().FirstOrDefault()
                ?? throw new InvalidOperationException("no drawer menu");
            // PerformIdentifierAction reports false when no item with that id handled the action;
            // that becomes an error reply.
            if (!navigation.Menu.PerformIdentifierAction(ResourceTable.GetId("id", name), 0))
                throw new InvalidOperationException($"menu item '{name}' did nothing");
        }

        private static void Row(View list, int n)
        {
            // The order of cases matters. A plain RecyclerView is matched before any ViewGroup
            // case, and a ViewPager that holds a shown RecyclerView goes to that recycler first.
            // For recyclers, n indexes the rows attached now, not adapter positions.
            switch (list)
            {
                case RecyclerView recycler:
                    (recycler.GetChildAt(n) ?? throw new InvalidOperationException($"no row {n}")).PerformClick();
                    break;
                case Spinner spinner:
                    spinner.SetSelection(n);
                    break;
                case Android.Gms.Maps.MapView map:
                    // n counts only the visible markers, in the map's order.
                    map.Map.ClickMarker(map.Map.Markers.Where(m => m.Visible).ElementAtOrDefault(n) ?? throw new InvalidOperationException($"no marker {n}"));
                    break;
                case AdapterView adapterView:
                    // The row index is passed as both position and id.
                    adapterView.PerformItemClick(adapterView.GetChildAt(n), n, n);
                    break;
                case TabLayout tabs:
                    (tabs.GetChildAt(n) ?? throw new InvalidOperationException($"no tab {n}")).PerformClick();
                    break;
                // Wrappers such as refresh layouts hand the row to the first shown RecyclerView
                // inside them.
                case ViewGroup group when group.Descendants().OfType<RecyclerView>().FirstOrDefault(r => r.IsShown) is { } inner:
                    Row(inner, n);
                    break;
                case AndroidX.ViewPager.Widget.ViewPager pager:
                    // Example: with three pages, "row 3" is refused. A pager with no adapter
                    // counts as having no pages.
                    if (n >= (pager.Adapter?.Count ?? 0))
                        throw new InvalidOperationException($"no page {n}");
                    pager.SetCurrentItem(n, true);
                    // After switching pages, the first child that reports IsShown gets the click.
                    Enumerable.Range(0, pager.ChildCount).Select(pager.GetChildAt).First(v => v.IsShown).PerformClick();
                    break;
                case ViewGroup group when group.Descendants().OfType<AndroidX.ViewPager.Widget.ViewPager>().FirstOrDefault() is { } pager:
                    Row(pager, n);
                    break;
                default:
                    throw new InvalidOperationException("not a list");
            }
        }

        private static void Press(string text)
        {
            var dialog = AndroidRuntime.Dialogs.LastOrDefault();
            // Dialog buttons are searched before list items, and the first case-insensitive match
            // wins.
            var button = dialog?.Buttons.Concat(dialog.Items).FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (button != null)
            {
                button.Press();
                return;
            }
            // When no dialog has the label, the most recent snackbar whose action text matches is
            // pressed.
            var snackbar = AndroidRuntime.Snackbars.LastOrDefault(s => string.Equals(s.ActionText, text, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"no button '{text}'");
            snackbar.PressAction();
        }

        /// <summary>A link opened from outside: Android starts the app's launcher with it.</summary>
        private static void Route(string link)
        {
            // The launcher is the app type whose ActivityAttribute sets MainLauncher. The flags
            // clear the running task, as a link opened from outside would.
            var launcher = ResourceTable.AppTypes().First(t => (Attribute.GetCustomAttribute(t, typeof(ActivityAttribute)) as ActivityAttribute)?.MainLauncher == true);
            var app = AndroidRuntime.Application;
            var intent = new Intent(app, launcher).AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            app.StartActivity(link == null ? intent : intent.PutExtra("route", link));
        }

        /// <summary>
        /// A provider can be named by its short or its full type name.
        /// </summary>
        private static Type Provider(string name) =>
            ResourceTable.AppTypes().FirstOrDefault(t => t.Name == name || t.FullName == name) ?? throw new InvalidOperationException($"no provider '{name}'");

        /// <summary>
        /// The system's update of a home-screen widget; the widget is placed first when it isn't yet, and the launcher opens
        /// its configuration activity, if it has one, and takes the widget away again when that is cancelled.
        /// "tap &lt;view id&gt;" presses a button of the widget, "row &lt;n&gt;" a row of its list.
        /// </summary>
        private static void Widget(string name, string touch)
        {
            var app = AndroidRuntime.Application;
            var type = Provider(name);
            var provider = new ComponentName(app, Java.Lang.Class.FromType(type));
            var manager = AppWidgetManager.GetInstance(app);
            var ids = manager.GetAppWidgetIds(provider);
            if (touch != null)
            {
                // Only the first placed widget's views are touched.
                var views = ids.Length == 0 ? null : manager.GetAppWidgetViews(ids[0]);
                var what = touch.Split(' ', 2);
                if (what[0] == "tap")
                {
                    (views?.ClickIntents.GetValueOrDefault(Id(what.ElementAtOrDefault(1))) ?? throw new InvalidOperationException($"no button '{what.ElementAtOrDefault(1)}' on the widget")).Send();
                    return;
                }
                // A row touch uses the first list the widget has.
                var list = views?.Rows.Keys.FirstOrDefault() ?? throw new InvalidOperationException("no list on the widget");
                // A missing row number parses "" and throws FormatException.
                var row = views.Rows[list].ElementAtOrDefault(int.Parse(what.ElementAtOrDefault(1) ?? "")) ?? throw new InvalidOperationException($"no row {what.ElementAtOrDefault(1)}");
                // The row's first fill-in intent is merged into the list's template intent when it
                // is sent.
                views.IntentTemplates[list].Send(app, Result.Ok, row.FillInIntents.Values.First());
                return;
            }
            // Placing a widget returns without the update broadcast, so a second "widget" command
            // is needed to update it.
            if (ids.Length == 0)
            {
                var id = ++widgets;
                manager.BindAppWidgetIdIfAllowed(id, provider);
                // The configure activity is named by the "configure" attribute of the provider's
                // XML resource. FindType gives null when there is none.
                var info = type.GetCustomAttributes(typeof(MetaDataAttribute), false).OfType<MetaDataAttribute>().First(m => m.Name == "android.appwidget.provider");
                var configure = ResourceTable.FindType((string)ResourceTable.LoadXml(ResourceTable.ParseReference(info.Resource)).Attribute(ResourceTable.AndroidNs + "configure"));
                if (configure != null)
                    AndroidRuntime.StartActivityForResult(new Intent(AppWidgetManager.ActionAppwidgetConfigure).SetComponent(new ComponentName(app, Java.Lang.Class.FromType(configure))).PutExtra(AppWidgetManager.ExtraAppwidgetId, id).AddFlags(ActivityFlags.NewTask),
                        (result, data) => { if (result != Result.Ok) manager.DeleteAppWidgetId(id); });
                return;
            }
            // Sends the update broadcast to this provider only, carrying all its placed ids.
            var intent = new Intent(AppWidgetManager.ActionAppwidgetUpdate).SetComponent(provider).PutExtra(AppWidgetManager.ExtraAppwidgetIds, ids);
            app.SendBroadcast(intent);
        }

        private static string WidgetScreen(string name)
        {
            var app = AndroidRuntime.Application;
            var manager = AppWidgetManager.GetInstance(app);
            var text = new StringBuilder();
            foreach (var id in manager.GetAppWidgetIds(new ComponentName(app, Java.Lang.Class.FromType(Provider(name)))))
            {
                var views = manager.GetAppWidgetViews(id);
                text.AppendLine($"== widget {name} #{id}");
                if (views == null)
                    continue;
                foreach (var pair in views.Texts)
                    text.AppendLine($"  {Name(pair.Key)}: {pair.Value}" + (views.TextColors.TryGetValue(pair.Key, out var color) ? $" ({color})" : ""));
                // Only views that are gone or invisible are listed; visible is the default.
                foreach (var pair in views.Visibilities.Where(p => p.Value != ViewStates.Visible))
                    text.AppendLine($"  {Name(pair.Key)} {pair.Value.ToString().ToLowerInvariant()}");
                foreach (var pair in views.Rows)
                    foreach (var row in pair.Value)
                        text.AppendLine($"  {Name(pair.Key)} row: " + string.Join(", ", row.Texts.Select(t => $"{Name(t.Key)}={t.Value}")));
            }
            return text.ToString();
        }

        /// <summary>The visible views of the current activity and fragment, the open dialog and snackbar.</summary>
        public string Screen()
        {
            // Pending work runs first, so the dump shows the results of finished asynchronous
            // work.
            AndroidRuntime.RunUntilIdle();
            var text = new StringBuilder();
            var activity = AndroidRuntime.CurrentActivity;
            if (activity == null)
                return "(no activity)";
            // The fragment named is the last one in the manager's list that is visible.
            var fragment = (activity as FragmentActivity)?.SupportFragmentManager.Fragments.LastOrDefault(f => f.IsVisible);
            text.AppendLine($"== {activity.GetType().Name}" + (fragment != null ? $" / {fragment.GetType().Name}" : ""));
            Describe(activity.Content, text, "");
            foreach (var dialog in AndroidRuntime.Dialogs)
            {
                text.AppendLine($"== dialog: {dialog.Title} {dialog.Message}".TrimEnd());
                foreach (var button in dialog.Items.Concat(dialog.Buttons))
                    text.AppendLine($"  [{button.Text}]");
                Describe(dialog.Content, text, "  ");
            }
            foreach (var snackbar in AndroidRuntime.Snackbars)
                text.AppendLine($"== snackbar: {snackbar.Text}" + (snackbar.ActionText != null ? $" [{snackbar.ActionText}]" : ""));
            var opened = AndroidRuntime.ExternalIntents;
            // Prints only the links opened since the previous dump. With opened [a, b, c] and
            // lastOpened b, only c is printed. When lastOpened is not in the list, LastIndexOf
            // gives -1 and all are printed.
            foreach (var intent in opened.Skip(opened.LastIndexOf(lastOpened) + 1))
                text.AppendLine($"== opened: {intent.Action} {intent.Data}".TrimEnd());
            lastOpened = opened.LastOrDefault();
            return text.ToString().TrimEnd();
        }

        /// <summary>The words a web view shows: the HTML without its styles, scripts and tags.</summary>
        private static string PlainText(string html)
        {
            // The lazy match with a back-reference removes each style or script element whole, up
            // to its own closing tag, along with comments.
            html = Regex.Replace(html, @"<(style|script)\b.*?</\1>|<!--.*?-->", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // Tags become spaces before entities are decoded, so an escaped "&lt;b&gt;" survives
            // as the text "<b>". Whitespace runs then collapse to one space.
            return Regex.Replace(System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
        }

        private static void Describe(ViewGroup root, StringBuilder text, string indent)
        {
            foreach (var view in root.Descendants().Where(v => v.IsShown))
            {
                var values = new List<string>();
                // Properties are found by name through reflection on any view type. Null values
                // and empty strings are skipped.
                foreach (var property in new[] { "Text", "Error", "Url", "ImageUri" })
                    if (view.GetType().GetProperty(property)?.GetValue(view) is { } value && value.ToString() is { Length: > 0 } s)
                        values.Add(property == "Text" ? $"\"{s}\"" : $"{property.ToLowerInvariant()}=\"{s}\"");
                if (view is Android.Webkit.WebView { Data: { } html })
                    values.Add($"page=\"{PlainText(html)}\"");
                if (view is CompoundButton button)
                    values.Add(button.Checked ? "on" : "off");
                if (!view.Enabled)
                    values.Add("disabled");
                if (view.GetType().GetProperty("Map")?.GetValue(view) is Android.Gms.Maps.GoogleMap map)
                    values.AddRange(map.Markers.Where(m => m.Visible).Select(m => FormattableString.Invariant($"marker {m.Position?.Latitude},{m.Position?.Longitude}")).Prepend(FormattableString.Invariant($"camera {map.CameraPosition.Target.Latitude},{map.CameraPosition.Target.Longitude}")));
                // Views with no id and nothing to report, such as plain containers, are left out
                // of the dump.
                if (view.Id == -1 && values.Count == 0)
                    continue;
                // The line reads: the view's id name or "-", its type name, then its values.
                text.AppendLine($"{indent}{Name(view.Id) ?? "-"} {view.GetType().Name} {string.Join(" ", values)}".TrimEnd());
            }
        }
    }
}
