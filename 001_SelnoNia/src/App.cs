using Xamarin.Forms;

namespace SelnoNia
{
    public partial class App : Application
    {
		/// <summary>
		/// Base address that endpoint file names are appended to, so it must keep its trailing
		/// slash.
		/// </summary>
		public static string SitoWeb = "https://www.shop.example/appJson/";

		/// <summary>
		/// Pages pass the chosen category, region and winery through these static fields, so only
		/// one selection per level exists at a time.
		/// </summary>
		public static Item_CategorieCA selectedItemCategoriaCA { get; set; }
		public static Item_RegioneCA selectedItemRegioneCA { get; set; }
		public static Item_CantineCA selectedItemCantinaCA { get; set; }

        public static Picker pkTipologie { get; set; }
        public static Picker pkRegioni { get; set; }
        public static Picker pkCantine { get; set; }

        public static Item_TipologiePesce selectedItemTipologiaPA { get; set; }
        public static Item_RegioniPesce selectedItemRegionePA { get; set; }

        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }

        protected override void OnStart ()
        {
        }

        protected override void OnSleep ()
        {
        }

        protected override void OnResume ()
        {
        }
    }
}
