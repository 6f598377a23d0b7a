/*
 * Shows the fixed-menu categories as a striped list and opens the chosen one. Each size change of
 * the page runs loadCategorie on a background task, which posts to the server, deserializes the
 * JSON reply and builds a new row list with full icon URLs into _items. Back on the UI thread that
 * list is bound to listView, the cart icon is refreshed from saved settings and an open modal is
 * closed. Tapping a row stores it in App.selectedItemCategoriaMF and pushes MenuFisso.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelnoNia.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategorieMFNew : ContentPage
    {
        /// <summary>
        /// Holds the rows exactly as deserialized; only the copies placed in _items are bound to
        /// the list.
        /// </summary>
        List<Item_CategorieMF> items { get; set; } = new List<Item_CategorieMF>();
        List<Item_CategorieMF> _items { get; set; } = new List<Item_CategorieMF>();
        public CategorieMFNew()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetTitleIcon(this, "logo_top2.png");
        }

        /// <summary>
        /// Picks the toolbar icon from the saved cart count: 0 gives "carrello", 3 gives
        /// "carrello3", and 10 or more all give "carrello10".
        /// </summary>
        private void UpdateCarrelloItems()
        {
            var impostazioni = new Models.Impostazioni();
            impostazioni.Load();
            if (impostazioni.Carrello_Items < 10)
            {
                if (impostazioni.Carrello_Items == 0)
                    tbCarrello.Icon = "carrello";
                else
                    tbCarrello.Icon = "carrello" + impostazioni.Carrello_Items.ToString();
            }
            else
                tbCarrello.Icon = "carrello10";
        }

        void listView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again, and this check ends that
            // second call.
            if (listView.SelectedItem == null)
                return;
            // The choice goes into a static on App before navigating, and clearing the selection
            // lets the same row be tapped again later.
            App.selectedItemCategoriaMF = (Item_CategorieMF)listView.SelectedItem;
            listView.SelectedItem = null;
            Navigation.PushAsync(new MenuFisso());
        }

        void loadCategorie()
        {
            // NewInstance gives every load its own request object, so loads running at once do not
            // share one.
            var chiamata = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            chiamata.Create(App.SitoWeb + "tipologia_menufisso.php", "application/x-www-form-urlencoded", "POST", -1);
            // Only the deserialization and the row building below sit inside the try.
            chiamata.GetResponse(out String strRead);

            // converte un json in un oggetto
            try
            {
                items = JsonConvert.DeserializeObject<List<Item_CategorieMF>>(strRead);
                // Each load fills a list of its own and shows it whole, so two loads at once never
                // add to the same list.
                var righe = new List<Item_CategorieMF>();
                // j is the row index: rows 0, 2, 4 get #eeeeee and rows 1, 3, 5 get #ffffff, which
                // stripes the list.
                int j = 0;
                foreach (Item_CategorieMF item in items)
                {
                    if (j % 2 == 0)
                        item.bgColor = "#eeeeee";
                    else
                        item.bgColor = "#ffffff";

                    righe.Add(new Item_CategorieMF
                    {
                        Id_Categoria = item.Id_Categoria,
                        Descrizione_Categoria = item.Descrizione_Categoria,
                        Icona_Categoria = App.Upload + item.Icona_Categoria,
                        bgColor = item.bgColor
                    });

                    j++;
                }
                _items = righe;
            }
            catch (Exception ex)
            {
                // A network failure, an empty response or malformed JSON lands here and leaves
                // _items as it was, empty before the first load.
                string msg = ex.Message;
                // loadCategorie runs inside Task.Run, so the alert is handed to the main thread.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", msg, "Ok"));
            }

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Runs on every size change, including rotation, so the server call, list rebuild and
        /// modal pop repeat each time; each load builds a new list so rows are not duplicated.
        /// </summary>
        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Loading.IsVisible = true;
            Loading.IsRunning = true;

            // The spinner is shown first, and the network call runs off the UI thread so the page
            // stays responsive.
            await Task.Run(() =>
            {
                loadCategorie();
            });

            // After the await, this binds the list from the load that just finished.
            listView.ItemsSource = _items;
            Loading.IsVisible = false;
            Loading.IsRunning = false;

            UpdateCarrelloItems();

            // chiude eventuali popup aperti
            if (Navigation.ModalStack.Count >= 1)
                await Navigation.PopModalAsync();

        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Opens the cart page on the navigation stack.
            Navigation.PushAsync(new Carrello());
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Returns to the previous page.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Opens the side menu; the cast assumes the app's main page is a MainPage and throws
        /// otherwise.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e)
        {
            ((MainPage)((App)Application.Current).MainPage).IsPresented = true;
        }
    }
}
