/*
 * Shows App.selectedItemPiatto, which must be set beforehand: its Descrizione_Piatto HTML fills
 * the Descrizione web view, and the whole item becomes the binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioPiatto : ContentPage
    {
        public DettaglioPiatto()
        {
            InitializeComponent();
            NavigationPage.SetTitleIcon(this, "logo_top1.png");
            var htmlSource = new HtmlWebViewSource();
            htmlSource.Html = App.selectedItemPiatto.Descrizione_Piatto;
            Descrizione.Source = htmlSource;
            BindingContext = App.selectedItemPiatto;
        }
    }
}
