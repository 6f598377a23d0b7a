using System;
using System.Collections.Generic;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

namespace SelnoNia
{
    // Questa è l'immagine del'ordine dalla testata.
    public class ItemTestata
    {
        public int Id_Ordine { get; set; }
        public string Numero_Ordine { get; set; }
        public string Nome_Struttura { get; set; }
        /// <summary>
        /// Total, pickup date and pickup time are kept as text, so any arithmetic or sorting on
        /// them needs parsing first.
        /// </summary>
        public string Totale { get; set; }
        public string Data_Ritiro { get; set; }
        public string Ora_Ritiro { get; set; }
        public string Cognome { get; set; }
        public string Nome { get; set; }
        public string Telefono { get; set; }
        /// <summary>
        /// Data is the typed send date; sData holds the same moment already formatted for display.
        /// </summary>
        public DateTime Data { get; set; }
        public string Pagato_Ordine { get; set; }
        public string Evaso_Ordine { get; set; }
        public int TipoRC { get; set; }  // Indica se si tratta di un ordine di tipo ristorante <0> o di un ordine di tipo casalinghi <1>
                                         // Valenza visuale:	sData: Data di invio dell'ordine formattata per la grafica
                                         //                  sDataR: Data di ritiro ordine formattata per la grafica.
        public string sData { get; set; }
        public string sDataR { get; set; }
        public string bgColor { get; set; }
        public string sTipo { get; set; }
    }

    // Questa l'immagine del dettaglio ordine
    public class ItemDettaglio
    {
        public int Id { get; set; }
        public int Id_Prodotto { get; set; }
        public string Prodotto { get; set; }
        public int Quantita { get; set; }
        /// <summary>
        /// Weight and cost are doubles, so totals summed from lines can carry rounding error.
        /// </summary>
        public double Peso { get; set; }
        public double Costo { get; set; }
        public string Immagine { get; set; }
    }

    /// <summary>
    /// An order as a header plus its product lines. Dettaglio has no initializer, so it stays null
    /// until assigned or deserialized, and code reading it must allow for that.
    /// </summary>
    public class ItemOrdine
    {
        public ItemTestata Testata { get; set; }
        public List<ItemDettaglio> Dettaglio { get; set; }
    }
}
