/*
 * Lists the states for the category chosen earlier, and routes a tap to the next page. Each time
 * the page appears, a worker task posts that category's id to the site and reads back a JSON list
 * of states. Each state is copied into a display list with alternating row colours and an icon
 * picked by its name. The display list is bound to the list view, and the cart toolbar icon is
 * refreshed from saved settings. A tap stores the chosen row in a static field on App before
 * pushing the next page, so that page reads the choice from there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelnoNia.Helpers;
using System.Threading.Tasks;
using SelnoNia.Models;
using FFImageLoading.Forms;
using Newtonsoft.Json;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatoCA : ContentPage
    {
        List<Item_StatoCA> items { get; set; } = new List<Item_StatoCA>();
        /// <summary>
        /// Display copy bound to the list view; items keeps the raw deserialized rows.
        /// </summary>
        List<Item_StatoCA> _items { get; set; } = new List<Item_StatoCA>();

        #region Costruttore della classe
        public StatoCA()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            NavigationPage.SetTitleIcon(this, "logo_top2.png");
        }
        #endregion

        #region Aggiorna il numero di Items nel Carrello
        void UpdateCarrelloItems()
        {
            var impostazioni = new Models.Impostazioni();
            impostazioni.Load();
            // A count of 0 gives "carrello", 1 to 9 gives the numbered icon (3 gives "carrello3"),
            // and 10 or more gives "carrello10".
            if (impostazioni.Carrello_Items < 10)
            {
                if (impostazioni.Carrello_Items == 0)
                    tbCarrello.Icon = "carrello";
                else
                    tbCarrello.Icon = "carrello" + impostazioni.Carrello_Items.ToString();
            }
            else tbCarrello.Icon = "carrello10";
        }
        #endregion

        #region Gestisce il tap dell'utente su uno stato
        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end of this handler fires it again, and this check
            // ends that second call.
            if (listView.SelectedItem == null)
                return;
            App.selectedItemStatoCA = (Item_StatoCA)listView.SelectedItem;
            if (App.selectedItemStatoCA.Stato == "Vini Italiani")
                Navigation.PushAsync(new RegioneCA());
            else
                Navigation.PushAsync(new ListaCA());
            listView.SelectedItem = null;
        }
        #endregion

        #region Carica gli stati
        void loadStati()
        {
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            request.Create(App.SitoWeb + "stato_cantina.php", "application/x-www-form-urlencoded", "POST", -1);
            // Form-encoded body, for example "Tipologia=3" when the selected category id is 3.
            string body = "Tipologia=" + App.selectedItemCategoriaCA.Id_Categoria.ToString();
            var content = Encoding.UTF8.GetBytes(body);
            request.WriteToStream(content, 0, content.Length);
            request.GetResponse(out string result);
            try
            {
                items = JsonConvert.DeserializeObject<List<Item_StatoCA>>(result);
                _items = new List<Item_StatoCA>();

                int i = 0;
                foreach (Item_StatoCA dato in items)
                {
                    // Even indexes (0, 2, 4) get grey and odd ones get white, which stripes the
                    // rows.
                    if (i % 2 == 0)
                    {
                        dato.bgColor = "#eeeeee";
                    }
                    else
                        dato.bgColor = "#ffffff";
                    // Only the name, icon and colour are carried over, and "Vini Italiani" is the
                    // only name given the "italiani" icon.
                    _items.Add(new Item_StatoCA()
                    {
                        Stato = dato.Stato,
                        Icona = dato.Stato == "Vini Italiani" ? "italiani" : "stranieri",
                        bgColor = dato.bgColor,
                    });
                    i++;
                }

            }
            catch (Exception ex)
            {
                // Called from the worker thread inside Task.Run, so the alert is marshalled to the
                // UI thread.
                Device.BeginInvokeOnMainThread(() => this.DisplayAlert("Errore", ex.Message, "Ok"));
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Loading.IsVisible = true;
            Loading.IsRunning = true;
            // The request blocks, so it runs off the UI thread, and the await resumes here on the
            // UI thread before the list is bound.
            await Task.Run(() => { loadStati(); });
            // If deserialization threw, _items was never replaced, so the list from the previous
            // appearance or the initial empty list is shown.
            listView.ItemsSource = _items;
            Loading.IsVisible = false;
            Loading.IsRunning = false;
            // Runs on every appearance, so cart changes made on other pages show when the user
            // comes back.
            UpdateCarrelloItems();
        }
        #endregion

        #region Menu Hamburger
        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Carrello());
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Removes the page below this one first; the count then drops by one, so Count - 1 is
            // this page, and the user lands on the page that was third from the top.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
        }
        /// <summary>
        /// Opens the side menu by presenting the master pane of the app's main page.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e)
        {
            ((App.Current as App).MainPage as MainPage).IsPresented=true;
        }
        #endregion
    }
}
