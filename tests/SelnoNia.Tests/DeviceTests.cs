/*
 * Builds pages directly on StandInPlatform's UI thread and drives them through their controls and
 * events rather than through a screen script. It checks today's dishes, the payment and Facebook
 * web views, the cached remote image, the saved settings, pages meeting a server address that
 * fails, lists laid out twice, adding to the cart, reopening an order and the profile page. With
 * points App.SitoWeb at another server for one piece of work, Alerts collects the alert texts a
 * single page raises, and Click presses a named button. Tests share App's static selections and
 * the saved settings, so each test sets the ones it reads before using them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SelnoNia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace SelnoNia.Tests
{
    /// <summary>
    /// What no screen opens, made on the stand-in platform in this process: the pages a caller may
    /// create, the remote image control, the saved settings, and the pages meeting a server that is
    /// gone or a layout done twice, which the shop's server and the screen never do on their own.
    /// One class, so they run one at a time.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// A server address where requests fail; the profile test expects Connection refused from
        /// it.
        /// </summary>
        const string NoServer = "http://127.0.0.1:1/app/";

        /// <summary>
        /// The settings text saved in StandInPlatform's home folder, read fresh on each use.
        /// </summary>
        static string Settings => Phone.Settings(StandInPlatform.Home);

        /// <summary>Runs the work with the app pointed at that server, then back at the shop's.</summary>
        static void With(string server, Action work)
        {
            // The finally block puts the shop's server back even when the work throws, so a failed
            // assertion cannot leave later tests pointed at the other address.
            string shop = App.SitoWeb;
            App.SitoWeb = server;
            try
            {
                work();
            }
            finally
            {
                App.SitoWeb = shop;
            }
        }

        /// <summary>
        /// Raises the button's click through IButtonController, as a tap would, on the UI thread.
        /// </summary>
        static void Click(Page page, string button) =>
            StandInPlatform.OnUiThread(() => ((IButtonController)page.FindByName<Button>(button)).SendClicked());

        static List<string> Alerts(Page page)
        {
            var alerts = new List<string>();
            StandInPlatform.OnUiThread(() =>
            {
                // The subscription is keyed by the list itself and filtered to this page, because
                // every page sends its alerts under the same message name.
                MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (sender, args) =>
                {
                    if (sender == page)
                        alerts.Add(args.Message);
                });
                // A Xamarin.Forms page holds its alerts until it is platform-enabled. Enabling it
                // only after subscribing delivers any alert already raised, such as one from its
                // constructor, and lets later alerts through at once.
                page.IsPlatformEnabled = true;
            });
            return alerts;
        }

        [Fact]
        public void TodaysDishesLoadAndOpenTheirPage()
        {
            string today = DateTime.Now.DayOfWeek.ToString();
            // The expected titles are the data file's dishes whose Giorno equals the English day
            // name from DayOfWeek, in file order. The dishes[0] step below needs at least one dish
            // for today.
            var expected = JsonNode.Parse(File.ReadAllText(Path.Combine(Phone.Root, "stubs", "server", "data.json")))["Piatti"].AsArray()
                .Where(p => (string)p["Giorno"] == today).Select(p => (string)p["Item"]["Titolo_Piatto"]).ToList();
            var nav = StandInPlatform.OnUiThread(() => new NavigationPage(new Piatti()));
            var list = StandInPlatform.OnUiThread(() => nav.CurrentPage.FindByName<ListView>("listView"));

            // Appearing starts the load, and the wait on ItemsSource is what shows that the load
            // has finished.
            StandInPlatform.OnUiThread(() => nav.CurrentPage.SendAppearing());
            StandInPlatform.WaitFor(() => list.ItemsSource != null);

            var dishes = StandInPlatform.OnUiThread(() => list.ItemsSource.Cast<ItemPiatto>().ToList());
            Assert.Equal(expected, dishes.Select(d => d.Titolo_Piatto));
            // Selecting a row pushes the dish page, whose web view shows the dish description as
            // HTML.
            StandInPlatform.OnUiThread(() => list.SelectedItem = dishes[0]);
            var page = StandInPlatform.OnUiThread(() => nav.CurrentPage);
            Assert.IsType<DettaglioPiatto>(page);
            var html = StandInPlatform.OnUiThread(() => (HtmlWebViewSource)page.FindByName<WebView>("Descrizione").Source);
            Assert.Equal(dishes[0].Descrizione_Piatto, html.Html);
        }

        [Fact]
        public void PaymentPageStaysUnpaidUntilItsWebViewReachesSuccessOrCancel()
        {
            // Creates a cart with one item on the server and saves it as the device's cart, so
            // both payment pages below have a real cart to pay or leave alone.
            string code = ShopServer.CartCode(ShopServer.Post("crea_carrello.php", "Id_Struttura=1"));
            ShopServer.Post("insert_carrello.php", "Codice_Carrello=" + code + "&Tipo_Prodotto=1&Id_Prodotto= 101&Prodotto=Insalata di mare&Quantita=1&Peso=0.20&Costo=6.50");
            StandInPlatform.OnUiThread(() => new Impostazioni { CodiceCarrello = code, Carrello_Items = 1, Id_Struttura = 1 }.Save());
            App.PayPalOk = false;

            var cancelled = StandInPlatform.OnUiThread(() => new myPaypalPage());
            var cancelAlerts = Alerts(cancelled);
            var web = StandInPlatform.OnUiThread(() => cancelled.FindByName<WebView>("wvPaypal"));
            Assert.Contains("www.paypal.com", StandInPlatform.OnUiThread(() => ((UrlWebViewSource)web.Source).Url));
            // Navigating to the cancel address raises one alert and leaves the flag false and the
            // server's cart count at 1.
            StandInPlatform.OnUiThread(() => ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "http://cancel/")));
            Assert.Equal(new[] { "Pagamento annullato" }, cancelAlerts);
            Assert.False(App.PayPalOk);
            Assert.Equal("1", ShopServer.Post("controlla_carrello.php", "Codice_Carrello=" + code));

            var paid = StandInPlatform.OnUiThread(() => new myPaypalPage());
            var paidAlerts = Alerts(paid);
            web = StandInPlatform.OnUiThread(() => paid.FindByName<WebView>("wvPaypal"));
            // The success address instead sets the flag, empties the cart on the server and clears
            // the saved cart code and count.
            StandInPlatform.OnUiThread(() => ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "http://success/")));
            Assert.StartsWith("Pagamento riuscito.", Assert.Single(paidAlerts));
            Assert.True(App.PayPalOk);
            Assert.Equal("0", ShopServer.Post("controlla_carrello.php", "Codice_Carrello=" + code));
            Assert.Contains("\"CodiceCarrello\":\"\",\"Carrello_Items\":0", Settings);
        }

        [Fact]
        public void FacebookRedirectWithAnErrorFillsTheErrorFields()
        {
            var page = StandInPlatform.OnUiThread(() => new FacebookLogin());
            var web = StandInPlatform.OnUiThread(() => page.FindByName<WebView>("FB_Login"));

            // The redirect carries an error in its query. The page splits it into its three
            // fields, turning plus signs into spaces, and sets no access token.
            StandInPlatform.OnUiThread(() => ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, null,
                "https://www.facebook.com/connect/login_success.html?error=access_denied&error_reason=user_denied&error_description=Permissions+error",
                WebNavigationResult.Success)));

            Assert.Equal("access_denied", page.error);
            Assert.Equal("user_denied", page.error_reason);
            Assert.Equal("Permissions error", page.error_description);
            Assert.Null(page.access_token);
        }

        [Fact]
        public void RemoteImageIsDownloadedOnceThenReadFromTheCache()
        {
            // The cache file is named after the last part of Destination and sits in the home
            // folder.
            string cache = Path.Combine(StandInPlatform.Home, "alici.jpg");
            string remote = App.Upload + "menufisso/alici.jpg";

            var first = StandInPlatform.OnUiThread(() => new CustomImage { Destination = "menufisso/alici.jpg", CustomSource = remote });
            StandInPlatform.WaitFor(() => !first.IsDownloading);
            Assert.Equal(cache, ((FileImageSource)first.Source).File);
            Assert.True(File.Exists(cache));

            var second = StandInPlatform.OnUiThread(() => new CustomImage { Destination = "menufisso/alici.jpg", CustomSource = remote });
            // The second image finds the cached file, so it is not downloading even right after it
            // is created.
            Assert.False(second.IsDownloading);
            Assert.Equal(cache, ((FileImageSource)second.Source).File);

            // A plain local file name is used as it is, and an empty source falls back to
            // placeholder.png.
            var local = StandInPlatform.OnUiThread(() => new CustomImage { CustomSource = "logo_top1.png" });
            Assert.Equal("logo_top1.png", ((FileImageSource)local.Source).File);
            var none = StandInPlatform.OnUiThread(() => new CustomImage { CustomSource = "" });
            Assert.Equal("placeholder.png", ((FileImageSource)none.Source).File);
        }

        [Fact]
        public void SettingsAreLoadedBackAndResetToDefaults()
        {
            StandInPlatform.OnUiThread(() => new Impostazioni { UserName = "anna@example.com", Password = "segreta", Id_Utente = 7, CodiceCarrello = "ABC", Carrello_Items = 3, Id_Struttura = 2 }.Save());
            var loaded = StandInPlatform.OnUiThread(() => { var i = new Impostazioni(); i.Load(); return i; });
            // Every value comes back except the password, which loads as empty and is not in the
            // settings text.
            Assert.Equal(("anna@example.com", "", 7, "ABC", 3, 2), (loaded.UserName, loaded.Password, loaded.Id_Utente, loaded.CodiceCarrello, loaded.Carrello_Items, loaded.Id_Struttura));
            Assert.DoesNotContain("segreta", Settings);

            // Reset2Default clears the instance it is called on as well as the saved values.
            StandInPlatform.OnUiThread(() => loaded.Reset2Default());
            var reset = StandInPlatform.OnUiThread(() => { var i = new Impostazioni(); i.Load(); return i; });
            Assert.Equal(("", "", 0, "", 0, 0), (reset.UserName, reset.Password, reset.Id_Utente, reset.CodiceCarrello, reset.Carrello_Items, reset.Id_Struttura));
            Assert.Equal(("", "", 0, "", 0, 0), (loaded.UserName, loaded.Password, loaded.Id_Utente, loaded.CodiceCarrello, loaded.Carrello_Items, loaded.Id_Struttura));
        }

        [Fact]
        public void PagesThatCannotReachTheServerSaySoFromTheUiThreadAndStopLoading()
        {
            // Set before any page is built, for the pages that load by App's selected category.
            App.selectedItemCategoriaMF = new Item_CategorieMF { Id_Categoria = 2, Descrizione_Categoria = "Primi Piatti" };
            App.selectedItemCategoriaCA = new Item_CategorieCA { Id_Categoria = 1 };
            With(NoServer, () =>
            {
                foreach (var make in new Func<ContentPage>[] { () => new MenuFisso(), () => new Piatti(), () => new StatoCA(), () => new RegioneCA(),
                    () => new CategorieCA(), () => new CategorieMF(), () => new CategorieMFNew(), () => new Carrello() })
                {
                    var page = StandInPlatform.OnUiThread(make);
                    var alerts = Alerts(page);
                    // Some pages may have no Loading indicator; the null-conditional check in the
                    // wait below treats a missing one as stopped.
                    var loading = StandInPlatform.OnUiThread(() => page.FindByName<ActivityIndicator>("Loading"));
                    // The page is laid out at phone size and then shown, so it starts its load
                    // against the failing address.
                    StandInPlatform.OnUiThread(() => { page.Layout(new Rectangle(0, 0, 360, 640)); page.SendAppearing(); });
                    StandInPlatform.WaitFor(() => alerts.Count > 0 && loading?.IsRunning != true);
                    // Each page raises exactly one alert, and that alert carries the error text.
                    Assert.Contains("Unexpected character", Assert.Single(alerts));
                }
            });
        }

        [Fact]
        public void ListsLaidOutAgainShowEachRowOnce()
        {
            StandInPlatform.OnUiThread(() => new Impostazioni { Id_Struttura = 1 }.Save());
            // The row counts match the lists other tests show: three wine categories, four dish
            // categories and two offers.
            foreach (var (make, rows) in new (Func<ContentPage>, int)[] { (() => new CategorieCA(), 3), (() => new CategorieMF(), 4), (() => new OfferteNews(), 2) })
            {
                var page = StandInPlatform.OnUiThread(make);
                var loading = StandInPlatform.OnUiThread(() => page.FindByName<ActivityIndicator>("Loading"));
                foreach (var size in new[] { new Rectangle(0, 0, 360, 640), new Rectangle(0, 0, 640, 360) })
                {
                    // The same page is laid out in portrait and then in landscape, waiting after
                    // each layout for its load to stop. It must still show each row once, not
                    // twice.
                    StandInPlatform.OnUiThread(() => { page.IsPlatformEnabled = true; page.Layout(size); });
                    StandInPlatform.WaitFor(() => !loading.IsRunning);
                }
                Assert.Equal(rows, StandInPlatform.OnUiThread(() => page.FindByName<ListView>("listView").ItemsSource.Cast<object>().Count()));
            }
        }

        [Fact]
        public void DishesAndWinesCountInTheCartOnlyOnceTheServerHasThem()
        {
            // Sets the selections the detail pages add from. The dish name holds an ampersand,
            // which the final check needs to see reach the server whole.
            App.selectedItemMF = new ItemMF { Id_MenuFisso = "401", Titolo_MenuFisso = "Patate & cipolle", CostoPorzione_MenuFisso = 3.5, PesoPorzione_MenuFisso = 0.25, Descrizione_UnitaMisura = "Kg" };
            App.selectedItemCA = new ItemCA { Id_Cantina = 1, Titolo = "Falanghina del Sannio", Costo = 12 };
            // Builds the page, starts listening and presses its Carrello button; the returned list
            // gathers the alerts that follow.
            List<string> Add(Func<ContentPage> make)
            {
                var page = StandInPlatform.OnUiThread(make);
                var alerts = Alerts(page);
                Click(page, "Carrello");
                return alerts;
            }
            foreach (var make in new Func<ContentPage>[] { () => new DettaglioMF(), () => new DettaglioCA() })
            {
                // No cart could be made, then a cart the server no longer has: nothing was added.
                StandInPlatform.OnUiThread(() => new Impostazioni { Id_Struttura = 1 }.Save());
                // With the failing address no cart can be made: one alert, and the settings keep
                // an empty code and zero items.
                With(NoServer, () => Assert.Single(Add(make)));
                Assert.Contains("\"CodiceCarrello\":\"\",\"Carrello_Items\":0", Settings);
                StandInPlatform.OnUiThread(() => new Impostazioni { Id_Struttura = 1, CodiceCarrello = "SCADUTO" }.Save());
                // SCADUTO is a code the server doesn't hold. The add fails with an alert starting
                // with Unexpected character, and the item count stays 0.
                Assert.StartsWith("Unexpected character", Assert.Single(Add(make)));
                Assert.Contains("\"Carrello_Items\":0", Settings);
            }

            // A name with an ampersand reaches the server whole.
            StandInPlatform.OnUiThread(() => new Impostazioni { Id_Struttura = 1 }.Save());
            Assert.Equal("Patate & cipolle è stato aggiunto al carrello!", Assert.Single(Add(() => new DettaglioMF())));
            Assert.Contains("\"Carrello_Items\":1", Settings);
            // The server's cart line keeps the full name, ampersand included, with quantity 1.
            Assert.Contains("\"Prodotto\":\"Patate & cipolle\",\"Quantita\":\"1\"", ShopServer.Post("list_carrello.php", "Codice_Carrello=" + ShopServer.CartCode(Settings)));
        }

        [Fact]
        public void OrderOpenedAgainKeepsItsImageAddress()
        {
            App.selectedOrdine = new ItemOrdine { Testata = new ItemTestata { Totale = "6.50 €" }, Dettaglio = new List<ItemDettaglio> { new ItemDettaglio { Immagine = "menufisso/alici.jpg" } } };
            StandInPlatform.OnUiThread(() => new DettaglioOrdine());
            StandInPlatform.OnUiThread(() => new DettaglioOrdine());
            // Opening the page turns the relative image path on the shared order into a full
            // address. The second opening must not prefix it again, so exactly one App.Upload
            // prefix remains.
            Assert.Equal(App.Upload + "menufisso/alici.jpg", App.selectedOrdine.Dettaglio[0].Immagine);
        }

        [Fact]
        public void ProfileOpensWithoutWaitingOnTheServerAndStaysOpenWhenTheUpdateFails()
        {
            // Port 0 lets the system pick a free port. The listener is never asked to accept, so a
            // request sent to it waits with no reply.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // Task.Run is there so the wait can time out: building the profile must finish
                // within ten seconds while its server never answers.
                With("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/app/", () =>
                    Assert.True(Task.Run(() => StandInPlatform.OnUiThread(() => new Profilo())).Wait(TimeSpan.FromSeconds(10)), "the profile page waited on the server"));
            }
            finally
            {
                silent.Stop();
            }

            StandInPlatform.OnUiThread(() => new Impostazioni { Id_Utente = 2 }.Save());
            var profile = StandInPlatform.OnUiThread(() => new Profilo());
            var nav = StandInPlatform.OnUiThread(() => new NavigationPage(new ContentPage()));
            StandInPlatform.OnUiThread(() => nav.PushAsync(profile));
            // The update button turns enabled once the profile of user 2 has loaded.
            StandInPlatform.WaitFor(() => profile.FindByName<Button>("Aggiorna").IsEnabled);
            Assert.Equal("Giulia", StandInPlatform.OnUiThread(() => profile.FindByName<Entry>("Nome").Text));
            var alerts = Alerts(profile);
            // Copying the password into the repeat field lets the form checks pass, so the click
            // reaches the failing server.
            StandInPlatform.OnUiThread(() => profile.FindByName<Entry>("Password1").Text = profile.FindByName<Entry>("Password").Text);
            With(NoServer, () => Click(profile, "Aggiorna"));
            Assert.Contains("Connection refused", Assert.Single(alerts));
            Assert.Same(profile, StandInPlatform.OnUiThread(() => nav.CurrentPage));
        }
    }
}
