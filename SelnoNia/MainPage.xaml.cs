/*
 * Builds the app shell: a Master menu beside a red-barred navigation stack that starts at Home,
 * then stores itself in App.MasterDetail.
 */
using Xamarin.Forms;
using SelnoNia.Models;

namespace SelnoNia
{
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();
            Master = new Master();
            Detail = new NavigationPage(new Home()) {BarBackgroundColor = Color.FromHex("E3001B"), BarTextColor =Color.White};
            App.MasterDetail = this;
        }

    }
}
