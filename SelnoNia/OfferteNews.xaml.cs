/*
 * Offers and news are fetched from the server and shown in a list. OnSizeAllocated shows the
 * spinner and runs loadON on a worker thread. loadON posts the saved Id_Struttura to offerte.php,
 * parses the JSON reply and builds striped display rows in _items. The page then binds _items to
 * listView, hides the spinner and closes any open modal. Picking a row stores it in
 * App.selectedItemON and opens DettaglioON.
 */
using SelnoNia.Helpers;
using SelnoNia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelnoNia
{
    public partial class OfferteNews : ContentPage
    {
        /// <summary>
        /// Records as parsed from the last reply, before they are shaped for display.
        /// </summary>
        List<ItemON> items { get; set; } = new List<ItemON>();
        /// <summary>
        /// Rows bound to listView. A good load replaces the whole list, and a failed parse keeps
        /// the earlier rows.
        /// </summary>
        List<Item_ON> _items { get; set; } = new List<Item_ON>();

        public OfferteNews()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            NavigationPage.SetTitleIcon(this, "logo_top1.png");
        }

        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{

            // Setting SelectedItem to null below raises this event again, and this return stops
            // that second call from navigating.
            if (listView.SelectedItem == null)
                return;

            // DettaglioON gets the chosen row through this static, so it is set before the push.
            App.selectedItemON = (Item_ON)listView.SelectedItem;

            listView.SelectedItem = null;
            Navigation.PushAsync(new DettaglioON());
        }

        private void loadON()
		{
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            request.Create(App.SitoWeb + "offerte.php", "application/x-www-form-urlencoded", "POST",-1);
            var imp = new Models.Impostazioni();
            imp.Load();
            // The body is one form-urlencoded field, taken from the settings loaded just above.
            string body = "Id_Struttura=" + imp.Id_Struttura.ToString();
            var body_bytes = Encoding.UTF8.GetBytes(body);
            request.WriteToStream(body_bytes, 0, body_bytes.Length);
            string response;
            // This call waits for the reply, which is why loadON runs inside Task.Run.
            request.GetResponse(out response);
            try
            {
                items = JsonConvert.DeserializeObject<List<ItemON>>(response);
                // Each load fills a list of its own and shows it whole, so a second size allocation
                // never adds the offers again, and two loads at once never share one list.
                var righe = new List<Item_ON>();
                int i = 0;
                foreach (ItemON item in items)
                {
                    // Rows alternate colour: rows 0 and 2 get #eeeeee and row 1 gets #ffffff.
                    if (i % 2 == 0)
                    {
                        item.bgColor = "#eeeeee";
                    }
                    else
                    {
                        item.bgColor = "#ffffff";
                    }
                    righe.Add(
                        new
                        Item_ON
                        {
                            Titolo_ON = item.Titolo_ON,
                            Descrizione_ON = item.Descrizione_ON,
                            Data_ON = item.Data_ON.ToString("dd/MM/yyyy"),
                            Immagine_ON = App.Upload + item.Immagine_ON,
                            Allegato_ON = App.Upload + item.Allegato_ON,
                            bgColor = item.bgColor
                        }
                    );
                    i++;
                }
                _items = righe;
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                // loadON runs off the UI thread, so the alert is posted to the main thread.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", error, "Ok"));
            }
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Layout can call this more than once, for example on rotation, and each call reloads the
        /// list from the server.
        /// </summary>
        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            Loading.IsVisible = true;
            Loading.IsRunning = true;
            await Task.Run(() =>
            {
                loadON();
                return;
            });
            listView.ItemsSource = _items;
            Loading.IsVisible = false;
            Loading.IsRunning = false;
            // Once loading ends, the top modal page, if any, is closed.
            if (Navigation.ModalStack.Count >= 1)
            {
                await Navigation.PopModalAsync();
            }
        }
        void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new SaldoPunti());
        }
        void Handle_Activated(System.Object sender, System.EventArgs e)
        {
            ((Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
