/*
 * Static properties on the application class let pages share picker controls and the category and
 * region items the user last selected.
 */
using Xamarin.Forms;

namespace SelnoNia
{
    public partial class App : Application
    {
		public static ItemCA selectedItemCantinaCA { get; set; }

        public static Picker pkTipologie { get; set; }
        public static Picker pkRegioni { get; set; }
        public static Picker pkCantine { get; set; }

        public static Item_CategorieCA selectedItemTipologiaPA { get; set; }
        public static Item_RegioneCA selectedItemRegionePA { get; set; }
    }
}
