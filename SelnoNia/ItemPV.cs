/*
 * Plain data holder for one structure: name, description, phone, email, coordinates, two text hour
 * fields, two integer values and a background colour, all settable.
 */
namespace SelnoNia
{
    public class ItemPV
    {
        public int Id_Struttura { get; set; }
        public string Nome_Struttura { get; set; }
        public string Descrizione_Struttura { get; set; }
        public string Telefono_Struttura { get; set; }
        public string Email_Struttura { get; set; }
        /// <summary>
        /// Latitude and longitude are kept as doubles.
        /// </summary>
        public double Lat_Struttura { get; set; }
        public double Lon_Struttura { get; set; }
        public string LunSab_Struttura { get; set; }
        public string Dom_Struttura { get; set; }
        public int Ritiro_Struttura { get; set; }
        public int Consegna_Dom { get; set; }
        public string bgColor { get; set; }
    }
}
