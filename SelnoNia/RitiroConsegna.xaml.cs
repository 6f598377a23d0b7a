/*
 * Page code-behind for choosing pickup or delivery. The constructor asks the server about the
 * stored cart code and disables the CAP entry and delivery button unless the reply is OK. Pickup
 * pushes SedeOra with no check. Delivery validates the typed CAP, posts it with the stored
 * Id_Struttura, and pushes SedeOra2 only on a positive reply. Each request loads Impostazioni
 * afresh.
 */
using SelnoNia.Helpers;
using SelnoNia.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RitiroConsegna : ContentPage
    {
        public RitiroConsegna()
        {
            InitializeComponent();

            // Keeps the page content inside the iOS safe area, clear of the status bar and notch.
            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetTitleIcon(this, "logo_top1.png");

            // Runs before any user input; the pickup button stays enabled whatever the reply.
            if (GetTotaleCarrello() == false) //non ho prodotti
            {
                CAP.IsEnabled = false;
                btnConsegna.IsEnabled = false;
            }
        }

        private bool CheckCap(string cap)
        {
            var request = DependencyService.Get<ICustomWebRequest>();
            request.Create(App.SitoWeb + "check_cap.php", "application/x-www-form-urlencoded", "POST", -1);

            Impostazioni imps = new Impostazioni();
            imps.Load();

            string postData = "Id_Struttura=" + imps.Id_Struttura.ToString()
                + "&CAP=" + cap;

            //Send the request to the server
            var bytes = System.Text.Encoding.UTF8.GetBytes(postData);
            request.WriteToStream(bytes, 0, bytes.Length);

            string result;
            request.GetResponse(out result);

            // Exact string match with no trimming or JSON parsing, so a reply with extra
            // whitespace or other fields counts as false.
            if (result == "{\"CAP\":true}")
            {
                return true;
            }

            return false;
        }

        private bool GetTotaleCarrello()
        {
            var request = DependencyService.Get<ICustomWebRequest>();
            request.Create(App.SitoWeb + "get_totale_carrellook.php", "application/x-www-form-urlencoded", "POST", -1);

            Impostazioni imps = new Impostazioni();
            imps.Load();

            string postData = "Codice_Carrello=" + imps.CodiceCarrello;

            //Send the request to the server
            var bytes = System.Text.Encoding.UTF8.GetBytes(postData);
            request.WriteToStream(bytes, 0, bytes.Length);

            string result;
            request.GetResponse(out result);

            // Trim tolerates surrounding whitespace or a trailing newline; any other reply, error
            // text included, yields false.
            if (result.Trim() == "OK")
            {
                return true;
            }

            return false;
        }

        private void btnRitiro_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SedeOra());
        }

        private void btnConsegna_Clicked(object sender, EventArgs e)
        {
            // The null check must come before Trim, which would otherwise throw when the Entry was
            // never edited.
            if (CAP.Text == null)
            {
                DisplayAlert("Avviso", "Inserire il proprio CAP!", "OK");
                return;
            }

            if (CAP.Text.Trim() == "")
            {
                DisplayAlert("Avviso", "Inserire il proprio CAP!", "OK");
                return;
            }

            // The trimmed value is sent, so " 00100 " is posted as "00100".
            if (CheckCap(CAP.Text.Trim()))
            {
                Navigation.PushAsync(new SedeOra2());
            }else {
                DisplayAlert("Avviso", "Questo punto vendita non consegna in questa zona!", "Ok");
            }
        }

        private void Condizioni_Clicked(object sender, EventArgs e)
        {
            // Shown modally, above the navigation stack rather than pushed onto it.
            Navigation.PushModalAsync(new CondizioniConsegna());
        }
    }
}
