/*
 * Loads the cellar categories from the web service, stripes them in alternating colours and lists
 * them; tapping a row stores it on App and opens the next page. Each size allocation shows the
 * spinner, runs the request on a background task, then binds the rows, refreshes the cart icon and
 * closes one open modal page. The load and the list share the _items field, which is read only
 * after the awaited task has finished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.IO;
using System.Xml.Serialization;
using SelnoNia.Helpers;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategorieCA : ContentPage
	{
        /// <summary>
        /// Holds the categories as they arrive from the server; _items holds the copies with the
        /// full icon path, which the list shows.
        /// </summary>
        private List<Item_CategorieCA> items { get; set; } = new List<Item_CategorieCA>();
        private List<Item_CategorieCA> _items { get; set; } = new List<Item_CategorieCA>();
        public CategorieCA ()
		{
			InitializeComponent ();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            NavigationPage.SetTitleIcon(this, "logo_top2.png");
        }

        /// <summary>
        /// The cart icon name follows the stored item count: 0 gives "carrello", 3 gives
        /// "carrello3", and any count of 10 or more gives "carrello10".
        /// </summary>
        private void UpdateCarrelloItems()
        {
            SelnoNia.Models.Impostazioni impostazioni = new Models.Impostazioni();
            impostazioni.Load();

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

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem == null)
            {
                return;
            }

            App.selectedItemCategoriaCA = (Item_CategorieCA)listView.SelectedItem;
            // Clearing the selection lets the same row be tapped again; the event this raises hits
            // the null check above and returns.
            listView.SelectedItem = null;
            Navigation.PushAsync(new StatoCA());
        }

        private void loadCategorie()
        {
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            request.Create(App.SitoWeb + "tipologia_cantina.php", "application/x-www-form-urlencoded");
            string risposta;
            // The request blocks until it answers, so this method is only called from inside
            // Task.Run.
            request.GetResponse(out risposta);

            try
            {
                items = JsonConvert.DeserializeObject<List<Item_CategorieCA>>(risposta);
                // Each load fills a list of its own and shows it whole, so a second size allocation
                // never adds the rows again.
                var righe = new List<Item_CategorieCA>();

                int i = 0;
                foreach (Item_CategorieCA item in items)
                {
                    // Even positions are grey and odd ones white, so rows 0, 2 and 4 are grey.
                    if (i % 2 == 0)
                    {
                        item.bgColor = "#eeeeee";
                    }
                    else
                    {
                        item.bgColor = "#ffffff";
                    }

                    // A copy is added with App.Upload put in front of the icon name, so the
                    // deserialized items keep the bare name.
                    righe.Add(new Item_CategorieCA()
                    {
                        Id_Categoria = item.Id_Categoria,
                        Descrizione_Categoria = item.Descrizione_Categoria,
                        Icona_Categoria = App.Upload + item.Icona_Categoria,
                        bgColor = item.bgColor
                    });
                    i += 1;
                }
                _items = righe;
            }
            catch (Exception e)
            {
                string _errore = e.Message;

                // The alert goes to the main thread because this code runs on the background task;
                // _items then keeps its previous rows.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", _errore, "Ok"));
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            Loading.IsVisible = true;
            Loading.IsRunning = true;

            await Task.Run(() =>
            {
                loadCategorie();
            });

            // After the await, this runs back on the UI thread, once loadCategorie has set _items.
            listView.ItemsSource = _items;

            Loading.IsVisible = false;
            Loading.IsRunning = false;

            UpdateCarrelloItems();

            // Only the topmost modal page is popped.
            if (this.Navigation.ModalStack.Count >= 1)
            {
                await Navigation.PopModalAsync();
            }
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Carrello());
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Removes whatever page is last on the navigation stack.
            Page p = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
            Navigation.RemovePage(p);
        }

        void Handle_Activated(object sender, System.EventArgs e)
        {
            // Opens the side menu, and needs the application's main page to be a MainPage.
            MainPage mp = (Xamarin.Forms.Application.Current as App).MainPage as MainPage;
            mp.IsPresented = true;
        }
    }
}
