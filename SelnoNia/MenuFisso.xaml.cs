/*
 * Shows the items of the category held in App.selectedItemCategoriaMF, fetched from the web
 * service each time the page appears. OnAppearing picks a header image from the category
 * description and runs loadMF on a background thread. loadMF POSTs the category and structure id
 * and deserializes the JSON reply into items; OnAppearing then binds items to listView and
 * refreshes the cart toolbar icon. Selecting a row stores it in App.selectedItemMF and pushes
 * DettaglioMF. btnCerca filters items by title into sitems without a new request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelnoNia.Helpers;
using SelnoNia.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuFisso : ContentPage
    {
        /// <summary>
        /// Guards against a second selection event pushing another detail page while the first push
        /// is still awaited.
        /// </summary>
        bool isRunning = false;
        /// <summary>
        /// Holds the full list from the last load; sitems holds only the latest search result, so
        /// showing items again undoes a search.
        /// </summary>
        List<ItemMF> items { get; set; } = new List<ItemMF>();
        List<ItemMF> sitems { get; set; } = new List<ItemMF>();

        public MenuFisso()
        {
            InitializeComponent();

            NavigationPage.SetTitleIcon(this, "logo_top2.png");
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }
        /// <summary>
        /// Picks the icon from the cart count: 0 gives "carrello", 1 to 9 append the count (3 gives
        /// "carrello3"), and 10 or more all use "carrello10". Settings are loaded again on each
        /// call, so counts changed on other pages show up.
        /// </summary>
        private void UpdateCarrelloItems()
        {
            Impostazioni imp = new Impostazioni();
            imp.Load();
            if (imp.Carrello_Items < 10)
            {
                if (imp.Carrello_Items == 0)
                {
                    tbCarrello.Icon = "carrello";
                }
                else
                {
                    tbCarrello.Icon = "carrello" + imp.Carrello_Items.ToString();
                }
            }
            else
            {
                tbCarrello.Icon = "carrello10";
            }



        }
        private async void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isRunning) return;

            isRunning = true;

            if (listView.SelectedItem == null) return;

            // The selection is passed through this static field, so it is set before the detail
            // page is created.
            App.selectedItemMF = (ItemMF)listView.SelectedItem;

            // Clearing the selection lets the same row be chosen again later; the handler call
            // this raises returns at once because isRunning is still true.
            listView.SelectedItem = null;

            await Navigation.PushAsync(new DettaglioMF());
            isRunning = false;
        }

        /// <summary>
        /// Blocks on the network, which is why OnAppearing calls it through Task.Run. The body is
        /// form-encoded, e.g. categoria=5&amp;Id_Struttura=2.
        /// </summary>
        private void loadMF()
        {
            ICustomWebRequest cwr = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            cwr.Create(App.SitoWeb + "menufisso.php", "application/x-www-form-urlencoded", "POST");

            Impostazioni imp = new Impostazioni();
            imp.Load();

            string str = "categoria=" + App.selectedItemCategoriaMF.Id_Categoria + "&Id_Struttura=" + imp.Id_Struttura.ToString() ;

            var contentBytes = Encoding.UTF8.GetBytes(str);
            cwr.WriteToStream(contentBytes, 0, contentBytes.Length);

            string response;
            cwr.GetResponse(out response);


            try
            {
                items = JsonConvert.DeserializeObject<List<ItemMF>>(response);
                int index = 0;
                foreach (ItemMF item in items)
                {
                    // Prefixing App.Upload turns the names sent by the server into full paths.
                    item.Immagine_MenuFisso = App.Upload + item.Immagine_MenuFisso;
                    item.Allegato_MenuFisso = App.Upload + item.Allegato_MenuFisso;
                    // Rows alternate background colours: index 0 gets #eeeeee, index 1 gets
                    // #ffffff, and so on.
                    if (index % 2 == 0)
                    {
                        item.bgColor = "#eeeeee";
                    }
                    else
                    {
                        item.bgColor = "#ffffff";
                    }
                    index++;
                }
            }
            catch (Exception ex)
            {
                // This runs on a background thread, so the alert is sent to the main thread; if
                // deserialization throws, items keeps its previous list.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", ex.Message, "Ok"));
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            

            try
            {
                // A description not listed here leaves top.Source unchanged.
                switch (App.selectedItemCategoriaMF.Descrizione_Categoria)
                {
                    case "Antipasti":
                        {
                            top.Source = "antipasti_top";
                            break;
                        }
                    case "Primi Piatti":
                        {
                            top.Source = "primi_top";
                            break;
                        }
                    case "Secondi Piatti":
                        {
                            top.Source = "secondi_top";
                            break;
                        }
                    case "Contorni":
                        {
                            top.Source = "contorni_top";
                            break;
                        }
                }

                Loading.IsVisible = true;
                Loading.IsRunning = true;

                // After the await, execution is back on the UI thread, so items can be bound to
                // the list.
                await Task.Run(() => loadMF());
                listView.ItemsSource = items;

                Loading.IsVisible = false;
                Loading.IsRunning = false;

                UpdateCarrelloItems();
            }
            catch (Exception ex)
            {
                Loading.IsVisible = false;
                Loading.IsRunning = false;
                await DisplayAlert("Errore", ex.Message, "Ok");
            }

            
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Carrello());
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Removes the page below this one first; Count is read again for the second call, so
            // Count - 1 then points at this page.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
        }

        private void ListViewProperties_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = e.Item;
            try
            {
            }
            catch (Exception ex)
            {
                var strEx = ex.Message;
                DisplayAlert("Avviso", strEx, "Ok");
            }
        }

        /// <summary>
        /// The cast throws unless the application's MainPage is a MainPage.
        /// </summary>
        private void Handle_Activated(object sender, System.EventArgs e)
        {
            ((MainPage)((App)Application.Current).MainPage).IsPresented = true;
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        private void btnCerca_Clicked(object sender, EventArgs e)
        {
            // Null text and whitespace-only text both show the full list.
            if(txtCerca.Text == null)
            {
                listView.ItemsSource = items;
                return;
            }

            if (txtCerca.Text.Trim() != "")
            {
                // Case-insensitive substring match on the untrimmed text, so "pas" matches a title
                // containing "Pasta".
                sitems = items.Where(item => item.Titolo_MenuFisso.IndexOf(txtCerca.Text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                listView.ItemsSource = sitems;

            }
            else
            {
                listView.ItemsSource = items;
            }
        }
    }
}
