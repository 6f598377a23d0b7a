using System.Collections.Generic;
using System.Linq;

namespace SelnoNia.Tests
{
    /// <summary>The commands a user types, written down before the run; each Do gives the index of its
    /// last command, whose screen the run's After returns.</summary>
    sealed class Script
    {
        readonly List<string> commands = new List<string>();

        public int Do(params string[] typed)
        {
            commands.AddRange(typed);
            return commands.Count - 1;
        }

        public Session Run(string home = null) => Phone.Run(ShopServer.Url, home, commands.ToArray());

        // Bramemex Prenota: the store at that row (1 Napoli Centro, pickup and delivery; 2 Pozzuoli,
        // pickup only; 3 Salerno, delivery only), its notice answered: the ordering menu.
        public int ChooseStore(int row) => Do("14", row.ToString(), "Ok");

        // From the ordering menu: a dish of the category at that row (4 Antipasti ... 7 Contorni), in
        // so many portions, added to the cart, and back to the ordering menu.
        public int AddDish(int category, int dish, int portions) =>
            Do(new[] { "3", category.ToString(), dish.ToString() }.Concat(Enumerable.Repeat("4", portions - 1))
                .Concat(new[] { "5", "Ok", "back", "back", "back" }).ToArray());

        // From the ordering menu: the cart, then "Procedi all'ordine" under its lines.
        public int Checkout(int lines) => Do("1", (2 + 4 * lines).ToString());

        // On Login: the credentials, then Accedi.
        public int LogIn(string email, string password) => Do("1 " + email, "2 " + password, "3");
    }
}
