using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace trackingapp_appxam.Components
{
    /// <summary>
    /// Represents a map control.
    /// </summary>
    public class CustomMap : Map
    {
        private List<Position> routeCoordinates = new List<Position>();

        /// <summary>
        /// Gets or sets the RouteCoordinates to be shown in this map.
        /// </summary>
        public List<Position> RouteCoordinates
        {
            get { return this.routeCoordinates; }

            set
            {
                this.routeCoordinates = value;
                this.UpdateBoundingBox();
            }
        }

        /// <summary>
        /// Initializes a new instance of the CustomMap class.
        /// </summary>
        public CustomMap()
        {
            this.RouteCoordinates = new List<Position>();
            this.WidthRequest = Application.Current.MainPage.Width;
            this.HeightRequest = Application.Current.MainPage.Height;
        }

        /// <summary>
        /// Update the bounding box of this map.
        /// </summary>
        public void UpdateBoundingBox()
        {
            if (this.RouteCoordinates.Count == 0)
            {
                return;
            }

            double minLng = this.RouteCoordinates.Select(c => c.Longitude).Min();
            double maxLng = this.RouteCoordinates.Select(c => c.Longitude).Max();
            double maxLat = this.RouteCoordinates.Select(c => c.Latitude).Max();
            double minLat = this.RouteCoordinates.Select(c => c.Latitude).Min();

            this.MoveToRegion(new MapSpan(new Position((maxLat + minLat) / 2.0, (minLng + maxLng) / 2.0), Math.Abs(maxLat - minLat) * 1.2, Math.Abs(maxLng - minLng) * 1.2));
        }
    }
}
