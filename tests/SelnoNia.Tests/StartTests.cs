/*
 * Runs the launcher once against an address with nothing listening, opens the side menu and one of
 * its links, then opens each home tile and dismisses its alert, checking the screen printed after
 * each typed command.
 */
using Xunit;

namespace SelnoNia.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherShowsHomeTilesAndSideMenu()
        {
            // Indices into run.After count the typed commands from zero: "menu" is 0 and "22" is
            // 1, and each tile command is followed by its "Ok" and a "back".
            var run = Phone.Run("http://127.0.0.1:1/", null, "menu", "22", "back", "1", "Ok",
                "back", "4", "Ok", "back", "7", "Ok", "back", "9", "Ok", "back", "12", "Ok");

            Assert.StartsWith("== Home ==", run.Start);
            foreach (var tile in new[] { "image icon_puntivendita", "Punti", "Offerte & ", "Volantini", "Ricette &", "Prodotti", "Bramemex", "Prenota" })
                Assert.Contains("] " + tile + "\n", run.Start);

            Assert.StartsWith("== Master", run.After(0));
            foreach (var entry in new[] { "Punti Vendita", "Offerte & News", "Volantini", "Ricette & Gourmet", "Fidelity Card", "Saldo Punti", "I miei ordini", "Profilo", "Facebook", "Instagram", "Google Plus" })
                Assert.Contains("] " + entry + "\n", run.After(0));
            Assert.StartsWith(">> open https://www.facebook.com/ExampleStore/", run.After(1));
            Assert.StartsWith("== Home ==", run.After(2));

            // No server: each tile's page says why it has nothing to show, from the UI thread.
            Assert.Contains("-- alert: Errore --", run.After(3));
            Assert.StartsWith("== PuntiVendita ==", run.After(4));
            // Each pair is a tile command's index and its page; for example, 6 is "4", and
            // After(7), following its "Ok", shows OfferteNews.
            foreach (var (tile, page) in new[] { (6, "OfferteNews"), (9, "Volantini"), (12, "Ricette"), (15, "Prodotti") })
            {
                Assert.Contains("-- alert: Errore --", run.After(tile));
                Assert.StartsWith("== " + page + " ==", run.After(tile + 1));
            }
        }
    }
}
