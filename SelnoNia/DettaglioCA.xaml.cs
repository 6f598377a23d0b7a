/*
 * Shows the item stored in App.selectedItemCA, lets the user pick a quantity with the price scaled
 * to match, and adds it to a server-side cart through form-encoded POST requests sent via the
 * ICustomWebRequest dependency service. Cart state lives in Impostazioni, which each method loads
 * fresh: the cart code and the item count that drives the toolbar badge. A cart is created and its
 * code saved before the first insertion. The stored count changes only after the server reply to
 * the insertion parses.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using SelnoNia.Models;
using Plugin.Connectivity;

using SelnoNia.Helpers;
using Newtonsoft.Json;

namespace SelnoNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DettaglioCA : ContentPage
	{
        /// <summary>
        /// App.selectedItemCA must be set before the page is built. Costo starts at the unit price
        /// with two decimals, and the item is also the binding context for the other fields.
        /// </summary>
        public DettaglioCA ()
		{
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetTitleIcon(this, "logo_top2.png");

            Costo.Text= App.selectedItemCA.Costo.ToString("0.00");

            BindingContext = App.selectedItemCA;

        }
        /// <summary>
        /// Chooses the badge icon from the stored count: 0 gives "carrello", 3 gives "carrello3",
        /// and any count of 10 or more gives "carrello10".
        /// </summary>
        private void UpdateCarrelloItems()
        {
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();

            //Carrello
            if(impostazioni.Carrello_Items < 10)
            {
                if (impostazioni.Carrello_Items == 0)
                    tbCarrello.Icon = "carrello";
                else
                    tbCarrello.Icon = "carrello" + impostazioni.Carrello_Items.ToString();
            }
            else
            {
                tbCarrello.Icon = "carrello10";
            }

        }
        /// <summary>
        /// The quantity never goes below 1. The total is the unit price times the quantity, so 4.50
        /// at quantity 3 shows "13.50".
        /// </summary>
        private void Meno_Clicked(object sender, EventArgs e)
        {
            int qta = int.Parse(Quantita.Text);
            if(qta>1)
            {
                qta--;
                Quantita.Text = qta.ToString();
                Costo.Text = (App.selectedItemCA.Costo * qta).ToString("0.00");
            }
        }

        /// <summary>
        /// There is no upper limit here, and the total is recomputed the same way as in
        /// Meno_Clicked.
        /// </summary>
        private void Piu_Clicked(object sender, EventArgs e)
        {
            int qta = int.Parse(Quantita.Text);
            qta++;
            Quantita.Text = qta.ToString();
            Costo.Text = (App.selectedItemCA.Costo * qta).ToString("0.00");
        }

        private void Carrello_Clicked(object sender, EventArgs e)
        {
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();
            // An empty code means no server cart exists yet. The new code is saved before
            // inserting, so later additions reuse the same cart; if none could be created, nothing
            // is added. The badge grows only when the server has stored the wine.
            if (impostazioni.CodiceCarrello == "")
            {
                //Crea Carrello
                impostazioni.CodiceCarrello = CreateCarrello();
                if (impostazioni.CodiceCarrello == "")
                    return;
                impostazioni.Save();

                //inserisci nel carrello
                if (!InsertCarrello(impostazioni.CodiceCarrello))
                    return;

                // The count grows by the chosen quantity, not by one, so adding 3 units moves the
                // badge by 3.
                impostazioni.Carrello_Items+=Int32.Parse(Quantita.Text);
                impostazioni.Save();

                UpdateCarrelloItems();
            }
            else
            {
                //inserisci nel carrello
                if (!InsertCarrello(impostazioni.CodiceCarrello))
                    return;

                impostazioni.Carrello_Items += Int32.Parse(Quantita.Text);
                impostazioni.Save();

                UpdateCarrelloItems();
            }
            
        }

        /// <summary>
        /// Posts the structure id and returns the CodiceCarrello from the JSON reply. If parsing or
        /// reading the reply throws, it shows the message and returns an empty string, which the
        /// caller treats as no cart.
        /// </summary>
        private string CreateCarrello()
        {
            var webRequestObj = DependencyService.Get<ICustomWebRequest>();
            webRequestObj.Create(App.SitoWeb+"crea_carrello.php", "application/x-www-form-urlencoded", "POST", -1);
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();

            var strPostBody = "Id_Struttura=" + impostazioni.Id_Struttura.ToString();
            var bodyBytes = System.Text.Encoding.UTF8.GetBytes(strPostBody);

            // The body is written before GetResponse, which reads the reply into strResponse.
            webRequestObj.WriteToStream(bodyBytes, 0, bodyBytes.Length);
            
            var strResponse = "";
            webRequestObj.GetResponse(out strResponse);

            try
            {
                CarrelloResponse Risposta = JsonConvert.DeserializeObject<CarrelloResponse>(strResponse);
                
                return Risposta.CodiceCarrello;
            }
            catch(Exception Ecc)
            {
                string Errore = Ecc.Message;
                DisplayAlert("Errore", Errore, "Ok");
                return ""; 
            }
        }

        private bool InsertCarrello(string CodiceCarrello)
        {
            var webRequestObj = DependencyService.Get<ICustomWebRequest>();
            webRequestObj.Create(App.SitoWeb + "insert_carrello.php", "application/x-www-form-urlencoded", "POST", -1);
            
            // Tipo_Prodotto is fixed at 2 and the title is URL-escaped. The cost is the displayed
            // total, not the unit price, with " €" removed and commas turned into dots, so "13,50"
            // is sent as "13.50".
            var strPostBody = "Codice_Carrello=" + CodiceCarrello+"&Tipo_Prodotto=2&Id_Prodotto= " + App.selectedItemCA.Id_Cantina.ToString()+ "&Prodotto=" + Uri.EscapeDataString(App.selectedItemCA.Titolo ?? "")+"&Quantita="+Quantita.Text+ "&Costo=" + Costo.Text.Replace(" €","").Replace(",",".");
            var bodyBytes = System.Text.Encoding.UTF8.GetBytes(strPostBody);

            webRequestObj.WriteToStream(bodyBytes, 0, bodyBytes.Length);

            var strResponse = "";
            webRequestObj.GetResponse(out strResponse);

            try
            {
                // Parsing only checks that the reply is valid JSON; any other reply means nothing
                // was stored, and the caller is told so.
                CarrelloResponse Risposta = JsonConvert.DeserializeObject<CarrelloResponse>(strResponse);

                DisplayAlert("Avviso", App.selectedItemCA.Titolo + " è stato aggiunto al carrello!", "Ok");
                return true;
            }
            catch (Exception Ecc)
            {
                string Errore = Ecc.Message;
                DisplayAlert("Errore", Errore, "Ok");
                return false;
            }
        }
        /// <summary>
        /// Opens the cart page on top of this one.
        /// </summary>
        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Carrello());
        }

        /// <summary>
        /// Refreshes the badge each time the page reappears, so changes made on the cart page show
        /// after returning.
        /// </summary>
        protected override async void OnAppearing()
        {
            UpdateCarrelloItems();

        }

        /// <summary>
        /// Opens the side menu by setting IsPresented on the application's MainPage, which is cast
        /// to MainPage.
        /// </summary>
        private void Handle_Activated(object sender, EventArgs e)
        {

            MainPage CurrentPage = (Xamarin.Forms.Application.Current as App).MainPage as MainPage;
            CurrentPage.IsPresented = true;
        }

    }
}
