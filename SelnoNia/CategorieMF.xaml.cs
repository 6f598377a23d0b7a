/*
 * Shows the fixed-menu categories and keeps the cart icon current. Each size allocation shows the
 * spinner, fetches the categories on a background task and binds the finished list. loadCategorie
 * turns the JSON reply into display rows with alternating colors and full icon paths, left in
 * _items for OnSizeAllocated to bind after the await. Selecting a row stores it on App and then
 * pushes MenuFisso.
 */
using SelnoNia.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategorieMF : ContentPage
    {
        /// <summary>
        /// items holds the deserialized reply, while _items holds the display copies that the list
        /// view binds to.
        /// </summary>
        List<Item_CategorieMF> items { get; set; } = new List<Item_CategorieMF>();
        List<Item_CategorieMF> _items { get; set; } = new List<Item_CategorieMF>();

        public CategorieMF()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);

            NavigationPage.SetTitleIcon(this, "logo_top2.png");
        }

        /// <summary>
        /// The icon is chosen from the saved count: 0 gives "carrello", 3 gives "carrello3", and
        /// any count of 10 or more gives "carrello10".
        /// </summary>
        private void UpdateCarrelloItems()
        {
            Models.Impostazioni _imp = new Models.Impostazioni();
            _imp.Load();
            if (_imp.Carrello_Items < 10)
            {
                if (_imp.Carrello_Items == 0)
                {
                    tbCarrello.Icon = "carrello";
                }
                else
                {
                    tbCarrello.Icon = "carrello" + _imp.Carrello_Items.ToString();
                }
            }
            else
            {
                tbCarrello.Icon = "carrello10";
            }
        }

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again, and this guard stops
            // that second call from navigating.
            if (listView.SelectedItem == null)
            {
                return;
            }

            App.selectedItemCategoriaMF = (Item_CategorieMF)listView.SelectedItem;
            // Clearing the selection lets the same row be tapped again after returning.
            listView.SelectedItem = null;
            Navigation.PushAsync(new MenuFisso());
        }

        void loadCategorie()
        {
            // NewInstance gives each load its own request object, because loads from repeated size
            // allocations can overlap.
            var request = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            request.Create(App.SitoWeb + "tipologia_menufisso.php", "application/x-www-form-urlencoded", "POST", -1);
            // The request blocks until the reply arrives, which is acceptable only because this
            // method runs inside Task.Run.
            request.GetResponse(out string risposta);

            try
            {
                items = JsonConvert.DeserializeObject<List<Item_CategorieMF>>(risposta);
                // Each load fills a list of its own and shows it whole, so a second size allocation
                // never adds the rows again.
                var righe = new List<Item_CategorieMF>();
                int a = 0;
                foreach (var item in items)
                {
                    // Even indexes get grey and odd ones white, so rows 0 and 2 are #eeeeee and
                    // row 1 is #ffffff.
                    if (a % 2 == 0)
                    {
                        item.bgColor = "#eeeeee";
                    }
                    else
                    {
                        item.bgColor = "#ffffff";
                    }
                    righe.Add(new Item_CategorieMF()
                    {
                        Id_Categoria = item.Id_Categoria,
                        Descrizione_Categoria = item.Descrizione_Categoria,
                        Icona_Categoria = App.Upload + item.Icona_Categoria,
                        bgColor = item.bgColor
                    });
                    a++;
                }
                // _items is replaced only when every step succeeds, so a failed load keeps the
                // previous rows.
                this._items = righe;
            }
            catch (Exception er)
            {
                string errore = er.Message;
                // The alert is sent to the main thread because this code runs on a background
                // task.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", errore, "Ok"));
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Loading.IsVisible = true;
            Loading.IsRunning = true;
            // The continuation after the await resumes on the UI thread, so setting ItemsSource
            // and the spinner is allowed there.
            await Task.Run(() => { loadCategorie(); });
            listView.ItemsSource = _items;
            Loading.IsVisible = false;
            Loading.IsRunning = false;
            UpdateCarrelloItems();
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Carrello());
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Removes whichever page is at the top of the navigation stack.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
        }

        /// <summary>
        /// Opens the side menu by setting IsPresented, and the cast requires the app's MainPage to
        /// be a MainPage.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e)
        {
            ((Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
