using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioOrdine : ContentPage
    {
        public DettaglioOrdine()
        {
            InitializeComponent();
            // Keeps iOS content inside the safe area.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            Xamarin.Forms.NavigationPage.SetTitleIcon(this, "logo_top1.png");
            foreach (ItemDettaglio dettaglio in App.selectedOrdine.Dettaglio)
            {
                // Each item's Immagine is prefixed with App.Upload in place, so the template's
                // Image binding gets the combined path; the same order opened again keeps one prefix.
                if (!(dettaglio.Immagine ?? "").StartsWith(App.Upload))
                    dettaglio.Immagine = App.Upload + dettaglio.Immagine;
            }
            // Setting ItemsSource here replaces the XAML binding to Items.
            listView.ItemsSource = App.selectedOrdine.Dettaglio;
            Tp.Text = "Totale parziale: " + App.selectedOrdine.Testata.Totale;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }
    }
}
