/*
 * Shows fixed delivery terms, written as HTML, in a web view on a page. A button handler closes
 * the page by popping the top page off the modal navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CondizioniConsegna : ContentPage
    {
        public CondizioniConsegna()
        {
            InitializeComponent();

            // On iOS, keeps the page content inside the safe area so it is not drawn under the
            // notch or the home indicator. Other platforms ignore this setting.
            On<iOS>().SetUseSafeArea(true);

            // The text is plain HTML, so the ampersand has to be written as &amp; and the
            // non-breaking spaces as &nbsp;.
            var condizioneConsegna = new HtmlWebViewSource
            {
                Html = @"<p><strong>PARTENZE &amp; ACCETTAZIONI ORDINI</strong><br> Partenze dal lunedì alla domenica<br> Termine Ultimo di ricezione Ordini: Ore 12:00 del sabato<br> <br> NB: gli ordini che perverranno da sabato dopo le ore 12.00 <span>&nbsp;</span>verranno messi in spedizione nella giornata di lunedì.<b><br> <br> <strong>TEMPI DI CONSEGNA:</strong><br> </b>*Normalmente 12h / 24h<br> I Tempi non sono garantiti e potrebbero variare<b><br> <br> <strong>RIMBORSI:</strong><br> </b>Non è previsto alcun rimborso per ritardi nella consegna rispetto ai normali tempi sopra indicati.<b><br> <br> <strong>CORRIERI UTILIZZATI</strong><br> </b><span>Mezzi propri<b><br> <br> <strong>DANNI DOVUTI AL TRASPORTO</strong></b></span><br> Se alla consegna dell'ordine <span>&nbsp;</span>vi accorgete che l’imballo risulta danneggiato bisogna contestarlo al momento.<span >&nbsp; </span><br> In caso di rifiuto dell'ordine senza giusta causa e/o mancata consegna verrà comunque addebitato il costo di spedizione</p>"
            };
            // Consegna comes from the XAML and is only assigned after InitializeComponent, so this
            // line has to stay after that call.
            Consegna.Source = condizioneConsegna;
        }

        private void Chiudi_Clicked(object sender, System.EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pop finishes.
            Navigation.PopModalAsync();
        }
    }
}
