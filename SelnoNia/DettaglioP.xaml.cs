/*
 * Shows the item in App.selectedItemP, which must be set before construction: its
 * Descrizione_Prodotto HTML fills the Descrizione web view, and the item becomes the binding
 * context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DettaglioP : ContentPage
	{
		public DettaglioP()
		{
			InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            NavigationPage.SetTitleIcon(this, "logo_top1.png");
            var htmlSource = new HtmlWebViewSource();
            htmlSource.Html = App.selectedItemP.Descrizione_Prodotto;
            Descrizione.Source = htmlSource;
            BindingContext = App.selectedItemP;

           

        }
        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SaldoPunti());
        }
        /// <summary>
        /// Sets IsPresented on the app's MainPage; if the app or MainPage is another type, the
        /// as-casts yield null and the assignment throws.
        /// </summary>
        void Handle_Activated(object sender, System.EventArgs e)
        {
            ((Xamarin.Forms.Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
