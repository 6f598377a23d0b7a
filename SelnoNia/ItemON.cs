/*
 * Plain data holder of one DateTime and five string properties; the empty constructor leaves every
 * string null.
 */
using System;

namespace SelnoNia
{
    public class ItemON
    {
        public DateTime Data_ON { get; set; }
        public String Titolo_ON { get; set; }
        public String Descrizione_ON { get; set; }
        public String Immagine_ON { get; set; }
        public String Allegato_ON { get; set; }
        public String bgColor { get; set; }

        public ItemON()
        {

        }
    }
}
