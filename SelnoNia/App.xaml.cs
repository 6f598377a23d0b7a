/*
 * Sets up the Xamarin.Forms application, shows MainPage as the first screen, and keeps app-wide
 * static state: two base web addresses, the MasterDetailPage, one selected item per item type, a
 * PayPal amount and result, and loading and cart flags. Being static, each value lasts for the
 * whole process and is shared by any code that reads or writes it.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using MasterDetailPage = Xamarin.Forms.MasterDetailPage;

namespace SelnoNia
{
    public partial class App : Application
    {
        public static string SitoWeb { get; set; } = "https://www.shop.example/new/admin_2/app/";
        public static string Upload { get; set; } = "https://www.shop.example/new/admin_2/uploads/";

        /// <summary>
        /// Stays null until some code assigns it.
        /// </summary>
        public static MasterDetailPage MasterDetail{ get; set; }

        /// <summary>
        /// Each of these selections starts null until assigned.
        /// </summary>
        public static ItemPV selectedItemPV { get; set; }
        public static Item_ON selectedItemON { get; set; }
        public static ItemP selectedItemP { get; set; }
        public static ItemR selectedItemR { get; set; }
        public static ItemMF selectedItemMF { get; set; }
        public static ItemPiatto selectedItemPiatto { get; set; }
        public static Item_CategorieMF selectedItemCategoriaMF { get; set; }

        public static Item_CategorieCA selectedItemCategoriaCA { get; set; }
        public static Item_StatoCA selectedItemStatoCA { get; set; }
        public static Item_RegioneCA selectedItemRegioneCA { get; set; }
        public static ItemCA selectedItemCA { get; set; }

        public static ItemOrdine selectedOrdine { get; set; }

        /// <summary>
        /// These default to 0 and false until set.
        /// </summary>
        public static double PayPalAmount { get; set; }
        public static bool PayPalOk { get; set; }

        public static bool isLoading { get; set; }
        public static bool bCarrello { get; set; } = false;

        public App()
        {
            InitializeComponent();

            // InitializeComponent runs first so XAML-declared resources exist before the page is
            // built.
            MainPage = new MainPage();
        }

        /// <summary>
        /// The lifecycle hooks are empty, so the static state above is kept as is across sleep and
        /// resume.
        /// </summary>
        protected override void OnStart()
        {            
        }

        protected override void OnSleep ()
        {            
        }

        protected override void OnResume ()
        {
        }
    }

    /// <summary>
    /// Quantity and cost are held as strings, so they must be parsed before any arithmetic.
    /// </summary>
    public class ItemCarrello
    {
        public int Id { get; set; }
        public string Immagine { get; set; }
        public int Tipo_Prodotto { get; set; }
        public string Prodotto { get; set; }
        public string Quantita { get; set; }
        public string Costo { get; set; }
        public string Image { get; set; }
        public string bgColor { get; set; }
    }
}
