/*
 * Shows the shopping cart page: it posts the stored cart code to server scripts, deserializes the
 * JSON reply into ItemCarrello rows and binds them to listView, with a count and cost total in Tp.
 * Each change (delete, decrement, increment) posts to a server script and then reloads the whole
 * cart through loadCarrello, which rebuilds items, qnt and Totale from the server's answer. Those
 * three fields are shared, so the list and label must be refreshed only after a load has finished.
 * The local counter Impostazioni.Carrello_Items is adjusted and saved alongside each server
 * change.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using System.Collections.Generic;
using System;
using System.Globalization;
using SelnoNia.Helpers;
using SelnoNia.Models;
using Newtonsoft.Json;
using System.Text;
using System.IO;
namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Carrello : ContentPage
    {
        /// <summary>
        /// Replaced wholesale by each loadCarrello, so listView.ItemsSource must be reassigned
        /// after every reload to show the new list.
        /// </summary>
        private List<ItemCarrello> items { get; set; } = new List<ItemCarrello>();
        /// <summary>
        /// Sum of every row's cost from the last load; qnt is the sum of their quantities.
        /// </summary>
        private double Totale = 0.0;
        private int qnt = 0;
        public Carrello()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            NavigationPage.SetTitleIcon(this, "logo_top1.png");
        }

        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises ItemSelected again, and this check makes that
            // second call return at once.
            if (listView.SelectedItem == null) return;
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Fetches the cart for the stored Codice_Carrello and fills items, qnt and Totale; it
        /// touches no controls, so callers bind the results themselves.
        /// </summary>
        private void loadCarrello()
        {
            // NewInstance gives this call its own request object, while the other methods take the
            // default instance from DependencyService.Get.
            ICustomWebRequest wr = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            wr.Create(App.SitoWeb + "list_carrello.php", "application/x-www-form-urlencoded", "POST", -1L);
            Impostazioni imp = new Impostazioni();
            imp.Load();
            string param = "Codice_Carrello=" + imp.CodiceCarrello;
            var bytes = System.Text.Encoding.UTF8.GetBytes(param);
            wr.WriteToStream(bytes, 0, bytes.Length);
            string resp;
            wr.GetResponse(out resp);
            // The total and count are reset before parsing, so a failed response leaves both at 0
            // rather than at the previous cart's values.
            Totale = 0.0;
            qnt = 0;
            try
            {
                // The reply must be a JSON array of cart rows; a parse failure or a bad number in
                // any row lands in the catch below.
                items = JsonConvert.DeserializeObject<List<ItemCarrello>>(resp);
                int i = 0;
                foreach (ItemCarrello item in items)
                {
                    // Turns the stored image name into a full path under App.Upload.
                    item.Immagine = App.Upload + item.Immagine;
                    qnt += int.Parse(item.Quantita);
                    // Both branches set the same colour, so every row is white whatever i is.
                    if (i%2==0)
                    {
                        item.bgColor = "#ffffff";
                    }
                    else
                    {
                        item.bgColor = "#ffffff";
                    }
                    // Costo is read with invariant culture, so "12.5" adds 12.5 to Totale; the
                    // next line then rewrites it as display text like "12.50 €".
                    Totale += double.Parse(item.Costo, CultureInfo.InvariantCulture);
                    item.Costo = double.Parse(item.Costo, CultureInfo.InvariantCulture).ToString("0.00") + " €";
                    item.Image = "trash";
                    i++;
                }
            }
            catch(Exception ex)
            {
                string msg = ex.Message;
                // OnAppearing runs this inside Task.Run, so the alert goes to the UI thread.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", msg, "Ok"));
            }
        }

        /// <summary>
        /// Deletes one cart row by its Id, shows the server's reply, then reloads the cart on the
        /// calling thread and rebinds the list.
        /// </summary>
        private void deleteCarrello(int Id)
        {
            ICustomWebRequest wr = DependencyService.Get<ICustomWebRequest>();
            wr.Create(App.SitoWeb + "delete_carrello.php", "application/x-www-form-urlencoded", "POST", -1L);
            Impostazioni imp = new Impostazioni();
            imp.Load();
            string param = "Id="+Id.ToString();
            var bytes = System.Text.Encoding.UTF8.GetBytes(param);
            wr.WriteToStream(bytes, 0, bytes.Length);
            string resp;
            wr.GetResponse(out resp);
            try
            {
                // The alert is not awaited, so the reload runs while it is on screen.
                DisplayAlert("Avviso", resp, "Ok");
                loadCarrello();
                listView.ItemsSource = items;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
            }
        }

        /// <summary>
        /// Sends the new quantity for one row, reloads the cart and rewrites the total label from
        /// the fresh qnt and Totale.
        /// </summary>
        private void updateCarrello(int Id,int Qnt)
        {
            ICustomWebRequest wr = DependencyService.Get<ICustomWebRequest>();
            wr.Create(App.SitoWeb + "update_qnt_carrello.php", "application/x-www-form-urlencoded", "POST", -1L);
            Impostazioni imp = new Impostazioni();
            imp.Load();
            // For Id 7 and quantity 3 the body is "Id=7&Qnt=3".
            string param = "Id=" + Id.ToString()+"&Qnt="+Qnt.ToString();
            var bytes = System.Text.Encoding.UTF8.GetBytes(param);
            wr.WriteToStream(bytes, 0, bytes.Length);
            string resp;
            wr.GetResponse(out resp);
            try
            {
                DisplayAlert("Avviso", resp, "Ok");
                loadCarrello();
                listView.ItemsSource = items;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
            }
            Tp.Text = "Totale parziale (" + qnt.ToString() + " articoli): " + Totale.ToString("0.00") + " €";
        }

        /// <summary>
        /// Loads off the UI thread; the code after the await runs once loading is done, so the
        /// label reads the updated qnt and Totale.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await System.Threading.Tasks.Task.Run(() =>
            {
                loadCarrello();
            });


            listView.ItemsSource = items;
            Tp.Text = "Totale parziale (" + qnt.ToString() + " articoli): " + Totale.ToString("0.00") + " €";
        }

        /// <summary>
        /// Asks for confirmation, then deletes the tapped row and lowers the local counter by that
        /// row's whole quantity, e.g. 3 units lower it by 3.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Avviso", "Vuoi eliminare l'articolo?", "Si", "No");
            if (answer)
            {
                // The tapped control's BindingContext is the ItemCarrello of its row.
                ItemCarrello item = (sender as Button).BindingContext as ItemCarrello;
                var Id = item.Id;
                deleteCarrello(Id);
                Impostazioni imp = new Impostazioni();
                imp.Load();
                imp.Carrello_Items = imp.Carrello_Items - int.Parse(item.Quantita);
                imp.Save();
                Tp.Text = "Totale parziale (" + qnt.ToString() + " articoli): " + Totale.ToString("0.00") + " €";
            }
        }

        /// <summary>
        /// Checkout: a server count of 0, or an unparseable reply (which Controlla_Carrello turns
        /// into 0), stops with an empty-cart alert; otherwise Login is pushed.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            int cnt = Controlla_Carrello();
            if (cnt == 0)
            {
                DisplayAlert("Avviso", "Il carrello è vuoto!", "Ok");
                return;
            }
            Impostazioni imp = new Impostazioni();
            imp.Load();
            Navigation.PushAsync(new Login());
        }

        /// <summary>
        /// Decrement acts only while quantity is above 1, so a row cannot go below 1 here; removal
        /// goes through the delete tap.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            ItemCarrello item = (sender as Button).BindingContext as ItemCarrello;
            var Id = item.Id;
            int Qnt = int.Parse(item.Quantita);
            if (Qnt > 1)
            {
                Qnt--;
                item.Quantita = Qnt.ToString();
                updateCarrello(Id,Qnt);
                Impostazioni imp = new Impostazioni();
                imp.Load();
                imp.Carrello_Items = imp.Carrello_Items - 1;
                imp.Save();
            }
        }

        /// <summary>
        /// Increment has no upper bound here; the server reply is shown as given.
        /// </summary>
        private void Button_Clicked_2(object sender, EventArgs e)
        {
            ItemCarrello item = (sender as Button).BindingContext as ItemCarrello;
            var Id = item.Id;
            int Qnt = int.Parse(item.Quantita);
            Qnt++;
            item.Quantita = Qnt.ToString();
            updateCarrello(Id,Qnt);
            Impostazioni imp = new Impostazioni();
            imp.Load();
            imp.Carrello_Items = imp.Carrello_Items + 1;
            imp.Save();
        }

        /// <summary>
        /// Returns the server's reply as an integer count for the stored cart code.
        /// </summary>
        private int Controlla_Carrello()
        {
            ICustomWebRequest wr = DependencyService.Get<ICustomWebRequest>();
            wr.Create(App.SitoWeb + "controlla_carrello_vuoto.php", "application/x-www-form-urlencoded", "POST", -1L);
            Impostazioni imp = new Impostazioni();
            imp.Load();
            string param = "Codice_Carrello=" + imp.CodiceCarrello;
            var bytes = System.Text.Encoding.UTF8.GetBytes(param);
            wr.WriteToStream(bytes, 0, bytes.Length);
            string resp;
            wr.GetResponse(out resp);
            try
            {
                return int.Parse(resp);
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
                return 0;
            }
        }

        /// <summary>
        /// Opens the side menu by setting IsPresented on the app's MainPage.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e)
        {
            ((Xamarin.Forms.Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
