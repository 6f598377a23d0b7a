/*
 * Shows a list of points of sale fetched from the server and handles a tap on one, either to pick
 * it as the shopping store or to open its details. OnSizeAllocated loads the list on a background
 * task through loadPV, then binds the shared items list to listView. When the page was built with
 * bSelect true, a tap checks the saved settings so that a store with a non-empty cart cannot be
 * swapped for another, then saves the choice and moves to the main menu. GetSedeById and
 * GetSedeById2 query the server for one store by id and also replace items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using SelnoNia.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PuntiVendita : ContentPage
    {
        /// <summary>
        /// Set by the constructor: true makes a tap choose the store for shopping, false makes it
        /// open the store's details.
        /// </summary>
        private bool bSelect;
        /// <summary>
        /// Written by loadPV, GetSedeById and GetSedeById2, and bound to listView after each load.
        /// </summary>
        private List<ItemPV> items { get; set; } = new List<ItemPV>();


        public PuntiVendita(bool bSelect = false)
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetTitleIcon(this, "logo_top1.png");
            this.bSelect = bSelect;
        }

        private async void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem != null)
            {

                var puntoVendita = (ItemPV)listView.SelectedItem;
                // Clearing the selection lets the same row be tapped again; the event this raises
                // carries a null selection and is ignored by the check above.
                listView.SelectedItem = null;

                if (bSelect == true)
                {
                    // check se è stato scelto un altro punto vendita
                    Impostazioni setting = new Impostazioni();
                    setting.Load();
                    // A stored store counts as active only when its id is non-zero and a cart code
                    // exists.
                    if( setting.Id_Struttura != 0 && setting.CodiceCarrello != "")
                    {
                        // Switching is refused only when the tapped store differs from the saved
                        // one and the cart holds at least one item; tapping the same store, or
                        // having an empty cart, falls through to saving.
                        if (setting.Id_Struttura != puntoVendita.Id_Struttura && setting.Carrello_Items > 0)
                        {
                            await DisplayAlert("Avviso", "Hai già selezionato un punto vendita: " + GetSedeById(setting.Id_Struttura) + ", ed hai un carrello aperto su questo punto vendita. Non puoi cambiare struttura! Per farlo devi svuotare il carrello!!!", "Ok");
                            // Restores the saved store from the server; if that lookup fails it
                            // returns null, and the app still goes on to the menu below.
                            App.selectedItemPV = GetSedeById2(setting.Id_Struttura);
                        }
                        else
                        {
                            // OK
                            if (puntoVendita.Ritiro_Struttura == 1 && puntoVendita.Consegna_Dom == 0)
                                await DisplayAlert("Avviso", "In questo punto vendita è disponibile SOLO IL RITIRO IN SEDE.", "Ok");
                            // Only three flag combinations show a message; with both flags 0 the
                            // store is selected with no alert.
                            if (puntoVendita.Ritiro_Struttura == 0 && puntoVendita.Consegna_Dom == 1)
                                await DisplayAlert("Avviso", "In questo punto vendita è disponibile SOLO LA CONSEGNA A DOMICILIO.", "Ok");
                            if (puntoVendita.Ritiro_Struttura == 1 && puntoVendita.Consegna_Dom == 1)
                                await DisplayAlert("Avviso", "In questo punto vendita è disponibile SIA IL RITIRO IN SEDE CHE LA CONSEGNA A DOMICILIO.", "Ok");

                            App.selectedItemPV = puntoVendita;
                            setting.Id_Struttura = App.selectedItemPV.Id_Struttura;
                            setting.Save();
                        }
                    }
                    else
                    {
                        // OK
                        if (puntoVendita.Ritiro_Struttura == 1 && puntoVendita.Consegna_Dom == 0)
                            await DisplayAlert("Avviso", "In questo punto vendita è disponibile SOLO IL RITIRO IN SEDE.", "Ok");
                        if (puntoVendita.Ritiro_Struttura == 0 && puntoVendita.Consegna_Dom == 1)
                            await DisplayAlert("Avviso", "In questo punto vendita è disponibile SOLO LA CONSEGNA A DOMICILIO.", "Ok");
                        if (puntoVendita.Ritiro_Struttura == 1 && puntoVendita.Consegna_Dom == 1)
                            await DisplayAlert("Avviso", "In questo punto vendita è disponibile SIA IL RITIRO IN SEDE CHE LA CONSEGNA A DOMICILIO.", "Ok");

                        App.selectedItemPV = puntoVendita;
                        setting.Id_Struttura = App.selectedItemPV.Id_Struttura;
                        setting.Save();
                    }

                    // Runs after either branch, including the refused switch, so the menu opens
                    // with whatever store is now in App.selectedItemPV.
                    await Navigation.PushModalAsync(new WaitPage());
                    await Navigation.PushAsync(new MenuMain());

                }
                else
                {
                    App.selectedItemPV = puntoVendita;
                    await Navigation.PushAsync(new DettaglioPV());
                }
            }
        }

        void loadPV()
        {
            // NewInstance gives each load its own request object, since this runs on a background
            // task.
            Helpers.ICustomWebRequest wr = DependencyService.Get<Helpers.ICustomWebRequest>(DependencyFetchTarget.NewInstance);

            wr.Create(App.SitoWeb + "strutture.php", "application/x-www-form-urlencoded", "POST", -1);

            string strData;
            wr.GetResponse(out strData);
            try
            {
                // Row colours alternate by position: indexes 0, 2, 4 get #eeeeee and 1, 3 get
                // #ffffff.
                items = JsonConvert.DeserializeObject<List<ItemPV>>(strData);
                int n = 0;
                foreach (ItemPV item in items)
                {
                    if ((n % 2) == 0)
                        item.bgColor = "#eeeeee";
                    else
                        item.bgColor = "#ffffff";
                    n++;
                }
            }
            catch (Exception ex)
            {
                // If parsing fails, items keeps its earlier contents: the last loaded list, or
                // empty on first load. This runs inside Task.Run, so the alert goes to the UI thread.
                string errore = ex.Message;
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", errore, "Ok"));
            }
        }

        string GetSedeById(int Id_Struttura)
        {
            Helpers.ICustomWebRequest wr = DependencyService.Get<Helpers.ICustomWebRequest>();

            wr.Create(App.SitoWeb + "list_sedi.php", "application/x-www-form-urlencoded", "POST", -1);
            string postData = "Id_Struttura=" + Id_Struttura.ToString();
            byte[] data = Encoding.UTF8.GetBytes(postData);

            wr.WriteToStream(data, 0, data.Length);

            string strData;
            wr.GetResponse(out strData);
            try
            {
                items = JsonConvert.DeserializeObject<List<ItemPV>>(strData);
                // An empty list throws on items[0], which the catch turns into an alert and an
                // empty name.
                return (items[0]?.Nome_Struttura);
            }
            catch (Exception ex)
            {
                string errore = ex.Message;
                // Called from the tap handler on the UI thread; the alert is not awaited, so the
                // empty name is returned at once.
                DisplayAlert("Errore", errore, "Ok");
                return ("");
            }
        }

        ItemPV GetSedeById2(int Id_Struttura)
        {
            Helpers.ICustomWebRequest wr = DependencyService.Get<Helpers.ICustomWebRequest>();

            // Same form POST as GetSedeById, for example body Id_Struttura=42, but returns the
            // whole first store instead of its name.
            wr.Create(App.SitoWeb + "strutture2.php", "application/x-www-form-urlencoded", "POST", -1);
            string postData = "Id_Struttura=" + Id_Struttura.ToString();
            byte[] data = Encoding.UTF8.GetBytes(postData);

            wr.WriteToStream(data, 0, data.Length);

            string strData;
            wr.GetResponse(out strData);
            try
            {
                items = JsonConvert.DeserializeObject<List<ItemPV>>(strData);
                return items[0];
            }
            catch (Exception ex)
            {
                string errore = ex.Message;
                DisplayAlert("Errore", errore, "Ok");
                return null;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Runs on every size change, so the list is fetched again each time the page is laid out
        /// or rotated.
        /// </summary>
        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            Loading.IsVisible = true;
            Loading.IsRunning = true;

            await Task.Run(() =>
            {
                loadPV();
            });

            // Bound only after the background load finishes; on a parse failure the previous list
            // is shown again.
            listView.ItemsSource = items;

            Loading.IsVisible = false;
            Loading.IsRunning = false;

            // Closes the top modal page, if one is open, once loading is done.
            if (Navigation.ModalStack.Count >= 1)
                await Navigation.PopModalAsync();
        }
        
        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The push is not awaited, so a quick second tap can open a second page.
            Navigation.PushAsync(new SaldoPunti());
        }

        /// <summary>
        /// Opens the side menu; the cast assumes the app's main page is a MainPage and throws
        /// otherwise.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e)
        {
            ((MainPage)((App)App.Current).MainPage).IsPresented = true;
        }
    }

}
