/*
 * Draws the route of a CustomMap as native Google Maps markers. When a CustomMap element is
 * attached, the renderer keeps a reference to it and asks the native map view for its GoogleMap
 * asynchronously. Once that map is ready, it adds one marker per route coordinate.
 */
using trackingapp_appxam.Droid.AndroidRenderers;
using trackingapp_appxam.Components;
using Android.Content;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Maps;
using Android.Gms.Maps.Model;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]

namespace trackingapp_appxam.Droid.AndroidRenderers
{
    public class CustomMapRenderer : MapRenderer
    {
        private CustomMap formsMap;

        public CustomMapRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            var newMap = e.NewElement;

            if (newMap != null)
            {
                // The cast throws InvalidCastException if this renderer is attached to a plain Map
                // rather than a CustomMap.
                formsMap = (CustomMap)e.NewElement;
                Control.GetMapAsync(this);
            }
        }

        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {
            base.OnMapReady(map);
            DrawRoute();
        }

        private void DrawRoute()
        {
            if (formsMap == null)
                return;

            // Markers are added only when OnMapReady runs, so coordinates added to
            // RouteCoordinates later get no marker here; points are drawn as separate markers with
            // no connecting line.
            foreach (var routeCoordinate in formsMap.RouteCoordinates)
            {
                MarkerOptions markerOptions = new MarkerOptions();
                markerOptions.SetPosition(new LatLng(routeCoordinate.Latitude, routeCoordinate.Longitude));
                NativeMap.AddMarker(markerOptions);
            }
        }
    }
}
