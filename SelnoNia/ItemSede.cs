/*
 * Carries a settable integer Id_Struttura and string Nome_Struttura, with an empty constructor.
 */
using Newtonsoft.Json;
using System;

namespace SelnoNia
{
    public class ItemSede
    {
        public Int32 Id_Struttura { get; set; }
        public String Nome_Struttura { get; set; }

        public ItemSede()
        {
        }
    }
}
