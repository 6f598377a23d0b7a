/*
 * Shows a list of items matching the category, state and region chosen on earlier pages, which are
 * read from static App fields. Each time the page appears it shows a spinner and runs a
 * form-encoded POST on a background task. It turns the JSON reply into items with full image paths
 * and alternating row colours, binds them to the list and refreshes the cart toolbar icon. Tapping
 * a row stores it in App and opens the detail page, while the search button filters the loaded
 * items without a new request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Plugin.Connectivity;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaCA : ContentPage
    {
		/// <summary>
		/// Holds the full result of the last load; the search shows sitems but falls back to this
		/// list when the search box is cleared.
		/// </summary>
		List<ItemCA> items { get; set; } = new List<ItemCA>();
        List<ItemCA> sitems { get; set; } = new List<ItemCA>();

		public ListaCA()
		{
			InitializeComponent();

			this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            Xamarin.Forms.NavigationPage.SetTitleIcon(this, "logo_top2.png");
		}

		void UpdateCarrelloItems()
		{
			SelnoNia.Models.Impostazioni impostazioni = new SelnoNia.Models.Impostazioni();

			impostazioni.Load();

			// Builds the icon name from the cart count: 0 gives "carrello", 3 gives "carrello3",
			// and 12 gives "carrello10", so any count of ten or more shares one icon.
			if (impostazioni.Carrello_Items < 10)
			{
				if (impostazioni.Carrello_Items == 0)
				{
					this.tbCarrello.Icon = "carrello";
				}
				else
				{
					this.tbCarrello.Icon = "carrello" + impostazioni.Carrello_Items.ToString();
				}
			}
			else
			{
				this.tbCarrello.Icon = "carrello10";
			}
		}

		void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (listView.SelectedItem == null)
				return;

			App.selectedItemCA = (ItemCA)listView.SelectedItem;

			// Clearing the selection lets the same row be tapped again; it re-fires this handler
			// with null, which returns at the check above.
			listView.SelectedItem = null;

			Navigation.PushAsync(new SelnoNia.DettaglioCA());
		}

		void loadCA()
		{
			Helpers.ICustomWebRequest request = DependencyService.Get<Helpers.ICustomWebRequest>(DependencyFetchTarget.NewInstance);

			request.Create(App.SitoWeb + "lista_cantina.php", "application/x-www-form-urlencoded", "POST", -1);

			SelnoNia.Models.Impostazioni imp = new Models.Impostazioni();
			imp.Load();

			var values = "";

            // Regione is sent as 0 unless the state is "Vini Italiani", when the chosen region's
            // id is sent instead.
            if (!App.selectedItemStatoCA.Stato.Equals("Vini Italiani"))
            {
                values = "Id_Struttura=" + imp.Id_Struttura + "&Tipologia=" + App.selectedItemCategoriaCA.Id_Categoria + "&Stato=" + App.selectedItemStatoCA.Stato + "&Regione=0";
            }
            else
            {
                values = "Id_Struttura=" + imp.Id_Struttura + "&Tipologia=" + App.selectedItemCategoriaCA.Id_Categoria + "&Stato=" + App.selectedItemStatoCA.Stato + "&Regione=" + App.selectedItemRegioneCA.Id_Regione;
            }

			Byte[] valuesByte = System.Text.Encoding.UTF8.GetBytes(values);

			request.WriteToStream(valuesByte, 0, valuesByte.Length);

			var responseContent = "";

			// This call blocks until the reply arrives, which is why OnAppearing runs loadCA
			// inside Task.Run.
			request.GetResponse(out responseContent);

			try
			{
				items = JsonConvert.DeserializeObject<List<ItemCA>>(responseContent);

				int cont = 0;

				foreach (ItemCA i in items)
				{
					i.Immagine = App.Upload + i.Immagine ;

					// Even indexes get grey and odd ones white, so rows 0, 2, 4 are "#eeeeee" and
					// rows 1, 3 are "#ffffff".
					if (cont % 2 == 0)
					{
						i.bgColor = "#eeeeee";
					}
					else
					{
						i.bgColor = "#ffffff";
					}

					cont++;
				}
			}
			catch (Exception ex)
			{
				// If deserializing fails, items keeps its previous list (empty on first load). The
				// alert is marshalled to the main thread because this code runs on a background
				// task.
				string exMessage = ex.Message;
				Device.BeginInvokeOnMainThread(() => DisplayAlert("Errore", exMessage, "Ok"));
			}
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			Loading.IsVisible = true;
			Loading.IsRunning = true;

			await Task.Run(() => {
				loadCA();
			});

			// Runs after the await, so items is fully built before binding.
			listView.ItemsSource = items;

			Loading.IsVisible = false;
			Loading.IsRunning = false;

			UpdateCarrelloItems();
		}

		void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new SelnoNia.Carrello());
		}

		void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Each index is recomputed after a removal, so with a stack [A,B,C,D,E] this removes
			// C, then D, then E, the current page. At least three pages must be on the stack.
			Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 3]);
			Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
			Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
		}
		
		void ListViewProperties_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			try
			{
				var item = e.Item;
			}
			catch (Exception ex)
			{
				string exMessage = ex.Message;
				DisplayAlert("Avviso", exMessage, "Ok");
			}
		}

		void Handle_Activated(object sender, System.EventArgs e)
		{
			((Xamarin.Forms.Application.Current as App).MainPage as MainPage).IsPresented = true;
		}

		void btnCerca_Clicked(object sender, EventArgs e)
		{
			if (txtCerca.Text == null)
			{
				listView.ItemsSource = items;
			}
			else if (txtCerca.Text.Trim() != "")
			{
				// Case-insensitive substring match on the untrimmed text; a blank or
				// whitespace-only box shows the whole list.
				sitems = items.Where(item => item.Titolo.IndexOf(txtCerca.Text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
				listView.ItemsSource = sitems;
			}
			else
			{
				listView.ItemsSource = items;
			}
		}
    }
}
