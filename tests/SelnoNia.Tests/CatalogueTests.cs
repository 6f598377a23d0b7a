/*
 * Drives the catalogue screens through Phone.Walk and checks the text each one shows: the store
 * list and one store's details, the offers, a flyer, the products and the recipes. After(i) reads
 * the screen that followed the i-th input, counted from zero, so each list of inputs and its After
 * indexes must stay in step.
 */
using Xunit;

namespace SelnoNia.Tests
{
    /// <summary>The shop's pages that show its catalogue: stores, offers, flyers, products, recipes.</summary>
    public class CatalogueTests
    {
        [Fact]
        public void StoresListTheirDeliveryAndOpenDetailsPhoneAndDirections()
        {
            var run = Phone.Walk("1", "1", "3", "2");

            var list = run.After(0);
            // Only the first store ends its row with the home delivery note. The second row stops
            // after its phone number, which matches a store that offers only pickup.
            Assert.Contains("[1] row: Bramemex Napoli Centro | Pescheria e gastronomia di mare nel cuore della città. | 0815550101 | Consegna a domicilio\n", list);
            Assert.Contains("[2] row: Bramemex Pozzuoli | Il pescato del giorno, sul porto. | 0815550202\n", list);
            var store = run.After(1);
            Assert.StartsWith("== DettaglioPV ==", store);
            Assert.Contains("8:30 - 13:00 / 16:30 - 19:00", store);
            Assert.Contains("map at 40.8396,14.2526, radius 1609 m\n  pin Bramemex Napoli Centro at 40.8396,14.2526", store);
            // The last two inputs press the phone button and the directions button. Both leave the
            // app, so each screen starts with the address it opens, built from the store's phone
            // number or its coordinates.
            Assert.StartsWith(">> open tel:0815550101\n", run.After(2));
            Assert.StartsWith(">> open https://www.google.com/maps/place/40.8396,14.2526\n", run.After(3));
        }

        [Fact]
        public void OffersListDateAndTitleAndOpenTheirHtml()
        {
            var run = Phone.Walk("4", "2");

            Assert.Contains("[2] row: Natale di mare | 01/12/2026\n", run.After(0));
            Assert.DoesNotContain("Crudi del venerdì", run.After(0));
            Assert.Contains("web: Natale di mare / Prenota il tuo cenone della vigilia entro il 20 dicembre.", run.After(1));
        }

        [Fact]
        public void FlyerOpensItsAttachment()
        {
            var run = Phone.Walk("7", "2");

            Assert.Contains("[2] row: Volantino di dicembre | Le offerte del mese in tutti i punti vendita\n", run.After(0));
            // The attachment address is the server's base URL followed by the flyer's relative
            // upload path.
            Assert.StartsWith(">> open " + ShopServer.Url + "uploads/volantini/dicembre.pdf\n", run.After(1));
        }

        [Fact]
        public void ProductsListAndOpenAnEntry()
        {
            var run = Phone.Walk("12", "3");

            Assert.Contains("[2] row: Colatura di alici\n[3] row: Tonno sott'olio\n", run.After(0));
            Assert.StartsWith("== DettaglioP ==", run.After(1));
            Assert.Contains("Tonno sott'olio\nweb: Filetti di tonno in olio d'oliva.", run.After(1));
        }

        [Fact]
        public void RecipesListAndOpenAnEntry()
        {
            var run = Phone.Walk("9", "2");

            Assert.Contains("[2] row: Impepata di cozze\n", run.After(0));
            Assert.Contains("Impepata di cozze\nweb: Cozze, pepe nero e limone: dieci minuti in padella.", run.After(1));
        }
    }
}
