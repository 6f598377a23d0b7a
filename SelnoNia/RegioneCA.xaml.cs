/*
 * Lists wine regions for the category the user picked and opens the next page for the region the
 * user taps. OnAppearing shows a spinner and runs loadRegioni on a background thread. loadRegioni
 * posts the category id to the server, reads a JSON list of regions, and copies each region into
 * _items with an alternating row color. _items then becomes the list's source. Selecting a row
 * stores it in a static App property before pushing ListaCA, and the cart icon shows how many
 * items are saved in Impostazioni.
 */
using SelnoNia.Helpers;
using SelnoNia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
    public class Item_RegioneCA
    {
        public int Id_Regione { get; set; }
        public string Regione { get; set; }
        public string bgColor { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegioneCA : ContentPage
    {
        /// <summary>
        /// items holds the regions as deserialized, while _items holds the colored copies that the
        /// list view shows.
        /// </summary>
        List<Item_RegioneCA> items { get; set; } = new List<Item_RegioneCA>();
        List<Item_RegioneCA> _items { get; set; } = new List<Item_RegioneCA>();

        public RegioneCA()
        {
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

            // Icona della barra oltre il tasto back
            NavigationPage.SetTitleIcon(this, "logo_top2.png");
        }

        void UpdateCarrelloItems()
        {
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();

            // Picks the icon by item count: 0 gives "carrello", 3 gives "carrello3", and 12 gives
            // "carrello10".
            if (impostazioni.Carrello_Items < 10)
            {
                if (impostazioni.Carrello_Items == 0)
                {
                    tbCarrello.Icon = "carrello";
                }
                else
                {
                    tbCarrello.Icon = "carrello" + impostazioni.Carrello_Items.ToString();
                }
            }
            else
            {
                tbCarrello.Icon = "carrello10";
            }
        }

        void listView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again; this guard ends that
            // second call, so ListaCA is pushed only once.
            if (listView.SelectedItem == null) return;

            App.selectedItemRegioneCA = (Item_RegioneCA)listView.SelectedItem;
            listView.SelectedItem = null;
            Navigation.PushAsync(new ListaCA());
        }

        void loadRegioni()
        {
            // A new list on each load keeps repeated appearances from adding rows twice.
            _items = new List<Item_RegioneCA>();

            var request = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            request.Create(App.SitoWeb + "regione_cantina.php", "application/x-www-form-urlencoded", "POST", -1);
            // Form-encoded body, for example "Tipologia=5" when the selected category id is 5.
            string body = "Tipologia=" + App.selectedItemCategoriaCA.Id_Categoria.ToString();

            byte[] reqBytes = Encoding.UTF8.GetBytes(body);
            request.WriteToStream(reqBytes, 0, reqBytes.Length);
            string response;
            request.GetResponse(out response);
            // A response that fails to deserialize ends here, and the alert is posted to the main
            // thread because this method runs inside Task.Run.
            try
            {
                items = JsonConvert.DeserializeObject<List<Item_RegioneCA>>(response);
                int i = 0;
                foreach (Item_RegioneCA item in items)
                {
                    // Even indexes 0, 2 and 4 get grey and odd indexes get white, which stripes
                    // the rows.
                    if (i % 2 == 0)
                    {
                        item.bgColor = "#eeeeee";
                    }
                    else
                    {
                        item.bgColor = "#ffffff";
                    }

                    _items.Add(
                        new Item_RegioneCA()
                        {
                            Id_Regione = item.Id_Regione,
                            Regione = item.Regione,
                            bgColor = item.bgColor
                        }
                    );

                    i++;
                }
            }
            catch (Exception ex)
            {
                string errore = ex.Message;
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", errore, "Ok"));

            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Loading.IsVisible = true;
            Loading.IsRunning = true;
            await Task.Run(() =>
            {
                loadRegioni();
            });

            // Runs after the await, once loading has finished, so the list gets the completed
            // _items.
            listView.ItemsSource = _items;
            Loading.IsVisible = false;
            Loading.IsRunning = false;

            UpdateCarrelloItems();
        }

        void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new Carrello());
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Each index is computed after the previous removal: with pages A to E, this removes
            // C, D and then E, the three topmost pages including this one.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 3]);
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
        }

        /// <summary>
        /// Opens the side menu by setting IsPresented on the app's MainPage.
        /// </summary>
        void Handle_Activated(System.Object sender, System.EventArgs e)
        {
            ((Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
