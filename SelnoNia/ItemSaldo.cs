/*
 * Plain data holders with no behavior: ItemSaldo groups name and contact strings, an integer
 * Saldo, a Scadenza date, a Scheda string and a Premi list of ItemPremio, each a Nome with integer
 * Punti.
 */
using System;
using System.Collections.Generic;

namespace SelnoNia
{
    public class ItemPremio
    {
        public string Nome { get; set; }
        public int Punti { get; set; }
    }

    public class ItemSaldo
    {
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public int Saldo { get; set; }
        public DateTime Scadenza { get; set; }
        public string Scheda { get; set; }
        public string Telefono { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Premi has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<ItemPremio> Premi { get; set; }
    }
}
