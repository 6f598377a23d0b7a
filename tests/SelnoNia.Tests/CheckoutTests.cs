/*
 * Takes a cart through checkout with Script: each Do sends inputs and returns an index, and once
 * Run has played the script, the screen at that index is checked. The tests cover login errors and
 * the phone confirmation, the registration form field by field, the choice of pickup or delivery
 * with its minimum and served postal codes, and whole pickup and delivery orders. ShopServer.Post
 * reads the server and Phone.Settings reads the saved settings, to check what an order leaves
 * behind.
 */
using System;
using System.Globalization;
using Xunit;

namespace SelnoNia.Tests
{
    /// <summary>From the cart to the order: login, registration, pickup or delivery.</summary>
    public class CheckoutTests
    {
        /// <summary>
        /// Formats a date in year-month-day form with the invariant culture, so the local calendar
        /// and digits don't change it. The same text is typed into the date entry and compared with
        /// the server's order.
        /// </summary>
        static string Day(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        [Fact]
        public void LoginChecksItsFieldsConfirmsThePhoneAndFollowsTheStore()
        {
            var user = ShopServer.NewUser();
            var s = new Script();
            s.ChooseStore(1);
            s.AddDish(5, 6, 1);
            s.Checkout(1);
            int empty = s.Do("3");
            // Each later step starts with Ok to dismiss the previous alert. Inputs like "1 ..."
            // and "2 ..." fill the numbered entries, and "3" submits.
            int wrong = s.Do("Ok", "1 " + user.Email, "2 sbagliata", "3");
            // The offline and online inputs switch the connection. The same login first fails with
            // the no-connection alert, then, back online and with the right password, reaches the
            // phone check, and Si leads to the pickup-or-delivery page.
            int offline = s.Do("Ok", "offline", "3");
            int phone = s.Do("Ok", "online", "2 " + user.Password, "3");
            int both = s.Do("Si");
            var run = s.Run();

            Assert.Contains("Inserire Email e Password", run.After(empty));
            Assert.Contains("Email e/o Password errati!", run.After(wrong));
            Assert.Contains("Connessione assente", run.After(offline));
            Assert.Contains("-- alert: Conferma Telefono --\n  Il tuo telefono é: 3400000000\n  answer: Si | No\n", run.After(phone));
            Assert.StartsWith("== RitiroConsegna ==", run.After(both));

            var delivery = ShopServer.NewUser();
            s = new Script();
            s.ChooseStore(3);
            s.AddDish(5, 6, 1);
            s.Checkout(1);
            s.LogIn(delivery.Email, delivery.Password);
            // Saying No to the shown phone opens a box to type a new one. Submitting it saves the
            // number on the server, and the next screen carries the 25€ delivery minimum message,
            // since one dish at 9.00 is below it.
            int ask = s.Do("No");
            int minimum = s.Do("1 3479998888", "2");
            run = s.Run();
            Assert.Contains("Il tuo telefono è:", run.After(ask));
            Assert.Contains("Per la consegna a domicilio l'ordine deve essere di almeno 25€", run.After(minimum));
            Assert.Equal("3479998888", ShopServer.Post("get_telefono.php", "Id_Utente=" + delivery.Id));

            // The phone is said to be wrong, then the box is cancelled: the phone stays.
            var pickup = ShopServer.NewUser();
            s = new Script();
            s.ChooseStore(2);
            s.AddDish(5, 6, 1);
            s.Checkout(1);
            s.LogIn(pickup.Email, pickup.Password);
            // Store 2 offers only pickup, as OrderingTests shows, so cancelling the box with 3
            // leads straight to SedeOra.
            int sede = s.Do("No", "3");
            Assert.StartsWith("== SedeOra ==", s.Run().After(sede));
            Assert.Equal(pickup.Phone, ShopServer.Post("get_telefono.php", "Id_Utente=" + pickup.Id));
        }

        [Fact]
        public void RegistrationChecksEachFieldAndTheTakenEmailThenLogsIn()
        {
            // A fresh random email each run, so the final registration is not refused as already
            // taken.
            string email = "r" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            var s = new Script();
            s.ChooseStore(1);
            s.AddDish(5, 6, 1);
            s.Checkout(1);
            int form = s.Do("4");
            // Each step dismisses the last alert with Ok, fills one more numbered field and
            // presses 10 to submit. Every missing-field check therefore fires in form order: name,
            // surname, email, phone, password, repeated password.
            int noName = s.Do("10");
            int noSurname = s.Do("Ok", "1 Paola", "10");
            int noEmail = s.Do("Ok", "2 Neri", "10");
            int noPhone = s.Do("Ok", "3 mario.rossi@example.com", "10");
            int noPassword = s.Do("Ok", "4 3401234567", "10");
            int noRepeat = s.Do("Ok", "5 pw1", "10");
            // The repeat field is overwritten, first with pw2 so the two passwords differ, then
            // with pw1 so they match, which moves the failure on to the privacy check.
            int differ = s.Do("Ok", "6 pw2", "10");
            int privacy = s.Do("Ok", "6 pw1", "10");
            int text = s.Do("Ok", "8");
            // Input 8 opens the privacy text and back returns. Input 7 accepts the privacy, so the
            // submit passes the form checks, and the server refuses the email typed in the third
            // field as already registered.
            int taken = s.Do("back", "7", "10");
            // Replacing only the email with the fresh one lets the same form succeed. The new
            // account then logs in with pw1 and is asked to confirm the phone typed in the fourth
            // field.
            int done = s.Do("Ok", "3 " + email, "10");
            int login = s.Do("Ok");
            int phone = s.LogIn(email, "pw1");
            var run = s.Run();

            Assert.StartsWith("== Registrazione ==", run.After(form));
            Assert.Contains("Inserire il nome!", run.After(noName));
            Assert.Contains("Inserire il cognome!", run.After(noSurname));
            Assert.Contains("Inserire l'email!", run.After(noEmail));
            Assert.Contains("Inserire il telefono!", run.After(noPhone));
            Assert.Contains("Inserire la Password!", run.After(noPassword));
            Assert.Contains("Inserire la Password in Ripeti Password!", run.After(noRepeat));
            Assert.Contains("Le Password non coincidono!", run.After(differ));
            Assert.Contains("Devi accettare la privacy!", run.After(privacy));
            Assert.Contains("== Privacy ==\nweb: http://www.shop.example/privacy-cookie/", run.After(text));
            Assert.Contains("Utente già registrato!", run.After(taken));
            Assert.Contains("Registrazione avvenuta con successo!", run.After(done));
            Assert.StartsWith("== Login ==", run.After(login));
            Assert.Contains("Il tuo telefono é: 3401234567", run.After(phone));
        }

        [Fact]
        public void PickupOrDeliveryFollowsTheMinimumAndTheServedCaps()
        {
            var user = ShopServer.NewUser();
            var s = new Script();
            s.ChooseStore(1);
            s.AddDish(5, 6, 1);
            s.Checkout(1);
            s.LogIn(user.Email, user.Password);
            // One portion at 9.00 is under the 25€ delivery minimum, so the postal code entry and
            // the delivery button are shown disabled.
            int under = s.Do("Si");
            s.Do("back", "back", "back");
            // Two more portions make three at 9.00, 27.00 in all, which clears the minimum. The
            // new checkout logs in again before the page returns with both controls enabled.
            s.AddDish(5, 6, 2);
            s.Checkout(2);
            int enough = s.Do("2 " + user.Password, "3", "Si");
            int noCap = s.Do("3");
            // The delivery button checks the postal code three times: empty, then a code the store
            // doesn't serve, then one it serves, which opens SedeOra2.
            int unserved = s.Do("OK", "2 99999", "3");
            int delivery = s.Do("Ok", "2 80121", "3");
            // Going back and choosing pickup opens SedeOra instead. The fourth control shows the
            // delivery conditions, and their Chiudi button returns to the choice page.
            int pickup = s.Do("back", "1");
            int conditions = s.Do("back", "4");
            int closed = s.Do("1");
            var run = s.Run();

            Assert.Contains("[2] entry Inserisci il tuo CAP:  (disabled)\n[3] button Consegna a domicilio (disabled)\n", run.After(under));
            Assert.Contains("[2] entry Inserisci il tuo CAP: \n[3] button Consegna a domicilio\n", run.After(enough));
            Assert.Contains("Inserire il proprio CAP!", run.After(noCap));
            Assert.Contains("Questo punto vendita non consegna in questa zona!", run.After(unserved));
            Assert.StartsWith("== SedeOra2 ==", run.After(delivery));
            Assert.StartsWith("== SedeOra ==", run.After(pickup));
            Assert.Contains("== CondizioniConsegna ==\n[1] button Chiudi\nweb: PARTENZE & ACCETTAZIONI ORDINI", run.After(conditions));
            Assert.StartsWith("== RitiroConsegna ==", run.After(closed));
        }

        [Fact]
        public void PickupChecksDateAndHoursThenOrdersAndForgetsTheCart()
        {
            var user = ShopServer.NewUser();
            var today = DateTime.Now.Date;
            // The date is tomorrow, or the day after when tomorrow is a Sunday. For example, on a
            // Saturday tomorrow is Sunday, so weekday becomes Monday, two days on.
            var weekday = today.AddDays(today.AddDays(1).DayOfWeek == DayOfWeek.Sunday ? 2 : 1);
            var sunday = today.AddDays(1);
            while (sunday.DayOfWeek != DayOfWeek.Sunday)
                sunday = sunday.AddDays(1);
            string home = Phone.NewHome();
            var s = new Script();
            s.ChooseStore(1);
            s.AddDish(5, 6, 1);
            s.Checkout(1);
            s.LogIn(user.Email, user.Password);
            int page = s.Do("Si", "1");
            int branch = s.Do("1 2");
            // The date goes in entry 3 and the time in entry 5, and 7 submits. Yesterday is
            // refused as a wrong date, and today at the current minute is refused as too soon.
            int past = s.Do("3 " + Day(today.AddDays(-1)), "7");
            int soon = s.Do("Ok", "3 " + Day(today), "5 " + DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture), "7");
            // On Sunday the only pickup hours shown are 8:30 - 13:00, so 17:00 is refused. On the
            // weekday 14:00 is refused too, while 17:30 on the same day places the order.
            int onSunday = s.Do("Ok", "3 " + Day(sunday), "5 17:00", "7");
            int closed = s.Do("Ok", "3 " + Day(weekday), "5 14:00", "7");
            int done = s.Do("Ok", "5 17:30", "7");
            int back = s.Do("Ok");
            var run = s.Run(home);

            Assert.Contains("[1] picker: Bramemex Napoli Centro (Bramemex Napoli Centro | Napoli Centro - Via Toledo | Napoli Vomero - Piazza Vanvitelli)", run.After(page));
            Assert.Contains("Totale (1 articoli): 9.00 € CIRCA\n", run.After(page));
            Assert.Contains("Cliente: Anna Verdi\nrecapito: 3400000000\n", run.After(page));
            Assert.Contains("Punto di ritiro selezionato\nNapoli Vomero - Piazza Vanvitelli\n", run.After(branch));
            Assert.Contains("Data Errata!", run.After(past));
            Assert.Contains("orario troppo imminente", run.After(soon));
            Assert.Contains("Orari di ritiro: 8:30 - 13:00\n", run.After(onSunday));
            Assert.Contains("Il negozio è chiuso nelle ore da te selezionate.", run.After(onSunday));
            Assert.Contains("Il negozio è chiuso nelle ore da te selezionate.", run.After(closed));
            Assert.Contains("Ordine effettuato!", run.After(done));
            Assert.StartsWith("== Home ==", run.After(back));

            // After the order, the saved settings hold an empty cart code and a count of zero, and
            // they do not hold the password.
            Assert.Contains("\"CodiceCarrello\":\"\",\"Carrello_Items\":0", Phone.Settings(home));
            Assert.DoesNotContain(user.Password, Phone.Settings(home));
            string orders = ShopServer.Post("list_ordini_cliente.php", "Id_Cliente=" + user.Id);
            // The server's order keeps the chosen weekday and 17:30 as 17:30:00. TipoRC is 1 for
            // this pickup and 2 for the delivery order below.
            Assert.Contains("\"Data_Ritiro\":\"" + Day(weekday) + "\",\"Ora_Ritiro\":\"17:30:00\"", orders);
            Assert.Contains("\"TipoRC\":1", orders);
        }

