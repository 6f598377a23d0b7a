/*
 * Plain data holder for one item, with settable properties and no logic or checks, so unset
 * strings stay null and numbers zero.
 */
namespace SelnoNia
{
    public class ItemCA
    {
        public int Id_Cantina { set; get; }
        public int Tipologia { get; set; }
        public string Stato { get; set; }
        public int Regione { get; set; }
        public string Titolo { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// Being a double, Costo stores binary floating point, so decimal amounts may not be exact.
        /// </summary>
        public double Costo { get; set; }
        public string Immagine { get; set; }
        public string bgColor { get; set; }
    }
}
