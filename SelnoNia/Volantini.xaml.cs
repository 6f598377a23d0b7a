/*
 * Loads a structure's flyers from the server and shows them in a striped list whose rows open each
 * flyer's attachment when tapped. Each time the page gets its size, loadV runs on a worker thread
 * with a loading indicator shown, and then the resulting list is bound to the list view. loadV
 * posts the saved structure id and deserializes the JSON reply. It then makes the image and
 * attachment paths absolute and gives each row its background colour. The toolbar opens the points
 * balance page, and the other handler opens the side menu.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using SelnoNia.Models;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Volantini : ContentPage
	{
        /// <summary>
        /// loadV replaces this list with the deserialized reply. If the reply fails to parse, the
        /// list keeps its previous contents.
        /// </summary>
        List<ItemV> items { get; set; } = new List<ItemV>();
		public Volantini ()
		{
            InitializeComponent ();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            NavigationPage.SetTitleIcon(this, "logo_top1.png");
        }

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem == null)
                return;

            ItemV item = (ItemV)listView.SelectedItem;
            // After loading, every attachment is prefixed with App.Upload, so an empty server value
            // is the upload base path alone, and then there is nothing to open.
            if(item.Allegato_Volantino != App.Upload)
            {
                Device.OpenUri(new Uri(item.Allegato_Volantino));
            }
            // Clearing the selection lets the same row be tapped again. The ItemSelected event
            // this raises returns at the null check.
            listView.SelectedItem = null;
        }

        void loadV()
        {
            Helpers.ICustomWebRequest request = DependencyService.Get<Helpers.ICustomWebRequest>(DependencyFetchTarget.NewInstance);
            request.Create(App.SitoWeb + "volantini.php", "application/x-www-form-urlencoded", "POST");
            Impostazioni impo = new Impostazioni();
            impo.Load();
            // The structure id from saved settings is the only form field sent.
            string postData = "Id_Struttura="+ impo.Id_Struttura;

            byte[] data = Encoding.UTF8.GetBytes(postData);
            request.WriteToStream(data, 0, data.Length);
            string response;
            request.GetResponse(out response);
            try
            {
                items = JsonConvert.DeserializeObject<List<ItemV>>(response);
                int i = 0;
                foreach (ItemV it in items)
                {
                    it.Immagine_Volantino = App.Upload + it.Immagine_Volantino;
                    it.Allegato_Volantino = App.Upload + it.Allegato_Volantino;
                    // Rows alternate by position, so rows 0 and 2 get #eeeeee and row 1 gets
                    // #ffffff.
                    if (i % 2 == 0)
                    {
                        it.bgColor = "#eeeeee";
                    }
                    else
                    {
                        it.bgColor = "#ffffff";
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                string errore = ex.Message;
                // loadV runs inside Task.Run, so the alert has to be sent to the main thread.
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", errore, "Ok"));
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
        }
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Loading.IsVisible = true;
            Loading.IsRunning = true;
            await Task.Run(() =>
            {
                loadV();
            });

            // After the await, execution is back on the UI thread, so the loaded list can be bound
            // here.
            listView.ItemsSource = items;
            Loading.IsVisible = false;
            Loading.IsRunning = false;
            // Closes a modal page left over this one once the list is shown.
            if(Navigation.ModalStack.Count >= 1)
            {
                await Navigation.PopModalAsync();
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SaldoPunti());
        }

        private void Handle_Activated(object sender, EventArgs e)
        {
            ((Xamarin.Forms.Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
