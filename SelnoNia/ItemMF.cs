/*
 * Holds one fixed-menu entry as plain get/set properties with no logic or validation, so a new
 * instance starts with null strings, zero numbers and false.
 */
namespace SelnoNia
{
    public class ItemMF
    {
        public ItemMF()
        {
        }

        // MENU FISSO CLASSE
        public string Id_MenuFisso { get; set; }
        public string Titolo_MenuFisso { get; set; }
        public string Descrizione_MenuFisso { get; set; }
        public double CostoPorzione_MenuFisso { get; set; }
        public double PesoPorzione_MenuFisso { get; set; }
        /// <summary>
        /// Integer code stored apart from the string Descrizione_UnitaMisura, and nothing here
        /// keeps the two in step.
        /// </summary>
        public int UnitaMisura_MenuFisso { get; set; }
        public string Descrizione_UnitaMisura { get; set; }
        public string Immagine_MenuFisso { get; set; }
        public string Allegato_MenuFisso { get; set; }
        public string bgColor { get; set; }
        public bool hideImage { get; set; }
    }
}
