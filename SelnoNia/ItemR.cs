/*
 * Plain data holder for one recipe: title, description, image, attachment and a background colour
 * string.
 */
namespace SelnoNia
{
    public class ItemR
    {
        
        public string Titolo_Ricetta { get; set; }
        public string Descrizione_Ricetta { get; set; }
        public string Immagine_Ricetta { get; set; }
        public string Allegato_Ricetta { get; set; }
        public string bgColor { get; set; }
    }
}
