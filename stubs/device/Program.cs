// The phone, played by a console program (no Android device or emulator here): installs the app
// from 002's manifest, starts its launcher activity on the main loop, reads one command a line and
// prints the screen once the app is idle. See the README for the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Firebase.JobDispatcher;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    /// <summary>
    /// Plays a phone for the app from the console: reads --data and --proxy as pairs, installs the
    /// app from its manifest, launches it, then runs one command per line and prints the screen
    /// after each, until quit or the end of input. Commands that read or change the app's views run
    /// on the main loop through Send and return an error text, while others post work or broadcast
    /// to the app's registrations. Each command is followed by a wait for idleness, a step a real
    /// device does not have.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = "device-data";
            var proxy = "http://127.0.0.1:5080";
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") { data = args[i + 1]; }
                else if (args[i] == "--proxy") { proxy = args[i + 1]; }
            }

            var phone = new Phone(data, proxy);
            phone.Launch();
            phone.PrintScreen();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) { continue; }
                if (!phone.Execute(line)) { break; }
                phone.PrintScreen();
            }
            phone.Quit();
            return 0;
        }
    }

    /// <summary>The phone's proxy setting: everything but this machine's own addresses goes through it.</summary>
    class PhoneProxy : IWebProxy
    {
        readonly Uri proxy;

        public PhoneProxy(Uri proxy)
        {
            this.proxy = proxy;
        }

        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => proxy;

        public bool IsBypassed(Uri host) => host.IsLoopback;
    }

    /// <summary>The phone with the one installed app.</summary>
    public class Phone
    {
        readonly List<AlertArguments> dialogs = new List<AlertArguments>();
        readonly Dictionary<Xamarin.Forms.Maps.Map, Xamarin.Forms.Maps.Android.MapRenderer> mapRenderers = new Dictionary<Xamarin.Forms.Maps.Map, Xamarin.Forms.Maps.Android.MapRenderer>();
        readonly WebViews webViews;
        string ended;
        bool atHome;
        Page shownPage;
        Page shownTab;

        public Phone(string dataFolder, string proxy)
        {
            var baseDir = AppContext.BaseDirectory;
            var manifest = XDocument.Load(Path.Combine(baseDir, "Properties", "AndroidManifest.xml"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            SystemServer.PackageName = (string)manifest.Root.Attribute("package");
            SystemServer.Declared.UnionWith(manifest.Root.Elements("uses-permission").Select(p => (string)p.Attribute(android + "name")));
            SystemServer.DataDir = Path.GetFullPath(Path.Combine(dataFolder, SystemServer.PackageName));
            SystemServer.AssetsDir = Path.Combine(baseDir, "Assets");
            Directory.CreateDirectory(SystemServer.DataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SystemServer.DataDir);
            HttpClient.DefaultProxy = new PhoneProxy(new Uri(proxy));

            SystemServer.Loop = new MainLoop();
            SystemServer.Loop.AfterEach = UpdateShownPage;
            SystemServer.Loop.Crashed = e =>
            {
                Console.Error.WriteLine("crash: " + e);
                Android.Runtime.AndroidEnvironment.RaiseThrowable(e);
                SystemServer.End("crashed: " + e.GetBaseException().Message);
            };
            SystemServer.AppEnded = why =>
            {
                ended = why;
                dialogs.Clear();
                Xamarin.Essentials.Accelerometer.Stop();
                webViews.Close();
            };
            webViews = new WebViews(SystemServer.Loop);
        }

        MainLoop Loop => SystemServer.Loop;

        /// <summary>Starts the launcher activity as Android does: create, then start and resume.</summary>
        public void Launch()
        {
            SystemServer.LoadGranted();
            var appAssembly = Assembly.Load("trackingapp_appxam.Droid");
            var launcher = appAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Loop.Post(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => dialogs.Add(alert));
                var activity = (Activity)Activator.CreateInstance(launcher);
                activity.PerformCreate(null);
            });
            Loop.Post(() => SystemServer.App.SendStart());
            WaitIdle();
        }

        /// <summary>Waits until the main loop has nothing more to do.</summary>
        public void WaitIdle()
        {
            var start = DateTime.UtcNow;
            while (DateTime.UtcNow - start < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(20);
                if (Loop.IsBusy || webViews.Busy) { continue; }
                var quiet = DateTime.UtcNow - Loop.LastActivity;
                // The quiet time needed before printing is 200 ms when no async void method is
                // running; otherwise it is 400 ms while a dialog or permission request waits for
                // an answer, and 2000 ms in any other case. After 30 s it returns anyway, however
                // busy the app still is.
                var needed = Loop.Operations <= 0 ? 200 : (dialogs.Count > 0 || SystemServer.PendingPermissions != null ? 400 : 2000);
                if (quiet.TotalMilliseconds >= needed) { return; }
            }
        }

        T OnLoop<T>(Func<T> func)
        {
            T result = default(T);
            Loop.Send(_ => result = func(), null);
            return result;
        }

        public void PrintScreen()
        {
            var lines = ended != null ? new List<string> { "app not running (" + ended + ")" } : OnLoop(Screen) ?? new List<string>();
            foreach (var line in lines) { Console.WriteLine(line); }
            Console.WriteLine("--");
            Console.Out.Flush();
        }

        /// <summary>Runs one command; false to end.</summary>
        public bool Execute(string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (command == "quit") { return false; }
            if (command == "wait")
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                WaitIdle();
                return true;
            }
            if (command == "screen") { return true; }
            if (ended != null)
            {
                Console.WriteLine("error: the app is not running");
                return true;
            }

            string error = null;
            switch (command)
            {
                case "tap": error = OnLoop(() => Tap(rest)); break;
                case "type": error = OnLoop(() => TypeText(rest)); break;
                case "toggle": error = OnLoop(() => Toggle(rest)); break;
                case "back": Loop.Post(Back); break;
                case "allow":
                case "deny": Loop.Post(() => SystemServer.AnswerPermissions(command == "allow")); break;
                case "gps": Gps(words); break;
                case "activity": ActivityResult(words); break;
                case "accel": Accel(words); break;
                case "push": error = Push(rest); break;
                case "jobs": PrintJobs(); break;
                case "run-jobs": FirebaseJobDispatcher.RunAll(); break;
                case "home": Home(); break;
                case "open": Open(); break;
                default: error = "unknown command " + command; break;
            }
            if (error != null) { Console.WriteLine("error: " + error); }
            WaitIdle();
            return true;
        }

        public void Quit()
        {
            if (ended == null && !atHome)
            {
                Loop.Post(() => SystemServer.App.SendSleep());
                WaitIdle();
            }
            webViews.Close();
        }

        void Home()
        {
            if (atHome) { return; }
            atHome = true;
            Loop.Post(() =>
            {
                shownPage?.SendDisappearing();
                shownPage = null;
                SystemServer.App.SendSleep();
            });
        }

        void Open()
        {
            if (!atHome) { return; }
            atHome = false;
            Loop.Post(() => SystemServer.App.SendResume());
        }

        Page TopPage()
        {
            var main = SystemServer.App?.MainPage;
            if (main == null) { return null; }
            return main.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        /// <summary>Sends Appearing and Disappearing when the visible page changes, as Forms' platform does.</summary>
        void UpdateShownPage()
        {
            // Nothing is sent at home or after the app ended, and Home clears shownPage, so after
            // open the next work item finds a new top page and sends it Appearing again.
            if (atHome || ended != null) { return; }
            var top = TopPage();
            var tab = (top as TabbedPage)?.CurrentPage;
            var shown = All(tab ?? top).ToList();
            foreach (var web in shown.OfType<WebView>()) { webViews.Attach(web); }
            foreach (var map in shown.OfType<Xamarin.Forms.Maps.Map>()) { MapRenderer(map); }
            foreach (var page in new[] { top, tab }.Where(p => p != null && !p.IsPlatformEnabled))
            {
                page.IsPlatformEnabled = true;
            }
            if (top != shownPage)
            {
                var old = shownPage;
                shownPage = top;
                shownTab = tab;
                old?.SendDisappearing();
                top?.SendAppearing();
            }
            else if (tab != shownTab)
            {
                var old = shownTab;
                shownTab = tab;
                old?.SendDisappearing();
                tab?.SendAppearing();
            }
        }

        List<string> Screen()
        {
            var lines = new List<string>();
            if (atHome)
            {
                lines.Add("home screen");
            }
            else
            {
                Element page = TopPage();
                if (page is TabbedPage tabs)
                {
                    lines.Add("tabs: " + string.Join(" ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
                    page = tabs.CurrentPage;
                }
                if (page != null) { Walk(page, lines); }
            }
            foreach (var notification in SystemServer.Notifications.Values)
            {
                lines.Add("notification: " + notification.Title + " - " + notification.Text);
            }
            lock (SystemServer.Toasts)
            {
                lines.AddRange(SystemServer.Toasts.Select(t => "toast: " + t));
                SystemServer.Toasts.Clear();
            }
            foreach (var dialog in dialogs)
            {
                lines.Add("dialog: " + dialog.Title + ": " + dialog.Message + (dialog.Accept != null ? " [" + dialog.Accept + "]" : "") + " [" + dialog.Cancel + "]");
            }
            if (SystemServer.PendingPermissions != null)
            {
                lines.Add("permission request: " + string.Join(", ", SystemServer.PendingPermissions));
            }
            return lines;
        }

        void Walk(Element element, List<string> lines)
        {
            foreach (var shown in All(element))
            {
                switch (shown)
                {
                    case Label label:
                        if (!string.IsNullOrEmpty(label.Text)) { lines.Add("label: " + label.Text.Replace("\n", "\n       ")); }
                        break;
                    case Button button: lines.Add("button: " + button.Text); break;
                    case Entry entry: lines.Add("entry: " + entry.Placeholder + ": " + entry.Text); break;
                    case Switch toggle: lines.Add("switch: " + (toggle.IsToggled ? "on" : "off")); break;
                    case Image image: lines.Add("image: " + (image.Source as FileImageSource)?.File); break;
                    case ListView list:
                        foreach (var cell in Rows(list))
                        {
                            lines.Add("row: " + string.Join(" | ", CellTexts(cell)));
                        }
                        break;
                    case Xamarin.Forms.Maps.Map map:
                        var markers = MapRenderer(map)?.NativeMap?.Markers ?? new List<Android.Gms.Maps.Model.Marker>();
                        lines.Add("map: " + markers.Count + " markers");
                        lines.AddRange(markers.Select(m => FormattableString.Invariant($"marker: {m.Position.Latitude}, {m.Position.Longitude}")));
                        break;
                    case WebView web: lines.AddRange(webViews.Screen(web)); break;
                }
            }
        }

        /// <summary>The map's renderer, created and attached the first time it is shown.</summary>
        Xamarin.Forms.Maps.Android.MapRenderer MapRenderer(Xamarin.Forms.Maps.Map map)
        {
            if (!mapRenderers.TryGetValue(map, out var renderer))
            {
                renderer = Registrar.Registered.GetHandlerForObject<Xamarin.Forms.Maps.Android.MapRenderer>(map, Android.App.Application.Context);
                if (renderer == null) { return null; }
                mapRenderers[map] = renderer;
                renderer.SetElement(map);
            }
            return renderer;
        }

        static List<Cell> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, items.Count).Select(i => items[i]).ToList();
        }

        static IEnumerable<string> CellTexts(Cell cell)
        {
            var texts = new List<string>();
            if (cell is TextCell textCell) { texts.Add(textCell.Text); }
            if (cell is ViewCell viewCell) { Texts(viewCell.View, texts); }
            return texts;
        }

        static void Texts(Element element, List<string> texts)
        {
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text): texts.Add(label.Text); break;
                case Button button: texts.Add(button.Text); break;
                case Switch toggle: texts.Add(toggle.IsToggled ? "[on]" : "[off]"); break;
                case Layout<View> layout:
                    foreach (var child in layout.Children) { Texts(child, texts); }
                    break;
            }
        }

        static IEnumerable<Element> All(Element element)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible)) { yield break; }
            yield return element;
            IEnumerable<Element> children;
            switch (element)
            {
                case ContentPage page: children = new[] { page.Content }; break;
                case ScrollView scroll: children = new[] { scroll.Content }; break;
                case ContentView content: children = new[] { content.Content }; break;
                case Layout<View> layout: children = layout.Children; break;
                default: children = Enumerable.Empty<Element>(); break;
            }
            foreach (var child in children.SelectMany(All)) { yield return child; }
        }

        Element ShownContent()
        {
            var page = TopPage();
            return page is TabbedPage tabs ? tabs.CurrentPage : page;
        }

        static bool Matches(string text, string wanted) => text != null && text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Unlike a touch, which hits a position, a tap here chooses by text. It tries the newest
        /// dialog's buttons first, then a web view, a button, a tab title and a list row, and takes
        /// the first whose text contains the words, ignoring case.
        /// </summary>
        string Tap(string text)
        {
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[dialogs.Count - 1];
                if (Matches(dialog.Accept, text) || Matches(dialog.Cancel, text))
                {
                    Answer(dialog, Matches(dialog.Accept, text));
                    return null;
                }
                return "no dialog button " + text;
            }
            if (atHome) { return "the app is not open"; }
            var content = ShownContent();
            if (content is ContentPage && webViews.Tap(All(content).OfType<WebView>().FirstOrDefault(), text)) { return null; }
            var button = All(content).OfType<Button>().FirstOrDefault(b => Matches(b.Text, text));
            if (button != null)
            {
                if (button.IsEnabled) { button.SendClicked(); }
                return null;
            }
            if (TopPage() is TabbedPage tabs)
            {
                var tab = tabs.Children.FirstOrDefault(c => Matches(c.Title, text));
                if (tab != null)
                {
                    tabs.CurrentPage = tab;
                    return null;
                }
            }
            foreach (var list in All(content).OfType<ListView>())
            {
                var rows = Rows(list);
                var index = rows.FindIndex(r => CellTexts(r).Any(t => Matches(t, text)));
                if (index >= 0)
                {
                    list.NotifyRowTapped(index, rows[index]);
                    return null;
                }
            }
            return "nothing to tap with " + text;
        }

        string TypeText(string rest)
        {
            if (atHome) { return "the app is not open"; }
            var content = ShownContent();
            foreach (var entry in All(content).OfType<Entry>().Where(e => !string.IsNullOrEmpty(e.Placeholder)).OrderByDescending(e => e.Placeholder.Length))
            {
                if (rest == entry.Placeholder || rest.StartsWith(entry.Placeholder + " ", StringComparison.Ordinal))
                {
                    // The text is set in one step, not key by key as from a keyboard. The longest
                    // matching placeholder wins, so with placeholders Name and Name 2, "Name 2 x"
                    // fills the second entry with x.
                    entry.Text = rest.Substring(entry.Placeholder.Length).Trim();
                    return null;
                }
            }
            var space = rest.IndexOf(' ');
            var name = space < 0 ? rest : rest.Substring(0, space);
            var value = space < 0 ? "" : rest.Substring(space + 1);
            return webViews.Type(All(content).OfType<WebView>().FirstOrDefault(), name, value) ? null : "no field " + name;
        }

        string Toggle(string text)
        {
            if (atHome) { return "the app is not open"; }
            var content = ShownContent();
            var rows = All(content).OfType<ListView>().SelectMany(l => Rows(l).OfType<ViewCell>().Select(c => (Element)c.View)).Concat(All(content));
            foreach (var row in rows.OfType<Layout<View>>())
            {
                var toggle = row.Children.OfType<Switch>().FirstOrDefault();
                var texts = new List<string>();
                Texts(row, texts);
                if (toggle != null && texts.Any(t => Matches(t, text)))
                {
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                }
            }
            return "no switch beside " + text;
        }

        void Answer(AlertArguments dialog, bool accept)
        {
            dialogs.Remove(dialog);
            dialog.SetResult(accept);
        }

        void Back()
        {
            // Back answers the newest dialog as cancelled, otherwise pops a modal page, and at the
            // main page goes home, where Android's default would finish the activity.
            if (dialogs.Count > 0)
            {
                Answer(dialogs[dialogs.Count - 1], false);
            }
            else if (TopPage() != SystemServer.App?.MainPage)
            {
                SystemServer.App.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                Home();
            }
        }

        void Gps(string[] words)
        {
            var location = new Location
            {
                Latitude = double.Parse(words[0], System.Globalization.CultureInfo.InvariantCulture),
                Longitude = double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture),
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            foreach (var request in SystemServer.LocationRequests.ToList())
            {
                SystemServer.Broadcast(request, intent => intent.PutExtra("location", location));
            }
        }

        static readonly Dictionary<string, int> ActivityTypes = new Dictionary<string, int>
        {
            { "IN_VEHICLE", DetectedActivity.InVehicle }, { "ON_BICYCLE", DetectedActivity.OnBicycle },
            { "ON_FOOT", DetectedActivity.OnFoot }, { "STILL", DetectedActivity.Still },
            { "UNKNOWN", DetectedActivity.Unknown }, { "TILTING", DetectedActivity.Tilting },
            { "WALKING", DetectedActivity.Walking }, { "RUNNING", DetectedActivity.Running },
        };

        void ActivityResult(string[] words)
        {
            // Each word is TYPE:confidence, so walking:80 becomes DetectedActivity.Walking with
            // confidence 80. An unknown name or a missing confidence throws.
            var activities = words.Select(w => w.Split(':')).Select(p => new DetectedActivity(ActivityTypes[p[0].ToUpperInvariant()], int.Parse(p[1]))).ToList();
            var result = new ActivityRecognitionResult(activities, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            foreach (var request in SystemServer.ActivityRequests.ToList())
            {
                SystemServer.Broadcast(request, result.PutInto);
            }
        }

        void Accel(string[] words)
        {
            var values = words.Take(3).Select(w => double.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // A fourth word repeats the reading, so "accel 0 0 9.8 5" gives five equal readings,
            // all from one work item on the main thread.
            var count = words.Length > 3 ? int.Parse(words[3]) : 1;
            Loop.Post(() =>
            {
                for (var i = 0; i < count; i++)
                {
                    // A sensor delivers its readings some milliseconds apart, not all at once.
                    if (i > 0) { Thread.Sleep(2); }
                    Xamarin.Essentials.Accelerometer.OnChanged(new Xamarin.Essentials.AccelerometerData(values[0], values[1], values[2]));
                }
            });
        }

        string Push(string rest)
        {
            var end = rest.LastIndexOf('}');
            if (!rest.StartsWith("{") || end < 0) { return "push needs a JSON object"; }
            var data = JObject.Parse(rest.Substring(0, end + 1)).ToObject<Dictionary<string, object>>();
            var actionId = rest.Substring(end + 1).Trim();
            // Text after the last closing brace is the button's action id; with none given, the
            // action id is null.
            Loop.Post(() => Com.OneSignal.OneSignal.Current.Open(data, actionId.Length > 0 ? actionId : null));
            return null;
        }

        static void PrintJobs()
        {
            lock (SystemServer.Jobs)
            {
                foreach (var job in SystemServer.Jobs)
                {
                    Console.WriteLine($"job: {job.Tag} window {job.Trigger?.WindowStart}-{job.Trigger?.WindowEnd}s {job.Service.Name}");
                }
            }
            lock (SystemServer.RunningJobs)
            {
                foreach (var job in SystemServer.RunningJobs)
                {
                    Console.WriteLine($"running: {job.Tag}");
                }
            }
        }
    }
}
