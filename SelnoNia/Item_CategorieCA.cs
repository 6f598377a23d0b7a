/*
 * Holds one category's id, description, icon and background color as plain settable properties,
 * without validation.
 */
namespace SelnoNia
{
    public class Item_CategorieCA
    {
        
        public int Id_Categoria { get; set; }
        public string Descrizione_Categoria { get; set; }
        public string Icona_Categoria { get; set; }

        public string bgColor { get; set; }

        /// <summary>
        /// Sets nothing, so the id starts at zero and every string property starts as null.
        /// </summary>
        public Item_CategorieCA()
        {
            

        }



       
    }
}
