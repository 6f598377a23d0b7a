/*
 * The home screen sends each tile tap to its own page, after checking that the device is online.
 * Each tap handler, and the toolbar handler, shows an alert and stops when offline. Otherwise it
 * pushes a modal WaitPage and then the target page. The tile handlers share the isRunning flag, so
 * taps that arrive while a navigation is still pending are ignored. The cart tile first asks the
 * server about the stored cart on a background thread and may clear it. When Home appears again,
 * OnAppearing closes any modal page left on top.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Home : ContentPage
	{

		/// <summary>
		/// Set before the awaited pushes and cleared after both complete, so a second tap during
		/// that window returns at once.
		/// </summary>
		bool isRunning = false;

		async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
		{
			// The connectivity test comes before the isRunning check, so an offline tap only shows
			// the alert and never sets the flag.
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
			{
				await DisplayAlert("Avviso", "Connessione assente", "Ok");
				return;
			}
			if (isRunning)
			{
				return;
			}
			isRunning = true;

			// The WaitPage goes on the modal stack, while the target page goes on the normal
			// navigation stack beneath it.
			await Navigation.PushModalAsync(new WaitPage());
			await Navigation.PushAsync(new PuntiVendita(false));
			isRunning = false;


		}

		async void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
			{
				await DisplayAlert("Avviso", "Connessione assente", "Ok");
				return;
			}
			if (isRunning)
			{
				return;
			}
			isRunning = true;


			await Navigation.PushModalAsync(new WaitPage());
			await Navigation.PushAsync(new OfferteNews());
			isRunning = false;
		}

		async void TapGestureRecognizer_Tapped_2(System.Object sender, System.EventArgs e)
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
			{
				await DisplayAlert("Avviso", "Connessione assente", "Ok");
				return;
			}
			if (isRunning)
			{
				return;
			}
			isRunning = true;

			await Navigation.PushModalAsync(new WaitPage());
			await Navigation.PushAsync(new Volantini());
			isRunning = false;
		}

		async void TapGestureRecognizer_Tapped_3(System.Object sender, System.EventArgs e)
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
			{
				await DisplayAlert("Avviso", "Connessione assente", "Ok");
				return;
			}
			if (isRunning)
			{
				return;
			}
			isRunning = true;

			await Navigation.PushModalAsync(new WaitPage());
			await Navigation.PushAsync(new SaldoPunti());
			isRunning = false;
		}

		async void TapGestureRecognizer_Tapped_4(System.Object sender, System.EventArgs e)
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
			{
				await DisplayAlert("Avviso", "Connessione assente", "Ok");
				return;
			}
			if (isRunning)
			{
				return;
			}
			isRunning = true;

			await Navigation.PushModalAsync(new WaitPage());
			await Navigation.PushAsync(new Prodotti());
			isRunning = false;
		}

		async void TapGestureRecognizer_Tapped_5(System.Object sender, System.EventArgs e)
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
			{
				await DisplayAlert("Avviso", "Connessione assente", "Ok");
				return;
			}
			if (isRunning)
			{
				return;
			}
			isRunning = true;

			await Navigation.PushModalAsync(new WaitPage());
			await Navigation.PushAsync(new Ricette());
			isRunning = false;
		}

		/// <summary>
		/// Unlike the tile handlers, this one does not use isRunning, so repeated clicks each push
		/// a new pair of pages.
		/// </summary>
		async void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
			{
				await DisplayAlert("Avviso", "Connessione assente", "Ok");
				return;
			}
			await Navigation.PushModalAsync(new WaitPage());
			await Navigation.PushAsync(new SaldoPunti());

		}

		async void TapGestureRecognizer_Tapped_6(System.Object sender, System.EventArgs e)
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
			{
				await DisplayAlert("Avviso", "Connessione assente", "Ok");
				return;
			}
			if (isRunning)
			{
				return;
			}
			isRunning = true;
			// Both requests call GetResponse synchronously, so they run here off the UI thread.
			// They finish, Controlla_Carrelli first, before any page is pushed.
			await Task.Run(() => {
				Controlla_Carrelli();
				Controlla_Carrello();

			});
			await Navigation.PushModalAsync(new WaitPage());
			// The same destination as the first tile, but constructed with true.
			await Navigation.PushAsync(new PuntiVendita(true));
			isRunning = false;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			Models.Impostazioni Imp = new Models.Impostazioni();
			Imp.Load();
			// Pops only when a modal page is present, such as a WaitPage still showing when Home
			// comes back into view.
			if (Navigation.ModalStack.Count >= 1)
			{

				await Navigation.PopModalAsync();
			}
		}

		



		public Home()
		{

			InitializeComponent();
			// On iOS this keeps the page content inside the safe area, clear of the notch and home
			// indicator.
			On<iOS>().SetUseSafeArea(true);
			NavigationPage.SetTitleIcon(this, "logo_top1.png");
		}


		/// <summary>
		/// Sends an empty POST and reads the response into body, which is then discarded.
		/// </summary>
		void Controlla_Carrelli()
		{

			Helpers.ICustomWebRequest cwr = DependencyService.Get<Helpers.ICustomWebRequest>(DependencyFetchTarget.NewInstance);
			cwr.Create(App.SitoWeb + "controlla_carrelli.php", "application/x-www-form-urlencoded", "POST", -1);

			string body;
			cwr.GetResponse(out body);
		}
		void Controlla_Carrello()
		{

			Helpers.ICustomWebRequest cwr = DependencyService.Get<Helpers.ICustomWebRequest>(DependencyFetchTarget.NewInstance);
			cwr.Create(App.SitoWeb + "controlla_carrello.php", "application/x-www-form-urlencoded", "POST", -1);
			Models.Impostazioni Imp = new Models.Impostazioni();
			Imp.Load();
			// Posts the cart code stored in the settings as a form field.
			string postParams = "Codice_Carrello=" + Imp.CodiceCarrello;
			byte[] postBytes = Encoding.UTF8.GetBytes(postParams);
			cwr.WriteToStream(postBytes, 0, postBytes.Length);

			string body;
			cwr.GetResponse(out body);


			try
			{
				// A reply of exactly "0" clears the stored cart code, sets the item count to zero
				// and saves. Any other reply leaves the settings unchanged. A null body throws
				// here and reaches the catch.
				if (body.Equals("0"))
				{
					Imp.CodiceCarrello = "";
					Imp.Carrello_Items = 0;
					Imp.Save();


				}
			}
			catch (Exception ex)
			{
				string mes = ex.Message;
				// This runs inside Task.Run, so the alert is marshalled back to the UI thread.
				Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", mes, "Ok"));
			}
		}
		/// <summary>
		/// Opens the flyout of the app's MainPage by setting IsPresented to true.
		/// </summary>
		void Handle_Activated(object sender, System.EventArgs e)
		{
			MainPage mp = (Application.Current as App).MainPage as MainPage;
			
			mp.IsPresented = true;
		}

	}
}
