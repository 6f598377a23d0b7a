/*
 * Loads the signed-in user's profile into the page's fields and sends edits back to the server.
 * The constructor starts getProfilo, which posts the stored Id_Utente to get_utente.php and fills
 * the fields from the JSON reply. Aggiorna_Clicked checks the two password fields, then aggProfilo
 * posts every field URL-encoded to aggiorna_utente.php and closes the page on success. Both
 * requests read Id_Utente from a freshly loaded Impostazioni.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using SelnoNia.Helpers;
using SelnoNia.Models;
using System.Text;
using System.Threading.Tasks;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    /// <summary>
    /// Shape of the get_utente.php reply; Json.NET fills these properties by matching JSON keys to
    /// their names.
    /// </summary>
    public class Profilo_Item
    {
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Email { get; set; }
        public string Telefono { get; set; }
        public string Password { get; set; }
        public int Saldo_Punti { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profilo : ContentPage
    {
        public Profilo()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            NavigationPage.SetTitleIcon(this, "logo_top.png");
            // getProfilo is async void, so the constructor returns at its first await without
            // waiting for the data.
            getProfilo();
        }

        async void getProfilo()
        {
            // The request runs off the UI thread, so the page opens at once; the fields are filled
            // back on the UI thread, and the update waits until they are.
            Aggiorna.IsEnabled = false;
            string response = "";
            await Task.Run(() =>
            {
                // NewInstance gives this load its own request object, unlike aggProfilo, which
                // uses the default fetch target.
                ICustomWebRequest webRequest = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);

                webRequest.Create(App.SitoWeb + "get_utente.php", "application/x-www-form-urlencoded");
                Impostazioni p = new Impostazioni();

                p.Load();

                // Id_Utente is an int, so it goes into the body without escaping.
                string postData = "Id_Utente=" + p.Id_Utente.ToString();

                byte[] bytes_post_data = System.Text.Encoding.UTF8.GetBytes(postData);
                webRequest.WriteToStream(bytes_post_data, 0, bytes_post_data.Length);
                // The success flag is ignored here; whatever text comes back is parsed below, and
                // a parse error reaches the catch.
                webRequest.GetResponse(out response);
            });
            Aggiorna.IsEnabled = true;

            try
            {
                var item = JsonConvert.DeserializeObject<Profilo_Item>(response);
                Nome.Text = item.Nome;
                Cognome.Text = item.Cognome;
                Email.Text = item.Email;
                Telefono.Text = item.Telefono;
                Password.Text = item.Password;
                // The points balance is an int and is shown as text.
                Punti.Text = item.Saldo_Punti.ToString();
            }
            catch (Exception ex)
            {
                String err = ex.Message;
                DisplayAlert("Errore", err, "Ok");
            }
        }

        void aggProfilo()
        {
            // Uses the default DependencyService fetch target and runs on the calling UI thread.
            ICustomWebRequest webRequest = DependencyService.Get<ICustomWebRequest>();

            webRequest.Create(App.SitoWeb + "aggiorna_utente.php", "application/x-www-form-urlencoded");
            Impostazioni p = new Impostazioni();

            p.Load();

            // Each value is escaped so an & or = inside it cannot split the form body, e.g. "Rossi
            // & C" becomes "Rossi%20%26%20C"; a null Text is sent as an empty value.
            string postData = "Nome=" + Uri.EscapeDataString(Nome.Text ?? "") +
                "&Cognome=" + Uri.EscapeDataString(Cognome.Text ?? "") +
                "&Email=" + Uri.EscapeDataString(Email.Text ?? "") +
                "&Password=" + Uri.EscapeDataString(Password.Text ?? "") +
                "&Telefono=" + Uri.EscapeDataString(Telefono.Text ?? "") +
                "&Id_Utente=" + p.Id_Utente.ToString();

            byte[] bytes_post_data = System.Text.Encoding.UTF8.GetBytes(postData);
            webRequest.WriteToStream(bytes_post_data, 0, bytes_post_data.Length);
            // A failed update leaves the page open and says why.
            if (!webRequest.GetResponse(out string response))
            {
                // On failure, response holds the text shown to the user.
                DisplayAlert("Errore", response, "Ok");
                return;
            }

            try
            {
                // Returns to the previous page once the update has been accepted.
                Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                String err = ex.Message;
                DisplayAlert("Errore", err, "Ok");
            }
        }

        void Aggiorna_Clicked(object sender, EventArgs e)
        {
            if (Password.Text == "")
            {
                DisplayAlert("Avviso", "Inserire Password", "Ok");
                return;
            }

            // Password1 is the confirmation field; the update is sent only when both checks pass.
            if (Password.Text != Password1.Text)
            {
                DisplayAlert("Avviso", "Password non uguali", "Ok");
                return;
            }

            aggProfilo();
        }
    }
}
