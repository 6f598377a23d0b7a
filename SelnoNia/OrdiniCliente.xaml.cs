/*
 * Shows the logged-in customer's orders. Each time the page appears, it posts the saved user id to
 * a server script on a background thread, turns the JSON reply into ItemOrdine objects and
 * rewrites their header fields as display text before binding them to the list. Tapping a row
 * stores that order in App.selectedOrdine and opens the detail page.
 */
using SelnoNia.Helpers;
using SelnoNia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using ListView = Xamarin.Forms.ListView;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdiniCliente : ContentPage
    {
        /// <summary>
        /// Replaced by each successful load; if deserialization throws, the previous contents stay
        /// and are bound again.
        /// </summary>
        List<ItemOrdine> items { get; set; } = new List<ItemOrdine>();

        public OrdiniCliente()
        {
            InitializeComponent();

            this.On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetTitleIcon(this, "logo_top1.png");
        }

        #region EVENTI
        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
           
            if (listView.SelectedItem == null)
            {
                return; // don't do anything if we just de-selected the row
            }
            // The order must be stored before the selection is cleared, because clearing it raises
            // this event again with null, which the check above ignores.
            App.selectedOrdine = listView.SelectedItem as ItemOrdine;
            ((ListView)sender).SelectedItem = null; // de-select the row

            Navigation.PushAsync(new DettaglioOrdine());
        }
        private void loadOrdini()
        {
            var customRequest = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            customRequest.Create(App.SitoWeb + "list_ordini_cliente.php", "application/x-www-form-urlencoded", "POST", -1);

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            // Form-encoded body, e.g. user id 42 gives "Id_Cliente=42".
            string postData = "Id_Cliente=" + imp.Id_Utente.ToString();
            byte[] postBytes = Encoding.UTF8.GetBytes(postData);
            customRequest.WriteToStream(postBytes, 0, postBytes.Length);
            string responseString;
            // The reply comes back synchronously, which is why OnAppearing runs this method inside
            // Task.Run.
            customRequest.GetResponse(out responseString);

            try
            {
                items = JsonConvert.DeserializeObject<List<ItemOrdine>>(responseString);
                int index = 0;
                foreach (ItemOrdine ordine in items)
                {
                    // Alternating row colours: even rows grey, odd rows white.
                    if (index % 2 == 0)
                        ordine.Testata.bgColor = "#eeeeee";
                    else
                        ordine.Testata.bgColor = "#ffffff";

                    // Only TipoRC 2 is labelled as delivery; every other value is labelled as
                    // pickup.
                    if(ordine.Testata.TipoRC == 2)
                    {
                        ordine.Testata.sTipo = "Consegna: ";
                    }
                    else
                    {
                        ordine.Testata.sTipo = "Ritiro: ";
                    }
                    ordine.Testata.sData = ordine.Testata.Data.ToString("dd/MM/yyyy HH:mm");
                    ordine.Testata.Totale = ordine.Testata.Totale + " €";
                    ordine.Testata.Pagato_Ordine = ordine.Testata.Pagato_Ordine + " €";
                    ordine.Testata.Evaso_Ordine = ordine.Testata.Evaso_Ordine == "1" ? "Si" : "No";
                    // Expects Data_Ritiro as "yyyy-MM-dd…" and Ora_Ritiro as "HH:mm…", producing
                    // "dd/MM/yyyy HH:mm". A shorter string throws, the catch below ends the loop,
                    // and the later rows stay unformatted.
                    ordine.Testata.sDataR = ordine.Testata.Data_Ritiro.Substring(8, 2) + "/" + ordine.Testata.Data_Ritiro.Substring(5, 2) + "/" + ordine.Testata.Data_Ritiro.Substring(0, 4) + " " + ordine.Testata.Ora_Ritiro.Substring(0, 5);
                    index++;
                }
            }
            catch (Exception e)
            {
                var errore = e.Message;
                // The alert is sent to the main thread because this code runs on a Task.Run
                // worker.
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
                loadOrdini();
            });
            // Runs after the await, so the list is bound only once loading has finished.
            listView.ItemsSource = items;

            Loading.IsVisible = false;
            Loading.IsRunning = false;

        }
        void Handle_Activated(System.Object sender, System.EventArgs e)
        {
            ((Application.Current as App).MainPage as MainPage).IsPresented = true;
        }

        #endregion
    }

}
