/*
 * Checks the app's account screens by scripting steps and reading back the text each step printed:
 * the side menu's destinations and link openers, the loyalty-card lookup, a user's paid orders and
 * the profile editor. Each test queues steps on a Script, keeps the int each Do returns, runs the
 * script, and passes those ints to run.After to check expected text. Tests that need a signed-in
 * user start from a home folder whose settings.ini holds that user's id. The orders test first
 * builds its orders by posting straight to the shop service.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace SelnoNia.Tests
{
    /// <summary>The side menu, the loyalty card, the user's orders and profile.</summary>
    public class AccountTests
    {
        /// <summary>A home folder whose settings say that user has logged in.</summary>
        static string LoggedIn(int user)
        {
            // Id_Utente is the one field given a real value here; the name, password, cart code,
            // cart count and store stay empty or zero, so LoggedIn(2) starts the run as user 2.
            string home = Phone.NewHome();
            File.WriteAllText(Path.Combine(home, "settings.ini"),
                "{\"UserName\":\"\",\"Password\":\"\",\"Id_Utente\":" + user + ",\"CodiceCarrello\":\"\",\"Carrello_Items\":0,\"Id_Struttura\":0}");
            return home;
        }

        [Fact]
        public void SideMenuReachesItsPagesGuardsTheAccountAndOpensTheLinks()
        {
            var s = new Script();
            int stores = s.Do("menu", "2");
            int offers = s.Do("menu", "4");
            int flyers = s.Do("menu", "6");
            int recipes = s.Do("menu", "8");
            int products = s.Do("menu", "10");
            int card = s.Do("menu", "12");
            int points = s.Do("menu", "14");
            int booking = s.Do("menu", "16");
            int orders = s.Do("menu", "18");
            int profile = s.Do("Ok", "20");
            int facebook = s.Do("Ok", "22");
            int instagram = s.Do("24");
            int google = s.Do("26");
            var run = s.Run();

            Assert.StartsWith("== PuntiVendita ==", run.After(stores));
            Assert.StartsWith("== OfferteNews ==", run.After(offers));
            Assert.StartsWith("== Volantini ==", run.After(flyers));
            Assert.StartsWith("== Ricette ==", run.After(recipes));
            Assert.StartsWith("== Prodotti ==", run.After(products));
            Assert.StartsWith("== SaldoPunti ==", run.After(card));
            Assert.StartsWith("== SaldoPunti ==", run.After(points));
            Assert.StartsWith("== MenuMain ==", run.After(booking));
            // The settings in this run name no user, so Orders and then Profile must each answer
            // with the registration prompt rather than their data.
            Assert.Contains("== Master", run.After(orders));
            Assert.Contains("Devi prima eseguire la registrazione!", run.After(orders));
            Assert.Contains("Devi prima eseguire la registrazione!", run.After(profile));
            Assert.StartsWith(">> open https://www.facebook.com/ExampleStore/\n", run.After(facebook));
            Assert.StartsWith(">> open https://www.instagram.com/examplestore/\n", run.After(instagram));
            Assert.StartsWith(">> open https://plus.google.com/u/0/000000000000000000000\n", run.After(google));
        }

        [Fact]
        public void PointsBalanceShowsTheCardAndReachablePrizesOnlyForRightCredentials()
        {
            var s = new Script();
            int empty = s.Do("menu", "14", "1 mario.rossi@example.com", "2 sbagliata");
            int wrong = s.Do("3");
            int unchanged = s.Do("Ok");
            int card = s.Do("2 pesce123", "3");
            var run = s.Run();

            Assert.Contains("-- alert: Errore --", run.After(wrong));
            // The output after dismissing the error must equal the output after the fields were
            // first filled, so a wrong password must leave the page and the typed fields
            // unchanged.
            Assert.Equal(run.After(empty), run.After(unchanged));
            Assert.Contains("Nominativo: Mario Rossi\nScheda: FK-000123\nTelefono: 3331234567\nEmail: mario.rossi@example.com\nScadenza: 30/06/2027\nSaldo: 1250\n", run.After(card));
            // The server keeps only prizes whose Punti are at most the card's Saldo, so with 1250
            // points the 300, 500 and 800 point prizes appear and the dinner prize must not.
            Assert.Contains("Premi disponibili\nBorsa frigo / 300 punti\nBuono spesa 10 euro / 500 punti\nSet coltelli da pesce / 800 punti\n", run.After(card));
            Assert.DoesNotContain("Cena di pesce per due", run.After(card));
        }

        [Fact]
        public void OrdersListNewestFirstAndOpenTheirLines()
        {
            // A fresh user keeps orders from other tests out, because the order list is filtered
            // by the client's id, and the assertions below expect exactly two rows.
            var user = ShopServer.NewUser();
            string pickup = ShopServer.CartCode(ShopServer.Post("crea_carrello.php", "Id_Struttura=1"));
            // The space in "Id_Prodotto= 201" is trimmed before the server parses it, so the line
            // still gets product 201 and that product's image.
            ShopServer.Post("insert_carrello.php", "Codice_Carrello=" + pickup + "&Tipo_Prodotto=1&Id_Prodotto= 201&Prodotto=Spaghetti alle vongole&Quantita=2&Peso=0.70&Costo=18.00");
            ShopServer.Post("update_idutente.php", "Id_Utente=" + user.Id + "&Codice_Carrello=" + pickup);
            ShopServer.Post("update_carrello.php", "Codice_Carrello=" + pickup + "&Sede=11&DataRitiro_Carrello=2026-12-20&Ritiro=17:30:00");
            // Paying marks the cart as ordered, stamps its date and numbers it as the year, a
            // slash and a four-digit counter, such as "2026/0001", which the row pattern matches
            // as \d{4}/\d{4}.
            ShopServer.Post("update_carrello_pagato.php", "Codice_Carrello=" + pickup);
            string delivery = ShopServer.CartCode(ShopServer.Post("crea_carrello.php", "Id_Struttura=3"));
            ShopServer.Post("insert_carrello.php", "Codice_Carrello=" + delivery + "&Tipo_Prodotto=2&Id_Prodotto= 1&Prodotto=Falanghina del Sannio&Quantita=3&Costo=36.00");
            ShopServer.Post("update_idutente.php", "Id_Utente=" + user.Id + "&Codice_Carrello=" + delivery);
            ShopServer.Post("update_carrello2.php", "Codice_Carrello=" + delivery + "&Indirizzo=Via Roma 1&DataRitiro_Carrello=2026-12-21&Note=");
            ShopServer.Post("update_carrello_pagato.php", "Codice_Carrello=" + delivery);

            var s = new Script();
            int list = s.Do("menu", "18");
            int lines = s.Do("3");
            var run = s.Run(LoggedIn(user.Id));

            var rows = Regex.Matches(run.After(list), @"\[(\d)\] row: (.*)\n");
            Assert.Equal(2, rows.Count);
            // Orders come newest first and the delivery cart was paid last, so it is row 0; it was
            // never given a pickup time, so the server sends 00:00:00 and the row shows 00:00.
            Assert.Matches(@"^36\.00 € \| Numero:  \| \d{4}/\d{4} \| Ordine:  \| \d\d/\d\d/\d{4} \d\d:\d\d \| Consegna:  \| 21/12/2026 00:00 \| Sede:  \| Bramemex Salerno$", rows[0].Groups[2].Value);
            Assert.Matches(@"^18\.00 € \| Numero:  \| \d{4}/\d{4} \| Ordine:  \| \d\d/\d\d/\d{4} \d\d:\d\d \| Ritiro:  \| 20/12/2026 17:30 \| Sede:  \| Bramemex Napoli Centro$", rows[1].Groups[2].Value);
            // The detail shows the cost as 18, not 18.00, because the server sends each line's
            // Costo as a plain number while it formats the header Totale with two decimals.
            Assert.Contains("Totale parziale: 18.00 €\n[1] row: 2 | Spaghetti alle vongole | 18 |  €\n", run.After(lines));
        }

        [Fact]
        public void ProfileShowsTheUserRefusesDifferingPasswordsAndSavesAnUpdate()
        {
            var s = new Script();
            int shown = s.Do("menu", "20");
            int differ = s.Do("7 altra", "8");
            int saved = s.Do("Ok", "4 3471112222", "7 mare2026", "8");
            int again = s.Do("menu", "20");
            var run = s.Run(LoggedIn(2));

            Assert.Contains("[1] entry Nome: \"Giulia\" (disabled)\n", run.After(shown));
            Assert.Contains("[4] entry Telefono: \"3477654321\"\n", run.After(shown));
            Assert.Contains("[5] entry Saldo Punti: \"320\" (disabled)\n", run.After(shown));
            // Typing a new value into field 7 alone must make saving fail with the password
            // mismatch message.
            Assert.Contains("Password non uguali", run.After(differ));
            Assert.StartsWith("== Home ==", run.After(saved));
            // Reopening the profile fetches the user from the server again, so the new phone
            // number shows the update was stored and not just kept on screen.
            Assert.Contains("[4] entry Telefono: \"3471112222\"\n", run.After(again));
        }
    }
}
