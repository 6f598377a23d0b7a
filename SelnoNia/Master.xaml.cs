/*
 * Side-menu page whose tap handlers drive navigation in the app-wide master-detail shell held in
 * App.MasterDetail. Most handlers hide the menu pane and push a new page onto the Detail page's
 * navigation stack. Three handlers open external web pages through the device instead of
 * navigating. The profile and orders handlers first reload saved settings and navigate only when a
 * user id is stored.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelnoNia.Models;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Master : ContentPage
    {
        public Master()
        {
            // Loads the XAML-defined layout compiled for this page; nothing else is set up here.
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Hiding the menu pane before pushing lets the user see the new page on top of the
            // Detail stack instead of the still-open menu.
            App.MasterDetail.IsPresented = false;
            // PushAsync is not awaited, so the handler returns while the page transition is still
            // running.
            App.MasterDetail.Detail.Navigation.PushAsync(new PuntiVendita(false));
        }

        void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new SaldoPunti());
        }

        void TapGestureRecognizer_Tapped_2(System.Object sender, System.EventArgs e)
        {
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new OfferteNews());
        }

        void TapGestureRecognizer_Tapped_3(System.Object sender, System.EventArgs e)
        {
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new Volantini());
        }

        void TapGestureRecognizer_Tapped_4(System.Object sender, System.EventArgs e)
        {
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new Ricette());
        }

        void TapGestureRecognizer_Tapped_5(System.Object sender, System.EventArgs e)
        {
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new Prodotti());
        }

        void TapGestureRecognizer_Tapped_6(System.Object sender, System.EventArgs e)
        {
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new SaldoPunti());
        }

        void TapGestureRecognizer_Tapped_7(System.Object sender, System.EventArgs e)
        {
            // Device.OpenUri hands the link to the system, and the menu pane is left open because
            // no app page changes.
            Device.OpenUri(new Uri("https://www.facebook.com/ExampleStore/"));
        }

        void TapGestureRecognizer_Tapped_8(System.Object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.instagram.com/examplestore/"));
        }

        void TapGestureRecognizer_Tapped_9(System.Object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("https://plus.google.com/u/0/000000000000000000000"));
        }

        void TapGestureRecognizer_Tapped_10(System.Object sender, System.EventArgs e)
        {
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new MenuMain());
        }

        void TapGestureRecognizer_Tapped_11(System.Object sender, System.EventArgs e)
        {
            // A new Impostazioni is loaded on every tap, so a registration saved since the last
            // tap is picked up.
            Impostazioni impostazioni = new Models.Impostazioni();
            impostazioni.Load();
            // An Id_Utente of 0 counts as not registered, and the menu then stays open with no
            // navigation.
            if (impostazioni.Id_Utente == 0)
            {
                // DisplayAlert is not awaited, so the return below runs at once while the alert is
                // showing.
                this.DisplayAlert("Avviso", "Devi prima eseguire la registrazione!", "Ok");
                return;
            }
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new Profilo());
        }

        void TapGestureRecognizer_Tapped_12(System.Object sender, System.EventArgs e)
        {
            Impostazioni impostazioni = new Models.Impostazioni();
            impostazioni.Load();
            // Uses the same registration check as the profile handler, here guarding the orders
            // page.
            if (impostazioni.Id_Utente == 0)
            {
                this.DisplayAlert("Avviso", "Devi prima eseguire la registrazione!", "Ok");
                return;
            }
            App.MasterDetail.IsPresented = false;
            App.MasterDetail.Detail.Navigation.PushAsync(new OrdiniCliente());
        }
    }
}
