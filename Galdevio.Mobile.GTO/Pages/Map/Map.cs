/*
 * Shows a street map page with one place pin per given entry, centred on the first entry's
 * position. One entry gives a close view, while several entries widen the visible span so more
 * pins can fit.
 */
using Galdevio.Mobile.GTO.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Galdevio.Mobile.Locale;
using Xamarin.Forms;
using Xamarin.Forms.Maps;


namespace Galdevio.Mobile.GTO.Pages.Map
{
    class Map: ContentPage
    {        

        internal Map (List<Helpers.Map> positions)
        
        {          
            Title = AppResources.Pages_Map_MapTitle;

            // With an empty list FirstOrDefault yields null, so the map centres on a default
            // Position instead of throwing.
            Position position = positions.FirstOrDefault()?.Position ?? new Position();

            double radius = 0.5;
           
            // A single entry gets a half-mile radius; two or more switch to a 100-mile radius
            // around the first entry, since the others may lie far from it.
            if (positions.Count > 1)
            {
                radius = 100;
            }

            var map = new Xamarin.Forms.Maps.Map(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(radius)))
            {
                MapType = MapType.Street,
                IsShowingUser = true,
                HeightRequest = 100,
                WidthRequest = 960,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            // Every entry becomes one place pin, labelled with its location name.
            positions.ForEach(x => {
                map.Pins.Add(new Pin
                {
                    Type = PinType.Place,
                    Position = x.Position,
                    Label = x.Location.LocationName
                });
            });


            
            var stackLayout = new StackLayout { Spacing = 0 };
            stackLayout.Children.Add(map);
            this.Content = stackLayout;

        }


    }
}
