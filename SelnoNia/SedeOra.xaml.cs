/*
 * A Xamarin.Forms page where the customer chooses a pickup location, date and time for the stored
 * cart and confirms the order. The constructor fills the page through synchronous form-encoded
 * POSTs to PHP endpoints, each keyed by the cart code read from a freshly loaded
 * Models.Impostazioni. Picker change handlers keep the opening-hours notice and the summary labels
 * in step with the chosen date, time and location. Paypal_Clicked validates the choices and the
 * cart, posts the pickup details, then marks the cart paid and clears the locally stored cart
 * before returning to the root page.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SedeOra : ContentPage
	{
        /// <summary>
        /// Replaced wholesale by loadCarrello, so the list view must be bound to it only after that
        /// call has run.
        /// </summary>
        private List<ItemCarrello> items { get; set; } = new List<ItemCarrello>();
        /// <summary>
        /// Positions match the Sede picker entries one to one, because ListSedi adds names in list
        /// order; UpdateCarrello relies on this to map the picker index back to an Id_Struttura.
        /// </summary>
        private List<ItemSede> sedi = new List<ItemSede>();
        /// <summary>
        /// Date whose weekday picks the opening hours; starts as today and follows the date picker
        /// through DataP_PropertyChanged.
        /// </summary>
        DateTime dt;
        /// <summary>
        /// Server-side cart total as parsed by GetTotaleCarrello.
        /// </summary>
        double Totale_Carrello = 0;
        /// <summary>
        /// Deposit percentage parsed from the server by GetAccontoCarrello.
        /// </summary>
        double Percentuale = 0;
        /// <summary>
        /// Sum of the raw item costs computed by loadCarrello.
        /// </summary>
        double Totale = 0;
        /// <summary>
        /// Total number of pieces across all cart rows.
        /// </summary>
        int qnt = 0;

        public SedeOra ()
		{
			InitializeComponent ();
            // Keeps the page content inside the iOS safe area so it is not drawn under the status
            // bar or notch.
            On<iOS>().SetUseSafeArea(true);

            // Set title icon for Portarit mode
            NavigationPage.SetTitleIcon(this, "logo_top1.png");

            dt = DateTime.Now;
            DataP.Date = dt;

            // Sundays have only the morning window; the same split is enforced when the order is
            // confirmed.
            if (dt.DayOfWeek == DayOfWeek.Sunday)
            {
                Avviso.Text = "Orari di ritiro: 8:30 - 13:00";
            }
            else
            {
                Avviso.Text = "Orari di ritiro: 8:30 - 13:00 / 16:30 - 19:00";
            }

            // loadCarrello must run before items is bound, because it assigns a new list to the
            // field rather than filling the existing one.
            GetAccontoCarrello();
            ListSedi();
            loadCarrello();

            listView.ItemsSource = items;

            // Sizes the list to show every row at 50 units each, e.g. 3 items give a height of
            // 150.
            listView.HeightRequest = items.Count * 50;

            GetCliente();
        }

        void ListSedi()
        {
            // https://forums.xamarin.com/discussion/119180/possible-to-handle-https-using-customwebrequest-interface
            var restApi = DependencyService.Get<Helpers.ICustomWebRequest>();
            // Each request follows the same order: Create the endpoint, write the body, then read
            // the response.
            restApi.Create(App.SitoWeb + "list_sedi.php");

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            // Body is a single url-encoded pair, e.g. "Id_Struttura=5" for a stored structure id
            // of 5.
            var sendString = $"Id_Struttura={imp.Id_Struttura}";
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendString);
            restApi.WriteToStream(bytes, 0, bytes.Length);
            restApi.GetResponse(out string s);

            try
            {
                // The response is a JSON array of locations; only their names go into the picker.
                sedi = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ItemSede>>(s);

                foreach (ItemSede item in sedi)
                {
                    Sede.Items.Add(item.Nome_Struttura);
                }
            }
            catch (Exception e)
            {
                var errore = e.Message;
                DisplayAlert("Errore", errore, "Ok");
            }

            // Preselects the first location so a choice exists before the user touches the picker.
            Sede.SelectedIndex = 0;
        }

        private bool UpdateCarrello()
        {
            // https://forums.xamarin.com/discussion/119180/possible-to-handle-https-using-customwebrequest-interface
            var restApi = DependencyService.Get<Helpers.ICustomWebRequest>();
            restApi.Create(App.SitoWeb + "update_carrello.php");

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            // Sends the cart code, the Id_Struttura of the chosen location, the date as yyyy-MM-dd
            // and the time as TimeSpan text, e.g. "17:15:00".
            var sendString = $"Codice_Carrello={imp.CodiceCarrello}&Sede={sedi[Sede.SelectedIndex].Id_Struttura}&DataRitiro_Carrello={DataP.Date.ToString("yyyy-MM-dd")}&Ritiro={Ora.Time.ToString()}";
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendString);
            restApi.WriteToStream(bytes, 0, bytes.Length);
            return restApi.GetResponse(out string s);
        }

        private bool UpdateCarrelloPagato()
        {
            // https://forums.xamarin.com/discussion/119180/possible-to-handle-https-using-customwebrequest-interface
            var restApi = DependencyService.Get<Helpers.ICustomWebRequest>();
            restApi.Create(App.SitoWeb + "update_carrello_pagato.php");

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            var sendString = $"Codice_Carrello={imp.CodiceCarrello}";
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendString);
            restApi.WriteToStream(bytes, 0, bytes.Length);
            // The device forgets the cart only once the server has taken the order.
            if (!restApi.GetResponse(out string s))
                return false;
            try
            {
                // Settings are reloaded and only the cart fields are blanked, so other saved
                // settings keep their values.
                Models.Impostazioni imp2 = new Models.Impostazioni();
                imp2.Load();
                imp2.CodiceCarrello = "";
                imp2.Id_Struttura = 0;
                imp2.Carrello_Items = 0;
                imp2.Save();
            }
            catch (Exception e)
            {
                var errore = e.Message;
                DisplayAlert("Errore", errore, "Ok");
            }
            // Still returns true when the local save fails, since the server has already accepted
            // the order at this point.
            return true;
        }

        private void GetTotaleCarrello()
        {
            // https://forums.xamarin.com/discussion/119180/possible-to-handle-https-using-customwebrequest-interface
            var restApi = DependencyService.Get<Helpers.ICustomWebRequest>();
            restApi.Create(App.SitoWeb + "get_totale_carrello.php");

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            var sendString = $"Codice_Carrello={imp.CodiceCarrello}";
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendString);
            restApi.WriteToStream(bytes, 0, bytes.Length);
            restApi.GetResponse(out string s);

            try
            {
                // Invariant culture makes a dot-decimal reply such as "12.50" parse the same on a
                // device with an Italian locale.
                Totale_Carrello = Double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                var errore = e.Message;
                DisplayAlert("Errore", errore, "Ok");
            }
        }

        private void GetAccontoCarrello()
        {
            // https://forums.xamarin.com/discussion/119180/possible-to-handle-https-using-customwebrequest-interface
            var restApi = DependencyService.Get<Helpers.ICustomWebRequest>();
            restApi.Create(App.SitoWeb + "get_acconto_carrello.php");

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            // Unlike the other requests, no body is written before reading the response.
            restApi.GetResponse(out string s);

            try
            {
                Percentuale = Double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                var errore = e.Message;
                DisplayAlert("Errore", errore, "Ok");
            }
        }

        private async void Paypal_Clicked(object sender, EventArgs e)
        {
            // aggiorno il carrello
            if (Sede.SelectedIndex == -1)
            {
                await DisplayAlert("Avviso", "Selezionare la sede di ritiro!", "Ok");
                return;
            }

            // Compares date parts only, so any time today passes here and is checked separately
            // below.
            if (DataP.Date < DateTime.Now.Date)
            {
                await DisplayAlert("Avviso", "Data Errata!", "Ok");
                return;
            }

            // controllo data sia oggi e ora >= ora attuale + 30 minuti
            if (DataP.Date == DateTime.Now.Date)
            {
                // E.g. at 10:45 a pickup at 11:00 is refused, because it is earlier than 11:15.
                if (Ora.Time < DateTime.Now.TimeOfDay + new TimeSpan(0, 30, 0))
                {
                    await DisplayAlert("Attenzione: cambiare orario", "ATTENZIONE hai selezionato un orario troppo imminente. Dacci almeno 30 minuti di tempo!", "Ok");
                    return;
                }
            }

            // Uses dt, the last date reported by the picker handler, to choose which opening
            // windows apply.
            if (dt.DayOfWeek == DayOfWeek.Sunday)
            {
                // Bounds are inclusive: 13:00 is accepted, 13:01 is refused.
                if (!(Ora.Time >= new TimeSpan(8, 30, 0) && Ora.Time <= new TimeSpan(13, 00, 0)))
                {
                    await DisplayAlert("Attenzione: cambiare orario", "Il negozio è chiuso nelle ore da te selezionate. Per favore selezionare un orario in cui il negozio è aperto.", "Ok");
                    return;
                }
            }
            else
            {
                if (!(Ora.Time >= new TimeSpan(8, 30, 0) && Ora.Time <= new TimeSpan(13, 00, 0)))
                {
                    // On other days a time is refused only when it falls outside both windows,
                    // e.g. 14:00.
                    if (!(Ora.Time >= new TimeSpan(16, 30, 0) && Ora.Time <= new TimeSpan(19, 00, 0)))
                    {
                        await DisplayAlert("Attenzione: cambiare orario", "Il negozio è chiuso nelle ore da te selezionate. Per favore selezionare un orario in cui il negozio è aperto.", "Ok");
                        return;
                    }
                }
            }

            // Zero covers both an empty cart and a reply that could not be read, since
            // Controlla_Carrello returns 0 on error.
            if (Controlla_Carrello() == 0)
            {
                await DisplayAlert("Avvisi", "Il carrello è vuoto!", "Ok");
                return;
            }

            // Short-circuit evaluation means the cart is marked paid, and cleared locally, only
            // after the pickup details were stored.
            if (!UpdateCarrello() || !UpdateCarrelloPagato())
            {
                await DisplayAlert("Errore", "L'ordine non è stato registrato, riprova!", "Ok");
                return;
            }

            await DisplayAlert("Avviso", "Ordine effettuato!", "Ok");

            await Navigation.PopToRootAsync();
        }

        private int Controlla_Carrello()
        {
            // https://forums.xamarin.com/discussion/119180/possible-to-handle-https-using-customwebrequest-interface
            var restApi = DependencyService.Get<Helpers.ICustomWebRequest>();
            restApi.Create(App.SitoWeb + "controlla_carrello.php");

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            var sendString = $"Codice_Carrello={imp.CodiceCarrello}";
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendString);
            restApi.WriteToStream(bytes, 0, bytes.Length);
            restApi.GetResponse(out string s);
            try
            {
                // An empty cart on the server also drops the stored cart code and item count on
                // the device.
                if (s.Equals("0"))
                {
                    imp.CodiceCarrello = "";
                    imp.Carrello_Items = 0;
                    imp.Save();
                }

                // A non-numeric reply throws here and ends in the catch, which reports it and
                // returns 0.
                return int.Parse(s);
            }
            catch (Exception e)
            {
                var errore = e.Message;
                DisplayAlert("Errore", errore, "Ok");
                return 0;
            }
        }

        /// <summary>
        /// Runs on any property change of the date picker, so it keeps dt, the hours notice and the
        /// summary in sync.
        /// </summary>
        private void DataP_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            dt = DataP.Date;

            if (dt.DayOfWeek == DayOfWeek.Sunday)
            {
                Avviso.Text = "Orari di ritiro: 8:30 - 13:00";
            }
            else
            {
                Avviso.Text = "Orari di ritiro: 8:30 - 13:00 / 16:30 - 19:00";
            }

            // The weekday name comes from the device's current culture.
            DataC.Text = dt.ToString("dddd dd/MM/yyyy") + " " + Ora.Time.ToString();
        }

        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises this event again with a null item; this guard stops
            // that second pass.
            if (listView.SelectedItem == null)
                return;

            // Deselecting keeps rows from staying highlighted after a tap.
            listView.SelectedItem = null;
        }

        void loadCarrello()
        {
            // https://forums.xamarin.com/discussion/119180/possible-to-handle-https-using-customwebrequest-interface
            var restApi = DependencyService.Get<Helpers.ICustomWebRequest>();
            restApi.Create(App.SitoWeb + "list_carrello.php");

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            var sendString = $"Codice_Carrello={imp.CodiceCarrello}";
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendString);
            restApi.WriteToStream(bytes, 0, bytes.Length);
            restApi.GetResponse(out string s);
            // Reset so a reload does not add onto an earlier total.
            Totale = 0.0;
            try
            {
                // Turn the Json string into a list of items
                items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ItemCarrello>>(s);
                int r = 0;
                qnt = 0;
                // Stays true only when no item has Tipo_Prodotto 1; in that case the txtCirca
                // label is emptied.
                bool acconto = true;

                foreach (ItemCarrello item in items)
                {
                    if (item.Tipo_Prodotto == 1)
                        acconto = false;

                    // Turns the stored image name into a full address under App.Upload.
                    item.Immagine = App.Upload + item.Immagine;

                    // Quantita arrives as text and is summed as an integer, e.g. rows of 2 and 1
                    // give 3.
                    qnt += int.Parse(item.Quantita);

                    if ((r % 2) == 0)
                    {
                        item.bgColor = "#ffffff";
                    }
                    else
                    {
                        item.bgColor = "#ffffff";
                    }
                    // The raw cost must be added before the next line overwrites Costo with
                    // display text.
                    Totale += Double.Parse(item.Costo, System.Globalization.CultureInfo.InvariantCulture);
                    // Formatting uses the current culture, so 12.5 shows as "12,50 €" on an
                    // Italian device.
                    item.Costo = Double.Parse(item.Costo, System.Globalization.CultureInfo.InvariantCulture).ToString("0.00") + " €";
                    item.Image = "trash";
                    r++;
                }

                // E.g. three pieces costing 27.5 in all show as "Totale (3 articoli): 27.50 €"
                // with the culture's decimal sign.
                Tp.Text = "Totale (" + qnt.ToString() + " articoli): " + Totale.ToString("0.00") + " €";

                if (acconto)
                {
                    txtCirca.Text = "";
                }
            }
            catch (Exception e)
            {
                var errore = e.Message;
                DisplayAlert("Errore", errore, "Ok");
            }
        }

        private void GetCliente()
        {
            // https://forums.xamarin.com/discussion/119180/possible-to-handle-https-using-customwebrequest-interface
            var restApi = DependencyService.Get<Helpers.ICustomWebRequest>();
            restApi.Create(App.SitoWeb + "get_cliente.php");

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();
            var sendString = $"Codice_Carrello={imp.CodiceCarrello}";
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendString);
            restApi.WriteToStream(bytes, 0, bytes.Length);
            restApi.GetResponse(out string s);
            try
            {
                // Turn the Json string into a list of items
                ItemCliente item = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemCliente>(s);
                NomeC.Text = "Cliente: " + item.Nome;
                TelefonoC.Text = "recapito: " + item.Telefono;
            }
            catch (Exception e)
            {
                var errore = e.Message;
                DisplayAlert("Errore", errore, "Ok");
            }
        }

        private void Sede_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // SelectedIndex is -1 while nothing is selected, and indexing Items with it would
            // throw.
            if (Sede.SelectedIndex == -1)
                return;

            var o = Sede.Items[Sede.SelectedIndex];
            SedeC.Text = o;
        }

        private void Ora_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Uses dt, which matches the picker date once DataP_PropertyChanged has run.
            DataC.Text = dt.ToString("dddd dd/MM/yyyy") + " " + Ora.Time.ToString();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Focusing the picker opens its date dialog, so the tappable label acts as the picker.
            DataP.Focus();
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // Opens the time picker dialog from its tappable label.
            Ora.Focus();
        }
    }
}
