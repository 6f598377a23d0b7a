using Xunit;

namespace SelnoNia.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherShowsHomeTilesAndSideMenu()
        {
            string output = Phone.WithoutServer("menu", "back");

            string home = Phone.Screen(output.Split("\n> ")[0]);
            Assert.StartsWith("== Home ==", home);
            foreach (var tile in new[] { "image icon_puntivendita", "Punti", "Offerte & ", "Volantini", "Ricette &", "Prodotti", "Bramemex", "Prenota" })
                Assert.Contains("] " + tile + "\n", home);

            string menu = Phone.Screen(output, "menu");
            Assert.Contains("== Master", menu);
            foreach (var entry in new[] { "Punti Vendita", "Offerte & News", "Volantini", "Ricette & Gourmet", "Fidelity Card", "Saldo Punti", "I miei ordini", "Profilo", "Facebook", "Instagram", "Google Plus" })
                Assert.Contains("] " + entry, menu);
            Assert.StartsWith("back\n== Home ==", Phone.Screen(output, "back"));
        }
    }
}
