/*
 * Registration page: the Registrati handler checks the form fields in a fixed order, then posts
 * them through the platform's ICustomWebRequest to the site's registration script. The server's
 * reply is read as an integer code that picks the alert shown. The other handlers close the page
 * or open the privacy page modally.
 */
using SelnoNia.Helpers;
using SelnoNia.Models;
using System;
using System.Text;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Registrazione : ContentPage
    {

        public Registrazione()
        {

            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            NavigationPage.SetTitleIcon(this, "logo_top1.png");
        }

        /// <summary>
        /// Checks run top to bottom and stop at the first failure, so only one alert appears, for
        /// the earliest empty or null field.
        /// </summary>
        void Registrati_Clicked(object sender, EventArgs e)
        {
            if (Nome.Text == "" || Nome.Text == null)
            {
                DisplayAlert("Avviso", "Inserire il nome!", "Ok");
                return;
            }
            if (Cognome.Text == "" || Cognome.Text == null)
            {
                DisplayAlert("Avviso", "Inserire il cognome!", "Ok");
                return;
            }
            if (Email.Text == "" || Email.Text == null)
            {
                DisplayAlert("Avviso", "Inserire l'email!", "Ok");
                return;
            }
            if (Telefono.Text == "" || Telefono.Text == null)
            {
                DisplayAlert("Avviso", "Inserire il telefono!", "Ok");
                return;
            }
            if (Password.Text == "" || Password.Text == null)
            {
                DisplayAlert("Avviso", "Inserire la Password!", "Ok");
                return;
            }
            if (Password1.Text == "" || Password1.Text == null)
            {
                DisplayAlert("Avviso", "Inserire la Password in Ripeti Password!", "Ok");
                return;
            }
            // Both passwords are known to be non-empty here, so any difference is a real mismatch.
            if (Password1.Text != Password.Text)
            {
                DisplayAlert("Avviso", "Le Password non coincidono!", "Ok");
                return;
            }
            if (!Privacy.IsToggled)
            {
                DisplayAlert("Avviso", "Devi accettare la privacy!", "Ok");
                return;
            }
            // Reply codes: 0 means failure or an unreadable reply, -1 means the user already
            // exists, and any other value is taken as the new user's id.
            int Id_Utente = _Registrati();

            // For example, a reply of 42 shows success and closes this modal page, returning to
            // the page that opened it.
            if (Id_Utente != 0 && Id_Utente != -1)
            {
                DisplayAlert("Avviso", "Registrazione avvenuta con successo!", "Ok");
                Navigation.PopModalAsync();
            }
            else if(Id_Utente==-1)
            {
                DisplayAlert("Avviso", "Utente già registrato!", "Ok");
            }
            else
            {
                DisplayAlert("Avviso", "Registrazione NON avvenuta con successo!", "Ok");
            }
          
        }

        /// <summary>
        /// Builds a form-urlencoded body, writes it to the request, reads the reply and converts it
        /// to the code the caller checks.
        /// </summary>
        private int _Registrati()
        {
            ICustomWebRequest req = DependencyService.Get<ICustomWebRequest>();
            req.Create(App.SitoWeb + "registrazione_utente.php", "application/x-www-form-urlencoded", "POST", -1);
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();
            
            // Each text value is percent-escaped so an & or = typed by the user cannot split a
            // field, e.g. "a&b" becomes "a%26b"; the advertising toggle adds the character '1' or
            // '0'.
            string data =
            "Nome=" + Uri.EscapeDataString(Nome.Text) +
            "&Cognome="+ Uri.EscapeDataString(Cognome.Text) +
            "&Email="+ Uri.EscapeDataString(Email.Text) +
            "&Password="+ Uri.EscapeDataString(Password.Text) +
            "&Telefono=" + Uri.EscapeDataString(Telefono.Text) +
            "&Pubblicita=" + (Pubblicita.IsToggled ? '1':'0');
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            req.WriteToStream(bytes, 0, bytes.Length);
            string risposta;
            req.GetResponse(out risposta);
            try
            {
                // The reply must be a bare integer, e.g. "42" gives 42; text that does not parse
                // makes int.Parse throw, and the catch shows the error and returns 0.
                return int.Parse(risposta);
            }
            catch (System.Exception e)
            {
                string errore = e.Message;
                DisplayAlert("Errore", errore, "Ok");
                return 0;
            }
           

           
        }

        /// <summary>
        /// Posts a user id together with the cart code kept in the loaded settings; the reply is
        /// read but not used.
        /// </summary>
        void UpdateCarrello(int Id_Utente)
        {
            ICustomWebRequest req = DependencyService.Get<ICustomWebRequest>();
            req.Create(App.SitoWeb + "update_idutente.php", "application/x-www-form-urlencoded", "POST", -1);
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();

            // For id 42 the body starts "Id_Utente=42&Codice_Carrello=", followed by the stored
            // code as it is.
            string data =
            "Id_Utente="+ Id_Utente.ToString()+
            "&Codice_Carrello="+impostazioni.CodiceCarrello;
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            req.WriteToStream(bytes, 0, bytes.Length);
            string Risposta;
            req.GetResponse(out Risposta);
        }

        /// <summary>
        /// Annulla, Accesso and the success path all leave by closing this modal page.
        /// </summary>
        void Annulla_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        void Accesso_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Opens the privacy page as a modal on top of this one, so the form stays underneath.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new Privacy());
        }
    }
}
