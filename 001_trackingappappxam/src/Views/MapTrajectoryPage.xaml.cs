/*
 * Map page that takes a route as a list of positions and hands it to the map control when
 * constructed.
 */
namespace trackingapp_appxam.Views {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapTrajectoryPage : ContentPage {

        public MapTrajectoryPage(List<Position> routePoints) {
            InitializeComponent();
            customMap.RouteCoordinates = routePoints;
        }
    }
}
