/*
 * Shows one fixed-menu dish taken from App.selectedItemMF, lets the user pick a number of
 * portions, and posts that choice to a server-side cart. The minus and plus handlers recompute the
 * cost and weight labels as the per-portion values times the portion count. Adding to the cart
 * first makes sure a cart code is stored in Impostazioni, creating one with a POST request if
 * needed. It then posts the dish, and only on success raises the saved item count and refreshes
 * the toolbar icon. The cart code and count live in Impostazioni and are loaded and saved around
 * each change.
 */
using SelnoNia.Helpers;
using SelnoNia.Models;
using Newtonsoft.Json;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioMF : ContentPage
    {
        public DettaglioMF()
        {
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            NavigationPage.SetTitleIcon(this, "logo_top2.png");

            // The labels start with a single portion's values to two decimals. App.selectedItemMF
            // must already be set, or these reads throw.
            Costo.Text = App.selectedItemMF.CostoPorzione_MenuFisso.ToString("0.00");
            Peso.Text = App.selectedItemMF.PesoPorzione_MenuFisso.ToString("0.00");
            UM.Text = App.selectedItemMF.Descrizione_UnitaMisura;

            // Gives the page's bindings the dish's own properties as their source.
            this.BindingContext = App.selectedItemMF;
        }

        /// <summary>
        /// Picks the cart icon name from the saved count. Zero gives "carrello", 1 to 9 append the
        /// digit (4 gives "carrello4"), and 10 or more all give "carrello10".
        /// </summary>
        void UpdateCarrelloItems()
        {
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();

            if (impostazioni.Carrello_Items < 10)
            {
                if (impostazioni.Carrello_Items == 0)
                {
                    tbCarrello.Icon = "carrello";
                }
                else
                {
                    tbCarrello.Icon = "carrello" + impostazioni.Carrello_Items.ToString();
                }
            }
            else
            {
                tbCarrello.Icon = "carrello10";
            }
        }

        /// <summary>
        /// The count never drops below 1. For example, 3 portions at a per-portion cost of 3.50
        /// become 2 and show "7.00". int.Parse throws if the label does not hold an integer.
        /// </summary>
        void Meno_Clicked(object sender, EventArgs e)
        {
            int porzioni = int.Parse(Porzioni.Text);
            if(porzioni > 1)
            {
                porzioni--;
                Porzioni.Text = porzioni.ToString();

                Costo.Text = (App.selectedItemMF.CostoPorzione_MenuFisso * porzioni).ToString("0.00");
                Peso.Text = (App.selectedItemMF.PesoPorzione_MenuFisso  * porzioni).ToString("0.00");
                UM.Text = App.selectedItemMF.Descrizione_UnitaMisura;
            }
        }
  
        /// <summary>
        /// There is no upper limit; each click adds one portion and rescales cost and weight the
        /// same way as the minus handler.
        /// </summary>
        void Piu_Clicked(object sender, EventArgs e)
        {
            int porzioni = int.Parse(Porzioni.Text);
            porzioni++;
                Porzioni.Text = porzioni.ToString();

                Costo.Text = (App.selectedItemMF.CostoPorzione_MenuFisso * porzioni).ToString("0.00");
                Peso.Text = (App.selectedItemMF.PesoPorzione_MenuFisso  * porzioni).ToString("0.00");
                UM.Text = App.selectedItemMF.Descrizione_UnitaMisura;
         }

        void Carrello_Clicked(object sender, EventArgs e)
        {
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();

            // An empty code means no cart exists on the server yet. CreateCarrello also returns ""
            // on failure; then nothing is added, and the next click tries to create one again.
            if (impostazioni.CodiceCarrello == "")
            {
                //Creiamo il carrello (almeno l'identificativo)
                impostazioni.CodiceCarrello = CreateCarrello();
                if (impostazioni.CodiceCarrello == "")
                    return;
                // The new code is saved before the insert, so if the insert fails the next click
                // reuses this cart instead of creating another.
                impostazioni.Save();

                // The count grows only when the server has stored the dish.
                if (!InsertCarrello(impostazioni.CodiceCarrello))
                    return;

                //aggiorniamo l'icona del carrello nella toolbar 
                impostazioni.Carrello_Items += int.Parse(Porzioni.Text);
                impostazioni.Save();

                UpdateCarrelloItems();
            }
            else
            {
                if (!InsertCarrello(impostazioni.CodiceCarrello))
                    return;

                //aggiorniamo l'icona del carrello nella toolbar 
                impostazioni.Carrello_Items += int.Parse(Porzioni.Text);
                impostazioni.Save();

                UpdateCarrelloItems();
            }
        }

        /// <summary>
        /// Posts the structure id and reads the new code from a JSON reply. A reply that fails to
        /// deserialize is reported in an alert and returned as "", which the caller treats as
        /// failure.
        /// </summary>
        string CreateCarrello()
        {
            ICustomWebRequest webRequest = DependencyService.Get<ICustomWebRequest>();
            webRequest.Create(App.SitoWeb + "crea_carrello.php", "application/x-www-form-urlencoded", "POST", -1);
            Impostazioni impostazioni = new Impostazioni();
            impostazioni.Load();
            string postData = "Id_Struttura=" + impostazioni.Id_Struttura.ToString();
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            webRequest.WriteToStream(byteArray, 0, byteArray.Length);
            string response;
            webRequest.GetResponse(out response);
             
            try
            {
                var carrelloResponse = JsonConvert.DeserializeObject<CarrelloResponse>(response);
                return carrelloResponse.CodiceCarrello;
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                DisplayAlert("Errore", error, "Ok");

                return "";
            }
        }

        /// <summary>
        /// Success only means the reply deserialized as JSON; the reply's content is not inspected.
        /// </summary>
        bool InsertCarrello(string CodiceCarrello)
        {
            ICustomWebRequest webRequest = DependencyService.Get<ICustomWebRequest>();
            webRequest.Create(App.SitoWeb + "insert_carrello.php", "application/x-www-form-urlencoded", "POST", -1);
            // Quantita, Peso and Costo are read back from the labels, so the text on screen is
            // what gets sent. Decimal commas become dots, so "12,50" is sent as "12.50". The title
            // is URL-escaped because it is free text inside a form body, and the Id_Prodotto value
            // is preceded by a space.
            string postData = "Codice_Carrello=" + CodiceCarrello + "&Tipo_Prodotto=1&Id_Prodotto= " + App.selectedItemMF.Id_MenuFisso + "&Prodotto=" + Uri.EscapeDataString(App.selectedItemMF.Titolo_MenuFisso ?? "") + "&Quantita=" + Porzioni.Text + "&Peso=" + Peso.Text.Replace(",", ".") + "&Costo=" + Costo.Text.Replace(" €", "").Replace(",", ".");
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            webRequest.WriteToStream(byteArray, 0, byteArray.Length);
            string response;
            webRequest.GetResponse(out response);

            try
            {
                var carrelloResponse = JsonConvert.DeserializeObject<CarrelloResponse>(response);
                // The confirmation alert is not awaited, so true is returned while it is still
                // showing.
                DisplayAlert("Avviso", App.selectedItemMF.Titolo_MenuFisso + " è stato aggiunto al carrello!", "Ok");
                return true;
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                DisplayAlert("Errore", error, "Ok");
                return false;
            }
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Carrello());
        }

        /// <summary>
        /// Refreshes the icon every time the page becomes visible, so changes to the saved count
        /// made while it was hidden are picked up.
        /// </summary>
        protected override async void OnAppearing()
        {
            //Funzione Carrello
            UpdateCarrelloItems();
        }

        /// <summary>
        /// Opens the side menu. This relies on the application's MainPage being a MainPage;
        /// otherwise the cast yields null and the assignment throws.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e)
        {
            ((Xamarin.Forms.Application.Current as App).MainPage as MainPage).IsPresented = true;
        }

        /// <summary>
        /// Mirrors the JSON reply of both requests; only CodiceCarrello is read, and only by
        /// CreateCarrello.
        /// </summary>
        public class CarrelloResponse
        {
            public string CodiceCarrello { get; set; }
        }

    }

}
