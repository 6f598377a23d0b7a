/*
 * Carries five settable string properties with no logic; values come only from whoever assigns
 * them.
 */
namespace SelnoNia
{
    public class ItemV
    {
       
        public string Titolo_Volantino { get; set; }
        public string Descrizione_Volantino { get; set; }
        public string Immagine_Volantino { get; set; }
        public string Allegato_Volantino { get; set; }
        public string bgColor { get; set; }
        
        
        /// <summary>
        /// All properties stay null until assigned.
        /// </summary>
        public ItemV()
        {
        }

        


    }
}
