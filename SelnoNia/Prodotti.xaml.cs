/*
 * Shows the list of products for the structure saved in the settings, fetched from the web service
 * and refreshed on every size allocation. A background task posts the structure id, parses the
 * JSON reply into items and completes their file paths; the UI thread then binds that list.
 * Selecting a row hands the item to the detail page through a static field on App.
 */
using SelnoNia.Helpers;
using SelnoNia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Prodotti : ContentPage
    {

        /// <summary>
        /// Written by loadP on a worker thread and read by OnSizeAllocated after the await, so
        /// binding only happens once loading has finished.
        /// </summary>
        List<ItemP> items = new List<ItemP>();
        public Prodotti()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            NavigationPage.SetTitleIcon(this, "logo_top1.png");

        }

        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem == null)
                return; // has been set to null, do not navigate
            App.selectedItemP = (ItemP)listView.SelectedItem;
            // Clearing the selection raises ItemSelected again with null, which the check above
            // ignores; it also lets the same row be tapped again.
            listView.SelectedItem = null;
            Navigation.PushAsync(new DettaglioP());
        }

        void loadP()
        {
            // NewInstance gives each load its own request object.
            ICustomWebRequest request = DependencyService.Get<ICustomWebRequest>(DependencyFetchTarget.NewInstance);

            // Set the target URL and method
            request.Create(App.SitoWeb + "prodotti.php", "application/x-www-form-urlencoded", "POST", -1);
            Impostazioni im = new Impostazioni();
            im.Load();
            // For structure id 7 this sends the body "Id_Struttura=7".
            string postData = "Id_Struttura=" + im.Id_Struttura.ToString();

            // Encode and write the post data to the request
            byte[] encodedBytes = Encoding.UTF8.GetBytes(postData);
            request.WriteToStream(encodedBytes, 0, encodedBytes.Length);

            // Get the response
            string responseData;
            request.GetResponse(out responseData);

            try
            {
                // If the reply is not valid JSON, the exception skips the assignment and items
                // keeps its previous list.
                items = JsonConvert.DeserializeObject<List<ItemP>>(responseData);
                int i = 0;
                foreach (ItemP itm in items)
                {
                    // Server paths are relative: "a.jpg" becomes App.Upload followed by "a.jpg".
                    itm.Immagine_Prodotto = App.Upload + itm.Immagine_Prodotto;
                    itm.Allegato_Prodotto = App.Upload + itm.Allegato_Prodotto;
                    if (i % 2 == 0)
                    {
                        itm.bgColor = "#ffffff";
                    }
                    else
                    {
                        itm.bgColor = "#ffffff";
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                string error = e.Message;
                // Shows the parse error text to the user instead of failing silently, on the UI
                // thread.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", error, "Ok"));
            }

        }

        protected override async void OnAppearing()
        {

            base.OnAppearing();

        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            Loading.IsVisible = true;
            Loading.IsRunning = true;
            // loadP blocks on the network call, so it runs off the UI thread while the spinner
            // shows.
            await System.Threading.Tasks.Task.Run(() => { loadP(); });
            listView.ItemsSource = items;
            Loading.IsVisible = false;
            Loading.IsRunning = false;
            // Closes the top modal page, if one is open, once the list is shown.
            if (Navigation.ModalStack.Count >= 1)
                await Navigation.PopModalAsync();
        }

        void ToolbarItem_Clicked(System.Object sender, System.EventArgs e){
            Navigation.PushAsync(new SaldoPunti());
        }
        /// <summary>
        /// Opens the MainPage side menu; both casts expect those exact page types.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e){
            ((Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
