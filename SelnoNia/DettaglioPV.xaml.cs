/*
 * Shows the details of the point of sale held in App.selectedItemPV, which becomes the page's
 * binding context. Each time the page appears, a map pin for its coordinates is built on a
 * background task, then added and centred on the main thread, after which one open modal page, if
 * any, is closed. Tapping the phone or location elements opens the dialer or a maps site, and the
 * toolbar and menu handlers push the points balance page or open the side menu.
 */
using FFImageLoading;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioPV : ContentPage
    {
        public DettaglioPV()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetTitleIcon(this, "logo_top1.png");

            // The page keeps the object referenced at construction, while the tap handlers read
            // App.selectedItemPV again each time they run.
            BindingContext = App.selectedItemPV;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Trim strips surrounding spaces so the tel: URI holds only the number.
            Device.OpenUri(new Uri("tel:"+App.selectedItemPV.Telefono_Struttura.Trim()));
            
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                   // InvariantCulture forces a dot separator; under an Italian culture 45.5 would
                   // print as "45,5" and break the lat,lon pair.
                   string MapLocation = App.selectedItemPV.Lat_Struttura.ToString(CultureInfo.InvariantCulture) + "," + App.selectedItemPV.Lon_Struttura.ToString(CultureInfo.InvariantCulture);
                Device.OpenUri(new Uri(string.Format("https://maps.apple.com/?q={0}", MapLocation)));
            }
            else
            {

                // Other platforms open the Google Maps place URL with the same lat,lon pair.
                Device.OpenUri(new Uri("https://www.google.com/maps/place/" + App.selectedItemPV.Lat_Struttura.ToString(CultureInfo.InvariantCulture) + "," + App.selectedItemPV.Lon_Struttura.ToString(CultureInfo.InvariantCulture)));
            }
        }

        private void loadDettaglio()
        {
            

            try { 
                Position position = new Position(App.selectedItemPV.Lat_Struttura, App.selectedItemPV.Lon_Struttura);

                var pin = new Pin
                {
                    Type = PinType.Place,
                    Position = position,
                    Label = App.selectedItemPV.Nome_Struttura,
                    Address = App.selectedItemPV.Descrizione_Struttura
                    
                    
                };

                // The pin click acts only on iOS; on other platforms it does nothing.
                pin.Clicked += (sender, e) => { if (Device.RuntimePlatform == Device.iOS)
                {
                    string MapLocation = App.selectedItemPV.Lat_Struttura.ToString(CultureInfo.InvariantCulture) + "," + App.selectedItemPV.Lon_Struttura.ToString(CultureInfo.InvariantCulture);
                    Device.OpenUri(new Uri(string.Format("https://maps.apple.com/?q={0}", MapLocation)));
                }
                };

                // This method runs inside Task.Run, so the map's Pins and region are changed
                // through the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MyMap.Pins.Add(pin);

                    // Centres the map on the point with a one-mile radius.
                    MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(App.selectedItemPV.Lat_Struttura, App.selectedItemPV.Lon_Struttura), Distance.FromMiles(1)));
                });
            }
            catch(Exception ex)
            {
                string s = ex.Message;
            }

           

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            
            // The await ends once the pin work is queued, which can be before it runs.
            await Task.Run(() => { loadDettaglio();  });


            // Only the topmost modal page is popped.
            if (Navigation.ModalStack.Count >= 1)
                await Navigation.PopModalAsync();
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            
        
            Navigation.PushAsync(new SaldoPunti());
        }
        /// <summary>
        /// The casts require the current application to be App and its MainPage a MainPage;
        /// IsPresented opens the side menu.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e)
        {
            ((Xamarin.Forms.Application.Current as App).MainPage as MainPage).IsPresented = true;
        }

    }
}
