namespace trackingapp_appxam.Views {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using Xamarin.Forms.Xaml;


    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MapTrajectoryPage : global::Xamarin.Forms.ContentPage {

        public MapTrajectoryPage(List<Position> routePoints) {
            InitializeComponent();
            customMap.RouteCoordinates = routePoints;
        }
    }
}
