// The phone's WebView: a Forms WebView whose source is HTML is loaded in headless Chromium, as a
// file in a copy of the app's assets (file:///android_asset/ stands for that folder). Later
// main-frame navigations are sent to the WebView as Navigated, as Forms' Android renderer does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Newtonsoft.Json;
using PuppeteerSharp;
using Xamarin.Forms;

namespace Device
{
    public class WebViews
    {
        const string AssetBase = "file:///android_asset/";
        readonly MainLoop loop;
        readonly Dictionary<WebView, IPage> pages = new Dictionary<WebView, IPage>();
        IBrowser browser;
        string folder;
        int busy;
        int loaded;

        public WebViews(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool Busy => busy > 0;

        /// <summary>Loads each WebView of the page once its source is set.</summary>
        public void Attach(WebView webView)
        {
            if (pages.ContainsKey(webView)) { return; }
            pages[webView] = null;
            webView.EvaluateJavaScriptRequested += script => Run(() => Evaluate(webView, script));
            webView.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName) { Load(webView); }
            };
            Load(webView);
        }

        void Load(WebView webView)
        {
            // Only an HtmlWebViewSource with Html set is loaded in this stub, unlike Forms on
            // Android, which also loads a UrlWebViewSource's address; any other source leaves the
            // WebView blank.
            if (!(webView.Source is HtmlWebViewSource source) || source.Html == null) { return; }
            Run(async () =>
            {
                try
                {
                    await LoadAsync(webView, source);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("webview: " + e.Message);
                }
                return true;
            });
        }

        async Task LoadAsync(WebView webView, HtmlWebViewSource source)
        {
            if (browser == null)
            {
                folder = Path.Combine(Path.GetTempPath(), "device-assets-" + Environment.ProcessId);
                Directory.CreateDirectory(folder);
                foreach (var asset in Directory.GetFiles(SystemServer.AssetsDir))
                {
                    File.Copy(asset, Path.Combine(folder, Path.GetFileName(asset)), true);
                }
                browser = await Puppeteer.LaunchAsync(new LaunchOptions
                {
                    Headless = true,
                    ExecutablePath = "/usr/bin/chromium",
                    Args = new[] { "--no-sandbox", "--disable-gpu", "--no-first-run", "--disable-background-networking", "--disable-component-update", "--disable-sync", "--allow-file-access-from-files" }
                });
            }
            var root = new Uri(folder + "/");
            var baseUri = source.BaseUrl != null && source.BaseUrl.StartsWith(AssetBase) ? new Uri(root, source.BaseUrl.Substring(AssetBase.Length)) : root;
            var file = new Uri(baseUri, "webview-" + Interlocked.Increment(ref loaded) + ".html");
            File.WriteAllText(file.LocalPath, source.Html);

            var page = await browser.NewPageAsync();
            await page.GoToAsync(file.AbsoluteUri);
            page.FrameNavigated += (s, e) =>
            {
                if (e.Frame != page.MainFrame) { return; }
                var url = e.Frame.Url.StartsWith(root.AbsoluteUri) ? AssetBase + e.Frame.Url.Substring(root.AbsoluteUri.Length) : e.Frame.Url;
                // Only Navigated is raised here, always as NewPage with Success; unlike Forms'
                // Android renderer, this stub never raises Navigating and never reports a failed
                // navigation.
                loop.Post(() => webView.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, webView.Source, url, WebNavigationResult.Success)));
            };
            lock (pages)
            {
                if (pages.TryGetValue(webView, out var old) && old != null) { _ = old.CloseAsync(); }
                pages[webView] = page;
            }
        }

        IPage PageOf(WebView webView)
        {
            lock (pages) { return webView != null && pages.TryGetValue(webView, out var page) ? page : null; }
        }

        Task<T> Run<T>(Func<Task<T>> work)
        {
            Interlocked.Increment(ref busy);
            return Task.Run(async () =>
            {
                try
                {
                    return await work();
                }
                finally
                {
                    loop.Touch();
                    Interlocked.Decrement(ref busy);
                }
            });
        }

        /// <summary>Evaluates a script as Android's evaluateJavascript does: the JSON of its value.</summary>
        async Task<string> Evaluate(WebView webView, string script)
        {
            var page = PageOf(webView);
            if (page == null) { return null; }
            return await page.EvaluateExpressionAsync<string>(
                "(function () { try { var v = eval(" + JsonConvert.SerializeObject(script) + "); return v === undefined ? 'null' : JSON.stringify(v); } catch (e) { return 'null'; } })()");
        }

        /// <summary>The page's text and its fields, a line each.</summary>
        public IEnumerable<string> Screen(WebView webView)
        {
            Attach(webView);
            var page = PageOf(webView);
            if (page == null) { return new[] { "web: (loading)" }; }
            var lines = Run(() => page.EvaluateExpressionAsync<string[]>(
                "Array.from(document.body ? document.body.innerText.split('\\n') : []).filter(function (l) { return l.trim().length > 0; }).map(function (l) { return 'web: ' + l.trim(); })" +
                ".concat(Array.from(document.querySelectorAll('input, textarea')).map(function (f) { return 'field: ' + f.name + ': ' + f.value; }))")).GetAwaiter().GetResult();
            return lines;
        }

        /// <summary>Clicks the page's button whose text contains the given text.</summary>
        public bool Tap(WebView webView, string text)
        {
            var page = PageOf(webView);
            if (page == null) { return false; }
            return Run(async () =>
            {
                var navigation = page.WaitForNavigationAsync(new NavigationOptions { Timeout = 3000 });
                var clicked = await page.EvaluateExpressionAsync<bool>(
                    "(function (t) { var b = Array.from(document.querySelectorAll('button, input[type=button], input[type=submit]')).find(function (e) { return (e.innerText || e.value || '').toLowerCase().indexOf(t) >= 0; }); if (!b) { return false; } b.click(); return true; })(" + JsonConvert.SerializeObject(text.ToLowerInvariant()) + ")");
                if (clicked)
                {
                    try { await navigation; } catch (Exception) { }
                }
                return clicked;
            }).GetAwaiter().GetResult();
        }

        /// <summary>Fills the page's field of that name.</summary>
        public bool Type(WebView webView, string name, string value)
        {
            var page = PageOf(webView);
            if (page == null) { return false; }
            return Run(() => page.EvaluateExpressionAsync<bool>(
                "(function (n, v) { var f = document.querySelector('[name=\"' + n + '\"]'); if (!f) { return false; } f.value = v; return true; })(" + JsonConvert.SerializeObject(name) + ", " + JsonConvert.SerializeObject(value) + ")")).GetAwaiter().GetResult();
        }

        public void Close()
        {
            var closing = browser;
            browser = null;
            if (closing != null)
            {
                try { closing.CloseAsync().Wait(5000); } catch (Exception) { }
            }
            if (folder != null && Directory.Exists(folder)) { Directory.Delete(folder, true); }
        }
    }
}
