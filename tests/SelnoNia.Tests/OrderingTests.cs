/*
 * Drives the store choice and the cart with Script: Do returns the index of a step, and the output
 * after that step is checked once Run has played the script. It covers refusing a new store while
 * the cart holds items, searching dishes and counting portions, wines by category, state and
 * region, and changing quantities in the cart. The totals trace from 9.00 per portion of the first
 * dish.
 */
using Xunit;

namespace SelnoNia.Tests
{
    /// <summary>Choosing a store and filling the cart with dishes and wines.</summary>
    public class OrderingTests
    {
        [Fact]
        public void StoreChoiceSaysHowItServesAndIsRefusedWhileTheCartHoldsItems()
        {
            var s = new Script();
            int list = s.Do("14");
            int pozzuoli = s.Do("2");
            int menu = s.Do("Ok");
            s.AddDish(5, 6, 1);
            int refused = s.Do("back", "1");
            // The steps in between empty the cart, confirmed with Si. With no items left, choosing
            // store 1 is accepted.
            s.Do("Ok", "1", "5", "Si", "Ok", "back", "back");
            int allowed = s.Do("1");
            var run = s.Run();

            Assert.Contains("[3] row: Bramemex Salerno", run.After(list));
            Assert.Contains("SOLO IL RITIRO IN SEDE.", run.After(pozzuoli));
            Assert.StartsWith("== MenuMain ==", run.After(menu));
            Assert.Contains("Hai già selezionato un punto vendita: Bramemex Pozzuoli, ed hai un carrello aperto", run.After(refused));
            Assert.Contains("SIA IL RITIRO IN SEDE CHE LA CONSEGNA A DOMICILIO.", run.After(allowed));
        }

        [Fact]
        public void DishesAreSearchedCountedInPortionsAndAdded()
        {
            string home = Phone.NewHome();
            var s = new Script();
            s.ChooseStore(1);
            int categories = s.Do("3");
            int dishes = s.Do("5");
            // The search ignores case, so VONG finds the vongole dish, and a blank search brings
            // the full list back.
            int search = s.Do("4 VONG", "5");
            int all = s.Do("4 ", "5");
            s.Do("6", "back");
            int other = s.Do("7");
            int dish = s.Do("back", "6");
            // Minus at one portion keeps the quantity at 1. Plus makes 2 and doubles both figures:
            // 9.00 and 0.35 kg become 18.00 and 0.70.
            int floor = s.Do("3");
            int two = s.Do("4");
            int added = s.Do("5");
            // Eight more presses of plus take the shown quantity from 2 to 10. The server
            // therefore counts 12 portions at the end: 2, then 10.
            s.Do("Ok", "4", "4", "4", "4", "4", "4", "4", "4");
            int ten = s.Do("5");
            var run = s.Run(home);

            Assert.Contains("[1] toolbar carrello\n", run.After(categories));
            Assert.Contains("[4] row: Antipasti\n[5] row: Primi Piatti\n[6] row: Secondi Piatti\n[7] row: Contorni\n", run.After(categories));
            Assert.Contains("[6] row: Spaghetti alle vongole\n[7] row: Risotto alla pescatora\n", run.After(dishes));
            Assert.EndsWith("[6] row: Spaghetti alle vongole\n", run.After(search));
            Assert.Contains("[7] row: Risotto alla pescatora", run.After(all));
            Assert.Contains("menu.png\nRisotto alla pescatora\nPorzioni\n", run.After(other));
            Assert.Contains("Totale: € \n9.00\nPeso*:\nKg\n0.35\n", run.After(dish));
            Assert.Contains("[3] button -\n1\n", run.After(floor));
            Assert.Contains("[3] button -\n2\n", run.After(two));
            Assert.Contains("Totale: € \n18.00\nPeso*:\nKg\n0.70\n", run.After(two));
            Assert.Contains("[1] toolbar carrello2\n", run.After(added));
            Assert.Contains("Spaghetti alle vongole è stato aggiunto al carrello!", run.After(added));
            Assert.Contains("[1] toolbar carrello10\n", run.After(ten));

            string code = ShopServer.CartCode(Phone.Settings(home));
            Assert.Equal("12", ShopServer.Post("controlla_carrello.php", "Codice_Carrello=" + code));
        }

