/*
 * Asks for location and external-storage permissions whenever any of them is not yet granted. The
 * user's answer arrives later through the activity, not from this method.
 */
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using trackingapp_appxam.PlatformSpecificInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(trackingapp_appxam.Droid.AndroidImplementations.PermissionManager_Android))]

namespace trackingapp_appxam.Droid.AndroidImplementations
{
    public class PermissionManager_Android : IPermissionManager
    {
        public void EnforcePermissions()
        {
            MainActivity activity = MainActivity.Current;
            View view = activity.FindViewById(Android.Resource.Id.Content);

            // All is true only when every listed permission is already granted, and in that case
            // no dialog is shown.
            bool permissionsOk = requiredPermissions.All(p =>
            {
                return ContextCompat.CheckSelfPermission(activity, p) == Android.Content.PM.Permission.Granted;
            });

            if (permissionsOk)
                return;

            // The request is asynchronous. The user's answer reaches MainActivity's
            // permission-result callback with request code 1.
            ActivityCompat.RequestPermissions(activity, requiredPermissions, 1);
        }

        string[] requiredPermissions = new string[] 
        {
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.ReadExternalStorage,
            Android.Manifest.Permission.WriteExternalStorage,
        };
    }
}
