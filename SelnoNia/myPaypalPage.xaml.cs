/*
 * Opens a PayPal payment page in a web view, using App.PayPalAmount and the cart code from the
 * saved Impostazioni settings. It watches each navigation for the two return URLs given to PayPal.
 * On success it posts the cart code to the server, clears the saved cart, sets App.PayPalOk and
 * closes the modal. On cancel it only alerts and closes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelnoNia.Helpers;
using SelnoNia.Models;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class myPaypalPage : ContentPage
    {
        private bool backReturn = false;

        public myPaypalPage()
        {
            InitializeComponent();

            Impostazioni conf = new Impostazioni();
            conf.Load();

            this.wvPaypal.Navigating += WvPaypal_Navigating;
            // The amount's decimal comma is swapped for a dot, so 12,50 under Italian formatting
            // is sent as 12.50. The success and cancel hosts are only caught by the Navigating
            // handler.
            this.wvPaypal.Source =
                "https://www.paypal.com/cgi-bin/webscr?cmd=_xclick&currency_code=EUR&lc=IT" +
                "&business=pagamenti@negozio.example" +
                "&amount=" + App.PayPalAmount.ToString().Replace(",", ".") +
                "&item_name=" + "Prenotazione Menu N. " + conf.CodiceCarrello +
                "&return=http://success" +
                "&cancel_return=http://cancel";
        }

        void WvPaypal_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // The match is exact and includes the trailing slash, so every other URL, including
            // PayPal's own pages, loads normally.
            if (e.Url == "http://success/")
            {
                backReturn = true;
                // This must run before CodiceCarrello is cleared below, because it reloads the
                // settings and posts that saved code.
                UpdateCarrelloPagato();
                Impostazioni conf = new Impostazioni();
                conf.Load();
                conf.CodiceCarrello = string.Empty;
                conf.Carrello_Items = 0;
                conf.Save();
                App.PayPalOk = true;
                Navigation.PopModalAsync();
                DisplayAlert("Esito", "Pagamento riuscito. Recarsi da Marisa con il cellulare per mostrare l'ordine effettuato che può trovare ne \"I miei ordini\" nel menu a comparsa laterale", "Ok");
            }
            else if (e.Url == "http://cancel/")
            {
                backReturn = false;
                DisplayAlert("Esito", "Pagamento annullato", "Ok");
                Navigation.PopModalAsync();
            }
        }

        private void UpdateCarrelloPagato()
        {
            ICustomWebRequest wr = DependencyService.Get<ICustomWebRequest>();
            wr.Create(App.SitoWeb + "update_carrello_pagato.php", "application/x-www-form-urlencoded", "POST");
            Impostazioni par = new Impostazioni();
            par.Load();
            string postData = "Codice_Carrello=" + par.CodiceCarrello;
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);
            wr.WriteToStream(byteArray, 0, byteArray.Length);
            string sResponse;
            wr.GetResponse(out sResponse);
        }

        /// <summary>
        /// Returning true swallows the hardware back press, so only the success or cancel URL
        /// closes this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
