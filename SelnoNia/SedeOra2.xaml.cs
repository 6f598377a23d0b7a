/*
 * Checkout page for a server-side cart: the constructor loads the delivery cost and message, then
 * the cart lines, then the customer, each through a blocking form POST keyed by the cart code
 * stored in Impostazioni. The loaded figures fill the totals labels, and the date picker and
 * address entries feed summary labels. On the order button, Paypal_Clicked checks the address, the
 * date and a non-empty cart, then sends the address, date and notes and marks the cart paid. Only
 * after both calls succeed does it clear the stored cart and return to the root page.
 */
using SelnoNia.Helpers;
using SelnoNia.Models;
using Newtonsoft.Json;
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
    public partial class SedeOra2 : ContentPage
    {
        /// <summary>
        /// Replaced, not filled, by loadCarrello, so the list view must be bound to it only after
        /// that call.
        /// </summary>
        private List<ItemCarrello> items { get; set; } = new List<ItemCarrello>();
        List<ItemSede> sedi = new List<ItemSede>();
        /// <summary>
        /// Set by GetConsegnaCarrello and shown by loadCarrello, so it stays empty if the delivery
        /// call fails.
        /// </summary>
        string Msg = "";
        public SedeOra2()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetTitleIcon(this, "logo_top1.png");
            // The picker starts on the current date, which Paypal_Clicked accepts because it
            // rejects only earlier days.
            dt = DateTime.Now;
            DataP.Date = dt;
            // Must run before loadCarrello, which adds Consegna to the grand total and shows Msg.
            GetConsegnaCarrello();
            loadCarrello();
            listView.ItemsSource = items;
            // A fixed 50 units per row, so three cart lines give a height of 150.
            listView.HeightRequest = items.Count * 50;
            GetCliente();

        }
        private bool UpdateCarrello()
        {
            // GlobalInstance returns the same shared object on every call, so each method calls
            // Create again before writing its own body.
            ICustomWebRequest myReq = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.GlobalInstance);

            myReq.Create(App.SitoWeb + "update_carrello2.php",
                "application/x-www-form-urlencoded",
                "POST",
                -1);
            Impostazioni impostazioni = new Impostazioni();

            impostazioni.Load();
            // The street and city go as one space-joined value, the same text the summary label
            // shows, and the date goes as yyyy-MM-dd. Null notes are sent as an empty value.
            string Request_Body = "Codice_Carrello=" + impostazioni.CodiceCarrello + "&Indirizzo=" + Uri.EscapeDataString(entrySede.Text + " " + entrySedeCitta.Text) + "&DataRitiro_Carrello=" + DataP.Date.ToString("yyyy-MM-dd") + "&Note=" + Uri.EscapeDataString(Note.Text ?? "");

            byte[] ByteArray = Encoding.UTF8.GetBytes(Request_Body);
            myReq.WriteToStream(ByteArray, 0, ByteArray.Length);
            string ResponseContent;
            // Only the success flag matters here; the response text is discarded.
            return myReq.GetResponse(out ResponseContent);
        }
        private bool UpdateCarrelloPagato()
        {
            ICustomWebRequest myReq = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.GlobalInstance);

            myReq.Create(App.SitoWeb + "update_carrello_pagato.php",
                "application/x-www-form-urlencoded",
                "POST",
                -1);
            Impostazioni impostazioni = new Impostazioni();

            impostazioni.Load();
            string Request_Body = "Codice_Carrello=" + impostazioni.CodiceCarrello;

            byte[] ByteArray = Encoding.UTF8.GetBytes(Request_Body);
            myReq.WriteToStream(ByteArray, 0, ByteArray.Length);
            string ResponseContent;
            // The device forgets the cart only once the server has taken the order.
            if (!myReq.GetResponse(out ResponseContent))
                return false;

            try
            {
                Impostazioni impo = new Impostazioni();
                impo.Load();
                impo.CodiceCarrello = "";
                // Resets the stored structure id and item count together with the cart code.
                impo.Id_Struttura = 0;
                impo.Carrello_Items = 0;
                impo.Save();
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
            }
            return true;
        }
        double Totale_Carrello;
        private void GetTotaleCarrello()
        {
            ICustomWebRequest myReq = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.GlobalInstance);

            myReq.Create(App.SitoWeb + "get_totale_carrello.php",
                "application/x-www-form-urlencoded",
                "POST",
                -1);
            Impostazioni impostazioni = new Impostazioni();

            impostazioni.Load();
            string Request_Body = "Codice_Carrello=" + impostazioni.CodiceCarrello;

            byte[] ByteArray = Encoding.UTF8.GetBytes(Request_Body);
            myReq.WriteToStream(ByteArray, 0, ByteArray.Length);
            string ResponseContent;
            myReq.GetResponse(out ResponseContent);

            try
            {
                // The invariant culture makes a reply such as "12.50" read as 12.5 even when the
                // device culture uses a decimal comma.
                Totale_Carrello = Double.Parse(ResponseContent, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
            }
        }
        Double Percentuale;
        private void GetAccontoCarrello()
        {
            ICustomWebRequest myReq = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.GlobalInstance);

            myReq.Create(App.SitoWeb + "get_acconto_carrello.php",
                "application/x-www-form-urlencoded",
                "POST",
                -1);
            Impostazioni impostazioni = new Impostazioni();

            impostazioni.Load();
            string ResponseContent;
            myReq.GetResponse(out ResponseContent);
            try
            {
                // A reply that is not a number shows an alert and leaves Percentuale at its last
                // value, 0 at first.
                Percentuale = Double.Parse(ResponseContent, System.Globalization.CultureInfo.InvariantCulture);

            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
            }
        }
        Double Consegna;
        private void GetConsegnaCarrello()
        {
            ICustomWebRequest myReq = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.GlobalInstance);

            myReq.Create(App.SitoWeb + "get_consegna_carrello.php",
                "application/x-www-form-urlencoded",
                "POST",
                -1);
            Impostazioni impostazioni = new Impostazioni();

            impostazioni.Load();
            string ResponseContent;
            myReq.GetResponse(out ResponseContent);
            try
            {
                // The reply is a JSON object; junk or a JSON null ends in the catch, leaving
                // Consegna at 0 and Msg empty.
                ItemConsegna item = JsonConvert.DeserializeObject<ItemConsegna>(ResponseContent);
                Consegna = item.Consegna;
                Msg = item.Msg;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
            }
        }
        private async void Paypal_Clicked(object sender, EventArgs e)
        {
            // The checks run in a fixed order and each stops the handler on its own alert, so no
            // server write happens until the address, date and cart all pass.
            if (entrySede.Text == null || entrySede.Text.Trim() == "")
            {
                await DisplayAlert("Avviso", "Inserire l'indirizzo di consegna!", "Ok");
                return;
            }
            // Only the calendar day counts: today passes, any earlier date fails.
            if (DataP.Date < DateTime.Now.Date)
            {
                await DisplayAlert("Avviso", "Data Errata!", "Ok");
                return;
            }
            if (Controlla_Carrello() == 0)
            {
                await DisplayAlert("Avvisi", "Il carrello è vuoto!", "Ok");
                return;
            }
            // The || short-circuits, so the cart is marked paid only after the address and date
            // update succeeds.
            if (!UpdateCarrello() || !UpdateCarrelloPagato())
            {
                await DisplayAlert("Errore", "L'ordine non è stato registrato, riprova!", "Ok");
                return;
            }
            await DisplayAlert("Avviso", "Ordine Effettuato!", "Ok");
            // Leaves the checkout stack once the cart has been handed over.
            await Navigation.PopToRootAsync();
        }
        int qnt;
        double Totale;
        private int Controlla_Carrello()
        {
            ICustomWebRequest myReq = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.GlobalInstance);

            myReq.Create(App.SitoWeb + "controlla_carrello.php",
                "application/x-www-form-urlencoded",
                "POST",
                -1);
            Impostazioni impostazioni = new Impostazioni();

            impostazioni.Load();
            string Request_Body = "Codice_Carrello=" + impostazioni.CodiceCarrello;

            byte[] ByteArray = Encoding.UTF8.GetBytes(Request_Body);
            myReq.WriteToStream(ByteArray, 0, ByteArray.Length);
            string ResponseContent;
            myReq.GetResponse(out ResponseContent);

            try
            {
                // The server's count of lines comes back as text; an exact "0" also forgets the
                // stored cart locally.
                if (ResponseContent.Equals("0"))
                {
                    impostazioni.CodiceCarrello = "";
                    impostazioni.Carrello_Items = 0;
                    impostazioni.Save();
                }
                return int.Parse(ResponseContent);
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
                // A non-numeric reply counts as an empty cart, so Paypal_Clicked stops at its
                // empty-cart alert.
                return 0;
            }
        }
        DateTime dt;
        private void DataP_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs for every property change on the picker, not only Date, and redraws the label
            // from it each time.
            dt = DataP.Date;
            // Weekday name in the current culture, then day/month/year.
            DataC.Text = dt.ToString("dddd dd/MM/yyyy");
        }
        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem == null)
            {
                return;
            }
            // Clearing the selection raises this event again, which returns at the null check
            // above.
            listView.SelectedItem = null;
        }
        private void loadCarrello()
        {
            ICustomWebRequest myReq = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.GlobalInstance);

            myReq.Create(App.SitoWeb + "list_carrello.php",
                "application/x-www-form-urlencoded",
                "POST",
                -1);
            Impostazioni impostazioni = new Impostazioni();

            impostazioni.Load();
            string Request_Body = "Codice_Carrello=" + impostazioni.CodiceCarrello;

            byte[] ByteArray = Encoding.UTF8.GetBytes(Request_Body);
            myReq.WriteToStream(ByteArray, 0, ByteArray.Length);
            string ResponseContent;
            myReq.GetResponse(out ResponseContent);
            // Reset here so a second load does not add to an earlier total.
            Totale = 0;
            try
            {
                items = JsonConvert.DeserializeObject<List<ItemCarrello>>(ResponseContent); // *** warning this may bomb if json is junk so wrap in try/catch

                int j = 0;
                qnt = 0;
                // Stays true only when no line has Tipo_Prodotto 1; if it stays true, txtCirca is
                // cleared after the loop.
                bool trovato =true;
                foreach (ItemCarrello ic in items)
                {                  
                    if(ic.Tipo_Prodotto==1)
                    {
                        trovato = false;
                    }
                    
                        ic.Immagine = App.Upload + ic.Immagine;
                        // Quantita is text and each value must parse as an integer, or the catch
                        // stops the load.
                        qnt += int.Parse(ic.Quantita);
                   
                    if (j % 2 == 0)
                    {
                        ic.bgColor = "#ffffff";
                    }
                    else
                    {
                        ic.bgColor = "#ffffff";
                    }
                    // Costo must be parsed before the next line overwrites it with display text,
                    // which no longer parses. For two lines costing "10" and "5.5" with quantities
                    // "2" and "1", Tp reads 3 articoli and 15.50 €, the separator following the
                    // device culture.
                    Totale += Double.Parse(ic.Costo, System.Globalization.CultureInfo.InvariantCulture);
                    // Display text is built with the current culture, so "7.5" becomes 7.50 or
                    // 7,50 followed by the euro sign.
                    ic.Costo = Double.Parse(ic.Costo, System.Globalization.CultureInfo.InvariantCulture).ToString("0.00") + " €";
                    ic.Image = "trash";
                    j++;
                }
                Tp.Text = "Totale (" + qnt.ToString() + " articoli): " + Totale.ToString("0.00") + " €";
                Tp50.TextColor = Color.Red;
                Tp50.Text = Msg;
                // Delivery is added on top of the line total: 15.50 plus a Consegna of 3 shows
                // 18.50.
                TT.Text = "Totale complessivo: " + (Totale + Consegna).ToString("0.00") + " €";
                if (trovato)
                    txtCirca.Text = "";
            }
            catch (Exception ex)
            {
                // An exception part-way leaves items already replaced and the labels not yet
                // updated.
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
            }
        }
        private void GetCliente()
        {
            ICustomWebRequest myReq = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.GlobalInstance);

            myReq.Create(App.SitoWeb + "get_cliente.php",
                "application/x-www-form-urlencoded",
                "POST",
                -1);
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();
            string Request_Body = "Codice_Carrello=" + impostazioni.CodiceCarrello;

            byte[] ByteArray = Encoding.UTF8.GetBytes(Request_Body);
            myReq.WriteToStream(ByteArray, 0, ByteArray.Length);
            string ResponseContent;
            myReq.GetResponse(out ResponseContent);
            try
            {
                ItemCliente cl = JsonConvert.DeserializeObject<ItemCliente>(ResponseContent); // *** warning this may bomb if json is junk so wrap in try/catch
                // The customer is looked up by cart code, not by a separate customer key.
                NomeC.Text = "Cliente: " + cl.Nome;
                TelefonoC.Text = "recapito: " + cl.Telefono;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                DisplayAlert("Errore", msg, "Ok");
            }
        }
        private void Sede_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
        private void Ora_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Redraws from dt, the last date copied by DataP_PropertyChanged.
            DataC.Text = dt.ToString("dddd dd/MM/yyyy");
        }

        private void entrySede_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilt on every keystroke in either field from both current values, matching the
            // address sent by UpdateCarrello.
            SedeC.Text = entrySede.Text + " " + entrySedeCitta.Text;
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Focusing the date picker opens its selector, so a tap on the label area chooses the
            // date.
            DataP.Focus();
        }
        private void entrySedeCitta_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same text as entrySede_TextChanged, so editing the city alone also refreshes the
            // summary.
            SedeC.Text = entrySede.Text + " " + entrySedeCitta.Text;
        }
    }
}
