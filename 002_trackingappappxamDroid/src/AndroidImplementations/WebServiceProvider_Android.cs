/*
 * Serves bundled web files from the APK's assets folder, both as a base URL for web content and as
 * text read on demand.
 */
using System.IO;
using System.Threading.Tasks;
using Android.App;
using trackingapp_appxam.PlatformSpecificInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(trackingapp_appxam.Droid.AndroidImplementations.WebServiceProvider_Android))]

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    public class WebServiceProvider_Android : IWebServiceProvider
    {
        public string GetBaseUrl()
        {
            return $"file:///android_asset/";
        }

        public async Task<string> GetWebFileContent(string fileName)
        {
            var assets = Application.Context.Assets;
            // Assets.Open throws for a name not in the assets. Disposing the reader also closes
            // the asset stream.
            using (StreamReader streamReader = new StreamReader(assets.Open(fileName)))
            {
                string textContent = await streamReader.ReadToEndAsync();
                return textContent;
            }
        }
    }
}
