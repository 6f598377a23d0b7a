using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using SelnoNia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace SelnoNia.Tests
{
    /// <summary>
    /// What no screen opens, made on the stand-in platform in this process: the pages a caller may
    /// create, the remote image control, and the saved settings. One class, so they run one at a time.
    /// </summary>
    public class DeviceTests
    {
        static string Settings => Phone.Settings(StandInPlatform.Home);

        static List<string> Alerts(Page page)
        {
            var alerts = new List<string>();
            StandInPlatform.OnUiThread(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (sender, args) =>
                {
                    if (sender == page)
                        alerts.Add(args.Message);
                });
                page.IsPlatformEnabled = true;
            });
            return alerts;
        }

        [Fact]
        public void TodaysDishesLoadAndOpenTheirPage()
        {
            string today = DateTime.Now.DayOfWeek.ToString();
            var expected = JsonNode.Parse(File.ReadAllText(Path.Combine(Phone.Root, "stubs", "server", "data.json")))["Piatti"].AsArray()
                .Where(p => (string)p["Giorno"] == today).Select(p => (string)p["Item"]["Titolo_Piatto"]).ToList();
            var nav = StandInPlatform.OnUiThread(() => new NavigationPage(new Piatti()));
            var list = StandInPlatform.OnUiThread(() => nav.CurrentPage.FindByName<ListView>("listView"));

            StandInPlatform.OnUiThread(() => nav.CurrentPage.SendAppearing());
            StandInPlatform.WaitFor(() => list.ItemsSource != null);

            var dishes = StandInPlatform.OnUiThread(() => list.ItemsSource.Cast<ItemPiatto>().ToList());
            Assert.Equal(expected, dishes.Select(d => d.Titolo_Piatto));
            StandInPlatform.OnUiThread(() => list.SelectedItem = dishes[0]);
            var page = StandInPlatform.OnUiThread(() => nav.CurrentPage);
            Assert.IsType<DettaglioPiatto>(page);
            var html = StandInPlatform.OnUiThread(() => (HtmlWebViewSource)page.FindByName<WebView>("Descrizione").Source);
            Assert.Equal(dishes[0].Descrizione_Piatto, html.Html);
        }

        [Fact]
        public void PaymentPageStaysUnpaidUntilItsWebViewReachesSuccessOrCancel()
        {
            string code = ShopServer.CartCode(ShopServer.Post("crea_carrello.php", "Id_Struttura=1"));
            ShopServer.Post("insert_carrello.php", "Codice_Carrello=" + code + "&Tipo_Prodotto=1&Id_Prodotto= 101&Prodotto=Insalata di mare&Quantita=1&Peso=0.20&Costo=6.50");
            StandInPlatform.OnUiThread(() => new Impostazioni { CodiceCarrello = code, Carrello_Items = 1, Id_Struttura = 1 }.Save());
            App.PayPalOk = false;

            var cancelled = StandInPlatform.OnUiThread(() => new myPaypalPage());
            var cancelAlerts = Alerts(cancelled);
            var web = StandInPlatform.OnUiThread(() => cancelled.FindByName<WebView>("wvPaypal"));
            Assert.Contains("www.paypal.com", StandInPlatform.OnUiThread(() => ((UrlWebViewSource)web.Source).Url));
            StandInPlatform.OnUiThread(() => ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "http://cancel/")));
            Assert.Equal(new[] { "Pagamento annullato" }, cancelAlerts);
            Assert.False(App.PayPalOk);
            Assert.Equal("1", ShopServer.Post("controlla_carrello.php", "Codice_Carrello=" + code));

            var paid = StandInPlatform.OnUiThread(() => new myPaypalPage());
            var paidAlerts = Alerts(paid);
            web = StandInPlatform.OnUiThread(() => paid.FindByName<WebView>("wvPaypal"));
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
            string cache = Path.Combine(StandInPlatform.Home, "alici.jpg");
            string remote = App.Upload + "menufisso/alici.jpg";

            var first = StandInPlatform.OnUiThread(() => new CustomImage { Destination = "menufisso/alici.jpg", CustomSource = remote });
            StandInPlatform.WaitFor(() => !first.IsDownloading);
            Assert.Equal(cache, ((FileImageSource)first.Source).File);
            Assert.True(File.Exists(cache));

            var second = StandInPlatform.OnUiThread(() => new CustomImage { Destination = "menufisso/alici.jpg", CustomSource = remote });
            Assert.False(second.IsDownloading);
            Assert.Equal(cache, ((FileImageSource)second.Source).File);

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
            Assert.Equal(("anna@example.com", "segreta", 7, "ABC", 3, 2), (loaded.UserName, loaded.Password, loaded.Id_Utente, loaded.CodiceCarrello, loaded.Carrello_Items, loaded.Id_Struttura));

            StandInPlatform.OnUiThread(() => loaded.Reset2Default());
            var reset = StandInPlatform.OnUiThread(() => { var i = new Impostazioni(); i.Load(); return i; });
            Assert.Equal(("", "", 0, "", 0, 0), (reset.UserName, reset.Password, reset.Id_Utente, reset.CodiceCarrello, reset.Carrello_Items, reset.Id_Struttura));
            Assert.Equal(("", "", 0, "", 0, 0), (loaded.UserName, loaded.Password, loaded.Id_Utente, loaded.CodiceCarrello, loaded.Carrello_Items, loaded.Id_Struttura));
        }
    }
}
