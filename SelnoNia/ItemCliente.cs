/*
 * Carries two settable string properties, Nome and Telefono, with an empty constructor.
 */
using Newtonsoft.Json;
using System;

namespace SelnoNia
{
    public class ItemCliente
    {
        public String Nome { get; set; }
        public String Telefono { get; set; }

        public ItemCliente()
        {
        }
    }
}
