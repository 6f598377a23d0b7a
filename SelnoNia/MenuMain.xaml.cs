/*
 * Xamarin.Forms home page with two buttons, each of which shows a modal wait page and then pushes
 * a category page, and a toolbar cart button whose icon shows the stored cart item count. Whenever
 * the page's size is allocated, it refreshes that icon and pops one modal page if any are open,
 * which closes a wait page left by the buttons.
 */
using SelnoNia.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace SelnoNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuMain : ContentPage
    {
        public MenuMain()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetTitleIcon(this, "logo_top2.png");
        }

        /// <summary>
        /// Loads the settings again on each call. A count from 1 to 9 is appended to the icon name
        /// (3 gives "carrello3"), 0 gives plain "carrello", and 10 or more all share "carrello10".
        /// </summary>
        void UpdateCarrelloItems()
        {
            var impostazioni = new Impostazioni();
            impostazioni.Load();
            if (impostazioni.Carrello_Items<10)
            {
                if (impostazioni.Carrello_Items == 0)
                {
                    tbCarrello.Icon = "carrello";
                }
                else
                {
                    tbCarrello.Icon = "carrello" + impostazioni.Carrello_Items.ToString();
                }
            }
            else
            {
                tbCarrello.Icon = "carrello10";
            }
        }

        async void Menu_Clicked(object sender, EventArgs e)
        {
            // The wait page is not popped here; OnSizeAllocated removes it.
            await Navigation.PushModalAsync(new WaitPage());
            await Navigation.PushAsync(new CategorieMFNew());
        }

        async void Piatti_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new WaitPage());
            await Navigation.PushAsync(new CategorieCA());
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Carrello());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateCarrelloItems();
            // Only the top modal page is popped per layout pass.
            if (Navigation.ModalStack.Count >= 1)
            {
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Opens the flyout by setting IsPresented on the app's MainPage.
        /// </summary>
        private void Handle_Activated(object sender, EventArgs e)
        {
            ((Application.Current as App).MainPage as MainPage).IsPresented = true;
        }
    }
}
