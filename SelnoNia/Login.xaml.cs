/*
 * Checks connectivity and input, posts the credentials to the site's login script, and treats a
 * nonzero integer reply as the user id. On success it links the current cart code to that user,
 * saves the credentials and id in Impostazioni, fetches the user's phone and asks the user to
 * confirm or replace it. After that, the selected point of sale's pickup and delivery flags decide
 * which page is pushed next, and home delivery also needs a server-side cart total check to pass.
 * Each server call builds a form-urlencoded POST through the ICustomWebRequest dependency service
 * and reads the reply as text.
 */
using System;
using System.Threading.Tasks;
using SelnoNia.Helpers;
using SelnoNia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;

using FFImageLoading.Forms;


namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            NavigationPage.SetTitleIcon(this, "logo_top1.png");

            // Prefills the entries from the saved settings, and an empty stored value leaves its
            // entry untouched.
            Impostazioni Imp = new Impostazioni();
            Imp.Load();
            if (Imp.UserName != "")
                Email.Text = Imp.UserName;
            if (Imp.Password != "")
                Password.Text = Imp.Password;
        }

        private void Accedi_Clicked(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                DisplayAlert("Avviso", "Connessione assente", "Ok");
                return;
            }
            if (string.IsNullOrEmpty(Email.Text) || string.IsNullOrEmpty(Password.Text))
            {
                DisplayAlert("Avviso", "Inserire Email e Password", "Ok");
                return;
            }

            // A result of 0 covers both a reply the server sends as 0 and a reply that fails to
            // parse, where _Login has already shown its own error alert.
            var Id_Utente = _Login();
            if(Id_Utente == 0)
            {
                DisplayAlert("Avviso", "Email e/o Password errati!", "Ok");
                return;
            }

            // The cart is linked before the settings are saved, and UpdateCarrello reads
            // CodiceCarrello from the stored settings, which this handler does not change.
            UpdateCarrello(Id_Utente);

            /* Salva Utente e Password */
            Impostazioni Imp = new Impostazioni();
            // Loading first keeps every other stored setting intact when Save writes back only
            // these three fields.
            Imp.Load();
            Imp.UserName = Email.Text;
            Imp.Password = Password.Text;
            Imp.Id_Utente = Id_Utente;
            Imp.Save();

            /* Controlla Telefono */
            string Telefono = null;
            Telefono = GetTelefono(Id_Utente);

            // CheckTelefono is async void and is not awaited, so this handler returns while the
            // confirmation dialog is still open, and all further navigation happens inside it.
            CheckTelefono(Id_Utente, Telefono);

        }

        /*
        /* Controllo il totale del carrello
        */
        private Boolean GetTotaleCarrello()
        {

            // Returns true only when the trimmed reply is exactly OK, so an empty reply or any
            // other text counts as failing the cart total check that CheckTelefono uses for home
            // delivery.
            string RESTurl = App.SitoWeb + "get_totale_carrellook.php";
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>();
            request.Create(RESTurl, "application/x-www-form-urlencoded", "POST", -1);


            Impostazioni Imp = new Impostazioni();
            Imp.Load();
            string request2 = "Codice_Carrello=" + Imp.CodiceCarrello;
            byte[] buffer = Encoding.UTF8.GetBytes(request2);
            request.WriteToStream(buffer, 0, buffer.Length);

            string responseJson;

            request.GetResponse(out responseJson);
            if (responseJson.Trim() == "OK")
                return (true);
            else
                return (false);

        }

        private async void CheckTelefono(int Id_Utente, string Tel)
        {
            var answer = await DisplayAlert("Conferma Telefono", "Il tuo telefono é: " + Tel, "Si", "No");

            if (!answer)
            {
                // Reached only when the user answers No, and because the entry starts empty,
                // pressing Ok without typing sends an empty string as the new number.
                var NuovoTel = await InputBox(this.Navigation, "Conferma Telefono", "Il tuo telefono è: ");
                // Cancel gives null and keeps the stored phone.
                if (NuovoTel != null)
                    UpdTelefono(Id_Utente, NuovoTel);
            }

            Impostazioni Imp = new Impostazioni();
            Imp.Load();

            // Ritiro in Struttura
            if (App.selectedItemPV.Ritiro_Struttura == 1 && App.selectedItemPV.Consegna_Dom == 0)
            {
                // Each flag is compared to an exact 0 or 1, so at most one branch matches, and
                // with both flags 0 no page is pushed and the user stays here.
                await Navigation.PushAsync(new SedeOra());
            }

            // Consegna a domicilio
            if (App.selectedItemPV.Ritiro_Struttura == 0 && App.selectedItemPV.Consegna_Dom == 1)
            {
                // If the total check fails, the user stays on this page and sees the minimum-order
                // alert instead of moving on.
                if (GetTotaleCarrello())
                    await Navigation.PushAsync(new SedeOra2());
                else
                    await DisplayAlert("Avviso", "Per la consegna a domicilio l'ordine deve essere di almeno 25€", "Ok");
            }

            // Ritiro in struttura e Consegna a domicilio
            if (App.selectedItemPV.Ritiro_Struttura == 1 && App.selectedItemPV.Consegna_Dom == 1)
            {
                await Navigation.PushAsync(new RitiroConsegna());
            }
        }
        /*
        /* Registrati
        */
        private void Registrati_Clicked(object sender, EventArgs e)
        {

            // Registration opens as a modal page over the navigation stack, unlike the pages
            // pushed after login.
            Navigation.PushModalAsync(new Registrazione());

        }

        /*
        /* Facebook
        */
        private void Facebook_Clicked(object sender, EventArgs e)
        {

            // The Facebook flow opens modally in the same way as registration.
            Navigation.PushModalAsync(new FacebookLogin());

        }

        /*
        /* Google
        */
        private void Google_Clicked(object sender, EventArgs e)
        {

        }

        /*
        /* Ottiene il Telefono
        */
        private string GetTelefono(int  Id_Utente)
        {

            // The raw reply text is returned unchanged as the phone number, and CheckTelefono
            // shows it exactly as received.
            string RESTurl = App.SitoWeb + "get_telefono.php";
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>();
            request.Create(RESTurl, "application/x-www-form-urlencoded", "POST", -1);


            Impostazioni Imp = new Impostazioni();
            Imp.Load();
            string request2 = "Id_Utente=" + Id_Utente.ToString();
            byte[] buffer = Encoding.UTF8.GetBytes(request2);
            request.WriteToStream(buffer, 0, buffer.Length);

            string responseJson;

            request.GetResponse(out responseJson);
            try
            {
                return responseJson;
            }
            catch (Exception e)
            {
                var message = e.Message;
                DisplayAlert("Errore", message, "Ok");
                return "";
            }
        }

        /*
        /* Aggiorna il Telefono
        */
        private void UpdTelefono(int Id_Utente, string Telefono)
        {

            // The number is escaped because it is typed by the user, and an unescaped & or = would
            // split or break the form fields, while the reply is read and then ignored.
            string RESTurl = App.SitoWeb + "upd_telefono.php";
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>();
            request.Create(RESTurl, "application/x-www-form-urlencoded", "POST", -1);


            Impostazioni Imp = new Impostazioni();
            Imp.Load();
            string request2 = "Id_Utente=" + Id_Utente.ToString() + "&Telefono=" + Uri.EscapeDataString(Telefono ?? "");
            byte[] buffer = Encoding.UTF8.GetBytes(request2);
            request.WriteToStream(buffer, 0, buffer.Length);

            string responseJson;

            request.GetResponse(out responseJson);
        }



        /*
        /* Effettua il Login e riporta l'ID dell'Utente
        */
        private int _Login()
        {
            string RESTurl = App.SitoWeb + "login_utente.php";
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>();
            request.Create(RESTurl, "application/x-www-form-urlencoded", "POST", -1);


            Impostazioni Imp = new Impostazioni();
            Imp.Load();
            // Both values are escaped so that characters such as & or + stay inside their own
            // field, so a password a&b is sent as a%26b.
            string request2 = "Username=" + Uri.EscapeDataString(Email.Text ?? "") + "&Password=" + Uri.EscapeDataString(Password.Text ?? "");
            byte[] buffer = Encoding.UTF8.GetBytes(request2);
            request.WriteToStream(buffer, 0, buffer.Length);

            string responseJson;

            request.GetResponse(out responseJson);
            try
            {
                // A reply such as "42" gives user id 42, while any non-numeric text throws, shows
                // its message in an alert and returns 0.
                var Id_Utente = Int32.Parse(responseJson);
                return (Id_Utente);
            }
            catch (Exception e)
            {
                var message = e.Message;
                DisplayAlert("Errore", message, "Ok");
                return 0;
            }
        }



        /*
        /* Aggiorna Carrello
        */
        private void UpdateCarrello(int Id_Utente)
        {

            // Ties the stored cart code to the logged-in user on the server, and the reply is read
            // but not checked.
            string RESTurl = App.SitoWeb + "update_idutente.php";
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>();
            request.Create(RESTurl, "application/x-www-form-urlencoded", "POST", -1);


            Impostazioni Imp = new Impostazioni();
            Imp.Load();
            string request2 = "Id_Utente=" + Id_Utente.ToString() + "&Codice_Carrello=" + Imp.CodiceCarrello; ;
            byte[] buffer = Encoding.UTF8.GetBytes(request2);
            request.WriteToStream(buffer, 0, buffer.Length);

            string responseJson;

            request.GetResponse(out responseJson);
        }



        /// <summary>
        /// Builds a modal prompt page on the spot and returns a task that its buttons complete: Ok
        /// completes it with the entry text and Cancel with null. Each button pops the modal before
        /// completing the task, so an awaiting caller resumes after the prompt has closed.
        /// </summary>
        public static Task<string> InputBox(INavigation navigation, string Title, string Message)
        {
            var tcs = new TaskCompletionSource<string>();

            var lblTitle = new Label { Text = Title, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold  };
            var lblMessage = new Label { Text = Message };
            var txtInput = new Entry { Text = "" };

            var btnOk = new Button
            {
                Text = "Ok",
                WidthRequest = 100,
                BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8)
            };



            btnOk.Clicked += async (s, e) =>
            {
                // close page  
                var result = txtInput.Text;
                // The text is captured before the pop, so the value passed on is the one shown
                // when Ok was pressed.
                await navigation.PopModalAsync();
                // pass result  
                tcs.SetResult(result);
            };

            var btnCancel = new Button
            {
                Text = "Cancel",
                WidthRequest = 100,
                BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8)
            };

            btnCancel.Clicked += async (s, e) =>
            {
                // close page  
                await navigation.PopModalAsync();
                // pass empty result  
                tcs.SetResult(null);
            };

            var buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    btnOk, btnCancel
                }
            };

            var layout = new StackLayout
            {
                Padding = new Thickness(0, 40, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,

                Orientation = StackOrientation.Vertical,
                Children =
                {
                    lblTitle,
                    lblMessage,
                    txtInput,
                    buttons
                }
            };


            // create and show page  
            var page = new ContentPage();
            page.Content = layout;
            // The push is not awaited, so the task is returned at once and stays pending until one
            // of the two buttons is pressed.
            navigation.PushModalAsync(page);
            // open keyboard  
            txtInput.Focus();

            return tcs.Task;
        }

    }
}