        [Fact]
        public void DeliveryNeedsTheAddressShowsTheChargeThenOrdersAndForgetsTheCart()
        {
            var user = ShopServer.NewUser();
            string home = Phone.NewHome();
            var s = new Script();
            s.ChooseStore(3);
            // Store 3 with three portions at 9.00: 27.00 of goods plus a 3.00 delivery charge
            // gives the 30.00 total checked below.
            s.AddDish(5, 6, 3);
            s.Checkout(1);
            s.LogIn(user.Email, user.Password);
            int page = s.Do("Si");
            int noAddress = s.Do("7");
            // Submitting with no street fails. Entry 1 then takes the street, entry 2 the town and
            // entry 5 a note, before 7 submits again.
            int done = s.Do("Ok", "1 Via Roma 1", "2 Salerno", "5 Citofono Verdi", "7");
            int back = s.Do("Ok");
            var run = s.Run(home);

            Assert.Contains("Totale (3 articoli): 27.00 € CIRCA\nConsegna a domicilio: 3.00 €\nTotale complessivo: 30.00 €\n", run.After(page));
            Assert.Contains("Inserire l'indirizzo di consegna!", run.After(noAddress));
            Assert.Contains("Ordine Effettuato!", run.After(done));
            Assert.StartsWith("== Home ==", run.After(back));

            Assert.Contains("\"CodiceCarrello\":\"\",\"Carrello_Items\":0", Phone.Settings(home));
            Assert.Contains("\"TipoRC\":2", ShopServer.Post("list_ordini_cliente.php", "Id_Cliente=" + user.Id));
        }
    }
}
