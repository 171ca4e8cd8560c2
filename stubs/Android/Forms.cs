// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, Xamarin.Forms.Maps
// Android): Forms.Init gives Forms its platform services on the main loop, keeps
// Application.Properties in the app's data folder and registers the exported renderers and
// dependencies; the activity keeps the loaded application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.OS;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            // Always the phone idiom here, whereas Xamarin.Forms on Android picks the tablet idiom
            // for larger screens.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties, kept as JSON in the app's data folder.</summary>
        class PropertiesStore : IDeserializer
        {
            static string FilePath => Path.Combine(SystemServer.DataDir, "properties.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, object>();
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                if (!SystemServer.Loop.Ended)
                {
                    Directory.CreateDirectory(SystemServer.DataDir);
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
                }
                return Task.CompletedTask;
            }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !SystemServer.Loop.IsMainThread;

            /// <summary>
            /// Fixed to Light here, whereas the real platform follows the device's dark mode
            /// setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => SystemServer.Loop.Post(action);

            public Ticker CreateTicker() => new IdleTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Large: return 22;
                    default: return 18;
                }
            }

            /// <summary>
            /// Every view measures 100 by 40 here, whereas the real platform measures the native
            /// view against the given constraints.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    return new MemoryStream(await client.GetByteArrayAsync(uri));
                }
            }

            /// <summary>
            /// Throws here, whereas the real platform returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Does nothing here, whereas the real platform opens the URI in another app.
            /// </summary>
            public void OpenUriAction(Uri uri)
            {
            }

            public void QuitApplication() => SystemServer.End("quit");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => SystemServer.Loop.Post(() =>
                {
                    if (!callback()) { timer.Dispose(); }
                }), null, interval, interval);
            }
        }

        /// <summary>No animations are drawn, so the ticker never ticks.</summary>
        class IdleTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>The activity that hosts a Forms application.</summary>
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        public void LoadApplication(Application application)
        {
            SystemServer.App = application;
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    using Xamarin.Forms.Platform.Android;

    /// <summary>Draws a Forms map on a native MapView.</summary>
    public class MapRenderer : Java.Lang.Object, IOnMapReadyCallback, IRegisterable
    {
        public MapRenderer(Context context)
        {
        }

        public Map Element { get; private set; }

        public MapView Control { get; private set; }

        public GoogleMap NativeMap { get; private set; }

        /// <summary>Attaches the renderer to a map, as the platform does when it is shown.</summary>
        public void SetElement(Map element)
        {
            var old = Element;
            Element = element;
            Control = Control ?? new MapView();
            OnElementChanged(new ElementChangedEventArgs<Map>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) => OnMapReady(googleMap);
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// Does nothing here, whereas Xamarin.Forms.Maps uses it to initialize the Android map
        /// services.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
