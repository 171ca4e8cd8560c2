/*
 * Listens for the boot-completed broadcast, but its receive handler has an empty body, so the
 * broadcast triggers no action.
 */
using Android.App;
using Android.Content;

namespace trackingapp_appxam.Droid
{ 
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new []{ Intent.ActionBootCompleted })]
    public class BootReceiver : BroadcastReceiver
    { 
        public override void OnReceive(Context context, Intent intent)
        {
        }

        private async void WakeupAndRefresh(Context context)
        {
        }
    }
}
