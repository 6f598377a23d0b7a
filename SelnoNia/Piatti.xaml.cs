/*
 * Fetches today's dish list from the server each time the page appears and shows it in listView.
 * OnAppearing shows the spinner and runs loadPiatto on a background task. loadPiatto posts the
 * date, fills the shared items field from the JSON reply, prefixes file paths with App.Upload and
 * sets alternating row colors. OnAppearing then binds items once the task finishes. Tapping a row
 * stores that item in App.selectedItemPiatto and opens DettaglioPiatto.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Helpers;
using SelnoNia.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    public class ItemPiatto
    {
        public string Titolo_Piatto { get; set; }
        public string Descrizione_Piatto { get; set; }
        public string Immagine_Piatto { get; set; }
        public string Allegato_Piatto { get; set; }
        /// <summary>
        /// Filled in by loadPiatto by list position, not by the server.
        /// </summary>
        public string bgColor { get; set; }
        public ItemPiatto()
        {
          
        } 
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Piatti : ContentPage
    {
        List<ItemPiatto> items { get; set; } = new List<ItemPiatto>();
        public Piatti()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetTitleIcon(this,"logo_top1.png");
        }

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem == null)
            {
                return;
            }
            App.selectedItemPiatto = (ItemPiatto)listView.SelectedItem;

            // Clearing the selection lets the same row be tapped again; the null selection it
            // causes is caught by the check above.
            listView.SelectedItem = null;
            Navigation.PushAsync(new DettaglioPiatto());
        } 

        void loadPiatto()
        {
           
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            request.Create(App.SitoWeb + "piatti.php", "application/x-www-form-urlencoded", "POST", -1);

            // Sends the device's local current date in year-month-day form.
            string PostData = "data=" + DateTime.Now.ToString("yyyy-MM-dd");
            var data = Encoding.UTF8.GetBytes(PostData);
            request.WriteToStream(data, 0, data.Length);


            string responseData;
            request.GetResponse(out responseData);

            try
            {
                // A JSON "null" reply leaves items null, so the foreach throws and lands in the
                // catch below.
                items = JsonConvert.DeserializeObject<List<ItemPiatto>>(responseData);

                int i = 0;
                foreach(ItemPiatto item in items)
                {
                    item.Immagine_Piatto = App.Upload + item.Immagine_Piatto;
                    item.Allegato_Piatto = App.Upload + item.Allegato_Piatto;

                    // Index 0 gets #eeeeee, 1 gets #ffffff, 2 gets #eeeeee again, giving striped
                    // rows.
                    if (i % 2 == 0)
                    {
                        item.bgColor = "#eeeeee";
                    }
                    else
                    {
                        item.bgColor = "#ffffff";
                    }

                    i++;
                   
                }

            }
            catch (Exception ex)
            {
                string errorMsg = ex.Message;
                // The alert is sent to the main thread because this method runs inside Task.Run.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", errorMsg, "Ok"));
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
           

            Loading.IsVisible = true;
            Loading.IsRunning = true;

            // Keeps the blocking request off the UI thread; items is only bound after it
            // completes.
            await Task.Run(() =>
            {
                loadPiatto();
            });
            listView.ItemsSource = items;

            Loading.IsVisible = false;
            Loading.IsRunning = false;

           
        }
    }
}
