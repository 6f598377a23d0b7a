/*
 * Holds a category's integer id plus its description, icon and background colour as strings.
 */
using Xamarin.Forms;

namespace SelnoNia
{
    public class Item_CategorieMF
    {
        public int Id_Categoria { get; set; }
        public string Descrizione_Categoria { get; set; }
        public string Icona_Categoria { get; set; }
        public string bgColor { get; set; }
    }


}