        [Fact]
        public void WinesGoByCategoryStateAndRegionIntoTheSameCart()
        {
            var s = new Script();
            s.ChooseStore(1);
            s.AddDish(5, 6, 1);
            int categories = s.Do("4");
            int states = s.Do("4");
            int regions = s.Do("4");
            int wines = s.Do("4");
            int search = s.Do("4 greco", "5");
            // Opening the wine and pressing plus makes two bottles at 30.00, 15.00 each. With the
            // dish already in the cart, the toolbar then counts 3.
            int wine = s.Do("6", "4");
            int added = s.Do("5");
            s.Do("Ok", "back", "back", "back");
            // After Ok, three backs return to the states list, and the second state lists its own
            // wine.
            int foreign = s.Do("5");
            int cart = s.Do("1");
            var run = s.Run();

            Assert.Contains("[4] row: Vini Bianchi\n[5] row: Vini Rossi\n[6] row: Bollicine\n", run.After(categories));
            Assert.Contains("[4] row: Vini Italiani\n[5] row: Francia\n", run.After(states));
            Assert.Contains("[4] row: Campania\n[5] row: Sicilia\n", run.After(regions));
            Assert.Contains("[6] row: Falanghina del Sannio\n[7] row: Greco di Tufo\n", run.After(wines));
            Assert.EndsWith("[6] row: Greco di Tufo\n", run.After(search));
            Assert.Contains("[3] button -\n2\n[4] button +\nTotale: € \n30.00\n", run.After(wine));
            Assert.Contains("Greco di Tufo è stato aggiunto al carrello!", run.After(added));
            Assert.Contains("[1] toolbar carrello3\n", run.After(added));
            Assert.EndsWith("[6] row: Chablis\n", run.After(foreign));
            Assert.Contains("[2] row: Spaghetti alle vongole | 9.00 € | 1\n", run.After(cart));
            Assert.Contains("[6] row: Greco di Tufo | 30.00 € | 2\n", run.After(cart));
        }

        [Fact]
        public void CartChangesQuantitiesOnTheServerAndRemovesLinesAfterAsking()
        {
            var s = new Script();
            s.ChooseStore(1);
            s.AddDish(5, 6, 1);
            s.AddDish(6, 6, 2);
            // Adds a wine through the four wine menus, Falanghina at 12.00, so the cart holds 9.00
            // + 24.00 + 12.00 = 45.00 over four items.
            s.Do("4", "4", "4", "4", "6", "5", "Ok", "back", "back", "back", "back");
            int cart = s.Do("1");
            // Plus on the first line makes it 18.00, with five items and 54.00 in all. Minus goes
            // back to 45.00, and minus again at quantity 1 changes nothing and raises no alert.
            int more = s.Do("4");
            int fewer = s.Do("Ok", "3");
            int floor = s.Do("Ok", "3");
            // Removing a line asks first: No keeps the line, and Si drops the 24.00 line, leaving
            // 21.00 over two items.
            int kept = s.Do("9", "No");
            int removed = s.Do("9", "Si");
            int order = s.Do("Ok", "10");
            var run = s.Run();

            Assert.Contains("Totale parziale (4 articoli): 45.00 €\n[2] row: Spaghetti alle vongole | 9.00 € | 1\n", run.After(cart));
            Assert.Contains("[6] row: Frittura di paranza | 24.00 € | 2\n", run.After(cart));
            Assert.Contains("[10] row: Falanghina del Sannio | 12.00 € | 1\n", run.After(cart));
            Assert.Contains("Totale parziale (5 articoli): 54.00 €\n[2] row: Spaghetti alle vongole | 18.00 € | 2\n", run.After(more));
            Assert.Contains("Quantità aggiornata", run.After(more));
            Assert.Contains("Totale parziale (4 articoli): 45.00 €", run.After(fewer));
            Assert.DoesNotContain("-- alert", run.After(floor));
            Assert.Contains("Totale parziale (4 articoli): 45.00 €", run.After(floor));
            Assert.Contains("[6] row: Frittura di paranza", run.After(kept));
            Assert.Contains("Totale parziale (2 articoli): 21.00 €\n", run.After(removed));
            Assert.DoesNotContain("Frittura", run.After(removed));
            Assert.StartsWith("== Login ==", run.After(order));

            var empty = new Script();
            empty.ChooseStore(1);
            // A fresh script with nothing added: going on from the cart gives the empty-cart
            // alert.
            int nothing = empty.Do("1", "2");
            Assert.Contains("Il carrello è vuoto!", empty.Run().After(nothing));
        }
    }
}
