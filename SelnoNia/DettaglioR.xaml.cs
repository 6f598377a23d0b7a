/*
 * Shows the item held in App.selectedItemR: its Descrizione_Ricetta is rendered as HTML in the
 * Descrizione web view, and the item becomes the page's binding context. The toolbar item opens
 * SaldoPunti.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Plugin.Connectivity;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioR : ContentPage
    {
        public DettaglioR()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
			NavigationPage.SetTitleIcon(this, "logo_top1.png");

            // The description is loaded as an HTML source and not bound as text, so its markup is
            // rendered.
            HtmlWebViewSource Html = new HtmlWebViewSource();
            Html.Html = App.selectedItemR.Descrizione_Ricetta;
            Descrizione.Source = Html;

            BindingContext = App.selectedItemR;
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SaldoPunti());
        }
    }
}
