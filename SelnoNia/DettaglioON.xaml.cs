/*
 * Shows the item held in App.selectedItemON: its description is rendered as HTML in a web view,
 * and the item becomes the binding context for the page's other fields. That static field must be
 * set before this page is constructed. The toolbar pushes a SaldoPunti page, and Handle_Activated
 * sets IsPresented on the app's main page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NavigationPage = Xamarin.Forms.NavigationPage;


namespace SelnoNia
{
	public class Item_ON
	{
		public string Data_ON { get; set; }
		public string Titolo_ON { get; set; }
		public string Descrizione_ON { get; set; }
		public string Immagine_ON { get; set; }
		public string Allegato_ON { get; set; }
		public string bgColor { get; set; }

	}

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DettaglioON : ContentPage
	{
		public DettaglioON()
		{
			InitializeComponent();
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
			NavigationPage.SetTitleIcon(this, "logo_top1.png");
			var html = new HtmlWebViewSource();
			// The description string is passed to the web view as raw HTML markup.
			html.Html = App.selectedItemON.Descrizione_ON;		
			Descrizione.Source = html;
			this.BindingContext = App.selectedItemON;
		}

		void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
		{
			Navigation.PushAsync(new SaldoPunti());

		}

		/// <summary>
		/// Relies on the current application's main page being a MainPage instance.
		/// </summary>
		void Handle_Activated(object sender, System.EventArgs e)
		{
			(((Xamarin.Forms.Application.Current as App).MainPage) as MainPage).IsPresented = true;
		}
	}
}
