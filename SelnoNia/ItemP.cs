/*
 * Data holder of five settable string properties, with no logic or validation; any unassigned
 * property stays null.
 */
namespace SelnoNia
{
    public class ItemP
    {
        public string Titolo_Prodotto { get; set; }
        public string Descrizione_Prodotto { get; set; }
        public string Immagine_Prodotto { get; set; }
        public string Allegato_Prodotto { get; set; }
        public string bgColor { get; set; }
    }
}
