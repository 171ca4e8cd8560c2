/*
 * Reports the platform as a string built from the running device's BuildVersionCodes value.
 */
using trackingapp_appxam.PlatformSpecificInterfaces;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(trackingapp_appxam.Droid.AndroidImplementations.DeviceInfoProvider_Android))]

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    public class DeviceInfoProvider_Android : IDeviceInfoProvider
    {
        public string GetDeviceInfo()
        {
            return $"Android SDK: {Build.VERSION.SdkInt}";
        }
    }
}
