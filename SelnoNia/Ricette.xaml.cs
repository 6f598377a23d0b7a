/*
 * Shows a list of recipes fetched from the server and opens a detail page for the one tapped. Each
 * time the page gets a size, OnSizeAllocated shows a spinner and runs loadR on a worker thread.
 * loadR POSTs the stored structure id, turns the JSON reply into the items list, prefixes the file
 * paths with App.Upload and gives the rows alternating colours. The items are then bound to
 * listView. A tap stores the chosen item in App.selectedItemR before pushing DettaglioR.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SelnoNia.Models;
using Plugin.Connectivity;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Ricette : ContentPage
	{
        /// <summary>
        /// loadR fills this on a worker thread, and it is bound to listView only after that task
        /// completes.
        /// </summary>
        List<ItemR> items { get; set; } = new List<ItemR>();

        public Ricette ()
		{
			InitializeComponent ();
            this.On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetTitleIcon(this, "logo_top1.png");
        }
        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this handler again with null, which this check
            // ignores; clearing it lets the same row be tapped again.
            if (listView.SelectedItem == null)
                return;
            // DettaglioR gets the recipe from this static field, not from a constructor argument,
            // so it must be set before the push.
            App.selectedItemR = (ItemR)listView.SelectedItem;
            listView.SelectedItem = null;

            Navigation.PushAsync(new DettaglioR());
        }

        void loadR()
        {
            Helpers.ICustomWebRequest request;

            request = DependencyService.Get<Helpers.ICustomWebRequest>(DependencyFetchTarget.NewInstance);

            request.Create(App.SitoWeb + "ricette.php", "application/x-www-form-urlencoded", "POST", -1);

            Models.Impostazioni imp = new Models.Impostazioni();
            imp.Load();

            // Form-encoded body, e.g. a stored id of 7 gives Id_Struttura=7.
            string dataRequest = "Id_Struttura=" + imp.Id_Struttura.ToString();
            byte[] data = System.Text.Encoding.UTF8.GetBytes(dataRequest);

            request.WriteToStream(data, 0, data.Length);

            string serverResponse;
            request.GetResponse(out serverResponse);
                try
                {
                    // If the reply fails to deserialize, items keeps its earlier value and the
                    // alert below is shown instead.
                    items = JsonConvert.DeserializeObject<List<ItemR>>(serverResponse);

                    int i = 0;
                    foreach (ItemR rw in items)
                    {
                        rw.Immagine_Ricetta = App.Upload + rw.Immagine_Ricetta;
                        rw.Allegato_Ricetta = App.Upload + rw.Allegato_Ricetta;
                        // Even indexes get grey and odd ones white, so rows 0, 1, 2 read grey,
                        // white, grey.
                        if ((i % 2) == 0)
                            rw.bgColor = "#eeeeee";
                        else
                            rw.bgColor = "#ffffff";
                        i++;
                    }
                }
                catch (Exception ex)
                {
                    string errore = ex.Message;

                    // loadR runs off the UI thread, so the alert is marshalled back to it.
                    Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", errore, "Ok"));
                }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // This runs on every size allocation, so each new layout, such as a rotation, fetches
            // the list again.
            Loading.IsVisible = true;
            Loading.IsRunning = true;

            await System.Threading.Tasks.Task.Run(() =>
            {
                loadR();
            });

            listView.ItemsSource = items;

            Loading.IsVisible = false;
            Loading.IsRunning = false;

            if (this.Navigation.ModalStack.Count >= 1)//chiudo la modal di caricamento
                await this.Navigation.PopModalAsync();
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SaldoPunti());
        }

        /// <summary>
        /// Opens the flyout menu of the app's MainPage.
        /// </summary>
        void Handle_Activated(object sender, EventArgs e)
        {
            ((Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
